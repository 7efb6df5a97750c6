/*
 * Builds an XML description of a camera or recorder channel and either returns it or passes it on
 * to be stored in the database. When the device is online it is asked over its CGI endpoints for
 * capability data, MAC address, OEM name and multicast support. Model settings are read from the
 * privilege_device_group table, and a streaming port is derived from the last octet of the device
 * address. All results are gathered in local variables and combined in one XML string at the end.
 * Later steps depend on values set by earlier ones, so the order of the steps matters.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml;


namespace VMS
{
    public partial class Controller
    {
        #region UpdateNewChannel
        /// <summary>
        /// Returns an XmlDocument with a single device element, or the result of
        /// UpdateNewDevicesToDatabase when writeToDB is true. The string arguments are inserted
        /// into CGI requests, SQL text and XML. isMulticast may be -1, which means the value is
        /// found from the device's Login.cgi reply for non-custom models.
        /// </summary>
        public XmlDocument UpdateNewChannel(string modelId, string deviceName, string deviceIp, string devicePort, int channel, int isNVR, int isDVR, string username, string password, string streamType, bool writeToDB, int isMulticast, int maxDevices, bool resetFr, bool resetBr, bool isCustomModel, bool isLocal, bool isDdns, int channels, bool isOnline)
        {
            // etFlag copies isOnline and decides which steps contact the device. When it is false,
            // most probes are skipped and the defaults below reach the XML unchanged.
            bool etFlag;
            if (isOnline == true)
                etFlag = true;
            else
                etFlag = false;
            bool dvrFlag = false;
            string multicastSuffix = "";

            // A modelId such as "12+00AABB" becomes modelId "12" and suffix "00AABB". The suffix
            // later replaces the MAC in the XML. Only the first two '+' parts are used, and "12+"
            // leaves an empty suffix, which changes nothing.
            if (modelId.Contains('+'))
            {
                String[] tmpArray = modelId.Split('+');
                modelId = tmpArray[0];
                multicastSuffix = tmpArray[1];
            }
            // The direct port is the device port plus the channel number, so port "80" with
            // channel 3 gives "83", and channel 0 gives the device port itself. Convert.ToInt32
            // throws if devicePort is not an integer.
            string directPort = (Convert.ToInt32(devicePort) + channel).ToString();
            string strResultMessage = "";
            int streamPort;
            string multicastLive = "";
            string multicastLiveAddress = "";
            // These multicast values default to "0", or to an empty string for the live values,
            // and are written to the XML as they are unless something sets them.
            string multicastMobileAddress = "0";
            string resolutionResult;
            string multicastPcAddress = "0";
            string multicastRecordAddress = "0";
            string multicastMobilePort = "0";
            string multicastPcPort = "0";
            string multicastRecordPort = "0";
            string strResultF = "";
            string strResolution = "";
            string strMpeg4Result = "";
            string strHighBitrate, strMiddleFrameRate, strRemoteFrameRate;
            // Filled from the "ID" line of Capability.cgi for NVR channels. It is the
            // device_group_name used in the model lookup for non-custom channels, and stays empty
            // when that probe is not made.
            string capabilityId = "";
            // strResultMessage first holds the category prefix "NVR" or "DVR". Later it is reused
            // to hold the SQL query text.
            if (isNVR == 1)
                strResultMessage = "NVR";
            else if (isDVR == 1)
                strResultMessage = "DVR";

            if (channel > 0 && dvrFlag == true)
            {
                string[] strArrPortF = { "false" };

                // get port information from device
                if (etFlag == true)
                {
                    streamPort = 0;
                    strArrPortF = GetResultFromConfigCGI(deviceIp, devicePort, username, password, "/cgi-bin/user/Config.cgi", "get", String.Format("category={0}.Record.CH{1}.*,{0}.Camera.CH{1}.*", strResultMessage, channel), 2000).Split('\n');
                    while ((strArrPortF[0] != "0") && streamPort < 2)
                    {
                        strArrPortF = GetResultFromConfigCGI(deviceIp, devicePort, username, password, "/cgi-bin/user/Config.cgi", "get", String.Format("category={0}.Record.CH{1}.*,{0}.Camera.CH{1}.*", strResultMessage, channel), 2000).Split('\n');
                        streamPort++;
                    }
                }


                string query;
                if (isLocal)
                {
                    // get framerate and bitrate information from database
                    query = "SELECT high_maxbr, middle_maxbr, remote_maxbr, high_fr, middle_fr, remote_fr FROM privilege_device_group WHERE device_group_id=" + modelId;
                    DataRow row = DA.GetInfoData(query).Tables[0].Rows[0];
                    strHighBitrate = row["high_maxbr"].ToString();
                    strMpeg4Result = row["middle_maxbr"].ToString();
                    resolutionResult = row["remote_maxbr"].ToString();
                    strResultF = row["high_fr"].ToString();
                    strMiddleFrameRate = row["middle_fr"].ToString();
                    strRemoteFrameRate = row["remote_fr"].ToString();
                }
                else
                {
                    // get framerate and bitrate information from database
                    query = "SELECT remote_high_maxbr, remote_middle_maxbr, remote_remote_maxbr, remote_high_fr, remote_middle_fr, remote_remote_fr FROM privilege_device_group WHERE device_group_id=" + modelId;
                    DataRow row = DA.GetInfoData(query).Tables[0].Rows[0];
                    strHighBitrate = row["remote_high_maxbr"].ToString();
                    strMpeg4Result = row["remote_middle_maxbr"].ToString();
                    resolutionResult = row["remote_remote_maxbr"].ToString();
                    strResultF = row["remote_high_fr"].ToString();
                    strMiddleFrameRate = row["remote_middle_fr"].ToString();
                    strRemoteFrameRate = row["remote_remote_fr"].ToString();
                }
                if (strArrPortF[0] != "false")
                {
                    for (int count11 = 0; count11 < strArrPortF.Length; count11++)
                    {
                        if (strArrPortF[count11].Split('=')[0] == String.Format("{0}.Camera.CH{1}.Multicast.Profile1.Address", strResultMessage, channel))
                        {
                            multicastRecordAddress = strArrPortF[count11].Split('=')[1];
                        }
                        else if (strArrPortF[count11].Split('=')[0] == String.Format("{0}.Camera.CH{1}.Multicast.Profile1.Port", strResultMessage, channel))
                        {
                            multicastRecordPort = strArrPortF[count11].Split('=')[1];
                        }
                        else if (strArrPortF[count11].Split('=')[0] == String.Format("{0}.Camera.CH{1}.Multicast.Profile2.Address", strResultMessage, channel))
                        {
                            multicastPcAddress = strArrPortF[count11].Split('=')[1];
                        }
                        else if (strArrPortF[count11].Split('=')[0] == String.Format("{0}.Camera.CH{1}.Multicast.Profile2.Port", strResultMessage, channel))
                        {
                            multicastPcPort = strArrPortF[count11].Split('=')[1];
                        }
                        else if (strArrPortF[count11].Split('=')[0] == String.Format("{0}.Camera.CH{1}.Multicast.Profile3.Address", strResultMessage, channel))
                        {
                            multicastMobileAddress = strArrPortF[count11].Split('=')[1];
                        }
                        else if (strArrPortF[count11].Split('=')[0] == String.Format("{0}.Camera.CH{1}.Multicast.Profile3.Port", strResultMessage, channel))
                        {
                            multicastMobilePort = strArrPortF[count11].Split('=')[1];
                        }
                        else if (strArrPortF[count11].Split('=')[0] == String.Format("{0}.Camera.CH{1}.Address", strResultMessage, channel))
                        {
                            multicastLiveAddress = strArrPortF[count11].Split('=')[1];
                        }
                        else if (strArrPortF[count11].Split('=')[0] == String.Format("{0}.Camera.CH{1}.Port", strResultMessage, channel))
                        {
                            multicastLive = strArrPortF[count11].Split('=')[1];
                        }
                        else if (strArrPortF[count11].Split('=')[0] == String.Format("{0}.Camera.CH{1}.LiveIPS", strResultMessage, channel))
                        {
                            if (strArrPortF[count11].Split('=')[1] != strMiddleFrameRate & resetFr)
                            {
                                strResolution += String.Format("{0}.Camera.CH{1}.LiveIPS={2}&", strResultMessage, channel, strMiddleFrameRate);
                            }
                        }
                        else if (strArrPortF[count11].Split('=')[0] == String.Format("{0}.Record.CH{1}.ManualRecordIPS", strResultMessage, channel))
                        {
                            if (strArrPortF[count11].Split('=')[1] != strResultF & resetFr)
                            {
                                strResolution += String.Format("{0}.Record.CH{1}.ManualRecordIPS={2}&", strResultMessage, channel, strResultF);
                            }
                        }
                        else if (strArrPortF[count11].Split('=')[0] == String.Format("{0}.Camera.CH{1}.LiveBitrate", strResultMessage, channel))
                        {
                            if (strArrPortF[count11].Split('=')[1] != strMpeg4Result & resetBr)
                            {
                                strResolution += String.Format("{0}.Camera.CH{1}.LiveBitrate={2}&", strResultMessage, channel, strMpeg4Result);
                            }
                        }
                        else if (strArrPortF[count11].Split('=')[0] == String.Format("{0}.Camera.CH{1}.Bitrate", strResultMessage, channel))
                        {
                            if (strArrPortF[count11].Split('=')[1] != strHighBitrate & resetBr)
                            {
                                strResolution += String.Format("{0}.Camera.CH{1}.Bitrate={2}&", strResultMessage, channel, strHighBitrate);
                            }
                        }
                    }

                    strResultF = GetResultFromConfigCGILongTimeout(deviceIp, devicePort, username, password, "/cgi-bin/user/Config.cgi", "set", strResolution);
                    string[] setResult = strResultF.Split('\n');
                }
                if (etFlag == true)
                {
                    strResultMessage = String.Format("operate=redirect&nvr_channel={0}&video_source=mobile", channel);
                    string[] strArrStreamID = GetResultFromConfigCGILongTimeout(deviceIp, devicePort, username, password, "/cgi-bin/user/Stream.cgi", "get", strResultMessage).Split('\n');
                    if (strArrStreamID[0] == "0")
                    {

                        string strProfileID = "0";
                        for (int count12 = 0; count12 < strArrStreamID.Length; count12++)
                        {
                            if (strArrStreamID[count12].Split('=')[0] == "Stream.Profile.Id")
                            {
                                strProfileID = strArrStreamID[count12].Split('=')[1];
                            }
                        }
                        // override framerate and bitrate for each camera stream
                        strResultMessage = "";
                        if (resetFr | resetBr)
                        {
                            if (resetFr)
                                strResultMessage += String.Format("Media.Profiles.Profile{0}.VideoEncoderConfiguration.RateControl.FrameRateLimit={1}&", strProfileID, strRemoteFrameRate);
                            if (resetBr)
                                strResultMessage += String.Format("Media.Profiles.Profile{0}.VideoEncoderConfiguration.RateControl.BitrateLimit={1}&", strProfileID, resolutionResult);
                            strResultMessage += String.Format("operate=redirect&nvr_channel={0}&video_source=mobile", channel);
                            resolutionResult = GetResultFromConfigCGILongTimeout(deviceIp, devicePort, username, password, "/cgi-bin/user/Config.cgi", "set", strResultMessage);
                            string[] strArrFinalFirst2 = resolutionResult.Split('\n');
                        }
                    }
                }
            }

            // The Input and Output counts go to alarmIn and alarmOut in the XML and stay 0 unless
            // read from IO.cgi.
            int mic = 0;
            int spk = 0;

            // NVR channels get the channel number added to their name ("Lobby" on channel 2
            // becomes "Lobby_2"). Their capabilities are read through the direct port, not the NVR
            // port.
            if (isNVR == 1 && channel > 0)
            {
                deviceName += "_" + channel;

                string[] tmpArray = { "false" };
                if (etFlag == true)
                {

                    // Makes one request plus up to two retries while the reply's first line is not
                    // "0". streamPort serves only as the retry counter here and is set again
                    // before it reaches the XML.
                    streamPort = 0;
                    tmpArray = GetResultFromConfigCGI(deviceIp, directPort, username, password, "/cgi-bin/nobody/Capability.cgi", "get", "", 2000).Split('\n');
                    while ((tmpArray[0] != "0") && streamPort < 2)
                    {
                        tmpArray = GetResultFromConfigCGI(deviceIp, directPort, username, password, "/cgi-bin/nobody/Capability.cgi", "get", "", 2000).Split('\n');
                        streamPort++;
                    }

                }
                // When offline, tmpArray stays {"false"} and parsing is skipped, so capabilityId
                // stays empty and streamType keeps the caller's value.
                if (tmpArray[0] != "false")
                {
                    // Each reply line is read as key=value. Split('=')[1] keeps only the text up
                    // to a second '=', if there is one.
                    for (int count1 = 0; count1 < tmpArray.Length; count1++)
                    {
                        if (tmpArray[count1].Split('=')[0] == "ID")
                        {
                            capabilityId = tmpArray[count1].Split('=')[1];
                        }
                        if (tmpArray[count1].Split('=')[0] == "Capability.Function")
                        {
                            // The reported function list is reduced to one keyword.
                            // "ResolutionIndependent" is checked first, so it wins if both
                            // keywords appear. Otherwise the raw text is kept.
                            streamType = tmpArray[count1].Split('=')[1];
                            if (streamType.Contains("ResolutionIndependent"))
                                streamType = "ResolutionIndependent";
                            else if (streamType.Contains("Profile"))
                                streamType = "Profile";
                        }
                    }
                }
                if (etFlag == true & dvrFlag == true)
                {
                    streamPort = 0;
                    string[] ioStatus = GetResultFromConfigCGI(deviceIp, directPort, username, password, "/cgi-bin/user/IO.cgi", "query", "command=status", 2000).Split('\n');
                    if (ioStatus[0] != "false")
                    {
                        for (int count13 = 0; count13 < ioStatus.Length; count13++)
                        {
                            if (ioStatus[count13].Split('=')[0] == "Input")
                            {
                                mic = Convert.ToInt32(ioStatus[count13].Split('=')[1]);
                            }
                            if (ioStatus[count13].Split('=')[0] == "Output")
                            {
                                spk = Convert.ToInt32(ioStatus[count13].Split('=')[1]);
                            }
                        }
                    }
                }

            }

            string deviceOemName = "";
            string deviceMac = "";
            string isoModel = "";
            // Custom models skip device probing entirely and get their OEM name from the database
            // instead. For others, the probe runs when online, and also for channel 0 even when
            // offline.
            if (isCustomModel == false)
            {
                if (channel == 0 | etFlag == true)
                {
                    streamPort = 0;
                    string[] tmpArrayF;
                    // get MAC address of device
                    if (isDVR == 1)
                    {
                        // DDNS devices use the GetResultFromConfigCGIET variant with up to two
                        // retries until the first line is "0". Non-DDNS devices get a single
                        // GetResultFromConfigCGI call with 2000 passed as its last argument.
                        if (isDdns == true)
                        {
                            tmpArrayF = GetResultFromConfigCGIET(deviceIp, devicePort, username, password, "/cgi-bin/guest/Login.cgi", "", "").Split('\n');
                            while ((tmpArrayF[0] != "0") && streamPort < 2)
                            {
                                tmpArrayF = GetResultFromConfigCGIET(deviceIp, devicePort, username, password, "/cgi-bin/guest/Login.cgi", "", "").Split('\n');
                                streamPort++;
                            }
                        }
                        else
                            tmpArrayF = GetResultFromConfigCGI(deviceIp, devicePort, username, password, "/cgi-bin/guest/Login.cgi", "", "", 2000).Split('\n');
                    }
                    else
                    {
                        if (isDdns == true)
                        {
                            tmpArrayF = GetResultFromConfigCGIET(deviceIp, directPort, "admin", "admin", "/cgi-bin/guest/Login.cgi", "", "").Split('\n');
                            while ((tmpArrayF[0] != "0") && streamPort < 2)
                            {
                                tmpArrayF = GetResultFromConfigCGIET(deviceIp, directPort, "admin", "admin", "/cgi-bin/guest/Login.cgi", "", "").Split('\n');
                                streamPort++;
                            }
                        }
                        else
                            tmpArrayF = GetResultFromConfigCGI(deviceIp, directPort, "admin", "admin", "/cgi-bin/guest/Login.cgi", "", "", 2000).Split('\n');
                    }
                    // If a later line repeats a key, its value overwrites the earlier one. Keys
                    // that never appear leave deviceMac, isoModel and deviceOemName empty.
                    if (tmpArrayF[0] != "false")
                    {
                        string isMc = "";
                        for (int count14 = 0; count14 < tmpArrayF.Length; count14++)
                        {
                            if (tmpArrayF[count14].Split('=')[0] == "MAC-Address")
                            {
                                deviceMac = tmpArrayF[count14].Split('=')[1];
                            }
                            if (tmpArrayF[count14].Split('=')[0] == "Product-ID-Minor")
                            {
                                isoModel = tmpArrayF[count14].Split('=')[1];
                            }
                            if (tmpArrayF[count14].Split('=')[0] == "OEM-Name")
                            {
                                deviceOemName = tmpArrayF[count14].Split('=')[1];
                            }
                            // auto recognize multicast
                            if (tmpArrayF[count14].Split('=')[0] == "Multicast" && isMulticast == -1)
                            {
                                isMc = tmpArrayF[count14].Split('=')[1];
                                if (isMc.Contains("YES")) isMulticast = 1;
                                else isMulticast = 0;
                            }
                        }
                        // A Product-ID-Minor of "804" or "362" replaces whatever OEM-Name the
                        // device reported.
                        if (isoModel == "804") deviceOemName = "AVN80X";
                        else if (isoModel == "362") deviceOemName = "AVN362";
                    }
                }
                // An undecided -1 becomes 0, and NVRs are forced to 1 whatever the device said.
                // Both rules apply only to non-custom models; custom models keep the caller's
                // value, including -1.
                if (isMulticast == -1) isMulticast = 0;
                if (isNVR == 1) isMulticast = 1;
            }

            // Non-custom channels are looked up by the capability ID as device_group_name.
            // Otherwise the lookup uses modelId as device_group_id. Single quotes are doubled so
            // the value stays inside the SQL string literal.
            if (channel > 0 && isCustomModel == false)
            {
                strResultMessage = String.Format("SELECT device_group_id, device_group_info, need_alarm, need_motion, trigger_info_path, pre_alarm_path, normal_live_path, ocx_format, is_megapixel FROM privilege_device_group WHERE device_group_name='{0}'", capabilityId.Replace("'", "''"));
            }
            else
            {
                strResultMessage = String.Format("SELECT device_group_id, device_group_info, need_alarm, need_motion, trigger_info_path, pre_alarm_path, normal_live_path, ocx_format, is_megapixel FROM privilege_device_group WHERE device_group_id='{0}'", modelId.Replace("'", "''"));
            }
            DataTable da;
            da = DA.GetInfoData(strResultMessage).Tables[0];
            string qvgaActive = "CIF";
            string vgaActive = "4CIF";
            string directModelId;
            string strNeedMotion, strNeedAlarm, strTriggerInfoPath, strNormalLivePath, strLiveFormat, strPreAlarmPath;
            // Only the first matching row is used. is_megapixel = 1 switches the two resolution
            // labels from CIF/4CIF to QVGA/VGA.
            if (da.Rows.Count > 0)
            {
                DataRow row = da.Rows[0];
                directModelId = row["device_group_id"].ToString();
                strNeedAlarm = row["need_alarm"].ToString();
                strNeedMotion = row["need_motion"].ToString();
                strTriggerInfoPath = row["trigger_info_path"].ToString();
                strPreAlarmPath = row["pre_alarm_path"].ToString();
                strNormalLivePath = row["normal_live_path"].ToString();
                strLiveFormat = row["ocx_format"].ToString();
                if (Convert.ToInt32(row["is_megapixel"]) == 1)
                {
                    qvgaActive = "QVGA";
                    vgaActive = "VGA";
                }

                // custom model - reading oem name from database
                if (isCustomModel == true)
                {
                    deviceOemName = row["device_group_info"].ToString();
                }
            }
            else
            {
                directModelId = "9";
                strNeedAlarm = "0";
                strNeedMotion = "0";
                strTriggerInfoPath = "live/mpeg4";
                strPreAlarmPath = "live/h264";
                strNormalLivePath = "live/mpeg4";
                strLiveFormat = "MPEG4";
            }

            streamPort = 0;
            string ipAddress = deviceIp;
            int lastMemberOfAddress;
            if (!isDdns)
            {
                string[] addrArray = deviceIp.Split('.');
                if (addrArray.Length != 0)
                    int.TryParse(addrArray[addrArray.Length - 1], out lastMemberOfAddress);
                else
                    lastMemberOfAddress = 0;
            }
            else
            {
                // For DDNS devices the first address returned by Dns.GetHostAddresses is used. If
                // it is an IPv6 address, it has no '.', TryParse fails and the port becomes 1000.
                // This reported address is used only for the port; deviceIp itself goes into the
                // XML.
                ipAddress = System.Net.Dns.GetHostAddresses(deviceIp)[0].ToString();
                string[] addrArray = ipAddress.Split('.');
                if (addrArray.Length != 0)
                    int.TryParse(addrArray[addrArray.Length - 1], out lastMemberOfAddress);
                else
                    lastMemberOfAddress = 0;
            }
            streamPort = 1000 + lastMemberOfAddress;

            // Any OEM name containing "AVM459" is reduced to just "AVM459".
            if (deviceOemName.Contains("AVM459"))
                deviceOemName = "AVM459";


            // This method does not change the flag, so the XML carries "False" from here.
            bool maxDevicesExceeded = false;

            // A suffix taken from modelId replaces any MAC read from the device.
            if (multicastSuffix != "")
            {
                deviceMac = multicastSuffix;
            }
            // Only deviceName, username, password and the OEM name are escaped with
            // SecurityElement.Escape. Every other value is inserted as is, so it must be free of
            // '<' and '&' for LoadXml and any later XML parsing to succeed.
            string updateDb = String.Format("<device><deviceName>{0}</deviceName><deviceIp>{1}</deviceIp><devicePort>{2}</devicePort><directPort>{3}</directPort><channel>{4}</channel><deviceMac>{5}</deviceMac><modelId>{6}</modelId><directModelId>{7}</directModelId><username>{8}</username><password>{9}</password><isNVR>{10}</isNVR><isDVR>{11}</isDVR><streamingPort>{12}</streamingPort><streamType>{13}</streamType><strMpeg4Resolution>{14}</strMpeg4Resolution><strMpeg4eventResolution>{15}</strMpeg4eventResolution><strNeedMotion>{16}</strNeedMotion><strNeedAlarm>{17}</strNeedAlarm><strTriggerInfoPath>{18}</strTriggerInfoPath><strNormalLivePath>{19}</strNormalLivePath><strLiveFormat>{20}</strLiveFormat><strPreAlarmPath>{21}</strPreAlarmPath><alarmIn>{22}</alarmIn><alarmOut>{23}</alarmOut><multicastRecordIp>{24}</multicastRecordIp><multicastRecordPort>{25}</multicastRecordPort><multicastPcIp>{26}</multicastPcIp><multicastPcPort>{27}</multicastPcPort><multicastMobileIp>{28}</multicastMobileIp><multicastMobilePort>{29}</multicastMobilePort><oemName>{30}</oemName><isMulticast>{31}</isMulticast><maxDevicesExceeded>{32}</maxDevicesExceeded><clientIp>{33}</clientIp><clientPort>{34}</clientPort><channels>{35}</channels></device>",
                System.Security.SecurityElement.Escape(deviceName), deviceIp, devicePort, directPort, channel, deviceMac, modelId, directModelId, System.Security.SecurityElement.Escape(username), System.Security.SecurityElement.Escape(password), isNVR, isDVR, streamPort, streamType, qvgaActive, vgaActive, strNeedMotion, strNeedAlarm, strTriggerInfoPath, strNormalLivePath, strLiveFormat, strPreAlarmPath, mic, spk, multicastRecordAddress, multicastRecordPort, multicastPcAddress, multicastPcPort, multicastMobileAddress, multicastMobilePort, System.Security.SecurityElement.Escape(deviceOemName), isMulticast, maxDevicesExceeded, multicastLiveAddress, multicastLive, channels);
            XmlDocument xmlDoc = new XmlDocument();
            // When writeToDB is true, the raw XML string and the maxDevices, isLocal, isDdns and
            // isOnline arguments are handed to UpdateNewDevicesToDatabase, and its document is
            // returned. Otherwise the string is parsed and returned without being stored.
            if (writeToDB)
            {
                return UpdateNewDevicesToDatabase(updateDb, maxDevices, false, isLocal, isDdns, isOnline);
            }
            else
            {
                xmlDoc.LoadXml(updateDb);
                return xmlDoc;
            }
        }
        #endregion
    }
}
