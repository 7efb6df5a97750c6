// Stand-in for the maker's LAN device search QAvtechDeviceSearch (not served): asks the devices on the LAN with a UDP
// broadcast of its own plain protocol ("SEARCH", answered by "key=value" lines) and lists what they answer.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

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
        // Where the search asks: the LAN's broadcast address (a test points it at a device stand-in on this machine)
        public static IPEndPoint SearchEndPoint = new IPEndPoint(IPAddress.Broadcast, 36666);

        public List<SearchResult> Search(int timeout)
        {
            List<SearchResult> list = new List<SearchResult>();
            using (UdpClient udp = new UdpClient(0))
            {
                udp.EnableBroadcast = true;
                byte[] request = Encoding.ASCII.GetBytes("SEARCH");
                udp.Send(request, request.Length, SearchEndPoint);

                DateTime end = DateTime.Now.AddMilliseconds(timeout);
                while (DateTime.Now < end)
                {
                    udp.Client.ReceiveTimeout = Math.Max(1, (int)(end - DateTime.Now).TotalMilliseconds);
                    IPEndPoint from = null;
                    string answer;
                    try { answer = Encoding.UTF8.GetString(udp.Receive(ref from)); }
                    catch (SocketException) { break; }

                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    foreach (string line in answer.Split('\n'))
                    {
                        string[] pair = line.Trim().Split(new[] { '=' }, 2);
                        if (pair.Length == 2)
                            dict[pair[0]] = pair[1];
                    }
                    Func<string, string> get = key => dict.ContainsKey(key) ? dict[key] : "";
                    int channels;
                    int.TryParse(get("Channels"), out channels);
                    list.Add(new SearchResult
                    {
                        Type = get("Type"), Model = get("Model"), Ip = from.Address.ToString(), Port = get("Port"), Mac = get("Mac"),
                        Mask = get("Mask"), Gateway = get("Gateway"), Dns = get("Dns"), Channels = channels, Vloss = get("Vloss")
                    });
                }
            }
            return list;
        }
    }
}
