/*
 * Reads identity and capability data from cameras, NVRs and DVRs through their Login.cgi and
 * Capability.cgi responses and writes it into the device tables. It also renames, re-addresses,
 * deletes and groups devices, both in the database and in the in-memory lists such as ListDevice
 * and ListGroup. Device responses arrive as newline-separated key=value text, and a first line
 * reading "false" is treated as a failed login before any key is read. NVR and DVR parents are
 * tied to their channels through avmediaserver rows that share the parent's IP and port. Deletion
 * is split: DeleteDeviceById builds most statements and returns them up through DeleteDevice,
 * while group and live-layout rewrites are handed to DA inside the method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Xml.Serialization;

namespace VMS
{
    public partial class Controller
    {
        #region REFRESH and UPDATE

        /// ============================================================
        /// <summary>
        /// update device info within client's database (no need for login or parsing);
        /// used when updating upnp, force ping and add device and when adding device from web browser ip list
        /// </summary>
        /// <param name="device"></param>
        /// <param name="isLongTimeout"></param>
        /// ============================================================
        public String UpdateDevice(Device device, bool isLongTimeout)
        {
            // The branch is chosen by whether DeviceId equals DeviceParentId and by the
            // IsNVR/IsDVR flags, tested in this order: parent NVR, parent DVR, DVR channel, then
            // everything else. A device that is its own parent and is flagged both NVR and DVR
            // therefore takes the NVR path.
            UpdateExpanderStatus();

            // intHttp becomes 1 only when a parsed response carries HTTP-PUSH=YES, and it is
            // written to support_push. A device whose response has no such line is therefore
            // stored with 0.
            int intHttp = 0;
            // This is the return value. Only the DVR-channel branch and the individual-device
            // branch replace it, so refreshing a parent NVR or parent DVR always returns "-".
            String strOEM = "-";

            //IP - AVNVS
            if (device.DeviceId == device.DeviceParentId && device.IsNVR == "1")
            {
                // For a parent NVR, the parent is probed once with its own stored credentials and
                // a timeout of 2000. The parsed values are then copied onto every channel row
                // found below.
                String strDeviceName = "";
                String strGroup = "";
                String strOEMIP = "-";
                String strVideoFormat = "MPEG4";
                // Each response line is split on '=' with the key at index 0 and the value at
                // index 1. For example, "Video-Default=H264" sets strVideoFormat to "H264", while
                // a response without that key leaves the "MPEG4" default.
                String[] tmpStr = GetResultFromConfigCGI(device.DeviceIp, device.DevicePort, device.DeviceUsername, device.DevicePassword, "Login.cgi", "", "", 2000).Split('\n');
                // A first line of "false" skips every database write, so a failed login leaves the
                // channels' stored values untouched.
                if (tmpStr[0] != "false")
                {
                    strDeviceName = "";
                    strGroup = "";
                    strOEMIP = "-";
                    for (int i = 0; i < tmpStr.Length; i++)
                    {
                        if (tmpStr[i].Split('=')[0] == "Product-Name")
                        {
                            strDeviceName = tmpStr[i].Split('=')[1];
                        }
                        else if (tmpStr[i].Split('=')[0] == "Product-ID-Minor")
                        {
                            strGroup = tmpStr[i].Split('=')[1];
                        }
                        else if (tmpStr[i].Split('=')[0] == "OEM-Name")
                        {
                            strOEMIP = tmpStr[i].Split('=')[1];
                        }
                        else if (tmpStr[i].Split('=')[0] == "HTTP-PUSH" && tmpStr[i].Split('=')[1] == "YES")
                            intHttp = 1;
                        else if (tmpStr[i].Split('=')[0] == "Video-Default")
                        {
                            strVideoFormat = tmpStr[i].Split('=')[1];
                        }
                    }

                    // Product-Name acts as the gate: if it is missing, nothing is written, even
                    // when other keys were read.
                    if (strDeviceName != "")
                    {

                        String deviceGroup = "";
                        // Product-ID-Minor is used as the model group name. When no
                        // privilege_device_group row carries that name, deviceGroup stays empty
                        // and the channels keep their current group ids; unlike the
                        // individual-device branch, no group is created here.
                        String sql00 = string.Format("SELECT device_group_id FROM privilege_device_group WHERE device_group_name='{0}'", EscapeSqlText(strGroup));
                        DataTable dt00 = DA.GetInfoData(sql00).Tables[0];
                        if (dt00.Rows.Count > 0)
                        {
                            deviceGroup = dt00.Rows[0]["device_group_id"].ToString();
                        }

                        // Channels are the avmediaserver rows whose SourceIp and SourcePort match
                        // the parent. Each row's DeviceId is then used as device_id in the
                        // privilege tables.
                        sql00 = string.Format("SELECT DeviceId FROM avmediaserver WHERE SourceIp = '{0}' and SourcePort = '{1}'", device.DeviceIp, device.DevicePort);
                        DataTable dtAVNVRChannel = DA.GetInfoData(sql00).Tables[0];

                        for (int i = 0; i < dtAVNVRChannel.Rows.Count; i++)
                        {
                            DataRow drAVNVRChannel = dtAVNVRChannel.Rows[i];
                            String strChannelId = drAVNVRChannel["DeviceId"].ToString();

                            // Each channel gets the OEM name and push flag in privilege_device,
                            // and the live format in both privilege_device_additional and
                            // privilege_device_camera_direct.
                            sql00 = string.Format("UPDATE privilege_device SET device_info = '{0}', support_push = {1} WHERE device_id = {2}", EscapeSqlText(strOEMIP), intHttp, strChannelId);
                            DA.UpdateInfoData(sql00);
                            sql00 = string.Format("UPDATE privilege_device_additional SET live_format = '{0}' WHERE device_id = {1}", EscapeSqlText(strVideoFormat), strChannelId);
                            DA.UpdateInfoData(sql00);
                            sql00 = string.Format("UPDATE privilege_device_camera_direct SET live_format = '{0}' WHERE DeviceId = {1}", EscapeSqlText(strVideoFormat), strChannelId);
                            DA.UpdateInfoData(sql00);
                            if (deviceGroup != "")
                            {
                                sql00 = string.Format("UPDATE privilege_device SET device_group_id = {0} WHERE device_id = {1}", deviceGroup, strChannelId);
                                DA.UpdateInfoData(sql00);
                            }
                        }
                    }
                }
            }

            else if (device.DeviceId == device.DeviceParentId && device.IsDVR == "1")
            {
                // A parent DVR uses the same probe, parse and channel lookup as the parent NVR
                // branch above. The only difference is that privilege_device_camera_direct is not
                // updated for its channels.
                String strDeviceName = "";
                String strGroup = "";
                String strOEMIP = "-";
                String strVideoFormat = "MPEG4";
                String[] tmpStr = GetResultFromConfigCGI(device.DeviceIp, device.DevicePort, device.DeviceUsername, device.DevicePassword, "Login.cgi", "", "", 2000).Split('\n');
                if (tmpStr[0] != "false")
                {
                    strDeviceName = "";
                    strGroup = "";
                    strOEMIP = "-";
                    for (int i = 0; i < tmpStr.Length; i++)
                    {
                        if (tmpStr[i].Split('=')[0] == "Product-Name")
                        {
                            strDeviceName = tmpStr[i].Split('=')[1];
                        }
                        else if (tmpStr[i].Split('=')[0] == "Product-ID-Minor")
                        {
                            strGroup = tmpStr[i].Split('=')[1];
                        }
                        else if (tmpStr[i].Split('=')[0] == "OEM-Name")
                        {
                            strOEMIP = tmpStr[i].Split('=')[1];
                        }
                        else if (tmpStr[i].Split('=')[0] == "HTTP-PUSH" && tmpStr[i].Split('=')[1] == "YES")
                            intHttp = 1;
                        else if (tmpStr[i].Split('=')[0] == "Video-Default")
                        {
                            strVideoFormat = tmpStr[i].Split('=')[1];
                        }
                    }

                    if (strDeviceName != "")
                    {

                        String deviceGroup = "";
                        String sql00 = string.Format("SELECT device_group_id FROM privilege_device_group WHERE device_group_name='{0}'", EscapeSqlText(strGroup));
                        DataTable dt00 = DA.GetInfoData(sql00).Tables[0];
                        if (dt00.Rows.Count > 0)
                        {
                            deviceGroup = dt00.Rows[0]["device_group_id"].ToString();
                        }

                        sql00 = string.Format("SELECT DeviceId FROM avmediaserver WHERE SourceIp = '{0}' and SourcePort = '{1}'", device.DeviceIp, device.DevicePort);
                        DataTable dtAVNVRChannel = DA.GetInfoData(sql00).Tables[0];

                        for (int i = 0; i < dtAVNVRChannel.Rows.Count; i++)
                        {
                            DataRow drAVNVRChannel = dtAVNVRChannel.Rows[i];
                            String strChannelId = drAVNVRChannel["DeviceId"].ToString();

                            sql00 = string.Format("UPDATE privilege_device SET device_info = '{0}', support_push = {1} WHERE device_id = {2}", EscapeSqlText(strOEMIP), intHttp, strChannelId);
                            DA.UpdateInfoData(sql00);
                            sql00 = string.Format("UPDATE privilege_device_additional SET live_format = '{0}' WHERE device_id = {1}", EscapeSqlText(strVideoFormat), strChannelId);
                            DA.UpdateInfoData(sql00);

                            if (deviceGroup != "")
                            {
                                sql00 = string.Format("UPDATE privilege_device SET device_group_id = {0} WHERE device_id = {1}", deviceGroup, strChannelId);
                                DA.UpdateInfoData(sql00);
                            }
                        }
                    }
                }
            }

            else if (device.DeviceId != device.DeviceParentId && device.IsDVR == "1")
            {
                // For a DVR channel, the group id and the is_osdmenu value come from
                // GetDvrChGroupId and CheckDVRFeatures rather than from Login.cgi. Any exception
                // in this block, including an empty result at Rows[0], is caught and written to
                // the debug output. The method then continues, and strOEM keeps whatever value it
                // had reached.
                try
                {
                    String strDvrChGroupId = GetDvrChGroupId(device.DeviceUsername, device.DevicePassword, device.DeviceIp, device.DevicePort, device.DeviceChannel);
                    String strIsDvrLinear = CheckDVRFeatures(device.DeviceUsername, device.DevicePassword, device.DeviceIp, device.DevicePort, device.DeviceChannel);

                    // The placeholders appear in the order {0}, {2}, {1}. Argument 0 is the group
                    // id, 2 is the feature value stored in is_osdmenu, and 1 is the device id used
                    // in the WHERE clause.
                    String sql00 = string.Format("UPDATE privilege_device SET dvrch_group_id = {0}, is_osdmenu = {2} WHERE device_id = {1}", strDvrChGroupId, device.DeviceId, strIsDvrLinear);
                    DA.UpdateInfoData(sql00);

                    // A group id of "0" means no group was resolved, so the name lookup is skipped
                    // and "-" is returned.
                    if (strDvrChGroupId != "0")
                    {
                        sql00 = "SELECT device_group_name FROM privilege_device_group WHERE device_group_id = " + strDvrChGroupId;
                        string strDeviceGroupName = DA.GetInfoData(sql00).Tables[0].Rows[0]["device_group_name"].ToString();
                        if (strDeviceGroupName != "")
                        {
                            // Names containing "AVT Series" or "PTZ" become the label unchanged.
                            // Every other name is first reduced by CleanLetters and then prefixed
                            // with "AVT", so that label depends on what CleanLetters keeps.
                            if (strDeviceGroupName.Contains("AVT Series"))
                                strOEM = strDeviceGroupName;
                            else if (strDeviceGroupName.Contains("PTZ"))
                                strOEM = strDeviceGroupName;
                            else
                                strOEM = "AVT" + CleanLetters(strDeviceGroupName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("EXCEPTION IN UpdateDevice: " + ex.Message);
                }
            }

            else // individual camera, also single nvr channel (when w/o parent login)
            {
                // This branch covers individual cameras and NVR channels refreshed without their
                // parent, each probed directly. intSdCard follows an SD-Card=YES line in the same
                // way that intHttp follows HTTP-PUSH.
                int intSdCard = 0;
                String username = device.DeviceUsername;
                String password = device.DevicePassword;

                // An NVR channel that is not a parent is logged into with fixed credentials
                // instead of the stored ones, so the stored username and password play no part in
                // this probe.
                if (device.IsNVR == "1" && !device.IsParent) //when w/o parent login
                {
                    username = "admin";     //use admin/user login for nvr channels
                    password = "admin";
                }

                //DEVICENAME
                String strDeviceName = "";
                String strGroup = "";
                String strMac = "";
                String strOEMIP = "-";
                String strVideoFormat = "MPEG4";
                String[] sResult;

                // isLongTimeout selects GetResultFromConfigCGILongTimeout for the Login.cgi
                // request. The same flag also decides whether Reload.cgi is sent at the end of the
                // method.
                if (isLongTimeout)
                    sResult
                        = GetResultFromConfigCGILongTimeout(device.DeviceIp, device.DevicePort, username, password, "Login.cgi", "", "").Split('\n');
                else
                    sResult
                        = GetResultFromConfigCGIET(device.DeviceIp, device.DevicePort, username, password, "Login.cgi", "", "").Split('\n');

                // If the probe fails, the else block at the bottom acts only on NVR channels. Any
                // other device is left unchanged, and "-" is returned.
                if (sResult[0] != "false")
                {
                    strDeviceName = "";
                    strGroup = "";
                    strMac = "";
                    strOEMIP = "-";
                    // HTTP-PUSH is honoured only when DeviceChannel is "0", so a device on any
                    // other channel is stored with support_push = 0 by this branch.
                    for (int j = 0; j < sResult.Length; j++)
                    {
                        //Device Name, Model , MAC Address, OEM Name
                        if (sResult[j].Split('=')[0] == "Product-Name")
                        {
                            strDeviceName = sResult[j].Split('=')[1];
                        }
                        else if (sResult[j].Split('=')[0] == "Product-ID-Minor")
                        {
                            strGroup = sResult[j].Split('=')[1];
                        }
                        else if (sResult[j].Split('=')[0] == "MAC-Address")
                        {
                            strMac = sResult[j].Split('=')[1];
                        }
                        else if (sResult[j].Split('=')[0] == "OEM-Name")
                        {
                            strOEMIP = sResult[j].Split('=')[1];
                        }
                        else if (device.DeviceChannel == "0" && sResult[j].Split('=')[0] == "HTTP-PUSH" && sResult[j].Split('=')[1] == "YES")
                            intHttp = 1;
                        else if (sResult[j].Split('=')[0] == "SD-Card" && sResult[j].Split('=')[1] == "YES")
                            intSdCard = 1;
                        else if (sResult[j].Split('=')[0] == "Video-Default")
                        {
                            strVideoFormat = sResult[j].Split('=')[1];
                        }
                    }

                    // Two specific Product-ID-Minor values replace the OEM name with fixed labels
                    // before it becomes both device_info and the return value. Any other value
                    // keeps the OEM-Name from the response, or "-" when that key was absent.
                    if (strGroup == "804")
                        strOEMIP = "AVN80X";
                    else if (strGroup == "362")
                        strOEMIP = "AVN362";
                    strOEM = strOEMIP;

                    // As in the parent branches, Product-Name gates every write below.
                    if (strDeviceName != "")
                    {
                        // The SD-card flag is written twice: to the privilege_device_group row
                        // whose id is DeviceModelId, and to the device's own sd_card column. The
                        // group-level value therefore reflects whichever device using that model
                        // id was probed last.
                        String sql00 = string.Format("UPDATE privilege_device_group SET is_CameraStorage = {0} WHERE device_group_id = {1}", intSdCard, device.DeviceModelId);
                        DA.UpdateInfoData(sql00);
                        sql00 = string.Format("UPDATE privilege_device SET device_info = '{0}', support_push = {1}, sd_card = {2} WHERE device_id = {3}", EscapeSqlText(strOEMIP), intHttp, intSdCard, device.DeviceId);
                        DA.UpdateInfoData(sql00);
                        sql00 = string.Format("UPDATE privilege_device_additional SET live_format = '{0}', device_mac = '{1}' WHERE device_id = {2}", EscapeSqlText(strVideoFormat), EscapeSqlText(strMac), device.DeviceId);
                        DA.UpdateInfoData(sql00);

                        //check if device group(model) already exists
                        sql00 = string.Format("SELECT device_group_id FROM privilege_device_group WHERE device_group_name='{0}'", EscapeSqlText(strGroup));
                        // Model groups are matched by Product-ID-Minor. An existing row is reused;
                        // otherwise a new one is created below, but only for recognised device
                        // types.
                        DataTable dt00 = DA.GetInfoData(sql00).Tables[0];
                        if (dt00.Rows.Count > 0)
                        {
                            // NVR channels keep their group id and live format in
                            // privilege_device_camera_direct, whereas other devices store the
                            // group id in privilege_device.
                            if (device.IsNVR == "1")
                            {
                                sql00 = string.Format("UPDATE privilege_device_camera_direct SET device_group_id = '{0}', live_format = '{1}' WHERE DeviceId = {2}", dt00.Rows[0]["device_group_id"], EscapeSqlText(strVideoFormat), device.DeviceId);
                            }
                            else
                            {
                                sql00 = string.Format("UPDATE privilege_device SET device_group_id = {0} WHERE device_id = {1}", dt00.Rows[0]["device_group_id"], device.DeviceId);
                            }
                            DA.UpdateInfoData(sql00);
                        }
                        else // add device group (model)
                        {
                            // The device type is taken from substrings of Product-Name, tested in
                            // the order NVR, DVR, IP, then IOBOX/SMART_BOX, and the first match
                            // wins. For example, a name containing both "NVR" and "IP" is classed
                            // as an NVR.
                            string deviceType = "Unknown Device";
                            if (strDeviceName.Contains("NVR")) // check for kind of device
                            {
                                deviceType = "NVR";
                            }
                            else if (strDeviceName.Contains("DVR"))
                            {
                                deviceType = "DVR";
                            }
                            else if (strDeviceName.Contains("IP"))
                            {
                                deviceType = "IP Camera";
                            }
                            else if (strDeviceName.Contains("IOBOX") || strDeviceName.Contains("SMART_BOX"))
                            {
                                deviceType = "Unsupported Device";
                            }
                            else if (strDeviceName == "")
                            {
                                deviceType = "Unknown Device";
                            }
                            else
                            {
                                deviceType = "Unknown Device";
                            }

                            // Only the NVR, DVR and IP Camera types create a group. Unsupported or
                            // unrecognised devices get no new group and keep their current group
                            // id.
                            if (deviceType != "Unsupported Device" && deviceType != "Unknown Device")
                            {
                                // query camera attributes like ptz, resolution, zoom etc.
                                String strDeviceName2 = "";
                                String strResolution = "HD1080P";
                                String strPtzSpeaker = "";
                                // Capability.cgi is always read with the long timeout, whatever
                                // isLongTimeout was. If this request fails, the new group is
                                // stored with the defaults: no PTZ, no zoom and HD1080P.
                                sResult
                                    = GetResultFromConfigCGILongTimeout(device.DeviceIp, device.DevicePort, username, password, "/cgi-bin/nobody/Capability.cgi", "get", "").Split('\n');
                                if (sResult[0] != "false")
                                {
                                    strDeviceName2 = "";
                                    strResolution = "HD1080P";
                                    for (int j = 0; j < sResult.Length; j++)
                                    {
                                        if (sResult[j].Split('=')[0] == "DeviceName")
                                        {
                                            strDeviceName2 = sResult[j].Split('=')[1];
                                        }
                                        else if (sResult[j].Split('=')[0] == "Capability.Video.Resolution")
                                        {
                                            // Only the first entry of the comma-separated
                                            // resolution list is kept; for example,
                                            // "HD1080P,HD720P" gives "HD1080P".
                                            strResolution = sResult[j].Split('=')[1].Split(',')[0];
                                        }
                                        else if (sResult[j].Split('=')[0] == "Capability.PTZ")
                                        {
                                            // The whole PTZ capability value is kept, and it is
                                            // tested for "Zoom" below.
                                            strPtzSpeaker = sResult[j].Split('=')[1];
                                        }
                                    }
                                }

                                // set default attributes
                                int pPtz = 0;       // device ptz
                                int pZoom = 0;      // device digital zoom
                                int pNvr = 0;       // device nvr
                                int pDvr = 0;       // device dvr
                                int pCh = 0;        // device dvr channels

                                // PTZ is detected from Capability's DeviceName, not from
                                // Product-Name. pPtz is written to both is_PTZ and is_joystick.
                                if (strDeviceName2.Contains("PTZ")) // check for ptz
                                {
                                    pPtz = 1;
                                }

                                if (strPtzSpeaker.Contains("Zoom")) // check if device has digital zoom functionality
                                {
                                    pZoom = 1;
                                }

                                if (deviceType == "NVR") // check for nvr
                                {
                                    pNvr = 1;
                                }

                                // No channel count is read from the device here, so a new DVR
                                // model is stored with 16 channels.
                                if (deviceType == "DVR") // check for dvr
                                {
                                    pDvr = 1;
                                    pCh = 16;//default 16 channels
                                }

                                // construct metadata for new device group
                                sql00 = string.Format("INSERT INTO privilege_device_group (device_group_name, device_group_info, device_group_path, best_quality, is_PTZ, is_joystick, is_Zoom, is_DVR, is_NVR, is_CameraStorage, DVR_channels) VALUES ('{0}', '{1}', '{2}', '{3}', {4}, {5}, {6}, {7}, {8}, {9}, {10})", EscapeSqlText(strGroup), EscapeSqlText(strOEMIP), "MDCMSWS/images/IPCamera.swf", EscapeSqlText(strResolution), pPtz, pPtz, pZoom, pDvr, pNvr, intSdCard, pCh);
                                // The new row gets a fixed device_group_path, the probed device's
                                // SD-card flag as is_CameraStorage, and the OEM label as
                                // device_group_info.
                                int intGroupId = DA.AddInfoData(sql00);

                                // query newly inserted device group id
                                sql00 = "SELECT MAX(device_group_id) AS lastId FROM privilege_device_group";
                                // The value returned by DA.AddInfoData is replaced with the
                                // largest device_group_id in the table, which is taken to be the
                                // row just inserted.
                                intGroupId = Int32.Parse(DA.GetInfoData(sql00).Tables[0].Rows[0]["lastId"].ToString());

                                // update device with new group id
                                if (device.IsNVR == "1")
                                {
                                    sql00 = string.Format("UPDATE privilege_device_camera_direct SET device_group_id = '{0}', live_format = '{1}' WHERE DeviceId = {2}", intGroupId, EscapeSqlText(strVideoFormat), device.DeviceId);
                                }
                                else
                                {
                                    sql00 = string.Format("UPDATE privilege_device SET device_group_id = {0} WHERE device_id = {1}", intGroupId, device.DeviceId);
                                }
                                DA.UpdateInfoData(sql00);
                            }
                        }
                    }
                }
                else
                {
                    // On a failed login for an NVR channel, device_info is cleared and the
                    // camera_direct group id is set back to a fixed value. Both statements are
                    // sent together through DA.UpdateBatchInfoData.
                    if (device.IsNVR == "1")
                    {
                        List<String> sqlList = new List<String>();
                        String sql00 = string.Format("UPDATE privilege_device SET device_info = '' WHERE device_id = {0}", device.DeviceId);
                        sqlList.Add(sql00);
                        sql00 = string.Format("UPDATE privilege_device_camera_direct SET device_group_id = '{0}' WHERE DeviceId = {1}", 9, device.DeviceId); // reset assigned group id, in case of username/password change
                        sqlList.Add(sql00);
                        DA.UpdateBatchInfoData(sqlList);
                    }
                }
            }

            // Reload.cgi is sent to StrRemoteRecordIp and StrRemoteRecordPort only on long-timeout
            // refreshes, whichever branch ran and whether or not the login succeeded.
            if (isLongTimeout)
                RecordCGI(StrRemoteRecordIp, StrRemoteRecordPort, "Reload.cgi");

            return strOEM;
        }







        /// ============================================================
        /// <summary>
        /// gets DVR live mode.
        /// </summary>
        /// <param name="deviceId">Device Id of this DVR.</param>
        /// ============================================================
        public Boolean GetDVRLiveMode(string deviceId)
        {
            // Returns true only when the device row exists, is_allinone is not NULL and its text
            // is "1". A missing table, a missing row or any other value gives false.
            String sql00 = "SELECT is_allinone FROM privilege_device WHERE device_id = " + deviceId;
            DataSet ds00 = DA.GetInfoData(sql00);
            if (ds00.Tables.Count > 0)
            {
                DataTable dt00 = ds00.Tables[0];
                if (dt00.Rows.Count > 0)
                {
                    DataRow dr = dt00.Rows[0];
                    if (dr["is_allinone"] != DBNull.Value)
                    {
                        if (dr["is_allinone"].ToString() == "1")
                            return true;
                    }
                }
            }
            return false;
        }


        /// ============================================================
        /// <summary>
        /// Sets DVR live mode.
        /// </summary>
        /// <param name="deviceId">Device Id of this DVR.</param>
        /// <param name="isAllInOne">Set to true to set all in one mode and false to set discrete mode.</param>
        /// ============================================================
        public void SetDVRLiveMode(string deviceId, bool isAllInOne)
        {
            int inOne = 0;
            if (isAllInOne)
                inOne = 1;
            // true is stored as 1 and false as 0, which is the text GetDVRLiveMode tests for.
            String sql00 = string.Format("UPDATE privilege_device SET is_allinone = {0} WHERE device_id = {1}", inOne, deviceId);
            DA.UpdateInfoData(sql00);
        }

        /// ============================================================
        /// <summary>
        /// Updates device name in list and database.
        /// </summary>
        /// <param name="strDeviceId">Device Id.</param>
        /// <param name="strNewDeviceName">New device name.</param>
        /// ============================================================
        public void RenameDevice(string strDeviceId, string strNewDeviceName)
        {
            if (ListDevice.Find(x => x.DeviceId == strDeviceId) != null)
            {
                String s = "";
                if (ListDevice.Find(x => x.DeviceId == strDeviceId).DeviceIp == "127.0.0.1")
                    s = " ☁ ";
                ListDevice.Find(x => x.DeviceId == strDeviceId).DeviceName = s + strNewDeviceName;
            }
            if (ListDevicePerms.Find(x => x.DeviceId == strDeviceId) != null)
            {
                ListDevicePerms.Find(x => x.DeviceId == strDeviceId).DeviceName = strNewDeviceName;
            }
            if (ListLive.Find(x => x.DeviceId == strDeviceId) != null)
            {
                ListLive.Find(x => x.DeviceId == strDeviceId).DeviceName = strNewDeviceName;
            }
            if (ListGroupMember.Find(x => x.DeviceId == strDeviceId) != null)
            {
                ListGroupMember.Find(x => x.DeviceId == strDeviceId).DeviceName = strNewDeviceName;
            }
            // Placeholder {1} is the escaped name and {0} is the id, matching the order of the
            // arguments.
            String sql00 = string.Format("UPDATE privilege_device SET device_name = '{1}' WHERE device_id = {0}", strDeviceId, EscapeSqlText(strNewDeviceName));
            DA.UpdateInfoData(sql00);
        }

        /// <summary>
        /// Returns the result of EditScannedDevice, or 0 when the device is not among the scanned
        /// devices even after one rescan. The database is changed only when that result is 1.
        /// </summary>
        public int EditDevice(Device device, String strIp, String strPort, String strUser, String strPass)
        {
            int result = 0;
            ScannedDevice tempDev = GetScannedDeviceByIpPort(device.DeviceIp, device.DevicePort);
            if (tempDev == null)
            {
                // ScanDevice runs only when the first lookup misses, so a device already in the
                // scanned list is not rescanned.
                ScanDevice();   //refresh result list
                tempDev = GetScannedDeviceByIpPort(device.DeviceIp, device.DevicePort); //check that scanned device still exists
            }
            if (tempDev != null)
            {
                // The channel flag passed to EditScannedDevice depends on the parent model string
                // containing that token. ParentModel must therefore be non-null here.
                var isNvrChannel = device.ParentModel.Contains("AVZ8136");
                // MAC, DNS, mask and gateway are carried over from the scan result, so only the
                // IP, port and credentials change.
                result = EditScannedDevice(device.DeviceIp, device.DevicePort, strIp, strPort, tempDev.DeviceMac,
                    tempDev.DeviceDns, tempDev.DeviceMask, tempDev.DeviceGateway, strUser, strPass, isNvrChannel);
                if (result == 1)
                {
                    UpdateIpPort(device, strIp, strPort, strUser, strPass);
                }
            }
            return result;
        }


        /// <summary>
        /// Rewrites the avmediaserver rows that match the old IP and port and, for an NVR, every
        /// channel's camera_direct row as well. All the statements are passed in a single
        /// DA.UpdateBatchInfoData call.
        /// </summary>
        private void UpdateIpPort(Device device, String strIp, String strPort, String strUser, String strPass)
        {
            List<String> sqlList = new List<String>
            {
                String.Format("UPDATE avmediaserver SET SourceIp = '{0}', SourcePort = {1}, SourceUserId = '{4}', SourceUserPw = '{5}' WHERE SourceIp = '{2}' AND SourcePort = {3}", strIp, strPort, device.DeviceIp, device.DevicePort, EscapeSqlText(strUser), EscapeSqlText(strPass))
            };

            if (device.IsNVR == "1")
            {
                // Channel i gets port strPort + i and is matched by its old IP and a device_rtsp
                // of "/ch" + i. For example, a new port of "8000" with DeviceTotalChannels "4"
                // gives ports 8001 to 8004 for /ch1 to /ch4. Both values must parse as integers,
                // or Int32.Parse throws.
                for (int i = 1; i <= Int32.Parse(device.DeviceTotalChannels); i++)
                {
                    int portNum = Int32.Parse(strPort) + i;
                    sqlList.Add(String.Format("UPDATE privilege_device_camera_direct SET SourceIp = '{0}', SourcePort = '{1}', SourceUserId = '{4}', SourceUserPw = '{5}' WHERE SourceIp = '{2}' AND device_rtsp = '{3}'", strIp, portNum, device.DeviceIp, "/ch" + i, EscapeSqlText(strUser), EscapeSqlText(strPass)));
                }
            }
            DA.UpdateBatchInfoData(sqlList);
        }

        /// <summary>
        /// Checks the new credentials with a Login.cgi request before storing them. It returns
        /// false and writes nothing when the first response line is "false".
        /// </summary>
        public bool UpdateLogin(Device device, String strUser, String strPass)
        {
            int port = Int32.Parse(device.DevicePort);
            if (device.IsNVR == "1")
            {
                // For an NVR channel, subtracting the channel number maps its port back to the
                // parent's port, the reverse of UpdateIpPort. For example, channel 3 on port 8003
                // gives 8000.
                port -= Int32.Parse(device.DeviceChannel);
            }
            String[] sResult = GetResultFromConfigCGI(device.DeviceIp, "" + port, strUser, strPass, "Login.cgi", "", "", 2000).Split('\n');
            if (sResult[0] != "false")
            {
                // Only the avmediaserver rows on the parent's IP and port get the new credentials;
                // camera_direct rows are left as they are.
                string sql00 = String.Format("UPDATE avmediaserver SET SourceUserId = '{0}', SourceUserPw = '{1}' WHERE SourceIp = '{2}' AND SourcePort = '{3}'", EscapeSqlText(strUser), EscapeSqlText(strPass), device.DeviceIp, port);
                DA.UpdateInfoData(sql00);
                return true;
            }
            return false;
        }




        /// ============================================================
        /// <summary>
        /// Updates group name in list and database.
        /// </summary>
        /// <param name="strGroupId">Group Id.</param>
        /// <param name="strNewGroupName">New group name.</param>
        /// ============================================================
        public void RenameGroup(string strGroupId, string strNewGroupName)
        {
            // Only the first ListGroup entry with this id is renamed. The database row is updated
            // whether or not the id was found in the list.
            if (ListGroup.Find(x => x.GroupId == strGroupId) != null)
            {
                ListGroup.Find(x => x.GroupId == strGroupId).GroupName = strNewGroupName;
            }
            String sql00 = string.Format("UPDATE device_group SET group_name = '{1}' WHERE group_id = {0}", strGroupId, EscapeSqlText(strNewGroupName));
            DA.UpdateInfoData(sql00);
        }

        #endregion

        #region Remove

        /// ============================================================
        /// <summary>
        /// Deletes a device; and associated devices if an nvr or dvr.
        /// </summary>
        /// <param name="device">Device to delete.</param>
        /// ============================================================
        public List<String> DeleteDevice(Device device)
        {
            // Statements are collected and returned here rather than passed to DA. The group and
            // live-layout rewrites inside DeleteDeviceById are the exception and take effect
            // during the call.
            List<String> sqlList = new List<String>();
            if (device.DeviceId == device.DeviceParentId && (device.IsNVR == "1" || device.IsDVR == "1")) //parent device & an nvr or dvr
            {
                // A parent NVR or DVR is removed through its channels: every avmediaserver row on
                // the parent's IP and port is deleted in full.
                String sql00 = string.Format("SELECT DeviceId FROM avmediaserver WHERE SourceIp = '{0}' and SourcePort = '{1}'", device.DeviceIp, device.DevicePort);
                DataTable dtNVR = DA.GetInfoData(sql00).Tables[0];
                for (int i = 0; i < dtNVR.Rows.Count; i++)
                {
                    DataRow drNVR = dtNVR.Rows[i];
                    string nvrChannelId = drNVR["DeviceId"].ToString();
                    sqlList.AddRange(DeleteDeviceById(nvrChannelId, true));
                }

            }
            else if (device.DeviceId != device.DeviceParentId && (device.IsNVR == "1" || device.IsDVR == "1")) //nvr or dvr channel (not a device)
            {
                // A single channel is only disabled in avmediaserver (FlagEnabled=0) and keeps its
                // privilege rows. Its recording, group, layout and mapping entries are still
                // cleared.
                sqlList.AddRange(DeleteDeviceById(device.DeviceId, false));
            }
            else //regular device
            {
                sqlList.AddRange(DeleteDeviceById(device.DeviceId, true));
            }
            // Reload.cgi is sent on every call, before the collected statements are returned and
            // while they have not yet been passed on.
            RecordCGI(StrRemoteRecordIp, StrRemoteRecordPort, "Reload.cgi");

            return sqlList;
        }

        private List<String> DeleteDeviceById(string strDeviceId, bool isDelFromDB)
        {
            bool recInfo = false; //assume device is not yet recording in this server
            List<String> sqlList = new List<String>();

            // If the device has a record_info row, the two record_stream entries it names
            // (stream_id and scaled_stream_id) are queued for deletion. Only the first such row is
            // used.
            String sql00 = string.Format("SELECT stream_id, scaled_stream_id FROM record_info WHERE device_id = {0}", strDeviceId);
            if (DA.GetInfoData(sql00).Tables.Count > 0)
            {
                DataTable dt00 = DA.GetInfoData(sql00).Tables[0];
                if (dt00.Rows.Count > 0) //check if device is recording in this server
                {
                    //assume device is recording in this server
                    DataRow dr00 = dt00.Rows[0];

                    sql00 = String.Format("DELETE FROM record_stream WHERE stream_id='{0}'", dr00["stream_id"]);
                    sqlList.Add(sql00);
                    sql00 = String.Format("DELETE FROM record_stream WHERE stream_id='{0}'", dr00["scaled_stream_id"]);
                    sqlList.Add(sql00);

                    recInfo = true;
                }
            }

            // When isDelFromDB is true, the device is removed from the privilege, avmediaserver,
            // relationship, camera_direct and ez_device tables. When it is false, those rows stay
            // and only the avmediaserver entry is disabled.
            if (isDelFromDB)
            {
                sql00 = String.Format("DELETE FROM privilege_device WHERE device_id = '{0}'", strDeviceId);
                sqlList.Add(sql00);

                sql00 = String.Format("DELETE FROM privilege_device_additional WHERE device_id='{0}'", strDeviceId);
                sqlList.Add(sql00);

                sql00 = string.Format("DELETE FROM privilege_user_device_permission WHERE deviceId={0}", strDeviceId);
                sqlList.Add(sql00);

                sql00 = String.Format("DELETE FROM avmediaserver WHERE DeviceId = '{0}'", strDeviceId);
                sqlList.Add(sql00);

                sql00 = String.Format("DELETE FROM privilege_device_relationship WHERE device_id_grouper = {0}", strDeviceId);
                sqlList.Add(sql00);

                sql00 = String.Format("DELETE FROM privilege_device_camera_direct WHERE DeviceId = {0}", strDeviceId);
                sqlList.Add(sql00);

                sql00 = String.Format("DELETE FROM ez_device WHERE device_id = {0}", strDeviceId);
                sqlList.Add(sql00);
            }
            else
            {
                sql00 = String.Format("UPDATE avmediaserver SET FlagEnabled=0 WHERE DeviceId = '{0}'", strDeviceId);
                sqlList.Add(sql00);
            }

            // record_info is removed in both cases. Its stream ids were already read above, so the
            // record_stream deletes do not depend on this row still existing.
            sql00 = string.Format("DELETE FROM record_info WHERE device_id={0}", strDeviceId);
            sqlList.Add(sql00);

            // ReloadCGI is called while the record_info and record_stream deletes are still only
            // in the list that this method returns.
            if (recInfo)
            {
                //assume device is recording in this server
                //reload record
                ReloadCGI(StrRemoteRecordIp, StrRemoteRecordPort, "Reload.cgi");
            }

            //delete all device group entries that have this device Id
            sql00 = "SELECT * from device_group";
            // Every device_group row is rewritten, even one that never contained the id, and
            // dropping "0" entries also removes any zeros already stored. Each UPDATE is passed to
            // DA.UpdateInfoData straight away.
            DataTable dtGroup = DA.GetInfoData(sql00).Tables[0];

            for (int i = 0; i < dtGroup.Rows.Count; i++)
            {
                DataRow drGroup = dtGroup.Rows[i];
                string groupId = drGroup["group_id"].ToString();
                string devIds = drGroup["device_ids"].ToString();
                string devIds1 = devIds;
                //construct layout
                if (devIds == strDeviceId)
                {
                    // Example with strDeviceId "12": "12" becomes "0", "12,5" becomes "0,5",
                    // "5,12,7" becomes "5,0,7" and "5,12" becomes "5,0". The loop below then drops
                    // the zeros, giving "", "5", "5,7" and "5". The comma in each test stops "123"
                    // from matching "12".
                    devIds1 = "0";  // loss group if only one device
                }
                else if (devIds.StartsWith(strDeviceId + ","))
                {
                    devIds1 = "0" + devIds1.Substring(strDeviceId.Length); //delete selected device
                }
                else if (devIds.Contains("," + strDeviceId + ","))
                {
                    devIds1 = devIds1.Replace("," + strDeviceId + ",", ",0,"); //delete selected device
                }
                else if (devIds.EndsWith("," + strDeviceId))
                {
                    devIds1 = devIds1.Substring(0, devIds1.Length - strDeviceId.Length) + "0"; //delete selected device
                }
                String[] devs = devIds1.Split(',');
                string nDeviceIds = "";

                //delete null
                for (int j = 0; j < devs.Length; j++)
                {
                    if (devs[j] != "0")
                    {
                        nDeviceIds = nDeviceIds + devs[j] + ",";
                    }
                }
                // A group whose only device was removed is left with an empty device_ids string;
                // the row itself is kept.
                nDeviceIds = nDeviceIds.TrimEnd(',');
                sql00 = string.Format("UPDATE device_group SET device_ids = '{0}' WHERE group_id = {1}", nDeviceIds, groupId);
                DA.UpdateInfoData(sql00);
            }

            //delete all live layout entries that have this device id
            List<String> sqlListLiveLayout = new List<String>();
            // Live layouts use the same replacement, but each row is first written back with "0"
            // kept as a placeholder for the removed slot. Only rows with layout_id 0 also get a
            // compacted version.
            sql00 = "SELECT * FROM device_live";
            DataTable dtLiveLayout = DA.GetInfoData(sql00).Tables[0];
            for (int i = 0; i < dtLiveLayout.Rows.Count; i++)
            {
                DataRow drLiveLayout = dtLiveLayout.Rows[i];
                string layoutId = drLiveLayout["layout_id"].ToString();
                string userId = drLiveLayout["user_id"].ToString();
                string devIds = drLiveLayout["device_ids"].ToString();
                string devIds1 = devIds;
                //construct layout
                if (devIds == strDeviceId)
                {
                    devIds1 = "0";
                }
                else if (devIds.StartsWith(strDeviceId + ","))
                {
                    devIds1 = "0" + devIds1.Substring(strDeviceId.Length); //delete selected device
                }
                else if (devIds.Contains("," + strDeviceId + ","))
                {
                    devIds1 = devIds1.Replace("," + strDeviceId + ",", ",0,"); //delete selected device
                }
                else if (devIds.EndsWith("," + strDeviceId))
                {
                    devIds1 = devIds1.Substring(0, devIds1.Length - strDeviceId.Length) + "0"; //delete selected device
                }

                sql00 = string.Format("UPDATE device_live SET device_ids = '{0}' WHERE layout_id = {1} AND user_id = {2}", devIds1, layoutId, userId);
                sqlListLiveLayout.Add(sql00);

                String[] devs = devIds1.Split(',');
                string nDeviceIds = "";

                //delete null
                for (int j = 0; j < devs.Length; j++)
                {
                    if (devs[j] != "0")
                    {
                        nDeviceIds = nDeviceIds + devs[j] + ",";
                    }
                }
                nDeviceIds = nDeviceIds.TrimEnd(',');
                // For layout 0, the compacted statement is queued after the placeholder statement
                // for the same row. Other layouts keep their slot positions with the "0".
                sql00 = string.Format("UPDATE device_live SET device_ids = '{0}' WHERE layout_id = 0 AND user_id = {1}", nDeviceIds, userId);
                if (layoutId == "0")
                    sqlListLiveLayout.Add(sql00);
            }

            // nvr_camera_mapping rows are kept, with device_id set to '0'. The iomapping rows that
            // name the device as source or target, and its av_status_log rows, are deleted.
            sql00 = string.Format("UPDATE nvr_camera_mapping SET device_id='0' WHERE device_id='{0}'", strDeviceId);
            sqlList.Add(sql00);
            sql00 = string.Format("DELETE FROM iomapping WHERE source_device_id = {0} OR target_device_id = {0}", strDeviceId);
            sqlList.Add(sql00);
            sql00 = string.Format("DELETE FROM av_status_log WHERE device_id = {0}", strDeviceId);
            sqlList.Add(sql00);

            // The live-layout statements are sent in one batch here, while sqlList is returned
            // unsent.
            DA.UpdateBatchInfoData(sqlListLiveLayout);

            return sqlList;
        }

        /// <summary>
        /// For each permission row with live = 0, the device is removed from all of that user's
        /// live layouts, using the same slot logic as DeleteDeviceById. Other layouts keep a "0"
        /// placeholder and layout 0 is also compacted. The layouts are re-read for each permission
        /// row, and each update is passed to DA.UpdateInfoData one at a time.
        /// </summary>
        public void RemoveUnpermittedDevices()
        {
            String sql = "SELECT userId, deviceId FROM privilege_user_device_permission WHERE live = 0";
            DataTable dt = DA.GetInfoData(sql).Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                string userId = dr["userId"].ToString();
                string deviceId = dr["deviceId"].ToString();
                sql = String.Format("SELECT * FROM device_live WHERE user_id = {0}", userId);
                DataTable dtDevLive = DA.GetInfoData(sql).Tables[0];
                for (int j = 0; j < dtDevLive.Rows.Count; j++)
                {
                    DataRow drDevLive = dtDevLive.Rows[j];
                    string layoutId = drDevLive["layout_id"].ToString();
                    string devIds = drDevLive["device_ids"].ToString();
                    string devIds1 = devIds;
                    //construct layout
                    if (devIds == deviceId)
                    {
                        devIds1 = "0";
                    }
                    else if (devIds.StartsWith(deviceId + ","))
                    {
                        devIds1 = "0" + devIds1.Substring(deviceId.Length); //delete selected device
                    }
                    else if (devIds.Contains("," + deviceId + ","))
                    {
                        devIds1 = devIds1.Replace("," + deviceId + ",", ",0,"); //delete selected device
                    }
                    else if (devIds.EndsWith("," + deviceId))
                    {
                        devIds1 = devIds1.Substring(0, devIds1.Length - deviceId.Length) + "0"; //delete selected device
                    }

                    sql = string.Format("UPDATE device_live SET device_ids = '{0}' WHERE layout_id = {1} AND user_id = {2}", devIds1, layoutId, userId);
                    DA.UpdateInfoData(sql);

                    string[] devs = devIds1.Split(',');
                    string nDeviceIds = "";

                    for (int k = 0; k < devs.Length; k++)
                    {
                        if (devs[k] != "0")
                        {
                            nDeviceIds = nDeviceIds + devs[k] + ",";
                        }
                    }
                    nDeviceIds = nDeviceIds.TrimEnd(',');
                    sql = string.Format("UPDATE device_live SET device_ids = '{0}' WHERE layout_id = 0 AND user_id = {1}", nDeviceIds, userId);
                    if (layoutId == "0")
                        DA.UpdateInfoData(sql);
                }
            }
        }
        #endregion

        #region Add

        /// ============================================================
        /// <summary>
        /// Checks if group name already exists.
        /// </summary>
        /// <param name="groupeName">Group name to check.</param>
        /// ============================================================
        public bool IsGroupNameUnique(string groupeName)
        {
            // Compares against ListGroup rather than the database, so the answer reflects the last
            // LoadGroupList plus any later list changes. The comparison is exact and
            // case-sensitive.
            bool isUnique = true;
            for (int i = 0; i < ListGroup.Count; i++)
            {
                if (ListGroup[i].GroupName == groupeName)
                {
                    isUnique = false;
                    break;
                }
            }
            return isUnique;
        }

        /// ============================================================
        /// <summary>
        /// Adds device group into database.
        /// </summary>
        /// <param name="groupName">Name of group.</param>
        /// <param name="groupLayout">Layout id of group.</param>
        /// <param name="listSelectedDevices">List of devices to add to this group.</param>
        /// ============================================================
        public void AddDeviceGroup(string groupName, int groupLayout, IList listSelectedDevices,
            List<Device> listCannotGroup, List<Device> listNotAllowGroup)
        {
            // Devices found in either exclusion list are left out, and if none remain nothing is
            // inserted. device_ids is stored comma-separated without a trailing comma; for
            // example, devices 3, 8 and 11 give "3,8,11". ListGroup is not changed here.
            String strDeviceIds = "";

            String sql00;

            foreach (Device device in listSelectedDevices)
            {
                if (!listCannotGroup.Contains(device) && !listNotAllowGroup.Contains(device))
                {
                    strDeviceIds = strDeviceIds + device.DeviceId + ",";
                }
            }

            if (strDeviceIds != "")
            {
                strDeviceIds = strDeviceIds.Substring(0, strDeviceIds.Length - 1);

                int intGroupId;
                sql00 = string.Format("INSERT INTO device_group (group_name, device_ids, user_group_id, group_layout) VALUES ('{0}','{1}',0,'{2}')", EscapeSqlText(groupName), strDeviceIds, groupLayout);
                intGroupId = DA.AddInfoData(sql00);
                sql00 = "SELECT MAX(group_id) AS lastId FROM device_group";
                intGroupId = Int32.Parse(DA.GetInfoData(sql00).Tables[0].Rows[0]["lastId"].ToString());
            }
        }

        #endregion

        #region Group

        /// ============================================================
        /// <summary>
        /// Load groups from database.
        /// </summary>
        /// ============================================================
        public void LoadGroupList()
        {
            // ListGroup is cleared and rebuilt in group_name order from the table, so Group
            // objects from before this call are no longer in the list.
            String sql00 = "SELECT group_id, group_name, device_ids, group_layout FROM device_group ORDER BY group_name";
            DataTable dtGroup = DA.GetInfoData(sql00).Tables[0];
            ListGroup.Clear();
            for (int i = 0; i < dtGroup.Rows.Count; i++)
            {
                DataRow drGroup = dtGroup.Rows[i];
                ListGroup.Add(new Group(drGroup["group_id"].ToString(), drGroup["group_name"].ToString(), drGroup["device_ids"].ToString(), drGroup["group_layout"].ToString()));
            }
        }

        /// ============================================================
        /// <summary>
        /// Gets device ids using group Id.
        /// </summary>
        /// <param name="groupId">Group Id.</param>
        /// ============================================================
        public string GetGroupDeviceIds(string groupId)
        {
            // Returns "" when no device_group row has this id.
            String sql00 = "SELECT device_ids FROM device_group WHERE group_id = " + groupId;
            DataTable dtGroup = DA.GetInfoData(sql00).Tables[0];
            if (dtGroup.Rows.Count > 0)
            {
                DataRow drGroup = dtGroup.Rows[0];
                return drGroup["device_ids"].ToString();
            }
            return "";
        }

        /// ============================================================
        /// <summary>
        /// Refresh groups DeviceIds in list with new values in database.
        /// </summary>
        /// ============================================================
        public void RefreshGroups()
        {
            // Re-reads each group's device_ids with one query per group, then splits and rejoins
            // the value, which drops trailing commas. For example, "3,4," becomes "3,4,," and then
            // "3,4". A group whose row no longer exists gets "".
            foreach (Group group in ListGroup)
            {
                String[] tempIds = GetGroupDeviceIds(group.GroupId).Split(',');
                String newIds = "";
                foreach (String tempId in tempIds)
                {
                    newIds = newIds + tempId + ",";
                }
                newIds = newIds.TrimEnd(',');
                group.DeviceIds = newIds;
            }
        }

        /// ============================================================
        /// <summary>
        /// Deletes a group from list and database.
        /// </summary>
        /// <param name="group">Group to delete.</param>
        /// ============================================================
        public void DeleteDeviceGroup(Group group)
        {
            // The database row is deleted first, and then the same Group instance is removed from
            // ListGroup. A Group that is not in the list leaves the list unchanged.
            String sql00 = string.Format("DELETE FROM device_group WHERE group_id = {0}", group.GroupId);
            DA.UpdateInfoData(sql00);
            ListGroup.Remove(group);
        }

        #endregion
    }
}
