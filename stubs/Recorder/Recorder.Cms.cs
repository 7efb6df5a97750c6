// Stand-in for a recorder (see Recorder.cs): the plain answers that a device gives to the CGI requests of the CMS,
// from the recorder's own state. A first line "0" means done; "key=value" lines follow.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandIns
{
    public partial class Recorder
    {
        // What the device tells of itself (Login.cgi, Capability.cgi): "IP", "NVR" or "DVR"
        public string DeviceType = "IP";
        public string ProductName = "IP CAMERA";
        public string ProductId = "IPCAM100";
        public string OemName = "AVM100";
        public string Mac = "00:0E:53:00:00:01";
        public int Channels = 1;
        public string Vloss = "0";
        // Its firmware (Login.cgi tells the version) and the size of the last firmware file it took (Firmware.cgi)
        public string FirmwareVersion = "1.0.0";
        public int FirmwareSize;

        // It answers the LAN device search (QAvtechDeviceSearch) on this UDP port of 127.0.0.1
        readonly UdpClient SearchListener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        public int SearchPort { get { return ((IPEndPoint)SearchListener.Client.LocalEndPoint).Port; } }

        // Its settings (Config.cgi), PTZ presets and alarm output (IO.cgi)
        public Dictionary<string, string> DictConfig = new Dictionary<string, string>();
        public List<string> ListPreset = new List<string>();
        public int AlarmOut;

        partial void RegisterCmsHandlers()
        {
            new Thread(AnswerSearch) { IsBackground = true }.Start();

            Handlers["Login.cgi"] = query => Lines(
                "Product-Name=" + ProductName, "Product-ID-Minor=" + ProductId, "OEM-Name=" + OemName, "MAC-Address=" + Mac,
                "Video-Default=H264", "Video-NbrOfSources=" + Channels, "Multicast=NO", "HTTP-PUSH=YES", "SD-Card=NO", "VLOSS=" + Vloss,
                "Firmware-Version=" + FirmwareVersion);
            Handlers["cgi-bin/guest/Login.cgi"] = Handlers["Login.cgi"];

            // Other actions than "get": -3, not supported
            Handlers["cgi-bin/nobody/Capability.cgi"] = query => query["action"] != "get" ? "-3\n" : Lines(
                "Device=" + DeviceType, "DeviceName=" + ProductName, "ID=" + ProductId, "Capability.Function=Profile",
                "Capability.Video.Resolution=HD1080P,VGA");

            Handlers["cgi-bin/user/Config.cgi"] = query =>
            {
                lock (DictConfig)
                {
                    if (query["action"] == "set")
                    {
                        foreach (string key in query.AllKeys.Where(k => k != null && k != "action"))
                            DictConfig[key] = query[key];
                        return Lines();
                    }
                    string[] categories = (query["category"] ?? "").Split(',').Select(c => c.TrimEnd('*')).ToArray();
                    return Lines(DictConfig.Where(kv => categories.Any(c => kv.Key.StartsWith(c))).Select(kv => kv.Key + "=" + kv.Value).ToArray());
                }
            };

            Handlers["cgi-bin/supervisor/Preset.cgi"] = query =>
                Lines(ListPreset.Select((name, i) => string.Format("Preset.{0}.Name={1}", i + 1, name)).ToArray());

            Handlers["cgi-bin/user/PTZ.cgi"] = query => Lines();
            Handlers["cgi-bin/user/Serial.cgi"] = query => Lines();

            // An upgrade takes the posted file: -1 when none came
            BodyHandlers["cgi-bin/supervisor/Firmware.cgi"] = (query, data) =>
            {
                if (query["action"] != "upgrade")
                    return "-3\n";
                if (data.Length == 0)
                    return "-1\n";
                FirmwareSize = data.Length;
                return Lines();
            };

            Handlers["cgi-bin/user/IO.cgi"] = query =>
            {
                if (query["action"] == "set" && query["command"] == "output")
                    AlarmOut = int.Parse(query["value"]);
                return Lines("Input=0", "Output=" + AlarmOut);
            };
        }

        void AnswerSearch()
        {
            while (true)
            {
                IPEndPoint from = null;
                try
                {
                    if (Encoding.ASCII.GetString(SearchListener.Receive(ref from)) != "SEARCH")
                        continue;
                    byte[] answer = Encoding.UTF8.GetBytes(string.Join("\n",
                        "Type=" + (DeviceType == "IP" ? "IP Camera" : DeviceType), "Model=" + OemName, "Port=" + Port, "Mac=" + Mac,
                        "Mask=255.0.0.0", "Gateway=127.0.0.1", "Dns=127.0.0.1", "Channels=" + Channels, "Vloss=" + Vloss));
                    SearchListener.Send(answer, answer.Length, from);
                }
                catch (SocketException) { return; }
                catch (System.ObjectDisposedException) { return; }
            }
        }

        static string Lines(params string[] lines)
        {
            StringBuilder sb = new StringBuilder("0\n");
            foreach (string line in lines)
                sb.Append(line).Append('\n');
            return sb.ToString();
        }
    }
}
