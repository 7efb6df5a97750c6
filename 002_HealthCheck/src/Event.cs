/*
 * Holds one logged device event as plain settable properties, all filled at once by the
 * constructor.
 */
namespace HealthCheck
{
    // One row of the event log
    public class Event
    {
        public string EventName { get; set; }
        public int MapId { get; set; }
        public string DeviceName { get; set; }
        public string Ip { get; set; }
        public int Port { get; set; }
        public string StatusTime { get; set; }

        /// <summary>
        /// Copies each argument unchanged into its property; nothing is checked or parsed, so a
        /// null name or any time text passes through as given.
        /// </summary>
        public Event(string eventName, int mapId, string deviceName, string ip, int port, string statusTime)
        {
            EventName = eventName;
            MapId = mapId;
            DeviceName = deviceName;
            Ip = ip;
            Port = port;
            StatusTime = statusTime;
        }
    }
}
