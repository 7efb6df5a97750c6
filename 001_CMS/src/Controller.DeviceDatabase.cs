/*
 * Registers cameras and recorder channels in the device tables, either by inserting new rows or by
 * rewriting rows that already exist, and returns the affected device ids as a <newDeviceIds> XML
 * document. AddDdnsDvrChannel builds a one-device <device> XML string for one channel of an
 * existing parent device and, when asked, hands it to AddNewDevicesToDatabase.
 * UpdateNewDevicesToDatabase reads the same XML shape but updates rows it finds by source IP, port
 * and channel. Before writing, both methods compare the device count with the licensed maximum and
 * answer with a -2 id instead. For recorder channels they query the device's Config.cgi through
 * GetDvrChGroupId and GetDvrPTZ_Id, and most SQL text is assembled through FormatSql.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Xml;

namespace VMS
{
    public partial class Controller
    {
        /// <summary>
        /// Builds the &lt;device&gt; description for channel `channel` of the parent device
        /// `parentId`, then either writes it through AddNewDevicesToDatabase or only parses it,
        /// depending on writeToDB. MAC, OEM model name and multicast flag come from the parent's
        /// rows. Resolutions, paths and multicast addresses are fixed defaults.
        /// </summary>
        public XmlDocument AddDdnsDvrChannel(string modelId, string deviceName, string deviceIp, string devicePort, int channel, int isNVR, int isDVR, string username, string password, string streamType, string liveFormat, bool writeToDB, int isMulticast, int maxDevices, bool resetFr, bool resetBr, bool isCustomModel, bool isLocal, bool isDdns, int parentId, int channels, string strVloss)
        {
            // Each channel gets its own port, offset from the device port. For example, devicePort
            // "8000" and channel 3 give directPort "8003". A non-numeric devicePort makes
            // Convert.ToInt32 throw.
            string directPort = (System.Convert.ToInt32(devicePort) + channel).ToString();

            // Setup multicast info
            string multicastRecordIp = "0", multicastRecordPort = "0", multicastPcIp = "0", multicastPcPort = "0", multicastMobileIp = "0", multicastMobilePort = "0";
            // These client and EZ values are always empty or "0" on this path, so
            // AddNewDevicesToDatabase keeps the ezDeviceId argument it receives rather than an
            // element value.
            String clientIp = "", clientPort = "";
            String ezDeviceId = "0";
            int alarmIn = 0, alarmOut = 0;

            string query2 = string.Format("SELECT device_mac FROM privilege_device_additional WHERE device_id={0}", parentId);
            // Expects a privilege_device_additional row for parentId. With no row, Rows[0] throws
            // and nothing is written.
            string deviceMac = DA.GetInfoData(query2).Tables[0].Rows[0]["device_mac"].ToString();
            query2 = string.Format("SELECT device_info, is_multicast FROM privilege_device WHERE device_id={0}", parentId);
            string modelName = DA.GetInfoData(query2).Tables[0].Rows[0]["device_info"].ToString();
            // The isMulticast argument is replaced by the parent's stored is_multicast, so the
            // value passed by the caller is never used. The same query is run a second time to
            // read it.
            isMulticast = int.Parse(DA.GetInfoData(query2).Tables[0].Rows[0]["is_multicast"].ToString());

            String directModelId = "9";
            string strMpeg4Resolution = "CIF";
            string strMpeg4eventResolution = "4CIF";
            string strNeedMotion = "0";
            string strNeedAlarm = "0";
            string strTriggerInfoPath = "live/mpeg4";
            string strPreAlarmPath = "live/h264";
            string strNormalLivePath = "live/mpeg4";
            string strLiveFormat = liveFormat;

            string[] userIpSplit;
            // For DDNS devices the host name is resolved first so that a numeric last part can be
            // taken from an address. Only the first address returned is used.
            if (!isDdns)
                userIpSplit = deviceIp.Split('.');
            else
            {
                // If the first address is not dotted IPv4, the split yields a single part,
                // TryParse fails, ipLastStr stays 0 and the streaming port becomes 1000.
                string convertedIp = System.Net.Dns.GetHostAddresses(deviceIp)[0].ToString();
                userIpSplit = convertedIp.Split('.');
            }
            int ipLastStr = 0, streamingPort;
            if (userIpSplit.Length > 0)
                int.TryParse(userIpSplit[userIpSplit.Length - 1], out ipLastStr);
            // The streaming port is derived from the last address part. For example, a last part
            // of 42 gives 1042. An unparsable last part leaves 0, which gives 1000.
            streamingPort = 1000 + ipLastStr;

            // Any model name containing AVM459 is shortened to exactly that text, so variants
            // share one OEM name.
            if (modelName.Contains("AVM459"))
                        modelName = "AVM459";

            // Determine if we have exceeded the maximum number of licensed devices from the database
            bool maxDevicesExceeded = false;
            // The result is only reported in the XML here. The write path below runs its own limit
            // check inside AddNewDevicesToDatabase.
            if (GetTotalDeviceCount() >= maxDevices)
            {
                maxDevicesExceeded = true;
            }

            // Only deviceName, username, password and modelName pass through
            // SecurityElement.Escape. Every other value is inserted as-is, and LoadXml or the
            // later parse needs it to be well-formed XML text. The element names must match the
            // ones that AddNewDevicesToDatabase reads.
            String responseString = String.Format(@"<device><deviceName>{0}</deviceName><deviceIp>{1}</deviceIp><devicePort>{2}</devicePort><directPort>{3}</directPort><channel>{4}</channel><deviceMac>{5}</deviceMac><modelId>{6}</modelId><directModelId>{7}</directModelId><username>{8}</username><password>{9}</password><isNVR>{10}</isNVR><isDVR>{11}</isDVR><streamingPort>{12}</streamingPort><streamType>{13}</streamType><strMpeg4Resolution>{14}</strMpeg4Resolution><strMpeg4eventResolution>{15}</strMpeg4eventResolution><strNeedMotion>{16}</strNeedMotion><strNeedAlarm>{17}</strNeedAlarm><strTriggerInfoPath>{18}</strTriggerInfoPath><strNormalLivePath>{19}</strNormalLivePath><strLiveFormat>{20}</strLiveFormat><strPreAlarmPath>{21}</strPreAlarmPath><alarmIn>{22}</alarmIn><alarmOut>{23}</alarmOut><multicastRecordIp>{24}</multicastRecordIp><multicastRecordPort>{25}</multicastRecordPort><multicastPcIp>{26}</multicastPcIp><multicastPcPort>{27}</multicastPcPort><multicastMobileIp>{28}</multicastMobileIp><multicastMobilePort>{29}</multicastMobilePort><oemName>{30}</oemName><isMulticast>{31}</isMulticast><maxDevicesExceeded>{32}</maxDevicesExceeded><clientIp>{33}</clientIp><clientPort>{34}</clientPort><channels>{35}</channels><ezDeviceId>{36}</ezDeviceId><vloss>{37}</vloss></device>", System.Security.SecurityElement.Escape(deviceName), deviceIp, devicePort, directPort, channel, deviceMac, modelId, directModelId, System.Security.SecurityElement.Escape(username), System.Security.SecurityElement.Escape(password), isNVR, isDVR, streamingPort, streamType, strMpeg4Resolution, strMpeg4eventResolution, strNeedMotion, strNeedAlarm, strTriggerInfoPath, strNormalLivePath, strLiveFormat, strPreAlarmPath, alarmIn, alarmOut, multicastRecordIp, multicastRecordPort, multicastPcIp, multicastPcPort, multicastMobileIp, multicastMobilePort, System.Security.SecurityElement.Escape(modelName), isMulticast, maxDevicesExceeded, clientIp, clientPort, channels, ezDeviceId, strVloss);

            XmlDocument deviceInfo = new XmlDocument();
            if (writeToDB)
            {
                // hasParent is passed as false, so the licence check there counts this channel as
                // a new device. isDdns is passed on but is not read by that method.
                deviceInfo = AddNewDevicesToDatabase(responseString, maxDevices, false, isLocal, isDdns, ezDeviceId);
            }
            else
            {
                deviceInfo.LoadXml(responseString);
            }

            return deviceInfo;
        }

        /// <summary>
        /// Rewrites the rows of devices that already exist, using the same &lt;device&gt; XML as
        /// AddNewDevicesToDatabase, and returns their ids. It does not insert into the per-device
        /// tables. Status becomes "Normal" or "VLOSS" from isOnline for every device in the call.
        /// </summary>
        public XmlDocument UpdateNewDevicesToDatabase(String strDeviceInfo, int maxDevices, bool hasParent, bool isLocal, bool isDdns, bool isOnline)
        {
            bool recordInsert = true;

            int newDeviceId;
            String strSql;

            String newDeviceIds = "<newDeviceIds>";
            String deviceName, deviceIp, devicePort, directPort, channel, deviceMac, modelID, modelName, username, password, isNVR, isDVR, streamingPort, streamType,
                strMpeg4Resolution, strMpeg4eventResolution, strNeedMotion, strNeedAlarm, strTriggerInfoPath, strNormalLivePath, strLiveFormat, strPreAlarmPath,
                alarmIn, alarmOut, oemName, isMulticast, channels, clientIp, clientPort,
                multicastRecordIp, multicastRecordPort, multicastPcIp, multicastPcPort, multicastMobileIp, multicastMobilePort, sourceCh;

            // These three values are declared outside the device loop. A device that skips the DVR
            // lookups therefore keeps the values left by the previous device in the same call.
            string dvrChId = "0";
            string isOsdmenu = "0";
            string ptzId = "0";
            string deviceStatus = "Normal";

            XmlDocument deviceInfo = new XmlDocument();
            deviceInfo.LoadXml(strDeviceInfo);

            //for each device
            XmlNodeList deviceIdList = deviceInfo.GetElementsByTagName("device");

            // The current count plus every device in the XML is compared with the licence limit.
            // When a parent is involved, one is subtracted, so with 30 existing, 3 in the XML and
            // hasParent true, 32 is checked against maxDevices.
            int totalDeviceCount = GetTotalDeviceCount() + deviceIdList.Count; // Get the total device count and adding it to the new number of devices being added
            //this device is a parent device
            if (hasParent)
                totalDeviceCount -= 1;

            // When the limit is exceeded nothing is written. The reply carries the id -2 plus the
            // first device's IP and port, so the caller can report which device failed.
            if (totalDeviceCount > maxDevices)
            {
                XmlNode deviceElm = deviceIdList[0];    //only return the first device
                deviceIp = deviceElm["deviceIp"].InnerText;
                devicePort = deviceElm["devicePort"].InnerText;

                newDeviceIds += String.Format("<newDeviceId>-2</newDeviceId><deviceIp>{0}</deviceIp><devicePort>{1}</devicePort>", deviceIp, devicePort);
            }
            else
            {
                for (int i = 0; i < deviceIdList.Count; i++)
                {
                    XmlNode deviceElm = deviceIdList[i];
                    deviceName = deviceElm["deviceName"].InnerText;
                    deviceIp = deviceElm["deviceIp"].InnerText;
                    devicePort = deviceElm["devicePort"].InnerText;
                    directPort = deviceElm["directPort"].InnerText;
                    channel = deviceElm["channel"].InnerText;
                    deviceMac = deviceElm["deviceMac"].InnerText;
                    modelID = deviceElm["modelId"].InnerText;
                    modelName = deviceElm["directModelId"].InnerText;
                    username = deviceElm["username"].InnerText;
                    password = deviceElm["password"].InnerText;

                    isNVR = deviceElm["isNVR"].InnerText;
                    isDVR = deviceElm["isDVR"].InnerText;
                    streamingPort = deviceElm["streamingPort"].InnerText;
                    streamType = deviceElm["streamType"].InnerText;
                    strMpeg4Resolution = deviceElm["strMpeg4Resolution"].InnerText;
                    strMpeg4eventResolution = deviceElm["strMpeg4eventResolution"].InnerText;
                    strNeedMotion = deviceElm["strNeedMotion"].InnerText;
                    strNeedAlarm = deviceElm["strNeedAlarm"].InnerText;
                    strTriggerInfoPath = deviceElm["strTriggerInfoPath"].InnerText;
                    strNormalLivePath = deviceElm["strNormalLivePath"].InnerText;
                    strLiveFormat = deviceElm["strLiveFormat"].InnerText;
                    strPreAlarmPath = deviceElm["strPreAlarmPath"].InnerText;
                    alarmIn = deviceElm["alarmIn"].InnerText;
                    alarmOut = deviceElm["alarmOut"].InnerText;
                    oemName = deviceElm["oemName"].InnerText;
                    isMulticast = deviceElm["isMulticast"].InnerText;
                    channels = deviceElm["channels"].InnerText;
                    clientIp = deviceElm["clientIp"].InnerText;
                    clientPort = deviceElm["clientPort"].InnerText;                    

                    //multicast
                    multicastRecordIp = "0";
                    multicastPcIp = "0";
                    multicastMobileIp = "0";
                    multicastRecordPort = "0";
                    multicastPcPort = "0";
                    multicastMobilePort = "0";

                    // Locates the existing row by source IP, port and "/ch" plus channel. Channel
                    // 2 matches SourceCh "/ch2". If no row matches, Rows[0] throws and the whole
                    // call fails.
                    strSql = FormatSql("SELECT DeviceId FROM avmediaserver WHERE SourceIp = '{0}' AND SourcePort = '{1}' AND SourceCh = '{2}'", deviceIp, devicePort, "/ch" + channel);
                    newDeviceId = int.Parse(DA.GetInfoData(strSql).Tables[0].Rows[0]["DeviceId"].ToString());
                    // Reset for each device. It stays "/ch0" unless the device is an NVR or DVR,
                    // in which case it is rebuilt below.
                    sourceCh = "/ch0";

                    if (isOnline)
                        deviceStatus = "Normal";
                    else
                        deviceStatus = "VLOSS";
                    // Arguments map by index. device_info takes oemName, device_group_id takes
                    // modelID, device_status is 1, device_path and the coordinates are 0,
                    // device_args takes streamType, and status takes deviceStatus.
                    strSql = FormatSql("UPDATE privilege_device SET device_info = '{1}', device_group_id = '{2}', device_status = '{3}', device_x = '{4}', device_y = '{5}', device_path = '{6}', device_args = '{7}', is_multicast = '{8}', device_channels = '{9}', status = '{11}' WHERE device_id = {10};",
                                                            deviceName, oemName, modelID, 1, 0, 0, 0, streamType, isMulticast, channels, newDeviceId, deviceStatus);
                    DA.UpdateInfoData(strSql);

                    // Additional information needed for the web player. Displaying the DVR group id and the is_osdmenu flag
                    try
                    {
                        // The device is queried over the network only for a non-zero channel of a
                        // DVR. Channel 0 is the recorder itself.
                        if (isDVR == "1" && channel != "0")
                        {
                            dvrChId = GetDvrChGroupId(username, password, deviceIp, devicePort, channel);
                            isOsdmenu = CheckDVRFeatures(username, password, deviceIp, devicePort, channel);
                        }
                        // Writes only when a group id or the OSD flag was found. GetDvrChGroupId
                        // returns "0" when nothing matches.
                        if (dvrChId != "0" || isOsdmenu != "0")
                        {
                            strSql = FormatSql("UPDATE privilege_device SET dvrch_group_id = '{0}', is_osdmenu = '{2}' WHERE device_id = {1}",
                                                    dvrChId, newDeviceId, isOsdmenu);
                            DA.UpdateInfoData(strSql);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Lookup or update failures are only logged, and the loop carries on with
                        // the remaining updates for this device.
                        Debug.WriteLine("EXCEPTION IN UpdateNewDevicesToDatabase: " + ex.Message);
                    }

                    try
                    {
                        if (isDVR == "1" && channel != "0")
                        {
                            // Returns "0" when the device answers "false" or has no ID key for the
                            // channel.
                            ptzId = GetDvrPTZ_Id(username, password, deviceIp, devicePort, channel);
                            Debug.WriteLine("rr " + deviceIp + " , ch=" + channel + ", PTZid=" + ptzId);
                        }

                        if (ptzId != "0")
                        {
                            // The PTZ id is parsed with Convert.ToInt32. A non-numeric answer
                            // throws FormatException, which the catch below logs, leaving ptz_id
                            // unchanged.
                            strSql = string.Format("UPDATE privilege_device SET ptz_id = {1} WHERE device_id = {0}", 
                                                    newDeviceId, Convert.ToInt32(ptzId));
                            DA.UpdateInfoData(strSql);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine("EXCEPTION IN AddNewDevicesToDatabase(ptz_id): " + ex.Message);
                    }

                    string highMaxBr, middleMaxBr, remoteMaxBr, highFr, middleFr, remoteFr;

                    // Differentiating setting the frame rate depending on whether the device is local or remote
                    if (isLocal == true)
                    {
                        strSql = FormatSql("SELECT high_maxbr, middle_maxbr, remote_maxbr, high_fr, middle_fr, remote_fr FROM privilege_device_group WHERE device_group_id='{0}'", modelID);
                        DataRow row = DA.GetInfoData(strSql).Tables[0].Rows[0];
                        highMaxBr = row["high_maxbr"].ToString();
                        middleMaxBr = row["middle_maxbr"].ToString();
                        remoteMaxBr = row["remote_maxbr"].ToString();
                        highFr = row["high_fr"].ToString();
                        middleFr = row["middle_fr"].ToString();
                        remoteFr = row["remote_fr"].ToString();
                    }
                    else
                    {
                        strSql = FormatSql("SELECT remote_high_maxbr, remote_middle_maxbr, remote_remote_maxbr, remote_high_fr, remote_middle_fr, remote_remote_fr FROM privilege_device_group WHERE device_group_id='{0}'", modelID);
                        DataRow row = DA.GetInfoData(strSql).Tables[0].Rows[0];
                        highMaxBr = row["remote_high_maxbr"].ToString();
                        middleMaxBr = row["remote_middle_maxbr"].ToString();
                        remoteMaxBr = row["remote_remote_maxbr"].ToString();
                        highFr = row["remote_high_fr"].ToString();
                        middleFr = row["remote_middle_fr"].ToString();
                        remoteFr = row["remote_remote_fr"].ToString();
                    }

                    // Besides the device's own values, the statement writes fixed settings:
                    // live_framerate "1", recording, schedule and event ids "1", CIF/4CIF record
                    // and event resolutions, trigger duration "20" and sensitivity "1".
                    strSql = FormatSql("UPDATE privilege_device_additional SET live_framerate = '{1}', live_resolution = '{2}', live_event_resolution = '{3}', record_resolution = '{4}', event_resolution = '{5}', device_mac = '{6}', recording_id = '{7}', schedule_id = '{8}', event_id = '{9}', trigger_motion = '{10}', trigger_alarm = '{11}', trigger_duration = '{12}', trigger_sensitivity = '{13}', alarm_in = '{14}', alarm_out = '{15}',  middle_fr = '{16}', high_fr = '{17}', middle_maxbr = '{18}', high_maxbr = '{19}', remote_fr = '{20}', remote_maxbr = '{21}' WHERE device_id = {0};", newDeviceId, "1", strMpeg4Resolution, strMpeg4eventResolution, "CIF", "4CIF", deviceMac, "1", "1", "1", strNeedMotion, strNeedAlarm, "20", "1", alarmIn, alarmOut, middleFr, highFr, middleMaxBr, highMaxBr, remoteFr, remoteMaxBr);
                    DA.UpdateInfoData(strSql);

                    int isScheduled = 1;
                    // Recorder entries stream from their channel path. Channel 4 gives SourceCh
                    // and the scaled path "/ch4". Convert.ToInt32 below throws on a non-numeric
                    // channel.
                    if (isNVR == "1" || isDVR == "1")
                    {
                        sourceCh = String.Format("/ch{0}", channel);
                        strNormalLivePath = String.Format("/ch{0}", channel);
                        if (System.Convert.ToInt32(channel) > 0)
                        {
                            strTriggerInfoPath = strNormalLivePath;
                            if (isNVR == "1")
                            {
                                // Only NVR channels have a privilege_device_camera_direct row,
                                // which points at directPort rather than the recorder's main port.
                                strSql = FormatSql("UPDATE privilege_device_camera_direct SET device_group_id = '{1}', live_format = '{2}', SourceIp = '{3}', SourcePort = '{4}', SourceUserId = '{5}', SourceUserPw = '{6}', device_rtsp = '{8}', ClientIp = '{9}', ClientPort = '{10}' WHERE DeviceId = {0}", newDeviceId, modelName, strLiveFormat, deviceIp, directPort, "admin", "admin", deviceName, strTriggerInfoPath, clientIp, clientPort);
                                DA.UpdateInfoData(strSql);
                            }

                            // Per-channel multicast addresses are taken from the XML only for
                            // NVR/DVR channels above 0. Every other device keeps "0" for all six
                            // values.
                            multicastRecordIp = deviceElm["multicastRecordIp"].InnerText;
                            multicastRecordPort = deviceElm["multicastRecordPort"].InnerText;
                            multicastPcIp = deviceElm["multicastPcIp"].InnerText;
                            multicastPcPort = deviceElm["multicastPcPort"].InnerText;
                            multicastMobileIp = deviceElm["multicastMobileIp"].InnerText;
                            multicastMobilePort = deviceElm["multicastMobilePort"].InnerText;
                        }
                    }

                    String streamingType = "TCP";

                    // The avmediaserver row is rewritten with TCP streaming and a fixed streaming
                    // IP, and FlagEnabled takes isScheduled, which is always 1.
                    strSql = FormatSql("UPDATE avmediaserver SET StreamingIp = '{1}', StreamingPort = '{2}', UnicastPort = '{3}', SourceUserId = '{4}', SourceUserPw = '{5}', SourceIp = '{6}', SourcePort = '{7}', SourceCh = '{8}', SourceMRL = '{9}', ScaledSourceCh = '{10}', FlagEnabled = '{11}', TriggerInfoCh = '{12}', multicastIp_record = '{13}', multicastPort_record = '{14}', multicastIp_pc = '{15}', multicastPort_pc = '{16}', multicastIp_mobile = '{17}', multicastPort_mobile = '{18}', StreamingState = '{19}', ScaledStreamingState = 'D1' WHERE DeviceId = {0}", newDeviceId, "239.255.12.42", streamingPort, (60000 + streamingPort).ToString(), username, password, deviceIp, devicePort, sourceCh, strPreAlarmPath, strNormalLivePath, isScheduled, strTriggerInfoPath, multicastRecordIp, multicastRecordPort, multicastPcIp, multicastPcPort, multicastMobileIp, multicastMobilePort, streamingType);
                    DA.UpdateInfoData(strSql);

                    newDeviceIds += String.Format("<newDeviceId>{0}</newDeviceId>", newDeviceId);

                    // && binds tighter than ||, and recordInsert is always true. A record row is
                    // therefore added for a stand-alone camera (channel 0, neither NVR nor DVR) or
                    // for a non-zero channel of an NVR or DVR. It carries the isOnline flag.
                    if ((channel == "0" && isNVR == "0" && isDVR == "0") || (channel != "0" && (isNVR == "1" || isDVR == "1")) && recordInsert)
                    {
                            InsertRecord(newDeviceId, deviceIp, directPort, channel, oemName, isNVR, isDVR, isOnline);
                    }
                }
            }
            // The reply always parses, because only integer ids, or the -2 entry with the first
            // device's IP and port, are appended.
            newDeviceIds += "</newDeviceIds>";

            XmlDocument updatedDeviceInfo = new XmlDocument();
            updatedDeviceInfo.LoadXml(newDeviceIds);

            return updatedDeviceInfo;
        }

        /// <summary>
        /// Inserts every &lt;device&gt; in the XML as a new device across all related tables,
        /// grants existing users access, and returns the new ids. strRTSP, when given, becomes
        /// every device's RTSP source, and streaming switches to UDP. The ezDeviceId argument is
        /// the fallback when a device's element holds "0".
        /// </summary>
        public XmlDocument AddNewDevicesToDatabase(String strDeviceInfo, int maxDevices, bool hasParent, bool isLocal, bool isDdns, string ezDeviceId, string strRTSP = "")
        {
            bool recordInsert = true;

            int newDeviceId;
            String strSql;

            String newDeviceIds = "<newDeviceIds>";
            String deviceName, deviceIp, devicePort, directPort, channel, deviceMac, modelID, modelName, username, password, isNVR, isDVR, streamingPort, streamType,
                strMpeg4Resolution, strMpeg4eventResolution, strNeedMotion, strNeedAlarm, strTriggerInfoPath, strNormalLivePath, strLiveFormat, strPreAlarmPath,
                alarmIn, alarmOut, oemName, isMulticast, channels, clientIp, clientPort,
                multicastRecordIp, multicastRecordPort, multicastPcIp, multicastPcPort, multicastMobileIp, multicastMobilePort, sourceCh;
            // Declared outside the loop, so once one device sets this to "1", later devices in the
            // same call keep it.
            string isAllInOne = "0";

            string dvrChId = "0";
            string isOsdmenu = "0";
            string ptzId = "0";
            // push, sdCard and recEnable are also shared across the loop. A device without those
            // optional elements inherits the previous device's values, or "0" for the first
            // device.
            string deviceStatus = "Unknown";
            string push = "0";
            string sdCard = "0";
            string recEnable = "0";

            XmlDocument deviceInfo = new XmlDocument();
            deviceInfo.LoadXml(strDeviceInfo);

            //for each device
            XmlNodeList deviceIdList = deviceInfo.GetElementsByTagName("device");

            // Adds the number of incoming devices to the current total. With 30 devices, 3
            // incoming and a limit of 32, the sum of 33 exceeds the limit.
            int totalDeviceCount = GetTotalDeviceCount() + deviceIdList.Count; // Get the total device count and adding it to the new number of devices being added

            // When a parent is involved, the licence check is skipped entirely and every device is
            // inserted.
            if (totalDeviceCount > maxDevices && !hasParent)
            {
                XmlNode deviceElm = deviceIdList[0];    //only return the first device
                deviceIp = deviceElm["deviceIp"].InnerText;
                devicePort = deviceElm["devicePort"].InnerText;

                newDeviceIds += String.Format("<newDeviceId>-2</newDeviceId><deviceIp>{0}</deviceIp><devicePort>{1}</devicePort>", deviceIp, devicePort);
            }
            else
            {
                // Collects the dependent INSERTs for one device, so they run together through
                // DA.AddBatchInfoData. The list is cleared at the start of each device.
                List<string> queryList = new List<string>(); //to store insert query and perform all together instead of one by one

                for (int i = 0; i < deviceIdList.Count; i++)
                {
                    XmlNode deviceElm = deviceIdList[i];
                    deviceName = deviceElm["deviceName"].InnerText;
                    deviceIp = deviceElm["deviceIp"].InnerText;
                    devicePort = deviceElm["devicePort"].InnerText;
                    directPort = deviceElm["directPort"].InnerText;
                    channel = deviceElm["channel"].InnerText;
                    deviceMac = deviceElm["deviceMac"].InnerText;
                    modelID = deviceElm["modelId"].InnerText;  //modelID is device_group_id
                    // An empty model id falls back to device group "9", the same value
                    // AddDdnsDvrChannel sends as directModelId.
                    if (modelID == "")
                        modelID = "9";

                    modelName = deviceElm["directModelId"].InnerText; 
                    username = deviceElm["username"].InnerText;
                    password = deviceElm["password"].InnerText;

                    isNVR = deviceElm["isNVR"].InnerText;
                    isDVR = deviceElm["isDVR"].InnerText;
                    streamingPort = deviceElm["streamingPort"].InnerText;
                    streamType = deviceElm["streamType"].InnerText;
                    strMpeg4Resolution = deviceElm["strMpeg4Resolution"].InnerText;
                    strMpeg4eventResolution = deviceElm["strMpeg4eventResolution"].InnerText;
                    strNeedMotion = deviceElm["strNeedMotion"].InnerText;
                    strNeedAlarm = deviceElm["strNeedAlarm"].InnerText;
                    strTriggerInfoPath = deviceElm["strTriggerInfoPath"].InnerText;
                    strNormalLivePath = deviceElm["strNormalLivePath"].InnerText;
                    strLiveFormat = deviceElm["strLiveFormat"].InnerText;
                    strPreAlarmPath = deviceElm["strPreAlarmPath"].InnerText;
                    alarmIn = deviceElm["alarmIn"].InnerText;
                    alarmOut = deviceElm["alarmOut"].InnerText;

                    oemName = deviceElm["oemName"].InnerText;
                    isMulticast = deviceElm["isMulticast"].InnerText;
                    if (isMulticast == "")
                        isMulticast = "0";
                    channels = deviceElm["channels"].InnerText;
                    // With no channel count given, recorders default to 16 channels and other
                    // devices to 1.
                    if (channels == "")
                    {
                        if (isNVR == "1" || isDVR == "1")
                            channels = "16";
                        else
                            channels = "1";
                    }
                    clientIp = deviceElm["clientIp"].InnerText;
                    clientPort = deviceElm["clientPort"].InnerText;

                    //multicast
                    multicastRecordIp = "0";
                    multicastPcIp = "0";
                    multicastMobileIp = "0";
                    multicastRecordPort = "0";
                    multicastPcPort = "0";
                    multicastMobilePort = "0";

                    newDeviceId = 0;
                    sourceCh = "/ch0";

                    // The element is read unconditionally, so <ezDeviceId> and <vloss> must exist
                    // in every device or a NullReferenceException ends the call. A value of "0"
                    // keeps the current ezDeviceId, which is the argument or a previous device's
                    // value.
                    if (deviceElm["ezDeviceId"].InnerText != "0")
                        ezDeviceId = deviceElm["ezDeviceId"].InnerText;
                    deviceStatus = deviceElm["vloss"].InnerText;

                    // The all-in-one flag is only set for multi-channel devices while the
                    // IsAllInOne property is true.
                    if (IsAllInOne && channels != "1") //all in one device must be multi channel;
                        isAllInOne = "1";

                    // These three elements are optional. A missing element leaves the previous
                    // value in place.
                    if (deviceElm["push"] != null)
                        push = deviceElm["push"].InnerText;
                    
                    if (deviceElm["sdCard"] != null)
                        sdCard = deviceElm["sdCard"].InnerText;
                    
                    if (deviceElm["recEnable"] != null)
                        recEnable = deviceElm["recEnable"].InnerText;

                    //device rtsp
                    string rtsp = "0";
                    if (strRTSP != "")
                    {
                        if (!strRTSP.Contains("@"))
                        {
                            strRTSP = string.Format("rtsp://{0}:{1}@{2}", username, password, strRTSP.Replace("rtsp://", ""));
                        }
                        rtsp = strRTSP;
                    }                    

                    //add to privilege_device
                    strSql = FormatSql(@"INSERT INTO privilege_device (device_name, device_info, device_group_id, device_status, device_x, 
                                                device_y, device_path, device_args, is_multicast, device_channels, status, is_allinone, 
                                                support_push, sd_card, record_enabled) 
                                                VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', '{11}', '{12}', '{13}', '{14}');",
                                                deviceName, oemName, modelID, 1, 0, 0, rtsp, streamType, isMulticast, channels, 
                                                deviceStatus, isAllInOne, push, sdCard, recEnable);
                    // The id used afterwards is replaced by the highest device_id in
                    // privilege_device, read right after the insert.
                    newDeviceId = DA.AddInfoData(strSql); //return new device id
                    strSql = "SELECT MAX(device_id) AS lastId FROM privilege_device";
                    newDeviceId = int.Parse(DA.GetInfoData(strSql).Tables[0].Rows[0]["lastId"].ToString());

                    queryList.Clear();

                    // Need extra functionality for device info page
                    try
                    {
                        // These lookups run before the batch. The privilege_device row already
                        // exists at this point, so the UPDATEs can target newDeviceId.
                        if (isDVR == "1" && channel != "0")
                        {
                            dvrChId = GetDvrChGroupId(username, password, deviceIp, devicePort, channel);
                            isOsdmenu = CheckDVRFeatures(username, password, deviceIp, devicePort, channel);
                        }
                        if (dvrChId != "0" || isOsdmenu != "0")
                        {
                            strSql = FormatSql("UPDATE privilege_device SET dvrch_group_id = '{0}', is_osdmenu = '{2}' WHERE device_id = {1}",
                                                    dvrChId, newDeviceId, isOsdmenu);
                            DA.UpdateInfoData(strSql);
                        }

                        // Add EZVIZ connection
                        if (ezDeviceId != "0" && channel == "0")
                        {
                            EZConnect ezConnect = new EZConnect();
                            List<EZDevice> allDevices = ezConnect.GetAllEZDevices(EZUsername, EZPassword);
                            foreach (EZDevice device in allDevices)
                            {
                                if (device.UUID == ezDeviceId)
                                {
                                    int isOnline = 0;
                                    if (device.IsOnline)
                                        isOnline = 1;

                                    strSql = FormatSql(@"INSERT INTO ez_device (device_id, uuid, status, device_name, username, password, url, port, mac_address, 
                                                            webserver_id, audio_channel, quality, resolution, device_type, global_address, buddy_can_connect, 
                                                            buddy_count, connect_time_each, buddy_can_connect_single, login_account_group, is_online, root_username, 
                                                            root_password) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', '{11}', '{12}', '{13}', '{14}', '{15}', 
                                                            '{16}', '{17}', '{18}', '{19}', '{20}', '{21}', '{22}');",
                                                                newDeviceId, device.UUID, device.Status, device.DeviceName, device.Username, device.Password, 
                                                                device.URL, device.Port, device.MACAddress, device.WebServerID, device.AudioChannel, 
                                                                device.Quality, device.Resolution, device.DeviceType, device.GlobalAddress, device.BuddyCanConnect,
                                                                device.BuddyCount, device.ConnectTimeEach, device.BuddyCanConnectSingle, device.LoginAccountGroup, 
                                                                isOnline, device.RootUsername, device.RootPassword);
                                    DA.AddInfoData(strSql);
                                    break;
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // A failure in the group lookup or the EZVIZ copy is only logged. The
                        // device keeps its privilege_device row, and the remaining inserts still
                        // run.
                        Debug.WriteLine("EXCEPTION IN AddNewDevicesToDatabase: " + ex.Message);
                    }

                    try
                    {
                        if (isDVR == "1" && channel != "0")
                        {
                            ptzId = GetDvrPTZ_Id(username, password, deviceIp, devicePort, channel);
                            Debug.WriteLine("rr " + deviceIp + " , ch=" + channel + ", PTZid=" + ptzId);
                        }

                        if (ptzId != "0")
                        {
                            // Written with string.Format rather than FormatSql, because both
                            // values are integers. A non-numeric PTZ answer throws in
                            // Convert.ToInt32 and is logged by the catch below.
                            strSql = string.Format("UPDATE privilege_device SET ptz_id = {1} WHERE device_id = {0}",
                                                    newDeviceId, Convert.ToInt32(ptzId));
                            DA.UpdateInfoData(strSql);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine("EXCEPTION IN AddNewDevicesToDatabase(ptz_id): " + ex.Message);
                    }

                    string highMaxBr, middleMaxBr, remoteMaxBr, highFr, middleFr, remoteFr;

                    // Picks the local or remote_ bitrate and frame-rate columns of the device's
                    // group. The group row must exist, or Rows[0] throws after privilege_device
                    // has already been inserted.
                    if (isLocal == true)
                    {
                        strSql = FormatSql("SELECT high_maxbr, middle_maxbr, remote_maxbr, high_fr, middle_fr, remote_fr FROM privilege_device_group WHERE device_group_id='{0}'", modelID);
                        DataRow row = DA.GetInfoData(strSql).Tables[0].Rows[0];
                        highMaxBr = row["high_maxbr"].ToString();
                        middleMaxBr = row["middle_maxbr"].ToString();
                        remoteMaxBr = row["remote_maxbr"].ToString();
                        highFr = row["high_fr"].ToString();
                        middleFr = row["middle_fr"].ToString();
                        remoteFr = row["remote_fr"].ToString();
                    }
                    else 
                    {
                        strSql = FormatSql("SELECT remote_high_maxbr, remote_middle_maxbr, remote_remote_maxbr, remote_high_fr, remote_middle_fr, remote_remote_fr FROM privilege_device_group WHERE device_group_id='{0}'", modelID);
                        DataRow row = DA.GetInfoData(strSql).Tables[0].Rows[0];
                        highMaxBr = row["remote_high_maxbr"].ToString();
                        middleMaxBr = row["remote_middle_maxbr"].ToString();
                        remoteMaxBr = row["remote_remote_maxbr"].ToString();
                        highFr = row["remote_high_fr"].ToString();
                        middleFr = row["remote_middle_fr"].ToString();
                        remoteFr = row["remote_remote_fr"].ToString();
                    }

                    // Queued, not yet executed. Unlike the update path, this statement also stores
                    // live_format.
                    strSql = FormatSql(@"INSERT INTO privilege_device_additional (device_id, live_framerate, live_format, live_resolution, live_event_resolution, record_resolution, event_resolution, device_mac, recording_id, schedule_id, event_id, trigger_motion, trigger_alarm, trigger_duration, trigger_sensitivity, alarm_in, alarm_out,  middle_fr, high_fr, middle_maxbr, high_maxbr, remote_fr, remote_maxbr) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', '{11}', '{12}', '{13}', '{14}', '{15}', '{16}', '{17}', '{18}', '{19}', '{20}', '{21}', '{22}');", newDeviceId, "1", strLiveFormat, strMpeg4Resolution, strMpeg4eventResolution, "CIF", "4CIF", deviceMac, "1", "1", "1", strNeedMotion, strNeedAlarm, "20", "1", alarmIn, alarmOut, middleFr, highFr, middleMaxBr, highMaxBr, remoteFr, remoteMaxBr);      
                    queryList.Add(strSql);

                    int isScheduled = 1;
                    // NVR and DVR entries stream from their channel path, so channel 5 gives
                    // "/ch5". Stand-alone devices keep "/ch0" and the paths sent in the XML.
                    if (isNVR == "1" || isDVR == "1")
                    {
                        sourceCh = String.Format("/ch{0}", channel);
                        strNormalLivePath = String.Format("/ch{0}", channel);
                        if (System.Convert.ToInt32(channel) > 0)
                        {
                            strTriggerInfoPath = strNormalLivePath;
                            if (isNVR == "1")
                            {
                                // Only NVR channels above 0 get a privilege_device_camera_direct
                                // row. It stores the channel's direct port and the device's own
                                // credentials.
                                strSql = FormatSql("INSERT INTO privilege_device_camera_direct (DeviceId, device_group_id, live_format, SourceIp, SourcePort, SourceUserId, SourceUserPw, device_name, device_rtsp, ClientIp, ClientPort) VALUES ('{0}','{1}','{2}','{3}','{4}','{5}', '{6}', '{7}', '{8}', '{9}', '{10}')", newDeviceId, modelName, strLiveFormat, deviceIp, directPort, username, password, deviceName, strTriggerInfoPath, clientIp, clientPort);
                                queryList.Add(strSql);
                            }

                            // These six elements must be present for NVR/DVR channels above 0.
                            // Every other device stores "0" for all multicast addresses and ports.
                            multicastRecordIp = deviceElm["multicastRecordIp"].InnerText;
                            multicastRecordPort = deviceElm["multicastRecordPort"].InnerText;
                            multicastPcIp = deviceElm["multicastPcIp"].InnerText;
                            multicastPcPort = deviceElm["multicastPcPort"].InnerText;
                            multicastMobileIp = deviceElm["multicastMobileIp"].InnerText;
                            multicastMobilePort = deviceElm["multicastMobilePort"].InnerText;
                        }                            
                    }

                    String streamingType = "TCP";
                    // A supplied RTSP URL switches the stored streaming type from TCP to UDP.
                    if (strRTSP != "")
                        streamingType = "UDP";                    

                    strSql = FormatSql("INSERT INTO avmediaserver (DeviceId, StreamingIp, StreamingPort, UnicastPort, SourceUserId, SourceUserPw, SourceIp, SourcePort, SourceCh, SourceMRL, ScaledSourceCh, FlagEnabled, TriggerInfoCh, multicastIp_record, multicastPort_record, multicastIp_pc, multicastPort_pc, multicastIp_mobile, multicastPort_mobile, StreamingState, ScaledStreamingState) VALUES ('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}','{11}','{12}','{13}','{14}','{15}','{16}','{17}','{18}','{19}','D1')", newDeviceId, "239.255.12.42", streamingPort, (60000 + streamingPort).ToString(), username, password, deviceIp, devicePort, sourceCh, strPreAlarmPath, strNormalLivePath, isScheduled, strTriggerInfoPath, multicastRecordIp, multicastRecordPort, multicastPcIp, multicastPcPort, multicastMobileIp, multicastMobilePort, streamingType);
                    queryList.Add(strSql);

                    // Each device is entered as its own grouper and member with priority 1.
                    strSql = string.Format("INSERT INTO privilege_device_relationship (device_id_grouper, device_id_member, priority) VALUES('{0}', '{1}', '{2}')", newDeviceId, newDeviceId, "1");               
                    queryList.Add(strSql);

                    newDeviceIds += String.Format("<newDeviceId>{0}</newDeviceId>", newDeviceId);

                    // add permission to users
                    strSql = "SELECT user_controller_id, camera_permissions FROM privilege_controller_user AS A LEFT JOIN privilege_group AS B ON A.user_group_id=B.group_id";
                    DataTable userTable = DA.GetInfoData(strSql).Tables[0];
                    if (userTable.Rows.Count > 0)
                    {
                        for (int j = 0; j < userTable.Rows.Count; j++)
                        {
                            DataRow userRow = userTable.Rows[j];
                            string cameraPermissions = userRow["camera_permissions"].ToString();
                            // The first four characters of camera_permissions map in order to
                            // live, playback, backup and record. For example, "1101" grants live,
                            // playback and record but not backup. A string shorter than four
                            // characters makes the indexing throw.
                            char live = cameraPermissions[0];
                            char playback = cameraPermissions[1];
                            char backup = cameraPermissions[2];
                            char record = cameraPermissions[3];

                            strSql = FormatSql(@"INSERT INTO privilege_user_device_permission (userId, deviceId, live, playback, 
                                                        backup, record) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}')", userRow["user_controller_id"].ToString(),
                                                        newDeviceId, live, playback, backup, record);
                            queryList.Add(strSql);                         
                        }
                    }
                    // Runs every queued statement for this device: additional, camera_direct,
                    // avmediaserver, relationship and permissions. The privilege_device insert and
                    // the DVR and PTZ updates have already run separately before this point.
                    DA.AddBatchInfoData(queryList);

                    // Given operator precedence, a record row is added for a stand-alone camera,
                    // for a non-zero NVR/DVR channel, or for a DVR's main device (channel 0).
                    if ((channel == "0" && isNVR == "0" && isDVR == "0") || (channel != "0" && (isNVR == "1" || isDVR == "1")) && recordInsert || (channel == "0" && isDVR == "1"))
                    {
                        // && binds first. The flag is true for a stand-alone camera whatever its
                        // status, true for an NVR/DVR channel only when status is "Normal", and
                        // false for a DVR main device.
                        bool recordOnline = (channel == "0" && isNVR == "0" && isDVR == "0") || (channel != "0" && (isNVR == "1" || isDVR == "1")) && deviceStatus == "Normal";
                        InsertRecord(newDeviceId, deviceIp, directPort, channel, oemName, isNVR, isDVR, recordOnline);
                    }
                }
            }
            // The closing tag completes the reply. It holds one <newDeviceId> per inserted device,
            // or the single -2 entry when the limit blocked the insert.
            newDeviceIds += "</newDeviceIds>";

            XmlDocument updatedDeviceInfo = new XmlDocument();
            updatedDeviceInfo.LoadXml(newDeviceIds);

            return updatedDeviceInfo;
        }      

        /// <summary>
        /// Finds a PTZ- or zoom-capable device group for one DVR channel from the type name that
        /// the DVR reports. It returns that group's id, or "0" when the DVR answers "false",
        /// reports no type, or no group matches.
        /// </summary>
        private string GetDvrChGroupId(string username, string password, string deviceIp, string devicePort, string channel)
        {
            string result = "CAMERA";
            // The reply is split into lines of key=value. A first line of "false" marks a failed
            // request.
            string[] response = GetResultFromConfigCGILongTimeout(deviceIp, devicePort, username, password, "cgi-bin/user/Config.cgi", "get_dvr_device", "").Split(new char[] { '\n' });
            if (response[0] != "false")
            {
                for (int i = 0; i < response.Length; i++)
                {
                    // Matches the key for this channel exactly. Channel 3 looks for
                    // "DVR.Device.CH3.DeviceType". The text after the first '=' becomes the type
                    // name.
                    if (response[i].Split(new char[] { '=' })[0] == string.Format("DVR.Device.CH{0}.DeviceType", channel))
                    {
                        result = response[i].Split(new char[] { '=' })[1];
                        break;
                    }
                }

                //We don't need the whole name i.e. AVT Series Zoom Focus, PTZ-2200D(Standard) is all use SONY_I_PTZ sony i function
                if (result != "CAMERA")
                {
                    string result2 = result;
                    // Names containing "AVT Series" or "PTZ" keep their full text. Other names are
                    // cut at '(' and then passed through CleanLetters. For example, "ABC100(Std)"
                    // is cut to "ABC100" before cleaning.
                    if (!result.Contains("AVT Series") && !result.Contains("PTZ"))
                    {
                        int parenIndex = result.IndexOf('(');
                        if (parenIndex >= 0)
                            result = result.Substring(0, parenIndex);
                        result = CleanLetters(result);
                    }

                    // Names of two characters or fewer are not searched, because a very short LIKE
                    // pattern would match almost any group name. The first PTZ- or zoom-flagged
                    // group whose name contains the name wins.
                    if (result != "" && result.Length > 2)
                    {
                        string sql = FormatSql(@"SELECT device_group_id FROM privilege_device_group WHERE 
                                                device_group_name LIKE '%{0}%' AND (is_PTZ = 1 OR is_Zoom = 1)", result);
                        DataSet ds = DA.GetInfoData(sql);
                        if (ds.Tables.Count > 0)
                        {
                            DataTable dt = ds.Tables[0];
                            if (dt.Rows.Count > 0)
                            {
                                DataRow row = dt.Rows[0];
                                return (row["device_group_id"].ToString());
                            }
                        }
                    }

                    // Fallback when the name search found nothing. The untrimmed name selects the
                    // generic "AVT Series" group or, failing that, the "PTZ_DEVICE" group.
                    if (result2.Contains("AVT"))
                    {
                        string sql = "SELECT device_group_id FROM privilege_device_group WHERE device_group_name LIKE '%AVT Series%' AND " +
                                                "(is_PTZ = 1 OR is_Zoom = 1)";
                        DataSet ds = DA.GetInfoData(sql);
                        if (ds.Tables.Count > 0)
                        {
                            DataTable dt = ds.Tables[0];
                            if (dt.Rows.Count > 0)
                            {
                                DataRow row = dt.Rows[0];
                                return (row["device_group_id"].ToString());
                            }
                        }
                    }
                    else if (result2.Contains("PTZ")) //for CAM ACTi PTZ
                    {
                        string sql = "SELECT device_group_id FROM privilege_device_group WHERE device_group_name LIKE '%PTZ_DEVICE%' AND (is_PTZ = 1 OR is_Zoom = 1)";
                        DataSet ds = DA.GetInfoData(sql);
                        if (ds.Tables.Count > 0)
                        {
                            DataTable dt = ds.Tables[0];
                            if (dt.Rows.Count > 0)    
                            {
                                DataRow row = dt.Rows[0];
                                return (row["device_group_id"].ToString());
                            }
                        }
                    }
                }
            }

            // Also reached when the DVR answered but no group matched.
            return "0";
        }


        /// <summary>
        /// Reads the PTZ id reported for one DVR channel, using the same key=value reply format as
        /// GetDvrChGroupId.
        /// </summary>
        private string GetDvrPTZ_Id(string username, string password, string deviceIp, string devicePort, string channel)
        {
            string result = "0";
            // Only the keys of this channel are requested, for example category=DVR.Device.CH2.*.
            // The result stays "0" on a "false" reply or when no ID key is present.
            string[] response = GetResultFromConfigCGILongTimeout(deviceIp, devicePort, username, password, "cgi-bin/user/Config.cgi", "get", "category=DVR.Device.CH" + channel + ".*").Split(new char[] { '\n' });
            if (response[0] != "false")
            {
                for (int i = 0; i < response.Length; i++)
                {
                    if (response[i].Split(new char[] { '=' })[0] == string.Format("DVR.Device.CH{0}.ID", channel))
                    {
                        result = response[i].Split(new char[] { '=' })[1];
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the model text with every match of the DigitsOnly pattern removed.
        /// GetDvrChGroupId searches groups with the result.
        /// </summary>
        public static string CleanLetters(string model)
        {
            return DigitsOnly.Replace(model, "");
        }

        /// <summary>
        /// Doubles every single quote in string and char arguments before formatting, so "it's"
        /// becomes "it''s" inside a quoted SQL literal. Other types, including null, are formatted
        /// unchanged, and String.Format renders a null as empty text.
        /// </summary>
        private static string FormatSql(string format, params object[] args)
        {
            object[] escaped = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] is string || args[i] is char)
                    escaped[i] = args[i].ToString().Replace("'", "''");
                else
                    escaped[i] = args[i];
            }
            return String.Format(format, escaped);
        }
    }
}
