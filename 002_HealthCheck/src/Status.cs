namespace HealthCheck
{
    // One row of the health status log
    public class Status
    {
        public string HealthStatus { get; set; }
        public string NvrName { get; set; }
        public string DeviceName { get; set; }
        public string Ch { get; set; } // Channel number, or NVR for the recorder itself
        public string Ip { get; set; }
        public int Port { get; set; }
        public string StatusTime { get; set; }

        /// <summary>
        /// Port is the only number; every other field is stored as text exactly as given, with no
        /// parsing or check.
        /// </summary>
        public Status(string healthStatus, string nvrName, string deviceName, string ch, string ip, int port, string statusTime)
        {
            HealthStatus = healthStatus;
            NvrName = nvrName;
            DeviceName = deviceName;
            Ch = ch;
            Ip = ip;
            Port = port;
            StatusTime = statusTime;
        }
    }
}
