// Stand-in for the maker's EZConnect library (its "EaZy" cloud connection, not served): no cloud is reachable here,
// so the account holds no devices and no device can be connected through it.
using System.Collections.Generic;

namespace VMS
{
    // A device of an EZ account as the cloud lists it
    public class EZDevice
    {
        public string UUID { get; set; }
        public string Status { get; set; }
        public string DeviceName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string URL { get; set; }
        public string Port { get; set; }
        public string MACAddress { get; set; }
        public string WebServerID { get; set; }
        public string AudioChannel { get; set; }
        public string Quality { get; set; }
        public string Resolution { get; set; }
        public string DeviceType { get; set; }
        public string GlobalAddress { get; set; }
        public string BuddyCanConnect { get; set; }
        public string BuddyCount { get; set; }
        public string ConnectTimeEach { get; set; }
        public string BuddyCanConnectSingle { get; set; }
        public string LoginAccountGroup { get; set; }
        public bool IsOnline { get; set; }
        public string RootUsername { get; set; }
        public string RootPassword { get; set; }
    }

    public class EZConnect
    {
        public List<EZDevice> GetAllEZDevices(string username, string password)
        {
            return new List<EZDevice>();
        }

        // "ip:port" of a local tunnel to the device, or "connection failed"
        public string ConnectEZDevice(string ip, string port, string username, string password, string serial)
        {
            return "connection failed";
        }
    }
}
