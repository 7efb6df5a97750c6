using System.Collections;

namespace VMS
{
    /// <summary>
    /// A device that the LAN search found, or one channel of a found NVR/DVR.
    /// </summary>
    public class ScannedDevice
    {
        public int DeviceNo { get; set; }
        // "IP Camera", "NVR", "DVR", "Channel", "Unknown Device" or "Unsupported Device"
        public string DeviceType { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceIp { get; set; }
        public string DevicePort { get; set; }
        public string DeviceMac { get; set; }
        public string DeviceMask { get; set; }
        public string DeviceGateway { get; set; }
        public string DeviceDns { get; set; }
        public int DeviceChannels { get; set; }
        // The channel's number and its parent's number, address and port
        public int DeviceChannel { get; set; }
        public int DeviceParentId { get; set; }
        public string DeviceChannelIp { get; set; }
        public string DeviceParentPort { get; set; }
        // Channel number -> "Normal" or "VLOSS"
        public Hashtable DeviceVlossTable { get; set; }
        public string TooltipBtnSetting { get; set; }

        // The list shows a device followed by its channels
        public int DeviceSort { get { return DeviceParentId * 1000 + DeviceChannel; } }
    }
}
