/*
 * Builds an XML `<device>` description of a video device and either returns it as an XmlDocument
 * or hands it to AddNewDevicesToDatabase when writeToDB is true. AddNewDevice probes the device
 * through its CGI endpoints and reads model settings from the privilege_device_group table before
 * building the XML. AddNewDdnsDevice probes the device the same way but uses fixed model defaults.
 * AddDdnsNvrChannel takes every device detail from its caller and contacts nothing.
 * UpdateDdnsChannel instead finds an existing avmediaserver row, enables it and re-records it
 * through InsertRecord. The methods share no state beyond the DA data access object and the helper
 * methods they call.
 */
using System;
using System.Linq;
using System.Data;
using System.Xml;
using System.Net;
using System.Security;

namespace VMS
{
    public partial class Controller
    {
        /// <summary>
        /// Gathers a device's details from three sources: its arguments, the Login.cgi reply (plus
        /// Config.cgi for plain cameras) and a privilege_device_group row chosen by group name or
        /// id. It then writes them into the device XML. For example, a camera with devicePort
        /// "8000" on channel 0 is probed on port 8000. If writeToDB is false, the parsed XML is
        /// returned. Otherwise the database call's result is returned.
        /// </summary>
        public XmlDocument AddNewDevice(string modelId, string deviceName, string deviceIp, string devicePort, int channel, 
            int isNVR, int isDVR, string username, string password, string streamType, bool writeToDB, int isMulticast, 
            int maxDevices, bool resetFr, bool resetBr, bool isCustomModel, bool isLocal, bool isDdns, int channels, string ezDeviceId, string strVloss, string strRTSP = "")
        {
            bool m_testMode = true;
            bool m_isDefaultPwd = false;
            string m_ezDevMac = "";
            // A modelId of the form "id+mac" carries a MAC address that later replaces whatever
            // MAC the device reports. For example, "12+ABC" leaves modelId "12" and m_ezDevMac
            // "ABC". Only the first two '+' parts are used.
            if (modelId.Contains('+'))
            {
                string[] strModelId = modelId.Split('+');
                modelId = strModelId[0];
                m_ezDevMac = strModelId[1];
            }

            string _streamingPort, sql, low_maxbr, mid_maxbr, rem_maxbr, low_fr, mid_fr, rem_fr;
            // The direct port is the base port plus the channel number, so "8000" on channel 3
            // gives "8003". A non-numeric devicePort makes Convert.ToInt32 throw before anything
            // else is done.
            _streamingPort = (Convert.ToInt32(devicePort) + channel).ToString();
            // The multicast profile addresses and ports start as "0" and the client address and
            // port start empty. These are the values placed in the multicast and client elements
            // of the XML.
            string _prof1_mIp = "0";
            string _prof1_mPort = "0";
            string _prof2_mIp = "0";
            string _prof2_mPort = "0";
            string _prof3_mIp = "0";
            string _prof3_mPort = "0";
            string _prof_Ip = "";
            string _prof_Port = "";
            string deviceMac = "";
            string deviceType = "";
            string val = "";
            string oemModel = "";
            string oemName = "";
            string oemNameMic = "";

            // Alarm input and output counts default to 0 and are written to alarmIn and alarmOut.
            int input = 0, output = 0;
            // When both flags are 1, NVR takes precedence. A device with neither flag set keeps an
            // empty type.
            if (isNVR == 1) deviceType = "NVR"; else if (isDVR == 1) deviceType = "DVR";
            if (channel > 0 && m_isDefaultPwd)
            {
                string[] _rets = { "false" };

                if (isLocal)
                {
                    sql = "SELECT high_maxbr, middle_maxbr, remote_maxbr, high_fr, middle_fr, remote_fr FROM privilege_device_group WHERE device_group_id='" + modelId.Replace("'", "''") + "'";

                    DataRow dr = DA.GetInfoData(sql).Tables[0].Rows[0];

                    low_maxbr = dr["high_maxbr"].ToString();
                    mid_maxbr = dr["middle_maxbr"].ToString();
                    rem_maxbr = dr["remote_maxbr"].ToString();
                    low_fr = dr["high_fr"].ToString();
                    mid_fr = dr["middle_fr"].ToString();
                    rem_fr = dr["remote_fr"].ToString();
                }
                else
                {
                    sql = "SELECT remote_high_maxbr, remote_middle_maxbr, remote_remote_maxbr, remote_high_fr, remote_middle_fr, remote_remote_fr FROM privilege_device_group WHERE device_group_id='" + modelId.Replace("'", "''") + "'";

                    DataRow dr = DA.GetInfoData(sql).Tables[0].Rows[0];

                    low_maxbr = dr["remote_high_maxbr"].ToString();
                    mid_maxbr = dr["remote_middle_maxbr"].ToString();
                    rem_maxbr = dr["remote_remote_maxbr"].ToString();
                    low_fr = dr["remote_high_fr"].ToString();
                    mid_fr = dr["remote_middle_fr"].ToString();
                    rem_fr = dr["remote_remote_fr"].ToString();
                }
                if (_rets[0] != "false")
                {
                    for (int i = 0; i < _rets.Length; i++)
                    {
                        if (_rets[i].Split('=')[0] == string.Format("{0}.Camera.CH{1}.Multicast.Profile1.Address", deviceType, channel))
                        {
                            _prof1_mIp = _rets[i].Split('=')[1];
                        }
                        else if (_rets[i].Split('=')[0] == string.Format("{0}.Camera.CH{1}.Multicast.Profile1.Port", deviceType, channel))
                        {
                            _prof1_mPort = _rets[i].Split('=')[1];
                        }
                        else if (_rets[i].Split('=')[0] == string.Format("{0}.Camera.CH{1}.Multicast.Profile2.Address", deviceType, channel))
                        {
                            _prof2_mIp = _rets[i].Split('=')[1];
                        }
                        else if (_rets[i].Split('=')[0] == string.Format("{0}.Camera.CH{1}.Multicast.Profile2.Port", deviceType, channel))
                        {
                            _prof2_mPort = _rets[i].Split('=')[1];
                        }
                        else if (_rets[i].Split('=')[0] == string.Format("{0}.Camera.CH{1}.Multicast.Profile3.Address", deviceType, channel))
                        {
                            _prof3_mIp = _rets[i].Split('=')[1];
                        }
                        else if (_rets[i].Split('=')[0] == string.Format("{0}.Camera.CH{1}.Multicast.Profile3.Port", deviceType, channel))
                        {
                            _prof3_mPort = _rets[i].Split('=')[1];
                        }
                        else if (_rets[i].Split('=')[0] == string.Format("{0}.Camera.CH{1}.Address", deviceType, channel))
                        {
                            _prof_Ip = _rets[i].Split('=')[1];
                        }
                        else if (_rets[i].Split('=')[0] == string.Format("{0}.Camera.CH{1}.Port", deviceType, channel))
                        {
                            _prof_Port = _rets[i].Split('=')[1];
                        }
                        else if (_rets[i].Split('=')[0] == string.Format("{0}.Camera.CH{1}.LiveIPS", deviceType, channel))
                        {
                            if (_rets[i].Split('=')[1] != mid_fr && resetFr)
                            {
                                val += string.Format("{0}.Camera.CH{1}.LiveIPS={2}&", deviceType, channel, mid_fr);
                            }
                        }
                        else if (_rets[i].Split('=')[0] == string.Format("{0}.Record.CH{1}.ManualRecordIPS", deviceType, channel))
                        {
                            if (_rets[i].Split('=')[1] != low_fr && resetFr)
                            {
                                val += string.Format("{0}.Record.CH{1}.ManualRecordIPS={2}&", deviceType, channel, low_fr);
                            }
                        }
                        else if (_rets[i].Split('=')[0] == string.Format("{0}.Camera.CH{1}.LiveBitrate", deviceType, channel))
                        {
                            if (_rets[i].Split('=')[1] != mid_maxbr && resetBr)
                            {
                                val += string.Format("{0}.Camera.CH{1}.LiveBitrate={2}&", deviceType, channel, mid_maxbr);
                            }
                        }
                        else if (_rets[i].Split('=')[0] == string.Format("{0}.Camera.CH{1}.Bitrate", deviceType, channel))
                        {
                            if (_rets[i].Split('=')[1] != low_maxbr && resetBr)
                            {
                                val += string.Format("{0}.Camera.CH{1}.Bitrate={2}&", deviceType, channel, low_maxbr);
                            }
                        }
                    }

                    GetResultFromConfigCGILongTimeout(deviceIp, devicePort, username, password, "/cgi-bin/user/Config.cgi", "set", val);
                }
            }

            // Counts extra login attempts in the DDNS retry loops. Each call runs at most one of
            // those loops, so the counter never carries over between them.
            int retries = 0;
            if (isNVR == 1 && channel > 0)
            {
                // Each NVR channel gets its own name by suffixing the channel number, so "Lobby"
                // on channel 3 becomes "Lobby_3".
                deviceName += "_" + channel;
                string[] _capa = { "false" };
                if ((m_testMode && strVloss != "VLOSS") && false)
                {
                    _capa = GetResultFromConfigCGI(deviceIp, _streamingPort, username, password, "/cgi-bin/nobody/Capability.cgi", "get", "", 2000).Split('\n');
                }
                if (_capa[0] != "false")
                {
                    for (int i = 0; i < _capa.Length; i++)
                    {
                        if (_capa[i].Split('=')[0] == "ID")
                        {
                            oemName = _capa[i].Split('=')[1];
                        }
                        if (_capa[i].Split('=')[0] == "Capability.Function")
                        {
                            streamType = _capa[i].Split('=')[1];
                            if (streamType.Contains("ResolutionIndependent"))
                                streamType = "ResolutionIndependent";
                            else if (streamType.Contains("Profile"))
                                streamType = "Profile";
                        }
                    }
                }
                if ((m_testMode && m_isDefaultPwd) && false)
                {
                    _capa = GetResultFromConfigCGI(deviceIp, _streamingPort, username, password, "/cgi-bin/user/IO.cgi", "query", "command=status", 2000).Split('\n');
                    if (_capa[0] != "false")
                    {
                        for (int i = 0; i < _capa.Length; i++)
                        {
                            if (_capa[i].Split('=')[0] == "Input")
                            {
                                input = Convert.ToInt32(_capa[i].Split('=')[1]);
                            }
                            if (_capa[i].Split('=')[0] == "Output")
                            {
                                output = Convert.ToInt32(_capa[i].Split('=')[1]);
                            }
                        }
                    }
                }
            }
            // These flags stay 0 unless the device says otherwise. HTTP-PUSH and SD-Card are read
            // only from a channel-0 login reply. Record enable is read only for devices that are
            // neither NVR nor DVR.
            int httpPush = 0;
            int isSDCard = 0;
            int isRecEnable = 0;
            // The live format defaults to MPEG4. It is replaced by the Video-Default value from
            // the login reply, or set to H264 for NVR channels.
            string strENCD = "MPEG4";
            // Custom models skip all device probing. isMulticast then stays exactly as the caller
            // passed it, including -1, and the model details come only from the table row.
            if (!isCustomModel)
            {
                // m_testMode is true, so the probe runs for channel 0 and for any channel whose
                // strVloss is not "VLOSS". A channel flagged "VLOSS" is added without contacting
                // the device.
                if (channel == 0 || (m_testMode && strVloss != "VLOSS"))
                {
                    string[] _login;

                    // NVR channels are not logged into. The {"false"} sentinel makes the reply
                    // parser below skip its work, and the live format is fixed at H264.
                    if (isNVR == 1 && channel > 0)
                    {
                        _login = new string[] { "false" };
                        strENCD = "H264";
                    }
                    else if (isDVR == 1)
                    {
                        // For a DDNS DVR every login attempt uses the ET variant on the base port.
                        // The loop retries while the first reply line is not "0", giving at most
                        // three attempts in total (the first call plus two retries).
                        if (isDdns)
                        {
                            _login = GetResultFromConfigCGIET(deviceIp, devicePort, username, password, "/cgi-bin/guest/Login.cgi", "", "").Split('\n');
                            while (_login[0] != "0" && retries < 2)
                            {
                                _login = GetResultFromConfigCGIET(deviceIp, devicePort, username, password, "/cgi-bin/guest/Login.cgi", "", "").Split('\n');
                                retries++;
                            }
                        }
                        else
                        {
                            // For a non-DDNS DVR, one plain call is made on the base port with
                            // 2000 as its last argument. A single ET-variant attempt follows only
                            // if the first line is not "0" and the device has an ezDeviceId other
                            // than "0".
                            _login = GetResultFromConfigCGI(deviceIp, devicePort, username, password, "/cgi-bin/guest/Login.cgi", "", "", 2000).Split('\n');
                            if (_login[0] != "0" && ezDeviceId != "0")
                            {
                                _login = GetResultFromConfigCGIET(deviceIp, devicePort, username, password, "/cgi-bin/guest/Login.cgi", "", "").Split('\n');
                            }
                        }
                    }
                    else
                    {
                        // Devices that are neither NVR nor DVR are reached on the per-channel
                        // port. With DDNS, the first attempt is a plain call and up to two
                        // ET-variant retries follow while the first line is not "0".
                        if (isDdns)
                        {
                            _login = GetResultFromConfigCGI(deviceIp, _streamingPort, username, password, "/cgi-bin/guest/Login.cgi", "", "", 2000).Split('\n');
                            while (_login[0] != "0" && retries < 2)
                            {
                                _login = GetResultFromConfigCGIET(deviceIp, _streamingPort, username, password, "/cgi-bin/guest/Login.cgi", "", "").Split('\n');
                                retries++;
                            }
                        }
                        else
                            _login = GetResultFromConfigCGI(deviceIp, _streamingPort, username, password, "/cgi-bin/guest/Login.cgi", "", "", 2000).Split('\n');

                        // Camera.Record.Enable is queried separately. isRecEnable becomes 1 if any
                        // reply line is exactly "Camera.Record.Enable=ON". A reply starting with
                        // "false" leaves it at 0.
                        string[] _rec_en = GetResultFromConfigCGI(deviceIp, _streamingPort, username, password, @"cgi-bin/user/Config.cgi", "get", @"category=Camera.Record.Enable", 2000).Split('\n');
                        if (_rec_en[0] != "false")
                        {
                            foreach (string _cont in _rec_en)
                            {
                                if (_cont == "Camera.Record.Enable=ON")
                                    isRecEnable = 1;
                            }
                        }
                    }

                    // The reply is parsed as newline-separated key=value lines, and the value is
                    // the text between the first and second '='. Each line matches at most one
                    // branch. If a key appears twice, the later line wins.
                    if (_login[0] != "false")
                    {
                        string strQuickPlay = "";
                        for (int i = 0; i < _login.Length; i++)
                        {
                            if (_login[i].Split('=')[0] == "MAC-Address")
                            {
                                deviceMac = _login[i].Split('=')[1];
                            }
                            else if (_login[i].Split('=')[0] == "Product-ID-Minor")
                            {
                                // The minor product id is stored twice: as oemModel, for the
                                // fixed-name mapping below, and as oemName, which selects the
                                // privilege_device_group row by name when channel > 0.
                                oemModel = _login[i].Split('=')[1];
                                oemName = oemModel;
                            }
                            else if (_login[i].Split('=')[0] == "OEM-Name")
                            {
                                oemNameMic = _login[i].Split('=')[1];
                            }
                            else if (_login[i].Split('=')[0] == "Multicast" && isMulticast == -1)
                            {
                                strQuickPlay = _login[i].Split('=')[1];
                                if (strQuickPlay.Contains("YES"))
                                    isMulticast = 1;
                                else
                                    isMulticast = 0;
                            }
                            else if (channel == 0 && _login[i].Split('=')[0] == "HTTP-PUSH" && _login[i].Split('=')[1] == "YES")
                                httpPush = 1;
                            else if (channel == 0 && _login[i].Split('=')[0] == "SD-Card" && _login[i].Split('=')[1] == "YES")
                                isSDCard = 1;
                            else if (_login[i].Split('=')[0] == "Video-Default")
                            {
                                strENCD = _login[i].Split('=')[1];
                            }
                        }
                        // Two minor product ids are mapped to fixed OEM names. Because this runs
                        // after the loop, it overrides any OEM-Name line in the reply.
                        if (oemModel == "804")
                            oemNameMic = "AVN80X";
                        else if (oemModel == "362")
                            oemNameMic = "AVN362";
                    }
                }
                // An undetected multicast setting falls back to off. NVRs are then forced to
                // multicast regardless of the reply or the argument. Both rules apply only to
                // non-custom models.
                if (isMulticast == -1) isMulticast = 0;
                if (isNVR == 1) isMulticast = 1;
            }

            // Channels of non-custom devices look up the model by the name the device reported,
            // which is empty if no Product-ID-Minor was read. Channel 0 and custom models look it
            // up by modelId. Quotes are doubled to keep the value inside the SQL string literal.
            if (channel > 0 && !isCustomModel)
            {
                sql = string.Format("SELECT device_group_id, device_group_info, need_alarm, need_motion, trigger_info_path, pre_alarm_path, normal_live_path, ocx_format, is_megapixel FROM privilege_device_group WHERE device_group_name='{0}'", oemName.Replace("'", "''"));
            }
            else
            {
                sql = string.Format("SELECT device_group_id, device_group_info, need_alarm, need_motion, trigger_info_path, pre_alarm_path, normal_live_path, ocx_format, is_megapixel FROM privilege_device_group WHERE device_group_id='{0}'", modelId.Replace("'", "''"));
            }
            DataTable infoTable = DA.GetInfoData(sql).Tables[0];

            // Standard models use CIF and 4CIF for the normal and event resolutions. A row with
            // is_megapixel equal to 1 switches them to QVGA and VGA.
            string strResSD = "CIF", strResMD = "4CIF";
            string device_group_id, strNM, strNA, strTI_PATH, strPRE_LIVE, strNML_LIVE;
            // Only the first matching row is used. When no row matches, the model falls back to
            // group "9" with motion and alarm off and the fixed live/mpeg4 and live/h264 paths.
            if (infoTable.Rows.Count > 0)
            {
                DataRow dr = infoTable.Rows[0];
                device_group_id = dr["device_group_id"].ToString();
                strNA = dr["need_alarm"].ToString();
                strNM = dr["need_motion"].ToString();
                strTI_PATH = dr["trigger_info_path"].ToString();
                strPRE_LIVE = dr["pre_alarm_path"].ToString();
                strNML_LIVE = dr["normal_live_path"].ToString();

                if (Convert.ToInt32(dr["is_megapixel"]) == 1)
                {
                    strResSD = "QVGA";
                    strResMD = "VGA";
                }

                // For custom models, no login reply supplies an OEM name, so the group's
                // device_group_info text is used instead.
                if (isCustomModel)
                {
                    oemNameMic = dr["device_group_info"].ToString();
                }
            }
            else
            {
                device_group_id = "9";
                strNM = "0";
                strNA = "0";
                strTI_PATH = "live/mpeg4";
                strPRE_LIVE = "live/h264";
                strNML_LIVE = "live/mpeg4";
            }

            // The streaming port is 1000 plus the last dot-separated part of the device address.
            // An IPv4 string ending in ".25" gives ip4 25 and port 1025.
            int ip4 = 0;
            string ImmediateIp = deviceIp;
            string[] tS;
            if (!isDdns)
                tS = deviceIp.Split('.');
            else
            {
                // DDNS names are resolved first, and only the first returned address is used. A
                // failed lookup throws from Dns.GetHostAddresses. A non-IPv4 result leaves ip4 at
                // 0.
                ImmediateIp = Dns.GetHostAddresses(deviceIp)[0].ToString();
                tS = ImmediateIp.Split('.');
            }
            if (tS.Length != 0)
                Int32.TryParse(tS[tS.Length - 1], out ip4);
            int port = 1000 + ip4;

            // Any OEM name containing that model marker is cut down to the marker itself, so
            // variant suffixes do not produce distinct names.
            if (oemNameMic.Contains("AVM459")) oemNameMic = "AVM459";
            // This method never sets the flag, so its XML always reports False. The limit itself
            // is passed on to AddNewDevicesToDatabase.
            bool maxDevicesExceeded = false;
            // A MAC supplied through the "id+mac" modelId takes precedence over the MAC from the
            // login reply.
            if (m_ezDevMac != "")
            {
                deviceMac = m_ezDevMac;
            }
            // Text values pass through SecurityElement.Escape, which replaces <, >, &, " and ', so
            // LoadXml can parse names and passwords containing them. Integers are appended
            // directly, and the bool renders as "True" or "False".
            string dvs = "<device>" +
                        "<deviceName>" + SecurityElement.Escape(deviceName) + "</deviceName>" +
                        "<deviceIp>" + SecurityElement.Escape(deviceIp) + "</deviceIp>" +
                        "<devicePort>" + SecurityElement.Escape(devicePort) + "</devicePort>" +
                        "<directPort>" + SecurityElement.Escape(_streamingPort) + "</directPort>" +
                        "<channel>" + channel + "</channel>" +
                        "<deviceMac>" + SecurityElement.Escape(deviceMac) + "</deviceMac>" +
                        "<modelId>" + SecurityElement.Escape(modelId) + "</modelId>" +
                        "<directModelId>" + SecurityElement.Escape(device_group_id) + "</directModelId>" +
                        "<username>" + SecurityElement.Escape(username) + "</username>" +
                        "<password>" + SecurityElement.Escape(password) + "</password>" +
                        "<isNVR>" + isNVR + "</isNVR>" +
                        "<isDVR>" + isDVR + "</isDVR>" +
                        "<streamingPort>" + port + "</streamingPort>" +
                        "<streamType>" + SecurityElement.Escape(streamType) + "</streamType>" +
                        "<strMpeg4Resolution>" + strResSD + "</strMpeg4Resolution>" +
                        "<strMpeg4eventResolution>" + strResMD + "</strMpeg4eventResolution>" +
                        "<strNeedMotion>" + SecurityElement.Escape(strNM) + "</strNeedMotion>" +
                        "<strNeedAlarm>" + SecurityElement.Escape(strNA) + "</strNeedAlarm>" +
                        "<strTriggerInfoPath>" + SecurityElement.Escape(strTI_PATH) + "</strTriggerInfoPath>" +
                        "<strNormalLivePath>" + SecurityElement.Escape(strNML_LIVE) + "</strNormalLivePath>" +
                        "<strLiveFormat>" + SecurityElement.Escape(strENCD) + "</strLiveFormat>" +
                        "<strPreAlarmPath>" + SecurityElement.Escape(strPRE_LIVE) + "</strPreAlarmPath>" +
                        "<alarmIn>" + input + "</alarmIn>" +
                        "<alarmOut>" + output + "</alarmOut>" +
                        "<multicastRecordIp>" + SecurityElement.Escape(_prof1_mIp) + "</multicastRecordIp>" +
                        "<multicastRecordPort>" + SecurityElement.Escape(_prof1_mPort) + "</multicastRecordPort>" +
                        "<multicastPcIp>" + SecurityElement.Escape(_prof2_mIp) + "</multicastPcIp>" +
                        "<multicastPcPort>" + SecurityElement.Escape(_prof2_mPort) + "</multicastPcPort>" +
                        "<multicastMobileIp>" + SecurityElement.Escape(_prof3_mIp) + "</multicastMobileIp>" +
                        "<multicastMobilePort>" + SecurityElement.Escape(_prof3_mPort) + "</multicastMobilePort>" +
                        "<oemName>" + SecurityElement.Escape(oemNameMic) + "</oemName>" +
                        "<isMulticast>" + isMulticast + "</isMulticast>" +
                        "<maxDevicesExceeded>" + maxDevicesExceeded + "</maxDevicesExceeded>" +
                        "<clientIp>" + SecurityElement.Escape(_prof_Ip) + "</clientIp>" +
                        "<clientPort>" + SecurityElement.Escape(_prof_Port) + "</clientPort>" +
                        "<channels>" + channels + "</channels>" +
                        "<ezDeviceId>" + SecurityElement.Escape(ezDeviceId) + "</ezDeviceId>" +
                        "<vloss>" + SecurityElement.Escape(strVloss) + "</vloss>" +
                        "<push>" + httpPush + "</push>" +
                        "<sdCard>" + isSDCard + "</sdCard>" +
                        "<recEnable>" + isRecEnable + "</recEnable>" +
                        "</device>";
            XmlDocument doc = new XmlDocument();
            // With writeToDB set, the unparsed XML string goes to AddNewDevicesToDatabase with the
            // limit, local, DDNS, ezDeviceId and RTSP values. Its XmlDocument is returned instead
            // of the one built here.
            if (writeToDB)
            {
                return AddNewDevicesToDatabase(dvs, maxDevices, false, isLocal, isDdns, ezDeviceId, strRTSP);
            }
            else
            {
                // LoadXml throws XmlException if the string is not well formed. The escaping above
                // keeps string values from breaking the markup.
                doc.LoadXml(dvs);
                return doc;
            }
        }

        /// <summary>
        /// Adds a device by probing only its Login.cgi reply. The model settings come from fixed
        /// defaults rather than the database. Unlike AddNewDevice, it fills in maxDevicesExceeded,
        /// always sends ezDeviceId "0" and leaves out the sdCard and recEnable elements.
        /// </summary>
        public XmlDocument AddNewDdnsDevice(string modelId, string deviceName, string deviceIp, string devicePort, int channel,
            int isNVR, int isDVR, string username, string password, string streamType, bool writeToDB, int isMulticast, int maxDevices,
            bool resetFr, bool resetBr, bool isCustomModel, bool isLocal, bool isDdns, int channels, string strVloss)
        {
            // The base port plus channel gives the per-channel port, so "8000" on channel 2 gives
            // "8002".
            string _streamingPort = (Convert.ToInt32(devicePort) + channel).ToString();
            string _prof1_mIp = "0";
            string _prof1_mPort = "0";
            string _prof2_mIp = "0";
            string _prof2_mPort = "0";
            string _prof3_mIp = "0";
            string _prof3_mPort = "0";
            string _prof_Ip = "";
            string _prof_Port = "";
            string _dev_Mac = "";
            string _dev_OEM = "";
            string _dev_OemName = "";
            int input = 0, output = 0;
            int httpPush = 0;
            string strENCD = "MPEG4";
            // Custom models skip the login probe, and isMulticast then keeps the caller's value.
            if (!isCustomModel)
            {
                int retries = 0;
                string[] _capa;

                // DVRs are logged into on the base port and all other devices on the per-channel
                // port. With DDNS, every attempt uses the ET variant and retries while the first
                // line is not "0", up to three attempts in total. Without DDNS, a single plain
                // call with 2000 as its last argument is made.
                if (isDVR == 1)
                {
                    if (isDdns)
                    {
                        _capa = GetResultFromConfigCGIET(deviceIp, devicePort, username, password, "/cgi-bin/guest/Login.cgi", "", "").Split('\n');
                        while (_capa[0] != "0" && retries < 2)
                        {
                            _capa = GetResultFromConfigCGIET(deviceIp, devicePort, username, password, "/cgi-bin/guest/Login.cgi", "", "").Split('\n');
                            retries++;
                        }
                    }
                    else
                        _capa = GetResultFromConfigCGI(deviceIp, devicePort, username, password, "/cgi-bin/guest/Login.cgi", "", "", 2000).Split('\n');
                }
                else
                {
                    if (isDdns)
                    {
                        _capa = GetResultFromConfigCGIET(deviceIp, _streamingPort, username, password, "/cgi-bin/guest/Login.cgi", "", "").Split('\n');
                        while (_capa[0] != "0" && retries < 2)
                        {
                            _capa = GetResultFromConfigCGIET(deviceIp, _streamingPort, username, password, "/cgi-bin/guest/Login.cgi", "", "").Split('\n');
                            retries++;
                        }
                    }
                    else
                        _capa = GetResultFromConfigCGI(deviceIp, _streamingPort, username, password, "/cgi-bin/guest/Login.cgi", "", "", 2000).Split('\n');
                }

                // The reply is parsed the same way as in AddNewDevice: a first line of "false"
                // means no usable reply, and each key=value line sets at most one field.
                if (_capa[0] != "false")
                {
                    string multicast = "";
                    for (int i = 0; i < _capa.Length; i++)
                    {
                        if (_capa[i].Split('=')[0] == "MAC-Address")
                        {
                            _dev_Mac = _capa[i].Split('=')[1];
                        }
                        else if (_capa[i].Split('=')[0] == "Product-ID-Minor")
                        {
                            _dev_OEM = _capa[i].Split('=')[1];
                        }
                        else if (_capa[i].Split('=')[0] == "OEM-Name")
                        {
                            _dev_OemName = _capa[i].Split('=')[1];
                        }
                        else if (_capa[i].Split('=')[0] == "Multicast" && isMulticast == -1)
                        {
                            multicast = _capa[i].Split('=')[1];
                            if (multicast.Contains("YES"))
                                isMulticast = 1;
                            else
                                isMulticast = 0;
                        }
                        else if (channel == 0 && _capa[i].Split('=')[0] == "HTTP-PUSH" && _capa[i].Split('=')[1] == "YES")
                            httpPush = 1;
                        else if (_capa[i].Split('=')[0] == "Video-Default")
                        {
                            strENCD = _capa[i].Split('=')[1];
                        }
                    }
                    // Two minor product ids override whatever OEM-Name the device reported.
                    if (_dev_OEM == "804")
                        _dev_OemName = "AVN80X";
                    else if (_dev_OEM == "362")
                        _dev_OemName = "AVN362";
                }
                // An undetected multicast setting becomes off, and NVRs are always multicast.
                if (isMulticast == -1) isMulticast = 0;
                if (isNVR == 1) isMulticast = 1;
            }

            string strResSD = "CIF", strResMD = "4CIF";
            // These are the same fallback values AddNewDevice uses when no privilege_device_group
            // row matches.
            string device_group_id = "9", strNM = "0", strNA = "0", strTI_PATH = "live/mpeg4", strPRE_LIVE = "live/h264", strNML_LIVE = "live/mpeg4";

            int ip4 = 0;
            string ImmediateIp = deviceIp;
            string[] tS;
            if (!isDdns)
                tS = deviceIp.Split('.');
            else
            {
                ImmediateIp = Dns.GetHostAddresses(deviceIp)[0].ToString();
                tS = ImmediateIp.Split('.');
            }

            if (tS.Length != 0)
                Int32.TryParse(tS[tS.Length - 1], out ip4);

            // The streaming port is again 1000 plus the numeric last part of the address, or 1000
            // when that part does not parse.
            int port = 1000 + ip4;

            if (_dev_OemName.Contains("AVM459")) _dev_OemName = "AVM459";
            bool maxDevicesExceeded = false;
            // The flag is set once the current total reaches the limit. With 64 devices and
            // maxDevices 64, the test 64 < 64 fails and the flag becomes true.
            if (!(GetTotalDeviceCount() < maxDevices))
            {
                maxDevicesExceeded = true;
            }
            // Values that are constants or fixed defaults are appended unescaped, while caller and
            // device strings are escaped. ezDeviceId is written as "0".
            string dvs = "<device>" +
                        "<deviceName>" + SecurityElement.Escape(deviceName) + "</deviceName>" +
                        "<deviceIp>" + SecurityElement.Escape(deviceIp) + "</deviceIp>" +
                        "<devicePort>" + SecurityElement.Escape(devicePort) + "</devicePort>" +
                        "<directPort>" + SecurityElement.Escape(_streamingPort) + "</directPort>" +
                        "<channel>" + channel + "</channel>" +
                        "<deviceMac>" + SecurityElement.Escape(_dev_Mac) + "</deviceMac>" +
                        "<modelId>" + SecurityElement.Escape(modelId) + "</modelId>" +
                        "<directModelId>" + SecurityElement.Escape(device_group_id) + "</directModelId>" +
                        "<username>" + SecurityElement.Escape(username) + "</username>" +
                        "<password>" + SecurityElement.Escape(password) + "</password>" +
                        "<isNVR>" + isNVR + "</isNVR>" +
                        "<isDVR>" + isDVR + "</isDVR>" +
                        "<streamingPort>" + port + "</streamingPort>" +
                        "<streamType>" + SecurityElement.Escape(streamType) + "</streamType>" +
                        "<strMpeg4Resolution>" + strResSD + "</strMpeg4Resolution>" +
                        "<strMpeg4eventResolution>" + strResMD + "</strMpeg4eventResolution>" +
                        "<strNeedMotion>" + strNM + "</strNeedMotion>" +
                        "<strNeedAlarm>" + strNA + "</strNeedAlarm>" +
                        "<strTriggerInfoPath>" + strTI_PATH + "</strTriggerInfoPath>" +
                        "<strNormalLivePath>" + strNML_LIVE + "</strNormalLivePath>" +
                        "<strLiveFormat>" + SecurityElement.Escape(strENCD) + "</strLiveFormat>" +
                        "<strPreAlarmPath>" + strPRE_LIVE + "</strPreAlarmPath>" +
                        "<alarmIn>" + input + "</alarmIn>" +
                        "<alarmOut>" + output + "</alarmOut>" +
                        "<multicastRecordIp>" + _prof3_mIp + "</multicastRecordIp>" +
                        "<multicastRecordPort>" + _prof3_mPort + "</multicastRecordPort>" +
                        "<multicastPcIp>" + _prof2_mIp + "</multicastPcIp>" +
                        "<multicastPcPort>" + _prof2_mPort + "</multicastPcPort>" +
                        "<multicastMobileIp>" + _prof1_mIp + "</multicastMobileIp>" +
                        "<multicastMobilePort>" + _prof1_mPort + "</multicastMobilePort>" +
                        "<oemName>" + SecurityElement.Escape(_dev_OemName) + "</oemName>" +
                        "<isMulticast>" + isMulticast + "</isMulticast>" +
                        "<maxDevicesExceeded>" + maxDevicesExceeded + "</maxDevicesExceeded>" +
                        "<clientIp>" + _prof_Ip + "</clientIp>" +
                        "<clientPort>" + _prof_Port + "</clientPort>" +
                        "<channels>" + channels + "</channels>" +
                        "<ezDeviceId>" + "0" + "</ezDeviceId>" +
                        "<vloss>" + SecurityElement.Escape(strVloss) + "</vloss>" +
                        "<push>" + httpPush + "</push>" +
                        "</device>";
            XmlDocument doc = new XmlDocument();
            // The database path receives ezDeviceId "0" and an empty RTSP string.
            if (writeToDB)
            {
                return AddNewDevicesToDatabase(dvs, maxDevices, false, isLocal, isDdns, "0", "");
            }
            else
            {
                doc.LoadXml(dvs);
                return doc;
            }
        }

        /// <summary>
        /// Re-enables the avmediaserver row that matches a device address, port and channel, then
        /// records it again through InsertRecord.
        /// </summary>
        public void UpdateDdnsChannel(string deviceIp, string devicePort, int channel, string isNVR, string isDVR)
        {
            // Channels are stored as "/ch" plus the number, so channel 2 matches SourceCh "/ch2".
            // Null address or port values are treated as empty strings.
            string sql = string.Format("SELECT DeviceId FROM avmediaserver WHERE SourceIp = '{0}' AND SourcePort = '{1}' AND SourceCh = '{2}'", (deviceIp ?? "").Replace("'", "''"), (devicePort ?? "").Replace("'", "''"), "/ch" + channel);
            // Only the first matching row's DeviceId is used. If nothing matches, Rows[0] throws,
            // and the update below is never reached.
            int devId = Int32.Parse(DA.GetInfoData(sql).Tables[0].Rows[0]["DeviceId"].ToString());

            // The row is enabled before InsertRecord runs, so the record is made for a row that is
            // already enabled.
            sql = "UPDATE avmediaserver SET FlagEnabled=1 WHERE DeviceId=" + devId;
            DA.UpdateInfoData(sql);

            string devP = devicePort;
            // For NVRs, the recorded port is the base port plus the channel, as "8000" on channel
            // 2 gives "8002". Other devices keep the base port.
            if (isNVR == "1")
                devP = (Int32.Parse(devicePort) + channel).ToString();

            // The channel is passed as plain digits here, not in the "/ch" form used in the
            // lookup. The empty fifth argument and the flags are passed as strings.
            InsertRecord(devId, deviceIp, devP, channel.ToString(), "", isNVR, isDVR, true);
        }

        /// <summary>
        /// Builds a channel entry entirely from caller-supplied values, including MAC, OEM name and
        /// live format, without contacting the device or the database. It uses the fixed default
        /// model settings, writes maxDevicesExceeded as False and writes push as 0.
        /// </summary>
        public XmlDocument AddDdnsNvrChannel(
            string modelId, string deviceName, string deviceIp, string devicePort, int channel,
            int isNVR, int isDVR, string username, string password, string streamType, string liveFormat,
            bool writeToDB, int isMulticast, int maxDevices, bool resetFr, bool resetBr,
            bool isCustomModel, bool isLocal, bool isDdns,
            string deviceMac, string oemName, int channels, string strVloss)
        {
            string _streamingPort = (Convert.ToInt32(devicePort) + channel).ToString();
            string _prof1_mIp = "0";
            string _prof1_mPort = "0";
            string _prof2_mIp = "0";
            string _prof2_mPort = "0";
            string _prof3_mIp = "0";
            string _prof3_mPort = "0";
            string _prof_Ip = "";
            string _prof_Port = "";
            int input = 0, output = 0;

            // Only NVR channels (channel > 0) get the "_channel" name suffix, as "Lobby" on
            // channel 3 becomes "Lobby_3".
            if (isNVR == 1 && channel > 0)
            {
                deviceName += "_" + channel;
            }
            string strResSD = "CIF", strResMD = "4CIF";
            string device_group_id = "9", strNM = "0", strNA = "0", strTI_PATH = "live/mpeg4", strPRE_LIVE = "live/h264", strNML_LIVE = "live/mpeg4";
            // The live format is taken as given, not read from the device.
            string strENCD = liveFormat;

            // Resolving the name when isDdns is set also means a failed lookup throws here, before
            // any XML is built.
            int ip4 = 0;
            string ImmediateIp = deviceIp;
            string[] tS;
            if (!isDdns)
                tS = deviceIp.Split('.');
            else
            {
                ImmediateIp = Dns.GetHostAddresses(deviceIp)[0].ToString();
                tS = ImmediateIp.Split('.');
            }

            if (tS.Length != 0)
                Int32.TryParse(tS[tS.Length - 1], out ip4);

            int port = 1000 + ip4;

            // The caller's OEM name is normalized the same way as in the probing methods. oemName
            // must not be null here, because Contains is called on it.
            if (oemName.Contains("AVM459")) oemName = "AVM459";
            bool maxDevicesExceeded = false;
            string dvs = "<device>" +
                        "<deviceName>" + SecurityElement.Escape(deviceName) + "</deviceName>" +
                        "<deviceIp>" + SecurityElement.Escape(deviceIp) + "</deviceIp>" +
                        "<devicePort>" + SecurityElement.Escape(devicePort) + "</devicePort>" +
                        "<directPort>" + SecurityElement.Escape(_streamingPort) + "</directPort>" +
                        "<channel>" + channel + "</channel>" +
                        "<deviceMac>" + SecurityElement.Escape(deviceMac) + "</deviceMac>" +
                        "<modelId>" + SecurityElement.Escape(modelId) + "</modelId>" +
                        "<directModelId>" + SecurityElement.Escape(device_group_id) + "</directModelId>" +
                        "<username>" + SecurityElement.Escape(username) + "</username>" +
                        "<password>" + SecurityElement.Escape(password) + "</password>" +
                        "<isNVR>" + isNVR + "</isNVR>" +
                        "<isDVR>" + isDVR + "</isDVR>" +
                        "<streamingPort>" + port + "</streamingPort>" +
                        "<streamType>" + SecurityElement.Escape(streamType) + "</streamType>" +
                        "<strMpeg4Resolution>" + strResSD + "</strMpeg4Resolution>" +
                        "<strMpeg4eventResolution>" + strResMD + "</strMpeg4eventResolution>" +
                        "<strNeedMotion>" + strNM + "</strNeedMotion>" +
                        "<strNeedAlarm>" + strNA + "</strNeedAlarm>" +
                        "<strTriggerInfoPath>" + strTI_PATH + "</strTriggerInfoPath>" +
                        "<strNormalLivePath>" + strNML_LIVE + "</strNormalLivePath>" +
                        "<strLiveFormat>" + SecurityElement.Escape(strENCD) + "</strLiveFormat>" +
                        "<strPreAlarmPath>" + strPRE_LIVE + "</strPreAlarmPath>" +
                        "<alarmIn>" + input + "</alarmIn>" +
                        "<alarmOut>" + output + "</alarmOut>" +
                        "<multicastRecordIp>" + _prof3_mIp + "</multicastRecordIp>" +
                        "<multicastRecordPort>" + _prof3_mPort + "</multicastRecordPort>" +
                        "<multicastPcIp>" + _prof2_mIp + "</multicastPcIp>" +
                        "<multicastPcPort>" + _prof2_mPort + "</multicastPcPort>" +
                        "<multicastMobileIp>" + _prof1_mIp + "</multicastMobileIp>" +
                        "<multicastMobilePort>" + _prof1_mPort + "</multicastMobilePort>" +
                        "<oemName>" + SecurityElement.Escape(oemName) + "</oemName>" +
                        "<isMulticast>" + isMulticast + "</isMulticast>" +
                        "<maxDevicesExceeded>" + maxDevicesExceeded + "</maxDevicesExceeded>" +
                        "<clientIp>" + _prof_Ip + "</clientIp>" +
                        "<clientPort>" + _prof_Port + "</clientPort>" +
                        "<channels>" + channels + "</channels>" +
                        "<ezDeviceId>" + "0" + "</ezDeviceId>" +
                        "<vloss>" + SecurityElement.Escape(strVloss) + "</vloss>" +
                        "<push>" + 0 + "</push>" +
                        "</device>";
            XmlDocument doc = new XmlDocument();
            if (writeToDB)
            {
                // As in the other builders, writeToDB sends the raw XML string to
                // AddNewDevicesToDatabase with ezDeviceId "0" and an empty RTSP string.
                return AddNewDevicesToDatabase(dvs, maxDevices, false, isLocal, isDdns, "0", "");
            }
            else
            {
                doc.LoadXml(dvs);
                return doc;
            }
        }
    }
}
