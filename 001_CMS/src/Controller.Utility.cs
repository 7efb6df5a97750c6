/*
 * Checks user input and device addresses, searches the LAN for devices, changes a found device's
 * network settings through its CGI, and talks to the vendor's server about activation, online
 * status and new versions. ScanDevice rebuilds the shared ListScannedDevice, and
 * GetScannedDeviceByIpPort and EditScannedDevice read and update the rows it holds. The license
 * methods all go through AskVendor. AskVendor reads the server's base address from system_config
 * on each call and turns any failure into the text "false", which ParseActivation maps to 0. The
 * uniqueness checks and the preview date read and write the databases behind DA and DALite.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using QAvtechDeviceSearch;

namespace VMS
{
    public partial class Controller
    {
        #region Checks
        /// <summary>
        /// Matches each single non-digit character, so replacing its matches with "" keeps only the
        /// digits, e.g. "12a3" becomes "123".
        /// </summary>
        static readonly Regex DigitsOnly = new Regex(@"[^\d]");
        static readonly Regex RegexIp = new Regex(@"^(25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)(\.(25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)){3}$");
        static readonly Regex RegexDomain = new Regex(@"^(?=.{1,253}$)([A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?\.)*[A-Za-z]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?$");
        static readonly Regex RegexEmail = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public bool IsValidIpAddress(string ip)
        {
            return ip != null && RegexIp.IsMatch(ip);
        }

        public bool IsValidDomainName(string name)
        {
            return name != null && RegexDomain.IsMatch(name);
        }

        public bool IsValidPort(string port)
        {
            int iPort;
            // NumberStyles.None rejects signs, spaces and separators, and null or "" parse as
            // false; "0" and "65536" fall outside the range.
            return int.TryParse(port, NumberStyles.None, CultureInfo.InvariantCulture, out iPort) && iPort >= 1 && iPort <= 65535;
        }

        public bool IsValidEmail(string email)
        {
            return email != null && RegexEmail.IsMatch(email.Trim());
        }

        /// <summary>
        /// A name (of a device, group or user) is not blank and holds no character that a file name can't.
        /// </summary>
        public bool ValidateTextInput(string text)
        {
            // Trim only decides blankness: whitespace-only text fails, but leading or trailing
            // spaces in a real name are allowed.
            return text != null && text.Trim() != "" && text.IndexOfAny(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }) < 0;
        }

        public bool IsIPAddressUnique(string ip, string port)
        {
            // Both sides are lowered, so the address compares without regard to case. The port
            // compares as text, so "080" and "80" differ. A null ip throws at ToLower.
            string strSql = string.Format("SELECT COUNT(*) FROM avmediaserver WHERE LOWER(SourceIp) = '{0}' AND SourcePort = '{1}'",
                EscapeSqlText(ip.ToLower()), EscapeSqlText(port));
            // COUNT(*) gives one row and one column; "0" means no row holds this address and port.
            return DA.GetInfoData(strSql).Tables[0].Rows[0][0].ToString() == "0";
        }

        public bool IsDeviceNameUnique(string name)
        {
            // Unlike IsIPAddressUnique, the name isn't lowered before comparing.
            string strSql = string.Format("SELECT COUNT(*) FROM privilege_device WHERE device_name = '{0}'", EscapeSqlText(name));
            return DA.GetInfoData(strSql).Tables[0].Rows[0][0].ToString() == "0";
        }

        /// <summary>
        /// Whether this machine reaches the address without a router: it is in the subnet of one of its network interfaces.
        /// </summary>
        public bool IsDeviceInSameSubnets(string ip)
        {
            IPAddress address;
            // IPv6 addresses and host names return false without looking at any interface.
            if (!IPAddress.TryParse(ip, out address) || address.AddressFamily != AddressFamily.InterNetwork)
                return false;
            byte[] bytes = address.GetAddressBytes();
            foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation addr in netInterface.GetIPProperties().UnicastAddresses)
                {
                    // IPv6 addresses and addresses without a mask can't be compared byte by byte.
                    if (addr.Address.AddressFamily != AddressFamily.InterNetwork || addr.IPv4Mask == null)
                        continue;
                    byte[] own = addr.Address.GetAddressBytes();
                    byte[] mask = addr.IPv4Mask.GetAddressBytes();
                    if (Enumerable.Range(0, 4).All(i => (own[i] & mask[i]) == (bytes[i] & mask[i])))
                        return true;
                }
            }
            return false;
        }
        #endregion

        #region Scanned devices
        /// <summary>
        /// Searches the LAN for devices: each found NVR/DVR is followed by its channels.
        /// </summary>
        public void ScanDevice()
        {
            // Each scan replaces the list rather than adding to it.
            ListScannedDevice.Clear();
            int no = 0;
            // One counter numbers every row in the order it is added: a device row, then its
            // channel rows, then the next device.
            foreach (SearchResult result in new DeviceSearch().Search(3000))
            {
                // Example: a first NVR with 4 channels gets number 1, its channels get 2-5, and
                // the next device gets 6.
                int parentNo = ++no;
                Hashtable vloss = new Hashtable();
                // Key 0 is always "Normal"; keys 1 to n come from the mask, one per channel.
                vloss[0] = "Normal";
                // Example: Vloss "5" with 4 channels gives "1010", so channels 1 and 3 are VLOSS.
                // An empty Vloss leaves only key 0, so channel lookups find null and no suffix is
                // added.
                char[] bin = result.Vloss != "" ? HexToBin(result.Vloss, result.Channels).ToCharArray() : new char[0];
                for (int i = 0; i < bin.Length; i++)
                    vloss[i + 1] = bin[i] == '1' ? "VLOSS" : "Normal";

                // A device row is its own parent: DeviceParentId is its own number.
                ListScannedDevice.Add(new ScannedDevice
                {
                    DeviceNo = parentNo, DeviceType = result.Type, DeviceModel = result.Model, DeviceIp = result.Ip, DevicePort = result.Port,
                    DeviceMac = result.Mac, DeviceMask = result.Mask, DeviceGateway = result.Gateway, DeviceDns = result.Dns,
                    DeviceChannels = result.Channels, DeviceParentId = parentNo, DeviceChannelIp = result.Ip, DeviceParentPort = result.Port,
                    DeviceVlossTable = vloss
                });
                // Only NVR and DVR rows are followed by channel rows.
                if (result.Type != "NVR" && result.Type != "DVR")
                    continue;
                for (int ch = 1; ch <= result.Channels; ch++)
                {
                    // An NVR channel's port is the device port plus the channel, so port 80 gives
                    // 81, 82 and so on; int.Parse throws on a non-numeric port. DVR channels share
                    // the device's port.
                    ListScannedDevice.Add(new ScannedDevice
                    {
                        DeviceNo = ++no, DeviceType = "Channel", DeviceModel = result.Model + (vloss[ch] as string == "VLOSS" ? " VLOSS" : ""),
                        DeviceIp = result.Ip, DevicePort = result.Type == "NVR" ? (int.Parse(result.Port) + ch).ToString() : result.Port,
                        DeviceMac = result.Mac, DeviceMask = result.Mask, DeviceGateway = result.Gateway, DeviceDns = result.Dns,
                        DeviceChannels = 1, DeviceChannel = ch, DeviceParentId = parentNo, DeviceChannelIp = result.Ip, DeviceParentPort = result.Port,
                        DeviceVlossTable = vloss
                    });
                }
            }
        }

        public ScannedDevice GetScannedDeviceByIpPort(string ip, string port)
        {
            // Channel rows share the device's IP, so they are skipped to return the device row
            // itself. The port compares as text, and the result is null if nothing matches.
            return ListScannedDevice.Find(d => d.DeviceType != "Channel" && d.DeviceIp == ip && d.DevicePort == port);
        }

        /// <summary>
        /// Sets a device's network address through its CGI; 1 if the device took it. A camera behind an NVR keeps its port.
        /// </summary>
        public int EditScannedDevice(string ip, string port, string newIp, string newPort, string mac, string dns, string mask, string gateway,
                                     string username, string password, bool isNvrChannel)
        {
            // The CGI's set action takes Name=value pairs joined by &.
            string args = string.Format("Network.IPAddress={0}&Network.SubnetMask={1}&Network.Gateway={2}&Network.DNS={3}", newIp, mask, gateway, dns);
            if (!isNvrChannel)
                args += "&Network.HttpPort=" + newPort;
            // The first line of the CGI answer is the status. Anything but "0" returns 0 and
            // leaves the list unchanged.
            string[] result = GetResultFromConfigCGI(ip, port, username, password, "cgi-bin/user/Config.cgi", "set", args, 5000).Split('\n');
            if (result[0] != "0")
                return 0;
            // The row is found by MAC, since its old address is about to change. Channel rows keep
            // the old IP and port.
            ScannedDevice device = ListScannedDevice.Find(d => d.DeviceMac == mac && d.DeviceType != "Channel");
            if (device != null)
            {
                device.DeviceIp = newIp;
                device.DevicePort = newPort;
                device.DeviceMask = mask;
                device.DeviceGateway = gateway;
            }
            // Returns 1 even when no scanned row had that MAC.
            return 1;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// A Windows path as a SQL text: MySQL reads a backslash as an escape, so there it is doubled (as GetDeviceIDByRecFolder does).
        /// </summary>
        string EscapeSqlPath(string path)
        {
            // Example: under MySQL, C:\Rec is passed on as C:\\Rec; otherwise it is passed on
            // unchanged.
            return EscapeSqlText(this.StrDBClass.Contains("MySQL") ? path.Replace("\\", "\\\\") : path);
        }

        /// <summary>
        /// The update check is on unless the file updateF.txt (the Config window's auto update) says 0.
        /// </summary>
        public static bool IsAutoUpdate(string updateFile)
        {
            // A missing file counts as on. Only content that trims to "0" turns the check off: "
            // 0\r\n" is off, while "1" or an empty file is on.
            return !File.Exists(updateFile) || File.ReadAllText(updateFile).Trim() != "0";
        }

        /// <summary>
        /// A hex bit mask as '0'/'1', lowest bit (channel 1) first, one per channel.
        /// </summary>
        public string HexToBin(string hex, int count)
        {
            // Accepts up to 16 hex digits. Non-hex text throws FormatException, which ScanDevice
            // doesn't catch.
            long value = Convert.ToInt64(hex.Trim(), 16);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < count; i++)
                sb.Append((value >> i) & 1);
            return sb.ToString();
        }

        public static void CopyStream(Stream input, Stream output)
        {
            byte[] buffer = new byte[8192];
            int len;
            // Reads until Read returns 0, the end of the input. Neither stream is closed or
            // rewound here.
            while ((len = input.Read(buffer, 0, buffer.Length)) > 0)
                output.Write(buffer, 0, len);
        }

        /// <summary>
        /// BackupConfigCGI for devices whose HTTP answer .NET refuses: the request over a plain socket, the body into the file.
        /// </summary>
        public string BackupConfigCGIWithSocket(string strIp, string strPort, string strUserId, string strUserPw, string strCGICategory,
                                                string strCGIAction, string strCGIArgs, string strPath)
        {
            try
            {
                // With no action, the query and its arguments are left out entirely.
                string strQuery = strCGIAction != "" ? string.Format("?action={0}&{1}", strCGIAction, strCGIArgs) : "";
                // Encoding.Default is the machine's ANSI code page, so how non-ASCII credentials
                // are encoded depends on system settings.
                string strAuth = Convert.ToBase64String(Encoding.Default.GetBytes(strUserId + ":" + strUserPw));
                // A non-numeric port or a refused connection throws, and the catch below returns
                // the message.
                using (TcpClient client = new TcpClient(strIp, int.Parse(strPort)))
                using (NetworkStream stream = client.GetStream())
                {
                    // A read that waits longer than 14 seconds throws and ends in the catch.
                    client.ReceiveTimeout = 14000;
                    // HTTP/1.0 makes the server close the connection after the answer, which is
                    // what lets CopyStream reach the end of the stream.
                    byte[] request = Encoding.ASCII.GetBytes(string.Format("GET /{0}{1} HTTP/1.0\r\nHost: {2}\r\nAuthorization: Basic {3}\r\n\r\n",
                        strCGICategory.TrimStart('/'), strQuery, strIp, strAuth));
                    stream.Write(request, 0, request.Length);
                    MemoryStream answer = new MemoryStream();
                    // The whole answer, headers and body, is held in memory.
                    CopyStream(stream, answer);
                    byte[] bytes = answer.ToArray();
                    int start = 0;
                    // The first CRLFCRLF separates the headers from the body. start stays 0 if
                    // there is none.
                    for (int i = 0; i + 3 < bytes.Length; i++)
                    {
                        if (bytes[i] == '\r' && bytes[i + 1] == '\n' && bytes[i + 2] == '\r' && bytes[i + 3] == '\n')
                        {
                            start = i + 4;
                            break;
                        }
                    }
                    // Example: "HTTP/1.0 401 Unauthorized" gives status[1] "401", and the status
                    // line is returned rejoined. With start 0, this check is skipped and the whole
                    // answer is written.
                    string[] status = Encoding.ASCII.GetString(bytes, 0, start).Split('\r')[0].Split(' ');
                    if (start > 0 && (status.Length < 2 || !status[1].StartsWith("2")))
                        return string.Join(" ", status);
                    using (Stream output = File.Create(strPath))
                        output.Write(bytes, start, bytes.Length - start);
                }
                // Success is the text "true", not a bool.
                return "true";
            }
            catch (Exception ex)
            {
                Debug.WriteLine("EXCEPTION IN BackupConfigCGIWithSocket: " + ex.Message);
                return ex.Message;
            }
        }

        /// <summary>
        /// This machine's processor id ("" where it can't be read).
        /// </summary>
        public string GetProcessorId()
        {
            try
            {
                // Any WMI failure becomes "", so callers always get a string.
                return ReadProcessorId();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("EXCEPTION IN GetProcessorId: " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Keeping System.Management out of the caller means a failure to load it is raised only
        /// when ReadProcessorId is compiled. That happens inside GetProcessorId's try.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static string ReadProcessorId()
        {
            using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor"))
            {
                // Only the first processor's id is returned. A null ProcessorId throws, which
                // GetProcessorId catches.
                foreach (System.Management.ManagementBaseObject processor in searcher.Get())
                    return processor["ProcessorId"].ToString();
            }
            return "";
        }
        #endregion

        #region License
        // The vendor's server (activation, online status, new versions): system_config.vendor_url
        string GetVendorUrl()
        {
            DataTable dt = DALite.GetInfoData("SELECT vendor_url FROM system_config").Tables[0];
            // Trailing slashes are removed so that "{0}/{1}" adds exactly one. With no row, the
            // address is "".
            return dt.Rows.Count > 0 ? dt.Rows[0][0].ToString().TrimEnd('/') : "";
        }

        // The vendor server's answer, "false" if it can't be reached
        string AskVendor(string strPage, string strQuery)
        {
            try
            {
                // With an empty vendor address the URL is relative and WebRequest.Create throws,
                // which ends in "false".
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}?{2}", GetVendorUrl(), strPage, strQuery));
                request.Timeout = 10000;
                // No proxy: the request goes straight to the server.
                request.Proxy = null;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    return reader.ReadToEnd().Trim();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("EXCEPTION IN AskVendor: " + ex.Message);
                // A server whose answer is literally "false" reads the same as no answer.
                return "false";
            }
        }

        /// <summary>
        /// The code that names this machine and the customer to the vendor (it grants nothing by itself).
        /// </summary>
        public string GenerateRequestCode(string email)
        {
            using (MD5 md5 = MD5.Create())
            {
                // The hash covers the processor id, "|" and the lowered email, giving 32 uppercase
                // hex digits. If the id can't be read, "" is used, so the code depends on the
                // email alone. A null email throws.
                string hex = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(GetProcessorId() + "|" + email.ToLower()))).Replace("-", "");
                // Takes the first 25 hex digits in five groups of five, e.g. "0A1B2-C3D4E-...",
                // and drops the last 7.
                return string.Join("-", Enumerable.Range(0, 5).Select(i => hex.Substring(i * 5, 5)));
            }
        }

        // 1: activated, -1: refused, -2: email not registered, 0: no answer
        int ParseActivation(string answer)
        {
            int result;
            // "1", "-1" and "-2" are kept, and "false" becomes 0. Any other answer, such as "2" or
            // an error page, becomes -1.
            return int.TryParse(answer, out result) && (result == 1 || result == -1 || result == -2) ? result : (answer == "false" ? 0 : -1);
        }

        /// <summary>
        /// Sends the request code to the vendor's server, which decides.
        /// </summary>
        public int SendRequestCode(string requestCode, string email)
        {
            return ParseActivation(AskVendor("Activate.aspx", string.Format("request={0}&email={1}", Uri.EscapeDataString(requestCode), Uri.EscapeDataString(email))));
        }

        /// <summary>
        /// Has the vendor's server check a license code for this machine and email.
        /// </summary>
        public int CheckLicenseCode(string licenseCode, string email)
        {
            // The request code is recomputed here, so the license is checked against this machine
            // and this email.
            return ParseActivation(AskVendor("CheckLicense.aspx", string.Format("request={0}&license={1}&email={2}",
                Uri.EscapeDataString(GenerateRequestCode(email)), Uri.EscapeDataString(licenseCode), Uri.EscapeDataString(email))));
        }

        /// <summary>
        /// Tells the vendor's server that this CMS runs; true if the server confirms its license.
        /// </summary>
        public bool SendOnlineStatus(bool isPlus)
        {
            // Only an exact "1" counts; no answer ("false") gives false.
            return AskVendor("Online.aspx", string.Format("id={0}&plus={1}&version={2}", Uri.EscapeDataString(GetProcessorId()), isPlus ? 1 : 0, GetVersion())) == "1";
        }

        /// <summary>
        /// "updated", "cannot connect", or the newer version the vendor offers: "edition;version;Windows7|Windows8".
        /// </summary>
        public string CompareCMSVersion()
        {
            string[] answer = AskVendor("CMSVersion.aspx", "version=" + GetVersion()).Split(';');
            Version version;
            // Fewer than three parts, or an unparsable version, gives "cannot connect". That
            // includes "false" from an unreachable server, which is a single part.
            if (answer.Length < 3 || !Version.TryParse(answer[1], out version))
                return "cannot connect";
            // Versions compare part by part, so 2.10 is newer than 2.9. Version.Parse throws if
            // the local version isn't a valid version.
            return version > Version.Parse(GetVersion()) ? string.Join(";", answer) : "updated";
        }

        /// <summary>
        /// Notes when the Plus preview began, once: a later call changes nothing.
        /// </summary>
        public void SetValidateDateTime()
        {
            // The WHERE clause is what makes this happen once: once the date is set, no row
            // matches.
            DALite.UpdateInfoData(string.Format("UPDATE system_config SET validate_date = '{0}' WHERE validate_date IS NULL OR validate_date = ''",
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// When the Plus preview began (DateTime.MinValue if never); offlineDate is 31 if the clock now stands before it.
        /// </summary>
        public DateTime GetValidateDateTime(out int offlineDate)
        {
            DataTable dt = DALite.GetInfoData("SELECT validate_date FROM system_config").Tables[0];
            DateTime validDate;
            // A missing row or unparsable text gives DateTime.MinValue.
            if (dt.Rows.Count == 0 || !DateTime.TryParse(dt.Rows[0][0].ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out validDate))
                validDate = DateTime.MinValue;
            // A clock set back before the stored date gives 31. DateTime.MinValue never does.
            offlineDate = DateTime.Now < validDate ? 31 : 0;
            return validDate;
        }
        #endregion
    }
}
