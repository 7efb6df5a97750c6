// Stand-in for the maker's LAN device search QAvtechDeviceSearch (not served): the real one broadcasts on the LAN and
// lists what the devices answer. No device answers here, so the search finds none.
using System.Collections.Generic;

namespace QAvtechDeviceSearch
{
    // A device's answer to the search
    public class SearchResult
    {
        public string Type = "";        // "IP Camera", "NVR", "DVR", ...
        public string Model = "";
        public string Ip = "";
        public string Port = "";
        public string Mac = "";
        public string Mask = "";
        public string Gateway = "";
        public string Dns = "";
        public int Channels;
        public string Vloss = "";       // hex mask of the channels without video
    }

    public class DeviceSearch
    {
        public List<SearchResult> Search(int timeout)
        {
            return new List<SearchResult>();
        }
    }
}
