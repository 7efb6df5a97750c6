// Stand-in for the maker's firmware library QAvtechFWUpdate (not served): asks a device for its firmware version
// (the "Firmware-Version" line of its Login.cgi answer) and sends it a firmware file over HTTP, as the CMS's CGI calls
// do (POST cgi-bin/supervisor/Firmware.cgi?action=upgrade, a request of this stand-in's own); the device upgrades itself.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace QAvtechFWUpdate
{
    public class FWUpdate
    {
        private readonly string StrUrl;
        private readonly string StrAuthorization;

        public FWUpdate(string ip, string port, string user, string password)
        {
            StrUrl = string.Format("http://{0}:{1}/", ip, port);
            StrAuthorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
        }

        private HttpWebRequest NewRequest(string path, int iTimeout)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(StrUrl + path);
            request.Timeout = iTimeout;
            request.Proxy = null;
            request.Headers["Authorization"] = StrAuthorization;
            return request;
        }

        private static string ReadAnswer(HttpWebRequest request)
        {
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        // "" when the device doesn't answer or doesn't tell
        public string GetVersion()
        {
            try
            {
                string line = ReadAnswer(NewRequest("cgi-bin/guest/Login.cgi", 10000)).Split('\n').FirstOrDefault(l => l.StartsWith("Firmware-Version="));
                return line == null ? "" : line.Substring("Firmware-Version=".Length).Trim();
            }
            catch (WebException ex)
            {
                Debug.WriteLine("GetVersion: " + ex.Message);
                return "";
            }
        }

        // Sends the file, telling the percent sent as it goes; true when the device answers "0" (done)
        public bool Upgrade(string fileName, Action<int> progress)
        {
            try
            {
                HttpWebRequest request = NewRequest("cgi-bin/supervisor/Firmware.cgi?action=upgrade", 300000);
                request.Method = "POST";
                request.ContentType = "application/octet-stream";
                request.AllowWriteStreamBuffering = false;
                using (FileStream file = File.OpenRead(fileName))
                {
                    request.ContentLength = file.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        byte[] buffer = new byte[65536];
                        long sent = 0;
                        int count;
                        while ((count = file.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            stream.Write(buffer, 0, count);
                            sent += count;
                            progress((int)(sent * 100 / Math.Max(file.Length, 1)));
                        }
                    }
                }
                return ReadAnswer(request).Split('\n')[0].Trim() == "0";
            }
            catch (WebException ex)
            {
                Debug.WriteLine("Upgrade: " + ex.Message);
                return false;
            }
        }
    }
}
