/*
 * Adds a camera, NVR or DVR to the system after probing it over the network, and reports the
 * outcome as a small result XML document whose status code tells the caller which path was taken.
 * AddNewDevice_helper may first reach the device through EZConnect, then resolves a hostname to
 * decide whether the address is DDNS, and then either registers a pre-chosen model directly or
 * logs in through Login.cgi and, for IP cameras, Capability.cgi to learn the product name, ID,
 * channel count and functions. It rejects IO boxes, smart boxes and models listed in
 * unsupported_devices, and it enforces the device limit. It then finds or creates the matching
 * privilege_device_group row before handing off to AddNewDevice, AddNewDdnsDevice or
 * AddDdnsDvrChannel. The status values produced here are -4, -3, -2, -1, 1, 2 and 3.
 */
using System;
using System.Data;
using System.Net;
using System.Security;
using System.Xml;

namespace VMS
{
	/// <summary>
	/// Controller include all UI and data control function.
	/// </summary>
	public partial class Controller
	{
        /// <summary>
        /// Helper function to determine behavior of new device
        /// </summary>
        /// <param name="deviceName"></param>
        /// <param name="deviceIp"></param>
        /// <param name="devicePort"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="resetFr"></param>
        /// <param name="resetBr"></param>
        /// <param name="maxDevices"></param>
        /// <param name="initDVR"></param>
        /// <param name="deviceModel"></param>
        /// <param name="isLocal"></param>
        /// <returns></returns>
        public XmlDocument AddNewDevice_helper(string deviceName, string deviceIp, string devicePort, string username, string password, bool resetFr, bool resetBr, int maxDevices, bool initDVR, string deviceModel, bool isLocal, string ezDeviceId, string strRTSP = "")
        {
            // Every return path loads one result element into this document, always holding
            // status, deviceIp, devicePort, deviceModel and deviceName; the NVR and DVR paths also
            // add totalChannels.
            XmlDocument result = new XmlDocument();
            bool isDDNS;
            string query, r_deviceFunction, deviceGroupID;
            string deviceGroupName, deviceGroupInfo, deviceProductID, deviceProductName;
            string r_deviceProductName;
            string r_deviceVideoDefault, deviceVideoDefault;
            int deviceChannel, isNVR, isDVR;
            // Counts the extra Capability.cgi attempts made after the first one, so that an IP
            // camera is asked at most three times in total.
            int DsCaps_Retry = 0;
            string info_type;
            string[] info;
            string r_data;
            DataTable DT;

            // An ezDeviceId of "0" means an ordinary directly addressed device. Any other value is
            // expected in serial_channel form, for example "ABC_2", and only the serial part
            // ("ABC") is kept and passed on as ezDeviceId.
            if (ezDeviceId != "0")
            {
                string serial = ezDeviceId.Split('_')[0];
                string channel = ezDeviceId.Split('_')[1];
                ezDeviceId = serial;

                EZConnect connect = new EZConnect();
                // The connection uses the controller-wide EZUsername and EZPassword rather than
                // the per-device credentials, which are still used later for the CGI logins.
                string newDeviceData = connect.ConnectEZDevice(deviceIp, devicePort, EZUsername, EZPassword, serial);

                // A failed EZ connection reports status -1 with deviceModel forced to -1 and the
                // name fixed to EZ, since no probing has happened yet.
                if (newDeviceData.Contains("connection failed"))
                {
                    result.LoadXml(string.Format("<result><status>{0}</status><deviceIp>{1}</deviceIp><devicePort>{2}</devicePort><deviceModel>-1</deviceModel><deviceName>EZ</deviceName></result>", -1, deviceIp, devicePort));
                    return result;
                }

                // The EZ answer is read as host:port, so every later request goes to the endpoint
                // it returned instead of the one the caller passed in.
                deviceIp = newDeviceData.Split(':')[0];
                devicePort = newDeviceData.Split(':')[1];
            }

            //check if ddns and ip


            isDDNS = false;
            // Anything that does not parse as an IP address is treated as a hostname. Resolving it
            // only proves that it resolves and marks the device as DDNS; deviceIp itself stays the
            // hostname for storage and all later requests.
            if (!IsValidIpAddress(deviceIp))
            {
                try
                {
                    r_data = Dns.GetHostAddresses(deviceIp)[0].ToString();
                    isDDNS = true;
                }
                catch (Exception e)
                {
                    System.Diagnostics.Debug.WriteLine("EXEPTION IN AddNewDevice_helper: GetHostAddresses: " + deviceIp);
                    System.Diagnostics.Debug.WriteLine("EXEPTION IN AddNewDevice_helper: " + e.Message);
                    // A hostname that cannot be resolved ends the add with status -1, before any
                    // device login is attempted.
                    result.LoadXml(String.Format("<result><status>{0}</status><deviceIp>{1}</deviceIp><devicePort>{2}</devicePort><deviceModel>{3}</deviceModel><deviceName>{4}</deviceName></result>", -1, deviceIp, devicePort, deviceModel, SecurityElement.Escape(deviceName)));
                    return result;
                }
            }

            // When the caller already knows the model, login and capability probing are skipped
            // entirely. The model value is passed where the other paths pass a group ID, as a
            // single-channel device, and this is the only path that forwards strRTSP. It always
            // reports status 1.
            if (deviceModel != "-1")
            {
                AddNewDevice(deviceModel, deviceName, deviceIp, devicePort, 0, 0, 0, username, password, "", true, 0, maxDevices, false, false, true, isLocal, isDDNS, 1, ezDeviceId, "Unknown", strRTSP);
                result.LoadXml(String.Format("<result><status>{0}</status><deviceIp>{1}</deviceIp><devicePort>{2}</devicePort><deviceModel>{3}</deviceModel><deviceName>{4}</deviceName></result>", 1, deviceIp, devicePort, deviceModel, SecurityElement.Escape(deviceName)));
                return result;
            }

            // These are the defaults for a device whose Login.cgi answer omits a field: group 9,
            // MPEG4 video, one channel, and neither NVR nor DVR.
            r_deviceFunction = "";
            deviceGroupID = "9";
            deviceGroupName = "";
            deviceGroupInfo = "";
            deviceProductID = "";
            deviceProductName = "";
            deviceVideoDefault = "MPEG4";
            deviceChannel = 1;
            isNVR = 0;
            isDVR = 0;

            // info_type starts as IP and is changed to NVR or DVR only if the reported
            // Product-Name contains those letters. It later decides both whether Capability.cgi is
            // queried and how a new group is flagged.
            info_type = "IP";

            #region Login CGI

            // The Login.cgi answer is handled as lines, the first being a status word and the rest
            // key=value pairs that the loop below reads.
            info = GetResultFromLoginCGI(deviceIp, devicePort, username, password, "Login.cgi", "", "").Split('\n');

            // Retries apply only to EZ devices and only when the first line is neither "0" nor
            // "unauthorized". They first repeat the same credentials through RequestCGI with 60 as
            // its last argument, and then fall back to admin/admin.
            if (info[0] != "0" && ezDeviceId != "0" && info[0] != "unauthorized")
            {
                System.Diagnostics.Debug.WriteLine(deviceIp + ", " + devicePort + ", " + username);

                info = RequestCGI(deviceIp, int.Parse(devicePort), username, password, "Login.cgi", "", "", 60).Split('\n');
            }
            if (info[0] != "0" && ezDeviceId != "0" && info[0] != "unauthorized")
            {
                // From here on the overwritten username and password are the ones stored with the
                // device and used for Capability.cgi, so a device that answered only to
                // admin/admin is saved with those credentials.
                username = "admin";
                password = "admin";

                System.Diagnostics.Debug.WriteLine(deviceIp + ", " + devicePort + ", " + username);

                info = RequestCGI(deviceIp, int.Parse(devicePort), username, password, "Login.cgi", "", "", 60).Split('\n');
            }

            // Any first line other than "false" or "unauthorized" counts as a usable login here,
            // including the non-"0" answers that ended the retries above.
            if (info[0] != "false" && info[0] != "unauthorized")
            {
                for (int i = 0; i < info.Length; i++)
                {
                    // Each line is split on '=' and only the part right after the first '=' is
                    // kept, so a value that itself contains '=' is cut at that point.
                    if (info[i].Split('=')[0] == "Product-Name")
                    {
                        deviceProductName = info[i].Split('=')[1];

                        if (deviceProductName.Contains("NVR"))
                            info_type = "NVR";
                        else if (deviceProductName.Contains("DVR"))
                            info_type = "DVR";
                    }
                    else if (info[i].Split('=')[0] == "Product-ID-Minor")
                    {
                        // The Product-ID-Minor value becomes the group name that
                        // privilege_device_group rows are matched on, so devices reporting the
                        // same minor ID share one group.
                        deviceProductID = info[i].Split('=')[1];
                        deviceGroupName = deviceProductID;
                    }
                    else if (info[i].Split('=')[0] == "OEM-Name")
                    {
                        deviceGroupInfo = info[i].Split('=')[1];
                    }
                    else if (info[i].Split('=')[0] == "Video-Default")
                    {
                        deviceVideoDefault = info[i].Split('=')[1];
                    }
                    else if (info[i].Split('=')[0] == "Video-NbrOfSources")
                    {
                        deviceChannel = Convert.ToInt32(info[i].Split('=')[1]);
                    }
                }

                if (deviceProductID == "804") //800 series reading from Login.cgi HW Correct so far
                    deviceGroupInfo = "AVN80X";
                else if (deviceProductID == "362")
                    deviceGroupInfo = "AVN362";
            }
            else
            {
                // A wrong password is told apart from other failures: it returns status -4, while
                // every other failed login returns status -1.
                if (info[0].ToLower().Contains("unauthorized")) //add device password incorrect
                {
                    result.LoadXml(String.Format("<result><status>{0}</status><deviceIp>{1}</deviceIp><devicePort>{2}</devicePort><deviceModel>{3}</deviceModel><deviceName>{4}</deviceName></result>", -4, deviceIp, devicePort, deviceModel, SecurityElement.Escape(deviceName)));
                    return result;
                }

                System.Diagnostics.Debug.WriteLine("RESPONSE: " + info[0]);
                result.LoadXml(String.Format("<result><status>{0}</status><deviceIp>{1}</deviceIp><devicePort>{2}</devicePort><deviceModel>{3}</deviceModel><deviceName>{4}</deviceName></result>", -1, deviceIp, devicePort, deviceModel, SecurityElement.Escape(deviceName)));
                return result;
            }

            #endregion Login CGI

            // IO boxes and smart boxes are refused with status -3, the same code used for models
            // listed in unsupported_devices.
            if (deviceProductName.Contains("IOBOX"))
            {
                result.LoadXml(String.Format("<result><status>{0}</status><deviceIp>{1}</deviceIp><devicePort>{2}</devicePort><deviceModel>{3}</deviceModel><deviceName>{4}</deviceName></result>", -3, deviceIp, devicePort, deviceModel, SecurityElement.Escape(deviceName)));
                return result;
            }
            else if (deviceProductName.Contains("SMART_BOX"))
            {
                result.LoadXml(String.Format("<result><status>{0}</status><deviceIp>{1}</deviceIp><devicePort>{2}</devicePort><deviceModel>{3}</deviceModel><deviceName>{4}</deviceName></result>", -3, deviceIp, devicePort, deviceModel, SecurityElement.Escape(deviceName)));
                return result;
            }

            #region Check if Model is unsupported

            // The lookup uses the OEM name, or its 804/362 override, in lower case with single
            // quotes doubled, so the table is expected to hold lower-case model names.
            query = String.Format("SELECT COUNT(*) FROM unsupported_devices WHERE model_name='{0}'", deviceGroupInfo.ToLower().Replace("'", "''"));
            if (Convert.ToInt32(DA.GetInfoData(query).Tables[0].Rows[0][0]) > 0)
            {
                result.LoadXml(String.Format("<result><status>{0}</status><deviceIp>{1}</deviceIp><devicePort>{2}</devicePort><deviceModel>{3}</deviceModel><deviceName>{4}</deviceName></result>", -3, deviceIp, devicePort, deviceModel, SecurityElement.Escape(deviceName)));
                return result;
            }

            #endregion Check if Model is unsupported

            #region Capability CGI

            // DVRs and NVRs skip Capability.cgi and go on with the single placeholder line "true".
            // That line passes the check below and leaves the device product name empty and the
            // video default at HD1080P.
            if (info_type == "IP")
            {
                info = GetResultFromConfigCGI(deviceIp, devicePort, username, password, "/cgi-bin/nobody/Capability.cgi", "get", "", 2000).Split('\n');
                // The loop stops as soon as the first line is "0" or after two retries through
                // GetResultFromConfigCGIET. The check below only refuses a first line of "false",
                // so other failure answers still go on to registration with the default values.
                while (info[0] != "0" && DsCaps_Retry < 2)
                {
                    info = GetResultFromConfigCGIET(deviceIp, devicePort, username, password, "/cgi-bin/nobody/Capability.cgi", "get", "").Split('\n');
                    DsCaps_Retry++;
                }
            }
            else //DVRs, HCVRs, NVRs dont have Capability.cgi, set initial value accordingly
                info = new string[] { "true" };

            #endregion Capability CGI

            if (info[0] != "false")
            {
                r_deviceProductName = "";
                // HD1080P is kept as the best_quality of a newly created group unless
                // Capability.cgi reports a resolution.
                r_deviceVideoDefault = "HD1080P";

                for (int i = 0; i < info.Length; i++)
                {
                    if (info[i].Split('=')[0] == "DeviceName")
                    {
                        r_deviceProductName = info[i].Split('=')[1];
                    }
                    else if (info[i].Split('=')[0] == "Capability.Video.Resolution")
                    {
                        // Only the first entry of the comma-separated resolution list is used. For
                        // example, "A,B,C" gives "A", which this code takes as the device's top
                        // resolution.
                        r_deviceVideoDefault = info[i].Split('=')[1].Split(',')[0];
                    }

                    if (info[i].Split('=')[0] == "Capability.Function")
                    {
                        r_deviceFunction = info[i].Split('=')[1];

                        // The function list is reduced to one keyword. ResolutionIndependent wins
                        // over Profile when both appear, and any other list is passed on
                        // unchanged.
                        if (r_deviceFunction.Contains("ResolutionIndependent"))
                            r_deviceFunction = "ResolutionIndependent";
                        else if (r_deviceFunction.Contains("Profile"))
                            r_deviceFunction = "Profile";
                    }
                }

                // The limit counts the device being added as one, whatever its channel count. For
                // example, 16 existing devices with maxDevices 16 gives 17 > 16, so status -2 is
                // returned and nothing is stored.
                if (GetTotalDeviceCount() + 1 > maxDevices)
                {
                    result.LoadXml(String.Format("<result><status>{0}</status><deviceIp>{1}</deviceIp><devicePort>{2}</devicePort><deviceModel>{3}</deviceModel><deviceName>{4}</deviceName></result>", -2, deviceIp, devicePort, deviceModel, SecurityElement.Escape(deviceName)));
                }
                else
                {
                    // Groups are matched by the Product-ID-Minor value gathered from Login.cgi,
                    // with single quotes doubled for the SQL literal.
                    query = String.Format("SELECT device_group_id, is_NVR, is_DVR FROM privilege_device_group WHERE device_group_name='{0}'", deviceGroupName.Replace("'", "''"));
                    DT = DA.GetInfoData(query).Tables[0];

                    if (DT.Rows.Count > 0) //append device - group exist
                    {
                        DataRow DR = DT.Rows[0];

                        // An existing group's stored is_NVR and is_DVR flags decide how the device
                        // is registered, instead of the type guessed from the product name.
                        deviceGroupID = DR["device_group_id"].ToString();
                        isNVR = Convert.ToInt32(DR["is_NVR"]);
                        isDVR = Convert.ToInt32(DR["is_DVR"]);

                        XmlDocument resultX = new XmlDocument();

                        // An NVR is stored as one device row carrying the full channel count. The
                        // add routine is picked by whether the address was a hostname.
                        if (isNVR == 1)
                        {
                            if (!isDDNS)
                                resultX = AddNewDevice(deviceGroupID, deviceName, deviceIp, devicePort, 0, 1, 0, username, password, r_deviceFunction, false, -1, maxDevices, resetFr, resetBr, false, isLocal, isDDNS, deviceChannel, ezDeviceId, "Unknown", "");
                            else
                                resultX = AddNewDdnsDevice(deviceGroupID, deviceName, deviceIp, devicePort, 0, 1, 0, username, password, r_deviceFunction, false, -1, maxDevices, resetFr, resetBr, false, isLocal, isDDNS, deviceChannel, "Unknown");

                            result.LoadXml(String.Format("<result><status>{0}</status><deviceIp>{1}</deviceIp><devicePort>{2}</devicePort><deviceModel>{3}</deviceModel><deviceName>{4}</deviceName><totalChannels>{5}</totalChannels></result>", 2, deviceIp, devicePort, deviceModel, SecurityElement.Escape(deviceName), deviceChannel));

                            // The summary nodes (status 2, address, model, name, totalChannels)
                            // belong to a different XmlDocument, so they must be imported before
                            // being appended to the root of the add routine's own result. The
                            // caller then receives both sets of elements.
                            foreach (XmlNode node in result.DocumentElement.ChildNodes)
                            {
                                XmlNode importNode = resultX.ImportNode(node, true);

                                resultX.DocumentElement.AppendChild(importNode);
                            }

                            result = resultX;
                        }
                        else if (isDVR == 1)
                        {
                            string device_name_t = deviceName;
                            bool multipleBusy = false;

                            // Channel initialisation on the device is only attempted when the
                            // caller asks for it and the device is local and addressed by IP, and
                            // it is done before any channel rows are written.
                            if (initDVR && isLocal && !isDDNS)
                                InitMultiChannel(deviceIp, devicePort, deviceChannel, username, password);

                            XmlDocument resultMul = new XmlDocument();
                            int baseDeviceId = 0;
                            int localChan = deviceChannel;

                            // The loop runs deviceChannel + 1 times. Iteration 0 registers the
                            // base device under the plain name with the full channel count. For
                            // deviceChannel = 4, iterations 1 to 4 then add deviceName_1 to
                            // deviceName_4, each with one channel.
                            for (int i = 0; i <= deviceChannel; i++)
                            {
                                if (i > 0)
                                {
                                    device_name_t = deviceName + "_" + i;
                                    localChan = 1;
                                }

                                string vloss_status_t = "Unknown";

                                // The scanned-device record, if any, supplies a per-channel
                                // video-loss status indexed by channel number. Without a record,
                                // every channel is stored as Unknown.
                                ScannedDevice scannedDevice = GetScannedDeviceByIpPort(deviceIp, devicePort);
                                if (scannedDevice != null)
                                {
                                    if (scannedDevice.DeviceVlossTable[i] != null)
                                    {
                                        vloss_status_t = scannedDevice.DeviceVlossTable[i].ToString();
                                    }
                                    else if (deviceChannel == 9 && i == 9)
                                    { //water fix scanned devices dont return the 9th channel correctly
                                        vloss_status_t = "Normal";
                                    }
                                }

                                // IP-addressed DVRs store every channel through AddNewDevice. For
                                // DDNS, the base row has to be created first because later
                                // channels need its ID.
                                if (!isDDNS)
                                    AddNewDevice(deviceGroupID, device_name_t, deviceIp, devicePort, i, 0, 1, username, password, r_deviceFunction, true, -1, maxDevices, resetFr, resetBr, false, isLocal, isDDNS, localChan, ezDeviceId, vloss_status_t, "");
                                else
                                { //on multiple channel ddns device
                                    if (i == 0)
                                    {
                                        resultMul = AddNewDdnsDevice(deviceGroupID, device_name_t, deviceIp, devicePort, i, 0, 1, username, password, r_deviceFunction, true, -1, maxDevices, resetFr, resetBr, false, isLocal, isDDNS, localChan, vloss_status_t);

                                        XmlNodeList ndIdList = resultMul.GetElementsByTagName("newDeviceIds");
                                        XmlNode ndId = ndIdList[0];
                                        // The base device ID is read from the newDeviceId child of
                                        // the first newDeviceIds element in the add result, and it
                                        // is passed to every following AddDdnsDvrChannel call.
                                        baseDeviceId = int.Parse(ndId["newDeviceId"].InnerText);
                                    }
                                    else
                                        AddDdnsDvrChannel(deviceGroupID, device_name_t, deviceIp, devicePort, i, 0, 1, username, password, r_deviceFunction, deviceVideoDefault, true, -1, maxDevices, resetFr, resetBr, false, isLocal, isDDNS, baseDeviceId, localChan, vloss_status_t);
                                }
                            }

                            if (multipleBusy)
                                result.LoadXml(String.Format("<result><status>{0}</status><deviceIp>{1}</deviceIp><devicePort>{2}</devicePort><deviceModel>{3}</deviceModel><deviceName>{4}</deviceName><totalChannels>{5}</totalChannels></result>", -2, deviceIp, devicePort, deviceModel, SecurityElement.Escape(deviceName), deviceChannel));
                            else
                            {
                                result.LoadXml(String.Format("<result><status>{0}</status><deviceIp>{1}</deviceIp><devicePort>{2}</devicePort><deviceModel>{3}</deviceModel><deviceName>{4}</deviceName><totalChannels>{5}</totalChannels></result>", 3, deviceIp, devicePort, deviceModel, SecurityElement.Escape(deviceName), deviceChannel));
                            }
                        }
                        else
                        {
                            // A device that is neither NVR nor DVR is stored as a single-channel
                            // device with video-loss status Normal.
                            AddNewDevice(deviceGroupID, deviceName, deviceIp, devicePort, 0, 0, 0, username, password, r_deviceFunction, true, 0, maxDevices, resetFr, resetBr, false, isLocal, isDDNS, 1, ezDeviceId, "Normal", "");

                            query = "SELECT device_group_id FROM privilege_device WHERE device_id = (SELECT MAX(device_id) FROM privilege_device)";
                            // The reported deviceModel is replaced by the group ID of the row with
                            // the largest device_id, which is taken to be the device just added.
                            deviceModel = DA.GetInfoData(query).Tables[0].Rows[0][0].ToString();
                            result.LoadXml(String.Format("<result><status>{0}</status><deviceIp>{1}</deviceIp><devicePort>{2}</devicePort><deviceModel>{3}</deviceModel><deviceName>{4}</deviceName></result>", 1, deviceIp, devicePort, deviceModel, SecurityElement.Escape(deviceName)));
                        }
                    }
                    else //new device and we need to create group
                    {
                        // These flags fill the new group row. PTZ support sets both is_PTZ and
                        // is_joystick, and DVR_channels stays 0 unless the device is a DVR.
                        int ptz = 0;
                        int nvr = 0;
                        int dvr = 0;
                        int chan = 0;

                        // The PTZ test uses the Capability.cgi DeviceName, which stays empty for
                        // NVRs and DVRs, so groups created for them are never flagged as PTZ.
                        if (r_deviceProductName.Contains("PTZ"))
                        {
                            ptz = 1;
                        }

                        if (info_type == "NVR")
                        {
                            nvr = 1;
                        }
                        else if (info_type == "DVR")
                        {
                            dvr = 1;
                            chan = deviceChannel;
                        }

                        // All text values have their single quotes doubled. The group path is
                        // always the IPCamera.swf image, whatever the device type.
                        query = string.Format("INSERT INTO privilege_device_group (device_group_name, device_group_info, device_group_path, best_quality, is_PTZ, is_joystick, is_DVR, is_NVR, DVR_channels) VALUES ('{0}', '{1}', '{2}', '{3}', {4}, {5}, {6}, {7}, {8})", deviceGroupName.Replace("'", "''"), deviceGroupInfo.Replace("'", "''"), "MDCMSWS/images/IPCamera.swf", r_deviceVideoDefault.Replace("'", "''"), ptz, ptz, dvr, nvr, chan);
                        deviceGroupID = DA.AddInfoData(query).ToString();

                        query = "SELECT MAX(device_group_id) AS lastId FROM privilege_device_group";
                        // The value returned by AddInfoData is discarded, and the group ID is
                        // re-read as the highest device_group_id, which this code takes to be the
                        // row just inserted.
                        deviceGroupID = DA.GetInfoData(query).Tables[0].Rows[0]["lastId"].ToString();

                        isNVR = nvr;
                        isDVR = dvr;

                        XmlDocument resultX = new XmlDocument();

                        // Once the group exists, a new device is registered exactly as in the
                        // existing-group branch, using the flags just derived from info_type.
                        if (isNVR == 1)
                        {
                            if (!isDDNS)
                                resultX = AddNewDevice(deviceGroupID, deviceName, deviceIp, devicePort, 0, 1, 0, username, password, r_deviceFunction, false, -1, maxDevices, resetFr, resetBr, false, isLocal, isDDNS, deviceChannel, ezDeviceId, "Unknown", "");
                            else
                                resultX = AddNewDdnsDevice(deviceGroupID, deviceName, deviceIp, devicePort, 0, 1, 0, username, password, r_deviceFunction, false, -1, maxDevices, resetFr, resetBr, false, isLocal, isDDNS, deviceChannel, "Unknown");

                            result.LoadXml(string.Format("<result><status>{0}</status><deviceIp>{1}</deviceIp><devicePort>{2}</devicePort><deviceModel>{3}</deviceModel><deviceName>{4}</deviceName><totalChannels>{5}</totalChannels></result>", 2, deviceIp, devicePort, deviceModel, SecurityElement.Escape(deviceName), deviceChannel));

                            foreach (XmlNode node in result.DocumentElement.ChildNodes)
                            {
                                XmlNode importNode = resultX.ImportNode(node, true);

                                resultX.DocumentElement.AppendChild(importNode);
                            }

                            result = resultX;
                        }
                        else if (isDVR == 1)
                        {
                            string device_name_t = deviceName;
                            bool multipleBusy = false;

                            // As in the existing-group branch, channel initialisation needs
                            // initDVR, a local device and a plain IP address.
                            if (initDVR && isLocal && !isDDNS)
                                InitMultiChannel(deviceIp, devicePort, deviceChannel, username, password);

                            XmlDocument resultMul = new XmlDocument();
                            int baseDeviceId = 0;
                            int localChan = deviceChannel;

                            // Same channel layout as above: the base device plus deviceChannel
                            // numbered channels, each later one holding a single channel.
                            for (int i = 0; i <= deviceChannel; i++)
                            {
                                if (i > 0)
                                {
                                    device_name_t = deviceName + "_" + i;
                                    localChan = 1;
                                }

                                string vloss_status_t = "Unknown";
                                // Unlike the existing-group branch, no fallback applies to a
                                // missing entry for channel 9, so such a channel stays Unknown.
                                ScannedDevice scannedDevice = GetScannedDeviceByIpPort(deviceIp, devicePort);
                                if (scannedDevice != null)
                                {
                                    if (scannedDevice.DeviceVlossTable[i] != null)
                                    {
                                        vloss_status_t = scannedDevice.DeviceVlossTable[i].ToString();
                                    }
                                }

                                if (!isDDNS)
                                    AddNewDevice(deviceGroupID, device_name_t, deviceIp, devicePort, i, 0, 1, username, password, r_deviceFunction, true, -1, maxDevices, resetFr, resetBr, false, isLocal, isDDNS, localChan, ezDeviceId, vloss_status_t, "");
                                else
                                { //on multiple channel ddns device
                                    // Channel 0 must go first through AddNewDdnsDevice, because
                                    // the base ID it returns is required by each later
                                    // AddDdnsDvrChannel call.
                                    if (i == 0)
                                    {
                                        resultMul = AddNewDdnsDevice(deviceGroupID, device_name_t, deviceIp, devicePort, i, 0, 1, username, password, r_deviceFunction, true, -1, maxDevices, resetFr, resetBr, false, isLocal, isDDNS, localChan, vloss_status_t);

                                        XmlNodeList ndIdList = resultMul.GetElementsByTagName("newDeviceIds");
                                        XmlNode ndId = ndIdList[0];
                                        baseDeviceId = int.Parse(ndId["newDeviceId"].InnerText);
                                    }
                                    else
                                        AddDdnsDvrChannel(deviceGroupID, device_name_t, deviceIp, devicePort, i, 0, 1, username, password, r_deviceFunction, deviceVideoDefault, true, -1, maxDevices, resetFr, resetBr, false, isLocal, isDDNS, baseDeviceId, localChan, vloss_status_t);
                                }
                            }

                            if (multipleBusy)
                                result.LoadXml(String.Format("<result><status>{0}</status><deviceIp>{1}</deviceIp><devicePort>{2}</devicePort><deviceModel>{3}</deviceModel><deviceName>{4}</deviceName><totalChannels>{5}</totalChannels></result>", -2, deviceIp, devicePort, deviceModel, SecurityElement.Escape(deviceName), deviceChannel));
                            else
                            {
                                result.LoadXml(String.Format("<result><status>{0}</status><deviceIp>{1}</deviceIp><devicePort>{2}</devicePort><deviceModel>{3}</deviceModel><deviceName>{4}</deviceName><totalChannels>{5}</totalChannels></result>", 3, deviceIp, devicePort, deviceModel, SecurityElement.Escape(deviceName), deviceChannel));
                            }
                        }
                        else
                        {
                            // Single devices in a newly created group are stored and reported
                            // exactly as in the existing-group branch, with deviceModel taken from
                            // the newest device row.
                            AddNewDevice(deviceGroupID, deviceName, deviceIp, devicePort, 0, 0, 0, username, password, r_deviceFunction, true, 0, maxDevices, resetFr, resetBr, false, isLocal, isDDNS, 1, ezDeviceId, "Normal", "");

                            query = "SELECT device_group_id FROM privilege_device WHERE device_id = (SELECT MAX(device_id) FROM privilege_device)";
                            deviceModel = DA.GetInfoData(query).Tables[0].Rows[0][0].ToString();
                            result.LoadXml(String.Format("<result><status>{0}</status><deviceIp>{1}</deviceIp><devicePort>{2}</devicePort><deviceModel>{3}</deviceModel><deviceName>{4}</deviceName></result>", 1, deviceIp, devicePort, deviceModel, SecurityElement.Escape(deviceName)));
                        }
                    }
                }
            }
            else
            {
                // Status -1 is also returned when the capability answer begins with "false", even
                // though the login succeeded.
                result.LoadXml(String.Format("<result><status>{0}</status><deviceIp>{1}</deviceIp><devicePort>{2}</devicePort><deviceModel>{3}</deviceModel><deviceName>{4}</deviceName></result>", -1, deviceIp, devicePort, deviceModel, SecurityElement.Escape(deviceName)));
            }

            // The limit, NVR, DVR and single-device paths all end here with whatever document
            // their branch loaded. On the NVR path that is the add routine's own result with the
            // summary nodes appended.
            return result;
        }
	}
}
