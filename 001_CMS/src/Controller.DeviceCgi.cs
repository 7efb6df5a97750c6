/*
 * Talks to cameras and recorders over their HTTP CGI endpoints and keeps the media-server database
 * in step with them. Adding a device probes its features, then gives each channel a multicast
 * address and three ports built from the device IP and channel number, and stores those values in
 * avmediaserver. Deleting a device removes its rows from many tables and cascades to the I/O
 * controller that shares its IP and port. The rest reads or writes recording folders, disk
 * partitions and the remote recorder address, all through the DA data-access object. The shared
 * fields StrRecDir, StrRemoteRecordIp, StrRemoteRecordPort, ListChannel and DictPartitionOverwrite
 * hold the last values read or set here.
 */
#define DEBUG

using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace VMS
{
    public partial class Controller
    {
        #region ADD DEVICE
        /// <summary>
        /// Packs two feature flags into one digit: bit 1 is the OSD result and bit 2 is the EZUM
        /// result. For example, OSD on and EZUM supported gives 1 + 2, returned as "3"; neither
        /// gives "0".
        /// </summary>
        string CheckDVRFeatures(string username, string password, string deviceIp, string devicePort, string channel)
        {
            return (CheckDVROSD(username, password, deviceIp, devicePort, channel) + CheckDVREZUM(username, password, deviceIp, devicePort, channel)).ToString();
        }

        int CheckDVROSD(string username, string password, string deviceIp, string devicePort, string channel)
        {
            // The reply is split into lines so each key=value line can be checked. Any exception
            // in the request comes back as the single line "false".
            var resultReqDVRConfig = GetResultFromConfigCGILongTimeout(deviceIp, devicePort, username, password, "cgi-bin/supervisor/DVR.cgi", "avk", "command=get&channel=" + channel).Split('\n');
            // "false" (request failed) and "-55" both count as no answer, so OSD is reported off.
            if (resultReqDVRConfig[0] != "false" && resultReqDVRConfig[0] != "-55")
            {
                for (int i = 0; i < resultReqDVRConfig.Length; i++)
                {
                    // Any line containing DisplayOSD=0 means OSD is off. A readable reply with no
                    // such line counts as on.
                    if (resultReqDVRConfig[i].Contains("DisplayOSD=0"))
                    {
                        return 0;
                    }
                }
                return 1;
            }
            return 0;
        }

        int CheckDVREZUM(string username, string password, string deviceIp, string devicePort, string channel)
        {
            // Asks Capability.cgi with action=ezum; only the shape of the first reply line decides
            // support.
            var resultReq = GetResultFromConfigCGILongTimeout(deviceIp, devicePort, username, password, "cgi-bin/nobody/Capability.cgi", "ezum", "remote=4&channel=" + channel).Split('\n');
            // Support is assumed unless the first line is "false", "-3" or "-500", or contains
            // "error" in any letter case.
            if (resultReq[0] != "false" && resultReq[0] != "-3" && resultReq[0] != "-500" && !resultReq[0].ToLower().Contains("error"))
                return 2;
            return 0;
        }

        /// <summary>
        /// Sets up a multi-channel device. It raises the device's user limit, finds out whether the
        /// device is an NVR or a DVR, and for a DVR whether multicast is enabled. It then sends one
        /// Config.cgi set per channel, numbered 1 to channels.
        /// </summary>
        public void InitMultiChannel(string deviceIp, string devicePort, int channels, string username, string password)
        {

            // Asks for a user limit of two more than the channel count. Any failure is swallowed,
            // so setup carries on either way.
            cgiSetUserCount(deviceIp, devicePort, username, password, channels + 2);
            int port, iNum, size, iCount;
            string property, settings;
            // deviceIp must be a dotted address with at least four parts. Otherwise the index
            // below throws, and nothing here catches it.
            string[] splIPCategory = deviceIp.Split('.');
            string ipAddressLastPart = splIPCategory[3];
            string strCmd = "";
            string value = "";
            string multi = "";
            bool isNVR = false;
            bool isDVR = false;

            // The action is empty, so no action or arguments reach the URL. The whole key=value
            // reply is scanned for the Device line.
            string[] resultReq = GetResultFromConfigCGI(deviceIp, devicePort, username, password, "/cgi-bin/nobody/Capability.cgi", "get", "", 2000).Split('\n');
            if (resultReq[0] != "false")
            {
                for (int i = 0; i < resultReq.Length; i++)
                {
                    // If several lines start with Device, the last one wins. value stays empty
                    // when the request fails.
                    if (resultReq[i].Split('=')[0] == "Device")
                    {
                        value = resultReq[i].Split('=')[1];
                    }
                }
            }

            // Any type other than exactly "NVR" or "DVR", including an empty value after a failed
            // request, leaves both flags false, and no channel is configured.
            isNVR = (value == "NVR") ? true : false;
            isDVR = (value == "DVR") ? true : false;

            // Only DVRs report their multicast switch through Login.cgi. For an NVR, multi stays
            // empty.
            if (isDVR)
            {
                //Get Multicast parameter
                resultReq = GetResultFromConfigCGI(deviceIp, devicePort, username, password, "/cgi-bin/guest/Login.cgi", "", "", 2000).Split('\n');
                if (resultReq[0] != "false")
                {
                    for (int i = 0; i < resultReq.Length; i++)
                    {
                        if (resultReq[i].Split('=')[0] == "Multicast")
                        {
                            multi = resultReq[i].Split('=')[1];
                        }
                    }
                }
            }

            // NVRs are always configured; DVRs only when Login.cgi reported Multicast=YES.
            if (isNVR || multi == "YES")
            {
                for (iNum = 1; iNum <= channels; iNum++)
                {
                    // Each channel gets its own forwarding port, offset from the device port: port
                    // 80, channel 3 gives 83.
                    port = Convert.ToInt32(devicePort) + iNum;
                    property = ipAddressLastPart + "." + iNum;

                    // Worked example for IP x.x.x.25, channel 3: size = 125 and iCount = 18, so
                    // settings = "12518" and iSettings = 12518. The profile ports are then 12514,
                    // 12516 and 12518, and the address is 239.0.25.3. Channel 1 pads 6 to "06",
                    // giving 12506. From channel 17 on, iCount has three digits, so channel 17
                    // gives 125102.
                    size = (Convert.ToInt32(ipAddressLastPart) + 100);
                    iCount = (iNum * 6);
                    settings = size.ToString() + (iCount.ToString("00"));
                    int iSettings = Convert.ToInt32(settings);
                    if (isNVR)
                    {
                        // The NVR command also sets the per-channel port forwarding, using the
                        // port computed above. {0} is the channel number in every key.
                        strCmd = string.Format("NVR.Camera.CH{0}" + ".PortForwardingPort=" + port + "&NVR.Camera.CH{0}" + ".EnablePortForwarding=ON&NVR.Camera.CH{0}" + ".Multicast.Profile1"
                                             + ".Address=239.0." + property + "&NVR.Camera.CH{0}" + ".Multicast.Profile2"
                                             + ".Address=239.0." + property + "&NVR.Camera.CH{0}" + ".Multicast.Profile3"
                                             + ".Address=239.0." + property + "&NVR.Camera.CH{0}" + ".Multicast.Profile1"
                                             + ".Port=" + (iSettings - 4) + "&NVR.Camera.CH{0}" + ".Multicast.Profile2"
                                             + ".Port=" + (iSettings - 2) + "&NVR.Camera.CH{0}" + ".Multicast.Profile3"
                           + ".Port=" + iSettings + "&", iNum);

                    }
                    else if (multi == "YES")
                    {
                        // The DVR command carries only the multicast addresses and ports, with no
                        // port forwarding.
                        strCmd = string.Format("DVR.Camera.CH{0}" + ".Multicast.Profile1"
                                                     + ".Address=239.0." + property + "&DVR.Camera.CH{0}" + ".Multicast.Profile2"
                                                     + ".Address=239.0." + property + "&DVR.Camera.CH{0}" + ".Multicast.Profile3"
                                                     + ".Address=239.0." + property + "&DVR.Camera.CH{0}" + ".Multicast.Profile1"
                                                     + ".Port=" + (iSettings - 4) + "&DVR.Camera.CH{0}" + ".Multicast.Profile2"
                                                     + ".Port=" + (iSettings - 2) + "&DVR.Camera.CH{0}" + ".Multicast.Profile3"
                               + ".Port=" + iSettings + "&", iNum);

                    }

                    // The reply is ignored, and each channel's set is sent separately with a
                    // 2-second timeout.
                    GetResultFromConfigCGI(deviceIp, devicePort, username, password, "/cgi-bin/user/Config.cgi", "set", strCmd, 2000);
                }
            }
        }

        public void Reinitialize(Device device)
        {
            // DeviceTotalChannels and DevicePort must parse as integers, or int.Parse throws out
            // of the loop.
            for (int i = 1; i <= int.Parse(device.DeviceTotalChannels); i++)
            {
                int port = int.Parse(device.DevicePort) + i;
                string[] ipParts = device.DeviceIp.Split('.');
                string deviceMcIp = ipParts[2] + "." + ipParts[3] + "." + i;

                int size = (int.Parse(ipParts[3]) + 100);
                int iCount = (i * 6);
                // Same number trick as InitMultiChannel: last octet + 100, followed by channel × 6
                // padded to two digits.
                int settings = int.Parse(size.ToString() + (iCount.ToString("00")));

                string strCmd;
                // Only the string "1" selects the NVR command; any other value gets the DVR form.
                if (device.IsNVR == "1")
                {
                    strCmd = string.Format("NVR.Camera.CH{0}.PortForwardingPort={1}&NVR.Camera.CH{0}.EnablePortForwarding=ON&NVR.Camera.CH{0}.Multicast.Profile1.Address=239.{2}&NVR.Camera.CH{0}.Multicast.Profile2.Address=239.{2}&NVR.Camera.CH{0}.Multicast.Profile3.Address=239.{2}&NVR.Camera.CH{0}.Multicast.Profile1.Port={3}&NVR.Camera.CH{0}.Multicast.Profile2.Port={4}&NVR.Camera.CH{0}.Multicast.Profile3.Port={5}&", i, port, deviceMcIp, (settings - 4), (settings - 2), settings);
                }
                else
                {
                    strCmd = string.Format("DVR.Camera.CH{0}.Multicast.Profile1.Address=239.{1}&DVR.Camera.CH{0}.Multicast.Profile2.Address=239.{1}&DVR.Camera.CH{0}.Multicast.Profile3.Address=239.{1}&DVR.Camera.CH{0}.Multicast.Profile1.Port={2}&DVR.Camera.CH{0}.Multicast.Profile2.Port={3}&DVR.Camera.CH{0}.Multicast.Profile3.Port={4}&", i, deviceMcIp, (settings - 4), (settings - 2), settings);
                }
                // RequestCGI's default timeout is 2 seconds. A failure returns "false" or
                // "unauthorized", so the check below skips the database update.
                var reqResult = RequestCGI(device.DeviceIp, int.Parse(device.DevicePort), device.DeviceUsername, device.DevicePassword, "cgi-bin/user/Config.cgi", "set", strCmd).Split('\n');

                // The device answers "0" on its first line for a successful set. Only then are the
                // stored multicast values changed, so the database never points at settings the
                // device refused.
                if (reqResult[0] == "0")
                {
                    // Record, PC and mobile streams map to profiles 1, 2 and 3, i.e. ports
                    // settings - 4, settings - 2 and settings. The row is picked by device IP,
                    // port and the "/chN" channel name.
                    string query = string.Format("UPDATE avmediaserver SET multicastIp_record = '{0}', multicastPort_record = {1}, multicastIp_pc = '{2}', multicastPort_pc = {3}, multicastIp_mobile = '{4}', multicastPort_mobile = {5} WHERE SourceIp = '{6}' AND SourcePort = {7} AND SourceCh = '{8}'",
                        "239." + deviceMcIp, settings - 4, "239." + deviceMcIp, settings - 2, "239." + deviceMcIp, settings, device.DeviceIp, device.DevicePort, "/ch" + i);
                    DA.UpdateInfoData(query);
                }
            }
        }

        /// <summary>
        /// Stores the chosen streaming protocol for every avmediaserver row of the device's IP and
        /// base port.
        /// </summary>
        public void SetStreamingProtocol(Device device)
        {
            int port = int.Parse(device.DevicePort);
            // For an NVR the stored DevicePort is the per-channel forwarding port, so removing the
            // channel gets back to the base port: 83 on channel 3 gives 80.
            if (device.IsNVR == "1")
                port -= int.Parse(device.DeviceChannel);
            string query = string.Format("UPDATE avmediaserver SET StreamingState = '{0}' WHERE SourceIp = '{1}' AND SourcePort = {2}",
                device.StreamProtocol, device.DeviceIp, port);
            DA.UpdateInfoData(query);
        }
        #endregion

        #region DELETE DEVICE
        /// <summary>
        /// Deletes several devices and returns the I/O controller id each deletion reported,
        /// comma-separated, with 0 where none was linked. For example, [5, 7] could give "12,0".
        /// </summary>
        public string DeleteDeviceByIdArr(int[] deviceIds)
        {
            // A leading 0 returns "" without deleting anything, even when later ids are non-zero.
            // An empty array throws here.
            if (deviceIds[0] == 0) return "";

            string nameList = "";
            for (int i = 0; i < deviceIds.Length; i++)
            {
                nameList += DeleteDeviceById(deviceIds[i]) + ",";
            }
            // Drops the trailing comma added after the last id.
            nameList = nameList.Substring(0, nameList.Length - 1);

            return nameList;
        }

        /// <summary>
        /// Removes one device from every table that refers to it. It returns the id of the linked
        /// I/O controller, or 0 when there is none, and deletes that controller too.
        /// </summary>
        public int DeleteDeviceById(int deviceId)
        {
            bool isDelStream = false;

            int ioDeviceId = 0;

            // The linked controller is looked up first because the join needs the avmediaserver
            // rows, which are deleted further down.
            string query = string.Format("SELECT device_id FROM io_controllers AS A LEFT JOIN avmediaserver AS B ON (A.ip_address = B.SourceIp AND A.port = B.SourcePort) WHERE B.DeviceId={0}", deviceId);
            DataTable idDT = DA.GetInfoData(query).Tables[0];

            // Only the first record_info row is used; both its normal and scaled stream ids are
            // removed from record_stream.
            query = string.Format("SELECT stream_id, scaled_stream_id FROM record_info WHERE device_id = {0}", deviceId);
            DataSet ds = DA.GetInfoData(query);
            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    query = string.Format("DELETE FROM record_stream WHERE stream_id='{0}'", dr["stream_id"]);
                    DA.UpdateInfoData(query);
                    query = string.Format("DELETE FROM record_stream WHERE stream_id='{0}'", dr["scaled_stream_id"]);
                    DA.UpdateInfoData(query);
                    isDelStream = true;
                }
            }

            //Delete device
            query = string.Format("DELETE FROM privilege_device WHERE device_id = '{0}'", deviceId);
            DA.UpdateInfoData(query);

            query = string.Format("DELETE FROM privilege_device_additional WHERE device_id='{0}'", deviceId);
            DA.UpdateInfoData(query);

            query = string.Format("DELETE FROM privilege_user_device_permission WHERE deviceId={0}", deviceId);
            DA.UpdateInfoData(query);

            query = string.Format("DELETE FROM avmediaserver WHERE DeviceId = '{0}'", deviceId);
            DA.UpdateInfoData(query);

            query = string.Format("DELETE FROM privilege_device_relationship WHERE device_id_grouper = {0}", deviceId);
            DA.UpdateInfoData(query);

            query = string.Format("DELETE FROM privilege_device_camera_direct WHERE DeviceId = {0}", deviceId);
            DA.UpdateInfoData(query);

            query = string.Format("DELETE FROM ez_device WHERE device_id = {0}", deviceId);
            DA.UpdateInfoData(query);

            query = string.Format("DELETE FROM record_info WHERE device_id={0}", deviceId);
            DA.UpdateInfoData(query);

            // The remote recorder is told to reload only when streams were removed. It gets up to
            // three tries in all, stopping at the first reply that is not "false". The address and
            // port come from StrRemoteRecordIp and StrRemoteRecordPort, which
            // GetRemoteRecordIpPort fills.
            if (isDelStream)
            {
                var reqResultReload = ReloadCGI(StrRemoteRecordIp, StrRemoteRecordPort, "Reload.cgi");
                int reloadAttempt = 0;
                while (reqResultReload == "false" && reloadAttempt < 2)
                {
                    reqResultReload = ReloadCGI(StrRemoteRecordIp, StrRemoteRecordPort, "Reload.cgi");
                    reloadAttempt += 1;
                }
            }

            // Cuts the id out of a comma list in MySQL. Removing 5 from "3,5,7" pads to ",3,5,7,",
            // replaces ",5," with "," to get ",3,7,", then trims the outer commas to "3,7".
            // FIND_IN_SET limits the update to groups that list the id.
            query = string.Format("UPDATE device_group SET device_ids = TRIM(BOTH ',' FROM REPLACE(CONCAT(',', device_ids, ','), ',{0},', ',')) WHERE FIND_IN_SET('{0}', device_ids) > 0", deviceId);
            DA.UpdateInfoData(query);

            // DeleteIoControllerById can call back into DeleteDeviceById. The recursion ends
            // because this device's avmediaserver rows are already gone, and the controller
            // deletes its own rows before calling back.
            if (idDT.Rows.Count > 0)
            {
                ioDeviceId = Convert.ToInt32(idDT.Rows[0]["device_id"].ToString());
                DeleteIoControllerById(ioDeviceId);
            }

            return ioDeviceId;
        }

        /// <summary>
        /// Deletes an I/O controller and its ports, then deletes the first device that shares the
        /// controller's IP and port. Returns that device's id, or 0.
        /// </summary>
        public int DeleteIoControllerById(int deviceId)
        {
            int ipDeviceId = 0;

            // The lookup runs before the delete because the join needs the io_controllers row.
            string query = string.Format("SELECT DeviceId FROM avmediaserver AS A LEFT JOIN io_controllers AS B ON (A.SourceIp = B.ip_address AND A.SourcePort = B.port) WHERE B.device_id = {0}", deviceId);
            DataTable idDT = DA.GetInfoData(query).Tables[0];

            query = string.Format("DELETE FROM io_controllers WHERE device_id = {0}", deviceId);
            DA.UpdateInfoData(query);
            query = string.Format("DELETE FROM io_controllers_ports WHERE device_id = {0}", deviceId);
            DA.UpdateInfoData(query);

            if (idDT.Rows.Count > 0)
            {
                ipDeviceId = Convert.ToInt32(idDT.Rows[0]["DeviceId"].ToString());
                DeleteDeviceById(ipDeviceId);
            }

            return ipDeviceId;
        }
        #endregion

        #region UTILITY
        /// <summary>
        /// Sends an authenticated GET and returns the reply body. It returns "unauthorized" for a
        /// 401 and "false" for any other failure. Addresses that IsValidIpAddress rejects get 20
        /// seconds instead of 15.
        /// </summary>
        public string GetResultFromLoginCGI(string strIp, string strPort, string strUserId, string strUserPw, string strCGICategory, string strCGIAction, string strCGIArgs)
        {
            try
            {
                int iTimeout = 15000;
                if (!IsValidIpAddress(strIp))
                    iTimeout = 20000;

                string strAction = "";
                // Arguments are sent only together with an action. With an empty action the URL
                // ends in a bare "?".
                if (strCGIAction != "")
                    strAction = string.Format("action={0}&{1}", strCGIAction, strCGIArgs);

                // The format fills only {2} to {5}, so the user name and password are not part of
                // the URL.
                var request = (HttpWebRequest)WebRequest.Create(string.Format("http://{2}:{3}/{4}?{5}", strUserId, strUserPw, strIp, strPort, strCGICategory, strAction));
                request.Timeout = iTimeout;
                request.Proxy = null;
                request.Method = "GET";

                // The Basic header below goes out with the first request, without waiting for a
                // challenge. The NetworkCredential answers any challenge the device still sends.
                request.Credentials = new NetworkCredential(strUserId, strUserPw);

                //SET PARAMETER HEADER IF ITS VIOLATING WITH NEW VAPIX
                string authInfo = strUserId + ":" + strUserPw;
                // The user:password pair is encoded with Encoding.Default, the system code page,
                // before Base64.
                authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
                request.Headers["Authorization"] = "Basic " + authInfo;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // The body is decoded with the same Encoding.Default used for the credentials.
                    var answer = new StreamReader(response.GetResponseStream(), Encoding.Default);
                    return answer.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Debug.Write("EXCEPTION IN GetResultFromLoginCGI: ");
                Debug.WriteLine(ex.Message);
                Debug.WriteLine(string.Format("http://{2}:{3}/{4}", strUserId, strUserPw, strIp, strPort, strCGICategory));
                // A 401 is recognised only from the exception message text.
                if (ex.Message.Contains("401") && ex.Message.Contains("Unauthorized"))
                {
                    return "unauthorized";
                }
                return "false";
            }
        }

        /// <summary>
        /// Sends a request on a new thread and returns at once; the reply and any failure are
        /// discarded.
        /// </summary>
        public void SendCGI(string strIp, string strPort, string strUserId, string strUserPw, string strCGICategory, string strCGIAction, string strCGIArgs, int iTimeout = 2000)
        {
            new Thread(() => GetResultFromConfigCGI(strIp, strPort, strUserId, strUserPw, strCGICategory, strCGIAction, strCGIArgs, iTimeout)).Start();
        }

        /// <summary>
        /// Same request as GetResultFromLoginCGI, but with a caller-chosen timeout (default 2000
        /// ms). Every failure, 401 included, returns "false", which callers test on the first reply
        /// line.
        /// </summary>
        public string GetResultFromConfigCGI(string strIp, string strPort, string strUserId, string strUserPw, string strCGICategory, string strCGIAction, string strCGIArgs, int iTimeout = 2000)
        {
            try
            {
                string strAction = "";
                if (strCGIAction != "")
                    strAction = string.Format("action={0}&{1}", strCGIAction, strCGIArgs);

                var request = (HttpWebRequest)WebRequest.Create(string.Format("http://{2}:{3}/{4}?{5}", strUserId, strUserPw, strIp, strPort, strCGICategory, strAction));

                Debug.WriteLine(request.RequestUri);

                request.Timeout = iTimeout;
                request.Proxy = null;
                request.Method = "GET";

                request.Credentials = new NetworkCredential(strUserId, strUserPw);

                //SET PARAMETER HEADER IF ITS VIOLATING WITH NEW VAPIX
                string authInfo = strUserId + ":" + strUserPw;
                authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
                request.Headers["Authorization"] = "Basic " + authInfo;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    var answer = new StreamReader(response.GetResponseStream(), Encoding.Default);
                    return answer.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Debug.Write("EXCEPTION IN GetResultFromConfigCGI: ");
                Debug.WriteLine(ex.Message);
                Debug.WriteLine(string.Format("http://{2}:{3}/{4}", strUserId, strUserPw, strIp, strPort, strCGICategory));
                return "false";
            }
        }

        /// <summary>
        /// Same as GetResultFromConfigCGI with a fixed 20-second timeout, used for the slower
        /// feature probes.
        /// </summary>
        public string GetResultFromConfigCGILongTimeout(string strIp, string strPort, string strUserId, string strUserPw, string strCGICategory, string strCGIAction, string strCGIArgs)
        {
            try
            {
                string strAction = "";
                if (strCGIAction != "")
                    strAction = string.Format("action={0}&{1}", strCGIAction, strCGIArgs);

                var request = (HttpWebRequest)WebRequest.Create(string.Format("http://{2}:{3}/{4}?{5}", strUserId, strUserPw, strIp, strPort, strCGICategory, strAction));
                request.Timeout = 20000;
                request.Proxy = null;
                request.Method = "GET";

                request.Credentials = new NetworkCredential(strUserId, strUserPw);

                //SET PARAMETER HEADER IF ITS VIOLATING WITH NEW VAPIX
                string authInfo = strUserId + ":" + strUserPw;
                authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
                request.Headers["Authorization"] = "Basic " + authInfo;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    var answer = new StreamReader(response.GetResponseStream(), Encoding.Default);
                    return answer.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Debug.Write("EXCEPTION IN GetResultFromConfigCGILongTimeout: ");
                Debug.WriteLine(ex.Message);
                Debug.WriteLine(string.Format("http://{2}:{3}/{4}", strUserId, strUserPw, strIp, strPort, strCGICategory));
                return "false";
            }
        }

        /// <summary>
        /// strPort is ignored: the URL has no port, so HTTP's default port 80 applies unless strIp
        /// itself carries ":port". strAction is declared outside the try so the catch can log it.
        /// </summary>
        public string GetResultFromConfigCGILongTimeoutWithoutPort(string strIp, string strPort, string strUserId, string strUserPw, string strCGICategory, string strCGIAction, string strCGIArgs)
        {
            string strAction = "";
            try
            {
                if (strCGIAction != "")
                    strAction = string.Format("action={0}&{1}", strCGIAction, strCGIArgs);

                var request = (HttpWebRequest)WebRequest.Create(string.Format("http://{2}/{4}?{5}", strUserId, strUserPw, strIp, strPort, strCGICategory, strAction));
                request.Timeout = 20000;
                request.Proxy = null;
                request.Method = "GET";

                request.Credentials = new NetworkCredential(strUserId, strUserPw);

                //SET PARAMETER HEADER IF ITS VIOLATING WITH NEW VAPIX
                string authInfo = strUserId + ":" + strUserPw;
                authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
                request.Headers["Authorization"] = "Basic " + authInfo;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    var answer = new StreamReader(response.GetResponseStream(), Encoding.Default);
                    return answer.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Debug.Write("EXCEPTION IN GetResultFromConfigCGILongTimeout: ");
                Debug.WriteLine(ex.Message);
                Debug.WriteLine(string.Format("http://{2}/{4}", strUserId, strUserPw, strIp, strPort, strCGICategory));
                Debug.WriteLine(strAction);
                return "false";
            }
        }

        /// <summary>
        /// Same request with a fixed 5-second timeout.
        /// </summary>
        public string GetResultFromConfigCGIET(string strIp, string strPort, string strUserId, string strUserPw, string strCGICategory, string strCGIAction, string strCGIArgs)
        {
            try
            {
                string strAction = "";
                if (strCGIAction != "")
                    strAction = string.Format("action={0}&{1}", strCGIAction, strCGIArgs);

                var request = (HttpWebRequest)WebRequest.Create(string.Format("http://{2}:{3}/{4}?{5}", strUserId, strUserPw, strIp, strPort, strCGICategory, strAction));
                request.Timeout = 5000;
                request.Proxy = null;
                request.Method = "GET";

                request.Credentials = new NetworkCredential(strUserId, strUserPw);

                //SET PARAMETER HEADER IF ITS VIOLATING WITH NEW VAPIX
                string authInfo = strUserId + ":" + strUserPw;
                authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
                request.Headers["Authorization"] = "Basic " + authInfo;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    var answer = new StreamReader(response.GetResponseStream(), Encoding.Default);
                    return answer.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Debug.Write("EXCEPTION IN GetResultFromConfigCGIET: ");
                Debug.WriteLine(ex.Message);
                Debug.WriteLine(string.Format("http://{2}:{3}/{4}", strUserId, strUserPw, strIp, strPort, strCGICategory));
                return "false";
            }
        }

        /// <summary>
        /// Here iTimeout is in seconds, not milliseconds: the default 2 becomes 2000 ms. The port
        /// is an int rather than a string.
        /// </summary>
        string RequestCGI(string strIP, int iPort, string strUsername, string strPassword, string strCGICategory, string strCGIAction, string strCGIArgs, int iTimeout = 2)
        {
            try
            {
                string strAction = "";
                if (strCGIAction != "")
                    strAction = string.Format("action={0}&{1}", strCGIAction, strCGIArgs);

                var request = (HttpWebRequest)WebRequest.Create(string.Format("http://{2}:{3}/{4}?{5}", strUsername, strPassword, strIP, iPort, strCGICategory, strAction));

                Debug.WriteLine(request.RequestUri);

                request.Timeout = iTimeout * 1000;
                request.Proxy = null;
                request.Method = "GET";
                request.Credentials = new NetworkCredential(strUsername, strPassword);

                //SET PARAMETER HEADER IF ITS VIOLATING WITH NEW VAPIX
                string authInfo = strUsername + ":" + strPassword;
                authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
                request.Headers["Authorization"] = "Basic " + authInfo;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    var answer = new StreamReader(response.GetResponseStream(), Encoding.Default);
                    return answer.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Debug.Write("EXCEPTION IN RequestCGI: ");
                Debug.WriteLine(ex.Message);
                Debug.WriteLine(string.Format("http://{2}:{3}/{4}", strUsername, strPassword, strIP, iPort, strCGICategory));
                // Any message mentioning Unauthorized maps to "unauthorized", so callers can tell
                // bad credentials from other failures.
                if (ex.Message.Contains("Unauthorized"))
                    return "unauthorized";
                return "false";
            }
        }

        /// <summary>
        /// Sets the device's max_user to channelnum. Credentials are sent only after the device
        /// challenges, and every error, including a timeout, is swallowed.
        /// </summary>
        void cgiSetUserCount(string ip, string port, string username, string password, int channelnum)
        {
            System.Net.HttpWebRequest WReq = null;
            System.Net.HttpWebResponse WResp = null;

            try
            {
                string url = "http://" + ip + ":" + port + "/cgi-bin/supervisor/PwdGrp.cgi?action=update&max_user=" + channelnum;
                WReq = (HttpWebRequest)System.Net.WebRequest.Create(new Uri(url));
                WReq.Credentials = new NetworkCredential(username, password);
                WReq.Proxy = null;
                WReq.Timeout = 20000;
                WResp = (HttpWebResponse)WReq.GetResponse();

                WResp.Close();
            }
            catch (Exception)
            {

            }
            finally
            {

            }
        }

        /// <summary>
        /// Sends a GET with no credentials and a 2-second timeout. Returns the body, or "false" on
        /// any failure, which DeleteDeviceById's retry loop tests.
        /// </summary>
        public string ReloadCGI(string strIp, string strPort, string strCGICommand)
        {
            try
            {
                ASCIIEncoding encoding = new ASCIIEncoding();
                var request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}:{1}/{2}", strIp, strPort, strCGICommand));
                request.Timeout = 2000;
                request.Proxy = null;
                request.Method = "GET";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    var answer = new StreamReader(response.GetResponseStream(), Encoding.Default);
                    return answer.ReadToEnd();
                }
            }
            catch (Exception)
            {
                return "false";
            }
        }

        /// <summary>
        /// Counts avmediaserver rows whose SourceCh is '/ch0', the entry LoadAvailableChannels
        /// leaves out of its channel list. Throws if the query returns no table.
        /// </summary>
        public int GetTotalDeviceCount()
        {
            string query = "SELECT COUNT(*) FROM avmediaserver WHERE SourceCh='/ch0'";
            return Convert.ToInt32(DA.GetInfoData(query).Tables[0].Rows[0][0]);
        }

        /// <summary>
        /// Refills ListChannel with the channel numbers from 1 to device_channels that have no
        /// enabled avmediaserver row. For example, 4 channels with /ch1 and /ch3 in use gives [2,
        /// 4]. Throws if the device has no privilege_device row.
        /// </summary>
        public void LoadAvailableChannels(Device device)
        {
            string query = "SELECT device_channels FROM privilege_device WHERE device_id = " + device.DeviceId;
            int deviceChannels = int.Parse(DA.GetInfoData(query).Tables[0].Rows[0]["device_channels"].ToString());

            query = string.Format("SELECT SourceCh FROM avmediaserver WHERE SourceIp='{0}' AND SourcePort='{1}' AND SourceCh!='/ch0' AND FlagEnabled=1", device.DeviceIp, device.DevicePort);
            DataTable tableSourceCh = DA.GetInfoData(query).Tables[0];
            List<int> usedChannel = new List<int>();
            for (int i = 0; i < tableSourceCh.Rows.Count; i++)
            {
                // SourceCh has the form "/chN", so Substring(3) leaves N: "/ch12" gives 12.
                usedChannel.Add(int.Parse(tableSourceCh.Rows[i]["SourceCh"].ToString().Substring(3)));
            }

            // The list is cleared only after both queries succeed, so a failed lookup leaves the
            // old list in place.
            ListChannel.Clear();
            for (int i = 1; i <= deviceChannels; i++)
            {
                if (!usedChannel.Contains(i))
                {
                    ListChannel.Add(i);
                }
            }
        }

        /// <summary>
        /// Returns the global recording path from the first av_recording_info row, falling back to
        /// C:\Record\ when there is none. The result is also cached in StrRecDir.
        /// </summary>
        public string GetRecDir()
        {
            string query = "SELECT recording_path FROM av_recording_info LIMIT 1";
            string result = @"C:\Record\";
            DataSet ds = DA.GetInfoData(query);
            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    result = dr["recording_path"].ToString();
                }
            }
            StrRecDir = result;
            return result;
        }

        /// <summary>
        /// Per-device version: reads record_info.output_dir for the device, with the same fallback
        /// and the same update of StrRecDir.
        /// </summary>
        public string GetRecDir(string did)
        {
            string query = "SELECT output_dir FROM record_info WHERE device_id = " + did;
            string result = @"C:\Record\";
            DataSet ds = DA.GetInfoData(query);
            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    result = dr["output_dir"].ToString();
                }
            }
            StrRecDir = result;
            return result;
        }

        /// <summary>
        /// Set record's dir associated with the record_info did in database
        /// </summary>
        public void SetRecDir(string did, string dir)
        {
            // The directory is stored as given; unlike SetRecordDir, no trailing backslash is
            // added.
            StrRecDir = dir;
            string query = String.Format("UPDATE record_info SET output_dir = '{1}' WHERE device_id = {0}", did, EscapeSqlPath(dir));
            DA.UpdateInfoData(query);
        }

        /// <summary>
        /// Sets one recording folder for everything: every record_info row, the global path, a
        /// backup file, and then a reload request to the remote recorder.
        /// </summary>
        public void SetRecordDir(string dir)
        {
            // Makes sure the path ends in a backslash: "D:\Rec" becomes "D:\Rec\".
            if (!dir.EndsWith(@"\")) dir += @"\";
            StrRecDir = dir;

            //Save recording path to database
            string query = String.Format("UPDATE record_info SET output_dir = '{0}'", EscapeSqlPath(dir));
            DA.UpdateInfoData(query);
            query = String.Format("UPDATE av_recording_info SET recording_path = '{0}'", EscapeSqlPath(dir));
            DA.UpdateInfoData(query);

            //Save recording path to file for backup
            string path = AppDomain.CurrentDomain.BaseDirectory + @"RecordSetting\rp";
            // File.WriteAllText overwrites the file but throws if the RecordSetting folder is
            // missing. The database updates above have already run by then.
            System.IO.File.WriteAllText(path, dir);

            //Reload record dir
            RecordCGI(StrRemoteRecordIp, StrRemoteRecordPort, "Reload.cgi");
        }

        /// <summary>
        /// Registers every ready fixed or removable drive in record_partition. It then rebuilds
        /// DictPartitionOverwrite from that table and deletes rows for drives that are no longer
        /// present. Drives are matched only by their first letter.
        /// </summary>
        public void GetSetPartition()
        {
            string query;
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            List<char> listDrive = new List<char>();
            foreach (DriveInfo d in allDrives)
            {
                if (d.IsReady && (d.DriveType == DriveType.Fixed || d.DriveType == DriveType.Removable))
                {
                    listDrive.Add(d.Name[0]);
                    // d.Name is already a root like "C:\"; another backslash is added inside the
                    // SQL literal. IGNORE leaves existing rows, and their overwrite flags,
                    // untouched.
                    query = String.Format("INSERT {1} IGNORE INTO record_partition (partition, is_overwrite) VALUES ('{0}', 0)", d.Name + @"\", StrSqlOr);
                    DA.AddInfoData(query);
                }
            }

            query = "SELECT * FROM record_partition";
            DataSet ds = DA.GetInfoData(query);
            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                // The dictionary is cleared only when the query returned a table. Keys are
                // partition names exactly as stored.
                DictPartitionOverwrite.Clear();
                foreach (DataRow dr in dt.Rows)
                {
                    string partitionName = dr["partition"].ToString();
                    if (listDrive.Contains(partitionName[0]))
                    {
                        int flag = int.Parse(dr["is_overwrite"].ToString());
                        // Only an is_overwrite value of 1 counts as true; any other number is
                        // false.
                        DictPartitionOverwrite[partitionName] = flag == 1 ? true : false;
                    }
                    else //Remove non active partition from database so it won't be apear when the device removed/unavailable
                    {
                        // The extra backslash matches the form used by the insert above.
                        query = String.Format("DELETE FROM record_partition WHERE partition = '{0}'", partitionName + @"\");
                        DA.UpdateInfoData(query);
                    }
                }
            }
        }

        public void SetPartitionOverwrite(string partitionName, bool isOverwrite)
        {
            int flag = isOverwrite ? 1 : 0;
            // LIKE '%name%' updates every partition whose name contains the given text, not only
            // an exact match.
            string query = String.Format("UPDATE record_partition SET is_overwrite = {1} WHERE partition LIKE '%{0}%'", EscapeSqlText(partitionName), flag);
            DA.UpdateInfoData(query);
        }

        public void GetRemoteRecordIpPort()
        {
            string query = "SELECT ip, port FROM record_remote";
            DataSet ds = DA.GetInfoData(query);
            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    StrRemoteRecordIp = dr["ip"].ToString();
                    StrRemoteRecordPort = dr["port"].ToString();
                }
            }

            // With no record_remote row the previous value is kept; a null value fails
            // IsIpAddressExist and is reset as well.
            if(StrRemoteRecordIp != "127.0.0.1" && !IsIpAddressExist(StrRemoteRecordIp))
            {
                StrRemoteRecordIp = "127.0.0.1";
                query = String.Format("UPDATE record_remote SET ip = '{0}'", StrRemoteRecordIp);
                DA.UpdateInfoData(query);
            }
        }

        /// <summary>
        /// True only if an Ethernet or Wi-Fi interface has an IPv4 unicast address whose text
        /// equals ipAddress exactly. Loopback and other interface types are not checked.
        /// </summary>
        public bool IsIpAddressExist(string ipAddress)
        {
            foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (netInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet || netInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    IPInterfaceProperties ipProps = netInterface.GetIPProperties();
                    foreach (UnicastIPAddressInformation addr in ipProps.UnicastAddresses)
                    {
                        if (addr.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            if (addr.Address.ToString() == ipAddress)
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        static string EscapeSqlText(string value)
        {
            // Doubles each single quote so the text fits inside a quoted SQL literal: O'Neil
            // becomes O''Neil. null is returned as null.
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion
    }
}
