/*
 * Stores per-user map and live-view slot positions, event-monitor slots, PTZ capability flags and
 * pan/tilt speeds by building SQL text and running it through DA (DALite only for the selections
 * table), and sends PTZ commands to devices as CGI requests. Each string id goes through
 * ToNumericLiteral before it is spliced into a query, so an id that is not an integer throws
 * instead of reaching the database. LoadPresets refills the shared ListPresets list, which callers
 * read after it returns. ExecPtzCommand turns a command name into a request body chosen by model,
 * DVR flag and channel, then sends it with SendCGI or GetResultFromConfigCGI.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Xml;
using System.Data;

namespace VMS
{
    public partial class Controller
    {
        /// <summary>
        /// Parses the text as a signed 64-bit integer under the invariant culture and writes it
        /// back out, so " 42" becomes "42" and "007" becomes "7". Text that is not an integer
        /// throws FormatException, and a value outside the long range throws OverflowException,
        /// before any query is built.
        /// </summary>
        private static string ToNumericLiteral(string value)
        {
            return long.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Inserts an emap_live row when none exists for this user and map, then updates live_pos.
        /// mapIndex is written only on insert; an existing row keeps its map_pos.
        /// </summary>
        public void SetMapPos(string userId, string areaId, int mapIndex, int liveIndex)
        {
            userId = ToNumericLiteral(userId);
            areaId = ToNumericLiteral(areaId);
            // COUNT(*) returns exactly one row, so indexing Rows[0] is valid even when the user
            // has no rows.
            String query = string.Format("SELECT COUNT(*) AS cnt FROM emap_live WHERE user_id = {0} AND map_id = {1}", userId, areaId);
            string strCount = DA.GetInfoData(query).Tables[0].Rows[0]["cnt"].ToString();
            // The count is compared as text; for example "0" leads to an insert, while "1" or "3"
            // skips it.
            if (strCount == "0")
            {
                query = string.Format("INSERT INTO emap_live (user_id, map_id, map_pos, live_pos) VALUES ({0}, {1}, {2}, {3})", userId, areaId, mapIndex, liveIndex);
                DA.AddInfoData(query);
            }
            // Runs in both cases and filters only on user_id, so every emap_live row of the user
            // gets the new live_pos, not only the row for areaId.
            query = string.Format("UPDATE emap_live SET live_pos = {0} WHERE user_id = {1}", liveIndex, userId);
            DA.UpdateInfoData(query);
        }

        /// <summary>
        /// Returns the first table of the result, holding map_id, map_pos and live_pos for each of
        /// the user's rows; it can have zero rows.
        /// </summary>
        public DataTable GetMapPos(string userId)
        {
            String query = "SELECT map_id, map_pos, live_pos FROM emap_live WHERE user_id = "+ToNumericLiteral(userId);
            return DA.GetInfoData(query).Tables[0];
        }

        /// <summary>
        /// Deletes only a row whose user, map, map position and live position all match, so a row
        /// whose live_pos was changed later by SetMapPos is not removed by the old index.
        /// </summary>
        public void ClearMapPos(string userId, string areaId, int mapIndex, int liveIndex)
        {
            // The four values are joined with no separator, so user 1, area 23 and indexes 4 and 5
            // print as "12345".
            Debug.WriteLine(userId + areaId + mapIndex + liveIndex);
            String query = string.Format("DELETE FROM emap_live WHERE user_id = {0} AND map_id = {1} AND map_pos = {2} AND live_pos = {3}", ToNumericLiteral(userId), ToNumericLiteral(areaId), mapIndex, liveIndex);
            DA.UpdateInfoData(query);
        }

        #region Live Monitor methods

        /// <summary>
        /// True when the user has no event_live row at all, false when one or more exist.
        /// </summary>
        public bool IsNoEventMonitor(String userId)
        {
            String query = string.Format("SELECT COUNT(*) AS cnt FROM event_live WHERE user_id = {0}", ToNumericLiteral(userId));
            string strCount = DA.GetInfoData(query).Tables[0].Rows[0]["cnt"].ToString();
            if (strCount == "0")
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns live_pos from the first event_live row of the user, or -1 when the result has no
        /// table or no rows.
        /// </summary>
        public int GetEventPos(String userId)
        {
            int iPos = -1;
            String query = "SELECT live_pos FROM event_live WHERE user_id = " + ToNumericLiteral(userId);
            DataSet dsLocation = DA.GetInfoData(query);
            if (dsLocation.Tables.Count > 0)
            {
                DataTable dtLocation = dsLocation.Tables[0];
                if (dtLocation.Rows.Count > 0)
                {
                    DataRow drLocation = dtLocation.Rows[0];
                    // Convert.ToInt32 throws if the stored value is NULL, so a row with a null
                    // live_pos does not fall back to -1.
                    iPos = Convert.ToInt32(drLocation["live_pos"]);
                }
            }
            return iPos;
        }

        /// <summary>
        /// Upserts the user's event slot: inserts when no row exists, otherwise updates live_pos on
        /// every row of that user.
        /// </summary>
        public void SetEventPos(String userId, int liveIndex)
        {
            userId = ToNumericLiteral(userId);
            String query = string.Format("SELECT COUNT(*) AS cnt FROM event_live WHERE user_id = {0}", userId);
            string strCount = DA.GetInfoData(query).Tables[0].Rows[0]["cnt"].ToString();
            if (strCount == "0")
            {
                query = string.Format("INSERT INTO event_live (user_id, live_pos) VALUES ({0}, {1})", userId, liveIndex);
                DA.AddInfoData(query);
            }
            else
            {
                // The placeholders are numbered out of order on purpose; {1} is liveIndex and {0}
                // is userId, matching the argument order.
                query = string.Format("UPDATE event_live SET live_pos = {1} WHERE user_id = {0}", userId, liveIndex);
                DA.UpdateInfoData(query);
            }
        }

        /// <summary>
        /// Removes all event_live rows of the user, whatever their slot.
        /// </summary>
        public void ClearEventPos(String userId)
        {
            String query = string.Format("DELETE FROM event_live WHERE user_id = {0}", ToNumericLiteral(userId));
            DA.UpdateInfoData(query);
        }

        /// <summary>
        /// Removes only the user's row in the given slot and leaves rows in other slots in place.
        /// </summary>
        public void ClearEventPos(String userId, int liveIndex)
        {
            String query = string.Format("DELETE FROM event_live WHERE user_id = {0} AND live_pos = {1}", ToNumericLiteral(userId), liveIndex);
            DA.UpdateInfoData(query);
        }

        #endregion

        #region Device methods

        /// <summary>
        /// Builds a &lt;device&gt; XML document holding the PTZ, zoom and smart-zoom flags of the
        /// device's group. isDirect picks the camera_direct table, whose key column is DeviceId,
        /// instead of privilege_device, keyed by device_id.
        /// </summary>
        public XmlDocument GetPtzInfoByDeviceId(string deviceId, bool isDirect)
        {
            String xmlDoc = "<device>";
            String query;
            query = "SELECT is_PTZ, is_Zoom, is_SmartZoom FROM ";
            // The LEFT JOIN keeps the device row even without a matching group, in which case the
            // three flags are NULL and are written as empty elements.
            if (isDirect)
                query += "privilege_device_camera_direct AS PD LEFT JOIN privilege_device_group AS PDG ON PD.device_group_id = PDG.device_group_id WHERE PD.DeviceId=";
            else
                query += "privilege_device AS PD LEFT JOIN privilege_device_group AS PDG ON PD.device_group_id = PDG.device_group_id WHERE PD.device_id=";
            query += ToNumericLiteral(deviceId);


            DataTable dtGroupInfo = DA.GetInfoData(query).Tables[0];
            // With no matching device row the result is the empty element <device></device>, so
            // callers must cope with missing child elements.
            if (dtGroupInfo.Rows.Count > 0)
            {
                DataRow drGroupInfo = dtGroupInfo.Rows[0];
                // Row values are formatted with their default ToString, so a DBNull flag yields an
                // empty element such as <isPTZ></isPTZ>.
                xmlDoc += string.Format("<isPTZ>{0}</isPTZ><isZoom>{1}</isZoom><isSmartZoom>{2}</isSmartZoom>",
                                        drGroupInfo["is_PTZ"],
                                        drGroupInfo["is_Zoom"],
                                        drGroupInfo["is_SmartZoom"]);
            }
            xmlDoc += "</device>";

            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml(xmlDoc);
            return xdoc;
        }

        /// <summary>
        /// Reports whether the device has a nonzero dvrch_group_id, the column SetAsPTZDevice sets
        /// for DVR devices.
        /// </summary>
        public bool IsPtzDvr(string deviceId)
        {
            try
            {
                String query = "SELECT dvrch_group_id FROM privilege_device WHERE device_id = " + ToNumericLiteral(deviceId);
                DataSet dsGroupInfo = DA.GetInfoData(query);
                if (dsGroupInfo.Tables.Count > 0)
                {
                    DataTable dtGroupInfo = dsGroupInfo.Tables[0];
                    if (dtGroupInfo.Rows.Count > 0)
                    {
                        DataRow drGroupInfo = dtGroupInfo.Rows[0];
                        // The test is on text, so a NULL column, which gives "", also counts as
                        // nonzero and returns true; only the exact text "0" returns false.
                        if (drGroupInfo["dvrch_group_id"].ToString() != "0")
                            return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("EXCEPTION IN IsPtzDvr: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the device's is_osdmenu value as text, or "0" when no row exists or the query
        /// fails. ExecPtzCommand's osd flag selects between two DVR command paths.
        /// </summary>
        public String GetDVRFeatures(string deviceId)
        {
            try
            {
                String query = "SELECT is_osdmenu FROM privilege_device WHERE device_id = " + ToNumericLiteral(deviceId);
                DataSet dsGroupInfo = DA.GetInfoData(query);
                if (dsGroupInfo.Tables.Count > 0)
                {
                    DataTable dtGroupInfo = dsGroupInfo.Tables[0];
                    if (dtGroupInfo.Rows.Count > 0)
                    {
                        DataRow drGroupInfo = dtGroupInfo.Rows[0];
                        return drGroupInfo["is_osdmenu"].ToString();
                    }
                }
                return "0";
            }
            catch (Exception ex)
            {
                Debug.WriteLine("EXCEPTION IN IsOsdDvr: " + ex.Message);
                return "0";
            }
        }

        public String[] Get80XStatus(string strIp, string strPort, string strUserId, string strUserPw, string strCGICategory, string strCGIAction, string strCGIArgs)
        {
            // Uses a timeout value of 2000, the same short value ExecPtzCommand uses for most
            // calls.
            String strRecv = GetResultFromConfigCGI(strIp, strPort, strUserId, strUserPw, strCGICategory, strCGIAction, strCGIArgs, 2000);
            // Splitting on '\n' alone leaves any trailing '\r' on each line if the device answers
            // with CRLF line endings.
            return strRecv.Split('\n');
        }

        /// <summary>
        /// Fetches presets over CGI and refills ListPresets with their names. isNVR "1" selects the
        /// long-timeout call without a port; any other value, including null, uses the call with a
        /// port.
        /// </summary>
        public void LoadPresets(string strIp, string strPort, string strUserId, string strUserPw, string strCGICategory, string strCGIAction, string strCGIArgs, string isNVR)
        {
            String[] strResults;
            if (isNVR == "1")
                strResults = GetResultFromConfigCGILongTimeoutWithoutPort(strIp, strPort, strUserId, strUserPw, strCGICategory, strCGIAction, strCGIArgs).Split('\n');
            else
                strResults = GetResultFromConfigCGILongTimeout(strIp, strPort, strUserId, strUserPw, strCGICategory, strCGIAction, strCGIArgs).Split('\n');

            // The list is cleared before parsing, so after this call it holds only the result of
            // this request.
            ListPresets.Clear();
            // A first line of "false" is taken as failure, and the list is left with the single
            // entry "false" for callers to test.
            if (strResults[0] != "false")
            {
                for (int i = 0; i < strResults.Length; i++)
                {
                    // Lines whose key part contains "Name" contribute the text between the first
                    // and second '='; for example "Preset3Name=Gate" adds "Gate", while
                    // "Preset3Pos=12" is ignored.
                    if (strResults[i].Split('=')[0].Contains("Name"))
                    {
                        ListPresets.Add(strResults[i].Split('=')[1]);
                    }
                }
            }
            else
            {
                ListPresets.Add("false");
            }
        }

        /// <summary>
        /// Sets deviceid on every row of the selections table in the local DALite store, since the
        /// statement has no WHERE clause.
        /// </summary>
        public void SetSelectedDevice(string deviceId)
        {
            string strQuery = "UPDATE selections SET deviceid = " + ToNumericLiteral(deviceId);
            DALite.UpdateInfoData(strQuery);
        }
        

        /// <summary>
        /// Moves the device into the group named PTZ_DEVICE. If that group does not exist, nothing
        /// is updated.
        /// </summary>
        public void SetAsPTZDevice(Device device)
        {
            String query = "SELECT device_group_id FROM privilege_device_group WHERE device_group_name = 'PTZ_DEVICE'";
            DataSet dsGroupInfo = DA.GetInfoData(query);
            if (dsGroupInfo.Tables.Count > 0)
            {
                DataTable dtGroupInfo = dsGroupInfo.Tables[0];
                if (dtGroupInfo.Rows.Count > 0)
                {
                    DataRow drGroupInfo = dtGroupInfo.Rows[0];
                    // DeviceId is turned into invariant text and normalized, so it is always
                    // spliced into the query as a plain integer.
                    string deviceId = ToNumericLiteral(Convert.ToString(device.DeviceId, CultureInfo.InvariantCulture));
                    // Choice of target: a device that is neither NVR nor DVR updates
                    // privilege_device.device_group_id, an NVR updates the camera_direct table,
                    // and a DVR updates dvrch_group_id. A device flagged as both NVR and DVR takes
                    // the NVR branch.
                    if (device.IsNVR != "1" && device.IsDVR != "1")
                    {
                        query = string.Format("UPDATE privilege_device SET device_group_id = {0} WHERE device_id = {1}", drGroupInfo["device_group_id"], deviceId);
                    }
                    else if (device.IsNVR == "1")
                    {
                        query = string.Format("UPDATE privilege_device_camera_direct SET device_group_id = {0} WHERE DeviceId = {1}", drGroupInfo["device_group_id"], deviceId);
                    }
                    else if (device.IsDVR == "1")
                    {
                        query = string.Format("UPDATE privilege_device SET dvrch_group_id = {0} WHERE device_id = {1}", drGroupInfo["device_group_id"], deviceId);
                    }
                    DA.UpdateInfoData(query);
                }
            }
        }
        #endregion

        /// <summary>
        /// Stores one speed per call. iType 1 selects tilt_speed and any other value, including 0
        /// or 2, selects pan_speed.
        /// </summary>
        public void SavePTZSpeed(int iType, int iSpeed, int iUserId)
        {
            String type = "pan_speed";
            if (iType == 1)
                type = "tilt_speed";
            // The column name comes only from the two literals above, and the values are ints, so
            // the statement text is fully determined by this method.
            String query = string.Format("UPDATE privilege_controller_user SET {0} = {1} WHERE user_controller_id = {2}", type, iSpeed, iUserId);
            DA.UpdateInfoData(query);
        }

        /// <summary>
        /// Reads back the speed column chosen by the same iType rule as SavePTZSpeed. Rows[0]
        /// requires an existing privilege_controller_user row for iUserId; otherwise indexing
        /// throws.
        /// </summary>
        public int ReadPTZSpeed(int iType, int iUserId)
        {
            String type = "pan_speed";
            if (iType == 1)
                type = "tilt_speed";
            String query = string.Format("SELECT {0} FROM privilege_controller_user WHERE user_controller_id = {1}", type, iUserId);
            return Convert.ToInt32(DA.GetInfoData(query).Tables[0].Rows[0][type]);
        }

        /// <summary>
        /// Sends one PTZ command. The command name is upper-cased, a ten-entry hex payload and a
        /// query string are built, and the model, DVR and channel values pick the request layout.
        /// The result goes to Serial.cgi "write", or for DVR devices to PTZ.cgi.
        /// </summary>
        public void ExecPtzCommand(string deviceID, string ip, string port, string ch, string uname, string pword, string cmd, string model, string parentmodel,
            int panspeed, int tiltspeed, bool dvr, bool osd)
        {

            Debug.WriteLine(string.Format("CMS Lite Model->{0}, DVR->{1}",model, dvr));

            // bReady is only ever set to true here, so the Serial.cgi "bypass" call at the end is
            // not reached by the paths shown.
            bool bReady = true;
            String action = "";
            // Starting value for the master-device paths; the DVR and redirect branches below
            // replace it wholesale.
            String data = "channel=1";
            // Default payload that the switches below patch by index; entries 4 to 8 are the ones
            // changed per command and model.
            String[] payload = new String[] {"07", "D0", "01", "55", "4B",
                                             "FF", "FF",
                                             "ED", "00", "23"};
            // Upper-casing here lets callers pass "up" or "Up"; later switches that call ToUpper
            // again see the same value.
            cmd = cmd.ToUpper();
            // Sets the command-specific payload entries. STOP and any unknown name take the
            // default case, which also appends "&instruct=move".
            switch (cmd)
            {
                case "UP":
                    payload[5] = "EF";
                    break;
                case "DOWN":
                    payload[5] = "DF";
                    break;
                case "LEFT":
                    payload[5] = "BF";
                    break;
                case "RIGHT":
                    payload[5] = "7F";
                    break;
                case "LEFT_TOP":
                    payload[5] = "AF";
                    break;
                case "RIGHT_TOP":
                    payload[5] = "6F";
                    break;
                case "LEFT_BOTTOM":
                    payload[5] = "9F";
                    break;
                case "RIGHT_BOTTOM":
                    payload[5] = "5F";
                    break;
                // AUTO and AUTO_TRACK patch entries 6 and 7 instead of entry 5, so entry 5 keeps
                // its default value.
                case "AUTO":
                    payload[6] = "EF";
                    payload[7] = "5F";
                    break;
                case "AUTO_TRACK":
                    payload[6] = "FD";
                    payload[7] = "6D";
                    break;
                case "ZOOM_IN":
                    payload[5] = "FE";
                    break;
                case "ZOOM_OUT":
                    payload[5] = "FD";
                    break;
                // The max zoom variants use the same payload entry as plain zoom but add
                // "&instruct=limit", and later they get a longer timeout.
                case "ZOOM_IN_MAX":
                    data += "&instruct=limit";
                    payload[5] = "FE";
                    break;
                case "ZOOM_OUT_MAX":
                    data += "&instruct=limit";
                    payload[5] = "FD";
                    break;
                case "FOCUS_IN":
                    payload[5] = "F7";
                    break;
                case "FOCUS_OUT":
                    payload[5] = "FB";
                    break;
                // AUTOFOCUS is the only command in this switch that also changes entries 4 and 8.
                case "AUTOFOCUS":
                    payload[4] = "4E";
                    payload[5] = "0E";
                    payload[8] = "01";
                    break;
                default:
                    data += "&instruct=move";
                    payload[5] = "0F";
                    break;
            }

            // Only the eight direction commands put the caller's speeds into entries 6 and 7. All
            // other commands keep the values set above.
            if (cmd != "STOP"
                && !(cmd.Contains("AUTO"))
                && (cmd == "UP" || cmd == "DOWN" || cmd == "LEFT" || cmd == "RIGHT" || cmd == "LEFT_TOP" || cmd == "RIGHT_TOP" || cmd == "LEFT_BOTTOM" || cmd == "RIGHT_BOTTOM"))
            {
                // "X2" gives at least two upper-case hex digits, for example 32 becomes "20" and
                // 255 becomes "FF". Values above 255 give longer text, such as 300 becoming "12C".
                payload[6] = panspeed.ToString("X2");
                payload[7] = tiltspeed.ToString("X2");
            }

            // Model checks use substring matching and the first match wins, so these three model
            // tests take priority over the dvr flag and the channel tests below.
            if (model.Contains("AVM571"))
            {
                data += "&device=MASTER&profile=1";
                data += "&data=" + String.Join(" ", payload);
            }
            else if (model.Contains("AVM542B"))
            {
                data += "&device=MASTER&profile=2";
                data += "&data=" + String.Join(" ", payload);
            }
            else if (model.Contains("AVZ592"))
            {
                data += "&device=MASTER&profile=2";
                switch (cmd)
                {
                    case "UP":
                        data += "&instruct=move";
                        payload[4] = "4A";
                        break;
                    case "DOWN":
                        data += "&instruct=move";
                        payload[4] = "4A";
                        break;
                    case "LEFT":
                        data += "&instruct=move";
                        payload[4] = "4A";
                        break;
                    case "RIGHT":
                        data += "&instruct=move";
                        payload[4] = "4A";
                        break;
                    case "LEFT_TOP":
                        payload[4] = "4A";
                        payload[8] = "01";
                        break;
                    case "RIGHT_TOP":
                        payload[4] = "4A";
                        payload[8] = "01";
                        break;
                    case "LEFT_BOTTOM":
                        payload[4] = "4A";
                        payload[8] = "01";
                        break;
                    case "RIGHT_BOTTOM":
                        payload[4] = "4A";
                        payload[8] = "01";
                        break;
                    case "AUTO":
                        // The Cruise.cgi call's response is discarded, and the serial write below
                        // is still sent for AUTO.
                        GetResultFromConfigCGI(ip, port, uname, pword, "/cgi-bin/supervisor/Cruise.cgi", "", "mode=AutoPan", 2000);
                        break;
                }
                data += "&data=" + String.Join(" ", payload);
            }
            else if (model.Contains("931A"))
            {
                data += "&device=SLAVE";
                switch (cmd.ToUpper())
                {
                    case "UP":
                        data += "&data=07 FF 01 00 08 20 20 49 00 23";
                        break;
                    case "DOWN":
                        data += "&data=07 FF 01 00 10 20 20 51 00 23";
                        break;
                    case "LEFT":
                        data += "&data=07 FF 01 00 04 20 20 45 00 23";
                        break;
                    case "RIGHT":
                        data += "&data=07 FF 01 00 02 20 20 43 00 23";
                        break;
                    case "LEFT_TOP":
                        data += "&instruct=move&data=07 D0 01 55 4A AF 64 5A 01 23";
                        break;
                    case "RIGHT_TOP":
                        data += "&instruct=move&data=07 D0 01 55 4A 6F E1 A6 01 23";
                        break;
                    case "LEFT_BOTTOM":
                        data += "&instruct=move&data=07 D0 01 55 4A 9F BE C8 01 23";
                        break;
                    case "RIGHT_BOTTOM":
                        data += "&instruct=move&data=07 D0 01 55 4A 5F 96 E9 01 23";
                        break;
                    case "AUTO":
                        data += "&data=07 D0 00 55 4B FF EF 5E 00 23";
                        break;
                    case "AUTO_TRACK":
                        data += "&data=07 FF 01 40 00 30 30 A1 00 23";
                        break;
                    case "ZOOM_IN":
                        data += "&data=07 FF 01 00 20 00 00 21 00 23&data2=07 FF 01 00 00 00 00 01 00 23";
                        break;
                    case "ZOOM_OUT":
                        data += "&data=07 FF 01 00 40 00 00 41 00 23&data2=07 FF 01 00 00 00 00 01 00 23";
                        break;
                    case "ZOOM_IN_MAX":
                        data += "&instruct=limit";
                        data += "&data=07 FF 01 00 20 00 00 21 40 23";
                        break;
                    case "ZOOM_OUT_MAX":
                        data += "&instruct=limit";
                        data += "&data=07 FF 01 00 40 00 00 41 40 23";
                        break;
                    case "FOCUS_IN":
                        data += "&data=07 FF 01 01 00 00 00 02 00 23&data2=07 FF 01 00 00 00 00 01 00 23";
                        break;
                    case "FOCUS_OUT":
                        data += "&data=07 FF 01 00 80 00 00 81 00 23&data2=07 FF 01 00 00 00 00 01 00 23";
                        break;
                    case "AUTOFOCUS":
                        data += "&data=07 D0 01 55 4E 0E 00 81 01 23";
                        break;
                    // STOP and unknown commands get one fixed frame here, instead of the
                    // default-case payload built earlier.
                    default:
                        data += "&data=07 FF 01 00 00 00 00 01 00 23";
                        break;
                }
            }
            else if (dvr)
            {
                data = "device=SLAVE&channel=" + ch;
                payload[2] = "00";
                // With osd set, the command still goes out as a patched payload string. Without
                // it, a named PTZ.cgi action with a fixed speed of 120 is used.
                if (osd)
                {
                    switch (cmd)
                    {
                        case "UP":
                            data += "&instruct=move";
                            break;
                        case "DOWN":
                            data += "&instruct=move";
                            break;
                        case "LEFT":
                            data += "&instruct=move";
                            break;
                        case "RIGHT":
                            data += "&instruct=move";
                            break;
                        case "AUTO":
                            payload[6] = "BF";
                            payload[7] = "2E";
                            break;
                        case "ZOOM_IN_MAX":
                            payload[8] = "40";
                            break;
                        case "ZOOM_OUT_MAX":
                            payload[8] = "40";
                            break;
                    }
                    // Models containing "AVT" get further per-command patches on top of the osd
                    // patches just applied.
                    if (model.Contains("AVT"))
                    {
                        switch (cmd)
                        {
                            case "UP":
                                payload[4] = "4A";
                                break;
                            case "DOWN":
                                payload[4] = "4A";
                                break;
                            case "LEFT":
                                payload[4] = "4A";
                                break;
                            case "RIGHT":
                                payload[4] = "4A";
                                break;
                            case "ZOOM_IN_MAX":
                                payload[7] = "6D";
                                break;
                            case "ZOOM_OUT_MAX":
                                payload[7] = "6C";
                                break;
                        }
                    }
                    data += "&data=" + String.Join(" ", payload);
                }
                else
                {
                    // Each known command maps to a PTZ.cgi action. An unrecognized command leaves
                    // action as "" and keeps the data from above.
                    switch (cmd.ToUpper())
                    {
                        case "UP":
                            action = "up";
                            // Vertical moves set speed_y and horizontal moves set speed_x, both
                            // fixed at 120; the caller's panspeed and tiltspeed are not used on
                            // this path.
                            data = string.Format("speed_y=120&channel={0}", ch);
                            break;
                        case "DOWN":
                            action = "down";
                            data = string.Format("speed_y=120&channel={0}", ch);
                            break;
                        case "LEFT":
                            action = "left";
                            data = string.Format("speed_x=120&channel={0}", ch);
                            break;
                        case "RIGHT":
                            action = "right";
                            data = string.Format("speed_x=120&channel={0}", ch);
                            break;
                        case "AUTO":
                            action = "auto_pan";
                            data = string.Format("&channel={0}", ch);
                            break;
                        case "AUTO_TRACK":
                            action = "at";
                            data = string.Format("&channel={0}", ch);
                            break;
                        case "ZOOM_IN":
                            action = "zoom_in";
                            data = string.Format("&channel={0}", ch);
                            break;
                        case "ZOOM_OUT":
                            action = "zoom_out";
                            data = string.Format("&channel={0}", ch);
                            break;
                        case "ZOOM_IN_MAX":
                            action = "zoom_in";
                            data = string.Format("&channel={0}", ch);
                            break;
                        case "ZOOM_OUT_MAX":
                            action = "zoom_out";
                            data = string.Format("&channel={0}", ch);
                            break;
                        case "FOCUS_IN":
                            action = "focus_in";
                            data = string.Format("&channel={0}", ch);
                            break;
                        case "FOCUS_OUT":
                            action = "focus_out";
                            data = string.Format("&channel={0}", ch);
                            break;
                        case "STOP":
                            action = "stop";
                            data = string.Format("channel={0}", ch);
                            break;
                    }
                    Debug.WriteLine("Actoin " + action + " , data " + data);
                    bReady = true;
                }
            }
            else if (model.Trim() == "" || ch != "0")
            {
                data = "device=MASTER&operate=redirect&nvr_channel=" + ch + "&channel=" + ch;
                // A model containing "AVH516B" sets entry 7 per direction in addition to entry 4,
                // replacing the speed values placed there earlier for direction commands.
                if (model.Contains("AVH516B"))
                {
                    switch (cmd)
                    {
                        case "UP":
                            data += "&instruct=move";
                            payload[4] = "4B";
                            payload[7] = "5F";
                            break;
                        case "DOWN":
                            data += "&instruct=move";
                            payload[4] = "4B";
                            payload[7] = "4F";
                            break;
                        case "LEFT":
                            data += "&instruct=move";
                            payload[4] = "4B";
                            payload[7] = "2F";
                            break;
                        case "RIGHT":
                            data += "&instruct=move";
                            payload[4] = "4B";
                            payload[7] = "EF";
                            break;
                        case "LEFT_TOP":
                            payload[4] = "4B";
                            payload[8] = "01";
                            break;
                        case "RIGHT_TOP":
                            payload[4] = "4B";
                            payload[8] = "01";
                            break;
                        case "LEFT_BOTTOM":
                            payload[4] = "4B";
                            payload[8] = "01";
                            break;
                        case "RIGHT_BOTTOM":
                            payload[4] = "4B";
                            payload[8] = "01";
                            break;
                        case "ZOOM_IN_MAX":
                            data += "&instruct=limit";
                            payload[8] = "40";
                            break;
                        case "ZOOM_OUT_MAX":
                            data += "&instruct=limit";
                            payload[8] = "40";
                            break;
                    }
                }
                else
                {
                    switch (cmd)
                    {
                        case "UP":
                            data += "&instruct=move";
                            payload[4] = "4A";
                            break;
                        case "DOWN":
                            data += "&instruct=move";
                            payload[4] = "4A";
                            break;
                        case "LEFT":
                            data += "&instruct=move";
                            payload[4] = "4A";
                            break;
                        case "RIGHT":
                            data += "&instruct=move";
                            payload[4] = "4A";
                            break;
                        case "LEFT_TOP":
                            payload[4] = "4A";
                            payload[8] = "01";
                            break;
                        case "RIGHT_TOP":
                            payload[4] = "4A";
                            payload[8] = "01";
                            break;
                        case "LEFT_BOTTOM":
                            payload[4] = "4A";
                            payload[8] = "01";
                            break;
                        case "RIGHT_BOTTOM":
                            payload[4] = "4A";
                            payload[8] = "01";
                            break;
                        case "ZOOM_IN_MAX":
                            data += "&instruct=limit";
                            payload[8] = "40";
                            break;
                        case "ZOOM_OUT_MAX":
                            data += "&instruct=limit";
                            payload[8] = "40";
                            break;
                    }
                }
                data += "&data=" + String.Join(" ", payload);

                // The target port is lowered by the channel number, for example port "8081" and
                // channel "2" give "8079". Both values must parse as int or this throws.
                port = (int.Parse(port) - int.Parse(ch)).ToString();
            }
            else
            {
                // Fallback for a non-blank model with channel "0" that matched no earlier case. It
                // appends profile 2 and uses the same direction patches as the generic redirect
                // branch.
                data += "&device=MASTER&profile=2";
                switch (cmd.ToUpper())
                {
                    case "UP":
                        data += "&instruct=move";
                        payload[4] = "4A";
                        break;
                    case "DOWN":
                        data += "&instruct=move";
                        payload[4] = "4A";
                        break;
                    case "LEFT":
                        data += "&instruct=move";
                        payload[4] = "4A";
                        break;
                    case "RIGHT":
                        data += "&instruct=move";
                        payload[4] = "4A";
                        break;
                    case "LEFT_TOP":
                        payload[4] = "4A";
                        payload[8] = "01";
                        break;
                    case "RIGHT_TOP":
                        payload[4] = "4A";
                        payload[8] = "01";
                        break;
                    case "LEFT_BOTTOM":
                        payload[4] = "4A";
                        payload[8] = "01";
                        break;
                    case "RIGHT_BOTTOM":
                        payload[4] = "4A";
                        payload[8] = "01";
                        break;
                }
                data += "&data=" + String.Join(" ", payload);
            }

            if (bReady)
            {
                // Timeout value for the main request: 10000 for the max zoom commands, 2000 for
                // everything else.
                int reqTimeout = 2000;
                if (cmd == "ZOOM_IN_MAX" || cmd == "ZOOM_OUT_MAX")
                    reqTimeout = 10000;

                // DVR devices go to PTZ.cgi with the chosen action; all other paths write the data
                // string to Serial.cgi.
                if (dvr)
                {
                    // The action call itself always uses 2000. When its first response line is
                    // "0", a stop for the same channel is sent with reqTimeout.
                    string[] strResult = GetResultFromConfigCGI(ip, port, uname, pword, "/cgi-bin/user/PTZ.cgi", action, data, 2000).Split('\n');
                    if (strResult[0] == "0")
                    {
                        SendCGI(ip, port, uname, pword, "/cgi-bin/user/PTZ.cgi", "stop", string.Format("channel={0}", ch), reqTimeout);
                    }
                }
                else
                    SendCGI(ip, port, uname, pword, "/cgi-bin/user/Serial.cgi", "write", data, reqTimeout);
            }
            else
            {
                // Bypass variant with a 2000 timeout. Its response is discarded.
                GetResultFromConfigCGI(ip, port, uname, pword, "/cgi-bin/user/Serial.cgi", "bypass", data, 2000);
            }
        }
    }
}
