/*
 * Manages user groups, user accounts, per-user device permissions and the device list by building
 * SQL text, passing it to DA, and copying the results into the controller's shared lists and
 * dictionaries. Groups and users are loaded into ListUserGroup and ListUser. Saves and deletes
 * write several related tables one after another: the user row, display config, live layouts and
 * device permissions. LoadDeviceList fills ListDevice, ListEnabledId and DictProxy and reuses
 * expansion state kept in DictIsExpanded. RefreshDeviceStatus works on that loaded ListDevice,
 * polls devices through Login.cgi and writes the statuses back in one batch. IsUserGroupNameUnique
 * reads the cached group list, so LoadUserGroupList must run before it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;

namespace VMS
{
    public partial class Controller
    {
        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal; for
        /// example, it's becomes it''s. Null is returned unchanged.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Writes the integer i directly into the loginprompt column of one user. userId goes into
        /// the SQL unquoted, so it must be numeric text.
        /// </summary>
        public void SetLoginPrompt(string userId, int i)
        {
            string strSql;
            
            strSql = String.Format("UPDATE privilege_controller_user SET loginprompt = {0} WHERE user_controller_id = {1}", i, userId);
            DA.UpdateInfoData(strSql);
        }

        /// <summary>
        /// Replaces the contents of ListUserGroup with every privilege_group row. Rows come highest
        /// group_level first and, within a level, special-handle groups first.
        /// </summary>
        public void LoadUserGroupList()
        {
            string strSql = "SELECT group_id, group_name, group_level, group_special_handle, group_allowed_module, camera_permissions FROM privilege_group ORDER BY group_level DESC, group_special_handle DESC";

            DataTable dt = DA.GetInfoData(strSql).Tables[0];

            // The list is cleared only after the query has returned, so an exception from
            // GetInfoData leaves the previous contents in place.
            ListUserGroup.Clear();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                ListUserGroup.Add(new UserGroup(dr["group_id"].ToString(), dr["group_name"].ToString(),
                                                dr["group_level"].ToString(), dr["group_special_handle"].ToString(),
                                                dr["group_allowed_module"].ToString(), dr["camera_permissions"].ToString()));
            }
        }

        /// <summary>
        /// Replaces ListUser with the users of one group, ordered by group rank and then by
        /// ascending user id. The group id is concatenated unquoted into the WHERE clause.
        /// </summary>
        public void LoadUserList(UserGroup userGroup)
        {
            string strSql = "SELECT user_controller_id, user_special_handle, clerk_card_id, user_nickname, group_id, group_name, camera_permissions, is_windows_account FROM privilege_group AS A LEFT JOIN privilege_controller_user AS B ON A.group_id = B.user_group_id ";

            strSql = strSql + "WHERE user_group_id = " + userGroup.GroupId + " ";
            strSql = strSql + "ORDER BY group_level DESC, group_special_handle DESC, user_controller_id ASC";

            DataTable dt = DA.GetInfoData(strSql).Tables[0];

            ListUser.Clear();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                // By default a user may change the password and may be deleted, unless the row
                // below says otherwise.
                string id = "";
                bool blnCanChangePassword = true;
                bool blnAllowDelete = true;
                if (dr["user_controller_id"] != System.DBNull.Value)
                {
                    id = dr["user_controller_id"].ToString();

                    // Special-handle accounts and Windows accounts both become undeletable; only
                    // Windows accounts also lose password change.
                    if (Convert.ToInt32(dr["user_special_handle"]) == 1 || Convert.ToInt32(dr["is_windows_account"]) == 1)
                        blnAllowDelete = false;

                    if (Convert.ToInt32(dr["is_windows_account"]) == 1)
                        blnCanChangePassword = false;
                }
                else
                {
                    // A row with no user id is still added, with id "-1" and both flags left true.
                    id = "-1";
                }
                ListUser.Add(new User(id, dr["clerk_card_id"].ToString(), dr["user_nickname"].ToString(),
                                        dr["group_id"].ToString(), dr["group_name"].ToString(), dr["camera_permissions"].ToString(), blnCanChangePassword, blnAllowDelete));
            }
        }


        /// <summary>
        /// Encodes the form's checkboxes into two strings. groupId "0" inserts a new group; any
        /// other id updates that group, and only that path looks at isOverwrite.
        /// </summary>
        public void SaveUserGroupSettings(string groupId, string groupName,
                                          bool isAddDevice, bool isOpenDevicePage, bool isUserAccount, bool isPasswordChange,
                                          bool isLive, bool isPlayback, bool isBackup, bool isRecord, bool isOverwrite)
        {
            string strSql;

            // "log" is always granted, so the string is never empty and the trailing comma is
            // always trimmed. For example, isAddDevice plus isPasswordChange gives
            // "log,addDevice,changePassword".
            string strGroupAllowedModule = "log,";
            if (isAddDevice)
                strGroupAllowedModule += "addDevice,";
            if (isOpenDevicePage)
                strGroupAllowedModule += "deviceWeb,";
            if (isUserAccount)
                strGroupAllowedModule += "addMember,";
            if (isPasswordChange)
                strGroupAllowedModule += "changePassword,";
            if (strGroupAllowedModule != "")
                strGroupAllowedModule = strGroupAllowedModule.Substring(0, strGroupAllowedModule.Length - 1);

            // Four positional flags in the order live, playback, backup, record; only live and
            // record gives "1001". Later code reads these positions by index.
            string cameraPerms = "";
            if (isLive)
                cameraPerms += "1";
            else
                cameraPerms += "0";
            if (isPlayback)
                cameraPerms += "1";
            else
                cameraPerms += "0";
            if (isBackup)
                cameraPerms += "1";
            else
                cameraPerms += "0";

            if (isRecord)
                cameraPerms += "1";
            else
                cameraPerms += "0";

            if (groupId == "0")
            {
                // The new id is one past the current maximum, read just before the insert. New
                // groups always get group_level 1 and group_special_handle 0.
                strSql = "SELECT MAX(group_id) + 1 AS groupId FROM privilege_group AS temp";
                string newGroupId = DA.GetInfoData(strSql).Tables[0].Rows[0]["groupId"].ToString();
                
                strSql = String.Format("INSERT INTO privilege_group (group_id, group_name, group_allowed_module, camera_permissions, group_level, group_special_handle) VALUES ('{0}', '{1}', '{2}', '{3}', 1, 0)",
                                    newGroupId, SqlEscape(groupName), strGroupAllowedModule, cameraPerms);
                DA.AddInfoData(strSql);
                
            }
            else
            {
                strSql = String.Format("UPDATE privilege_group SET group_name ='{0}', group_allowed_module ='{1}', camera_permissions='{2}' WHERE group_id='{3}'",
                                    SqlEscape(groupName), strGroupAllowedModule, cameraPerms, groupId);
                DA.UpdateInfoData(strSql);

                // Copies the group's four camera flags onto every device permission row of every
                // user now in the group. This replaces any per-device values set one by one.
                if (isOverwrite)
                {
                    string ptAL = cameraPerms[0].ToString();
                    string ptPb = cameraPerms[1].ToString();
                    string ptBu = cameraPerms[2].ToString();
                    string ptRe = cameraPerms[3].ToString();

                    strSql = String.Format("UPDATE privilege_user_device_permission SET live ='{0}', playback ='{1}', backup ='{2}', record ='{3}' WHERE userId IN (SELECT user_controller_id FROM privilege_controller_user WHERE user_group_id = {4})",
                                        ptAL, ptPb, ptBu, ptRe, groupId);
                    DA.UpdateInfoData(strSql);
                }
            }
        }

        /// <summary>
        /// Checks the cached ListUserGroup, not the database. The group being edited is skipped by
        /// id, so keeping its own name passes. Names are compared with ordinal, case-sensitive
        /// equality.
        /// </summary>
        public bool IsUserGroupNameUnique(string userGroupId, string userGroupName)
        {
            bool blnUnique = true;
            for (int i = 0; i < ListUserGroup.Count; i++)
            {
                if (ListUserGroup[i].GroupId != userGroupId && ListUserGroup[i].GroupName == userGroupName)
                {
                    blnUnique = false;
                    break;
                }
            }
            return blnUnique;
        }

        /// <summary>
        /// userId "0" creates a new account and seeds all its related rows; any other id updates
        /// name, nickname, password, group and loginprompt. If any step throws, the message goes to
        /// debug output and false is returned; steps already executed stay in the database.
        /// </summary>
        public bool SaveUserSettings(string currentUserId, string userId, string userName, string password, string userGroupId, string userNickname, int isWindows)
        {
            bool blnResult = true;

            try
            {
                string strSql = "";
                string cameraPerms = "";
                if (userId == "0")
                {
                    // For a Windows account (isWindows 1), loginprompt is stored as -1, while
                    // is_windows_account receives isWindows itself.
                    int isWindowsAccount = 0;
                    if (isWindows == 1)
                    {
                        isWindowsAccount = -1;
                    }

                    strSql = String.Format("INSERT INTO privilege_controller_user (clerk_card_id, user_nickname, user_password, user_group_id, user_special_handle, emap_pos, layout_pos, sequence_pos, group_pos, playback_pos, loginprompt, showtutorial, is_windows_account) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', 0, '{11}');",
                                SqlEscape(userName), SqlEscape(userNickname), SqlEscape(password), userGroupId, "0", "", "", "", "", "", isWindowsAccount, isWindows);
                    int count = DA.AddInfoData(strSql);

                    // The new user's id is read as the highest user_controller_id after the
                    // insert. The variable count is reused to hold that id for every row that
                    // follows.
                    strSql = "SELECT MAX(user_controller_id) AS lastId FROM privilege_controller_user";
                    count = Int32.Parse(DA.GetInfoData(strSql).Tables[0].Rows[0]["lastId"].ToString());

                    // Gives the new user a display configuration with fixed sequence and matrix
                    // ids and English as the language.
                    strSql = String.Format("INSERT INTO display_config (user_id, content, sequence_id, matrix_layout_id, matrix_sequence_id, language_vms) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', 'English');", count, "", 2, 9, 10);
                    DA.AddInfoData(strSql);

                    // add live template (1)
                    strSql = String.Format("INSERT {3} IGNORE INTO device_live (layout_id, user_id, device_ids) VALUES ({0}, {1}, '{2}');", 0, count, "", StrSqlOr);
                    DA.AddInfoData(strSql);

                    // add live template (2)
                    foreach (KeyValuePair<int, string> kvp in DictLiveTemplate)
                    {
                        strSql = String.Format("INSERT INTO device_live (layout_id, user_id, device_ids) VALUES ({0}, {1}, '{2}');", kvp.Key, count, kvp.Value);
                        DA.AddInfoData(strSql);
                    }

                    // The new user inherits the group's camera_permissions. Reading positions 0 to
                    // 3 throws if the string is shorter, which jumps to the catch and returns
                    // false.
                    strSql = String.Format("SELECT camera_permissions FROM privilege_group WHERE group_id='{0}'", userGroupId);
                    cameraPerms = DA.GetInfoData(strSql).Tables[0].Rows[0][0].ToString();

                    char ptAL = cameraPerms[0];
                    char ptPb = cameraPerms[1];
                    char ptBu = cameraPerms[2];
                    char ptRe = cameraPerms[3];

                    strSql = "SELECT device_id FROM privilege_device";
                    DataTable dt = DA.GetInfoData(strSql).Tables[0];

                    if (dt.Rows.Count > 0)
                    {
                        // Builds one multi-row INSERT giving the user a permission row for every
                        // device. For user 12, devices 5 and 7 and flags "1100", the rows are
                        // ('12','5','1','1','0','0'),('12','7','1','1','0','0') once the last
                        // comma is trimmed.
                        strSql = "INSERT INTO privilege_user_device_permission (userId, deviceId, live, playback, backup, record) VALUES ";
                    
                        for (int cnt = 0; cnt < dt.Rows.Count; cnt++)
                        {
                            DataRow dr = dt.Rows[cnt];
                            strSql += String.Format("('{0}', '{1}', '{2}', '{3}', '{4}', '{5}'),", count, dr["device_id"].ToString(), ptAL, ptPb, ptBu, ptRe);
                        }

                        strSql = strSql.TrimEnd(',');
                    }

                    DA.AddInfoData(strSql);
                }
                else
                {
                    // loginprompt becomes 1 when the account being edited is the current user's
                    // own, and 0 otherwise.
                    int isSelf = 0;
                    if (userId == currentUserId)
                    {
                        isSelf = 1;
                    }
                    strSql = String.Format("UPDATE privilege_controller_user SET clerk_card_id='{0}', user_nickname='{1}', user_password='{2}', user_group_id='{3}', loginprompt={5} WHERE user_controller_id='{4}'",
                                      SqlEscape(userName), SqlEscape(userNickname), SqlEscape(password), userGroupId, userId, isSelf);
                    // Only the update branch takes its result from DA; the insert branch returns
                    // true unless something throws.
                    blnResult = DA.UpdateInfoData(strSql);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("EXCEPTION IN SaveUserSettings: " + ex.Message);
                blnResult = false;
            }
            return blnResult;
        }

        /// <summary>
        /// userId "0" means a new account, so every existing user is counted; otherwise the user
        /// being edited is excluded. An empty or zero count means the name is free.
        /// </summary>
        public bool IsUserNameUnique(string userId, string userName)
        {
            string totalUserNameCount = "";
            string strSql;
            
            if (userId == "0")
            {
                strSql = String.Format("SELECT COUNT(clerk_card_id) FROM privilege_controller_user WHERE clerk_card_id = '{0}'", SqlEscape(userName));
            }
            else
            {
                strSql = String.Format("SELECT COUNT(clerk_card_id) FROM privilege_controller_user WHERE user_controller_id !={0} AND clerk_card_id = '{1}'", userId, SqlEscape(userName));
            }
            totalUserNameCount = DA.GetInfoData(strSql).Tables[0].Rows[0][0].ToString();
            if (totalUserNameCount != "" && totalUserNameCount != "0")
                return false;
            else
                return true;
        }

        /// <summary>
        /// Returns false at once for a special-handle group. Otherwise it deletes each member
        /// through DeleteUser at the caller's level, then deletes the group row and removes the
        /// group from ListUserGroup.
        /// </summary>
        public bool DeleteUserGroup(string currentLevelId, UserGroup userGroup)
        {
            bool blnResult = true;

            string strSql = String.Format("SELECT group_special_handle FROM privilege_group WHERE group_id = {0}", userGroup.GroupId);
            string strSpecial = DA.GetInfoData(strSql).Tables[0].Rows[0][0].ToString();
            if (strSpecial == "1")
                return false;

            // blnResult keeps only the result of the last DeleteUser call. The group is deleted
            // when that call, or an empty member list, leaves it true.
            strSql = String.Format("SELECT user_controller_id FROM privilege_controller_user WHERE user_group_id = {0}", userGroup.GroupId);
            DataTable dt = DA.GetInfoData(strSql).Tables[0];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                blnResult = DeleteUser(currentLevelId, dr["user_controller_id"].ToString());
            }

            if (blnResult)
            {
                strSql = String.Format("DELETE FROM privilege_group WHERE group_id = {0}", userGroup.GroupId);
                blnResult = DA.UpdateInfoData(strSql);
                ListUserGroup.Remove(userGroup);
            }
            return blnResult;
        }

        /// <summary>
        /// The caller's level decides who may be deleted. Level 1 deletes nobody, level 2 only
        /// users of group 1, level 3 users of groups 1 or 2, and level 4 anyone. Any other level
        /// deletes nothing and returns true.
        /// </summary>
        public bool DeleteUser(string currentLevelId, string userId)
        {
            bool blnResult = true;
            string strSql;
            switch (Convert.ToInt32(currentLevelId))
            {
                case 1:
                    blnResult = false;
                    break;
                case 2:
                    strSql = String.Format("SELECT user_group_id FROM privilege_controller_user WHERE user_controller_id = {0}", userId);
                    string groupId = DA.GetInfoData(strSql).Tables[0].Rows[0][0].ToString();
                    if (groupId == "1")
                    {
                        blnResult = true;

                        // Removes the user row, then its display config, NVR settings, device
                        // permissions and live layouts. Levels 3 and 4 repeat the same five
                        // deletes. The returned value comes from the last DELETE only.
                        strSql = String.Format("DELETE FROM privilege_controller_user WHERE user_controller_id = {0}", userId);
                        blnResult = DA.UpdateInfoData(strSql);

                        strSql = String.Format("DELETE FROM display_config WHERE user_id = {0}", userId);
                        blnResult = DA.UpdateInfoData(strSql);

                        strSql = String.Format("DELETE FROM nvr_setting WHERE user_id = {0}", userId);
                        blnResult = DA.UpdateInfoData(strSql);

                        strSql = String.Format("DELETE FROM privilege_user_device_permission WHERE userId = {0}", userId);
                        blnResult = DA.UpdateInfoData(strSql);

                        strSql = String.Format("DELETE FROM device_live WHERE user_id = {0}", userId);
                        blnResult = DA.UpdateInfoData(strSql);
                    }
                    else
                    {
                        blnResult = false;
                    }
                    break;
                case 3:
                    strSql = String.Format("SELECT user_group_id FROM privilege_controller_user WHERE user_controller_id = {0}", userId);
                    groupId = DA.GetInfoData(strSql).Tables[0].Rows[0][0].ToString();
                    // Level 3 adds group 2 to what level 2 may delete.
                    if (groupId == "1" || groupId == "2")
                    {
                        blnResult = true;

                        strSql = String.Format("DELETE FROM privilege_controller_user WHERE user_controller_id = {0}", userId);
                        blnResult = DA.UpdateInfoData(strSql);

                        strSql = String.Format("DELETE FROM display_config WHERE user_id = {0}", userId);
                        blnResult = DA.UpdateInfoData(strSql);

                        strSql = String.Format("DELETE FROM nvr_setting WHERE user_id = {0}", userId);
                        blnResult = DA.UpdateInfoData(strSql);

                        strSql = String.Format("DELETE FROM privilege_user_device_permission WHERE userId = {0}", userId);
                        blnResult = DA.UpdateInfoData(strSql);

                        strSql = String.Format("DELETE FROM device_live WHERE user_id = {0}", userId);
                        blnResult = DA.UpdateInfoData(strSql);
                    }
                    else
                    {
                        blnResult = false;
                    }
                    break;
                case 4:
                    blnResult = true;
                    strSql = String.Format("DELETE FROM privilege_controller_user WHERE user_controller_id = {0}", userId);
                    blnResult = DA.UpdateInfoData(strSql);

                    strSql = String.Format("DELETE FROM display_config WHERE user_id = {0}", userId);
                    blnResult = DA.UpdateInfoData(strSql);

                    strSql = String.Format("DELETE FROM nvr_setting WHERE user_id = {0}", userId);
                    blnResult = DA.UpdateInfoData(strSql);

                    strSql = String.Format("DELETE FROM privilege_user_device_permission WHERE userId = {0}", userId);
                    blnResult = DA.UpdateInfoData(strSql);

                    strSql = String.Format("DELETE FROM device_live WHERE user_id = {0}", userId);
                    blnResult = DA.UpdateInfoData(strSql);
                    break;
                default:
                    break;
            }

            return blnResult;
        }

        /// <summary>
        /// Sets one permission column for the device and then for every avmediaserver device with
        /// the same SourceIp whose SourceCh is not '/ch0'. permType is used as a column name, and
        /// permVal is written unquoted.
        /// </summary>
        public void SetUserCameraPermissionForParent(string userId, string deviceId, string deviceIp, string permType, string permVal)
        {
            List<string> listDevices = new List<string>();

            string strSql = "";

            strSql = String.Format("UPDATE privilege_user_device_permission SET {0}={1} WHERE userId={2} AND deviceId={3}", permType, permVal, userId, deviceId);
            DA.UpdateInfoData(strSql);
            listDevices.Add(deviceId);

            string strWhere = "";
            strSql = String.Format("SELECT DeviceId FROM avmediaserver WHERE SourceIp='{0}' AND SourceCh!='/ch0'", deviceIp);
            DataSet ds = DA.GetInfoData(strSql);
            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Collects the ids into a comma list for the IN clause; ids 21, 22 and 23
                    // become "21,22,23".
                    strWhere = strWhere + dt.Rows[i]["DeviceId"].ToString() + ",";
                    listDevices.Add(dt.Rows[i]["DeviceId"].ToString());
                }
                if (strWhere != "")
                {
                    strWhere = strWhere.Substring(0, strWhere.Length - 1);
                }
                strSql = String.Format("UPDATE privilege_user_device_permission SET {0}={1} WHERE userId={2} AND deviceId IN ({3})", permType, permVal, userId, strWhere);
                DA.UpdateInfoData(strSql);
            }
        }

        /// <summary>
        /// Updates the permission column for this one device only, writing the value quoted.
        /// Returns true without checking UpdateInfoData's result.
        /// </summary>
        public bool SetUserCameraPermission(string userId, string deviceId, string parentId, string deviceIp, string permType, string permVal, string isDVR)
        {
            List<string> listDevices = new List<string>();

            bool blnResult = true;

            string strSql = "";
            strSql = String.Format("UPDATE privilege_user_device_permission SET {0}='{1}' WHERE userId='{2}' AND deviceId='{3}'", permType, permVal, userId, deviceId);
            DA.UpdateInfoData(strSql);
            listDevices.Add(deviceId);

            return blnResult;
        }

        /// <summary>
        /// Builds ListDevice for one user from StrDeviceSQL formatted with the user id, optionally
        /// filtered by name, then maps proxies into DictProxy. Each row becomes one Device with a
        /// derived port, parent, model, recording state and expansion state.
        /// </summary>
        public void LoadDeviceList(string searchingString, string userId)
        {
            string strSql = String.Format(StrDeviceSQL, userId);

            if (searchingString != "")
            {
                // The filter is appended as an AND clause, so the formatted StrDeviceSQL must end
                // where another condition can follow. The ORDER BY is always appended last.
                strSql += String.Format("AND PD.device_name LIKE '%{0}%' ", SqlEscape(searchingString));
            }
            strSql += "ORDER BY PDG.is_NVR ASC, PDG.is_DVR ASC, PD.device_id ASC, AVM.SourceIp ASC, parent_id ASC, direct_port ASC, AVM.SourcePort ASC";
            
            DataTable dt = DA.GetInfoData(strSql).Tables[0];

            ListEnabledId.Clear();
            ListDevice.Clear();


            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow drDevice = dt.Rows[i];
                string strDeviceName = drDevice["device_name"].ToString();
                // A blank direct_port falls back to the source port.
                string strDevicePort = drDevice["direct_port"].ToString();
                if (strDevicePort.Trim() == "")
                    strDevicePort = drDevice["SourcePort"].ToString();
                string strDeviceParentId = drDevice["parent_id"].ToString();
                string strDeviceIsNVR = drDevice["is_NVR"].ToString();
                string strDeviceIsDVR = drDevice["is_DVR"].ToString();
                string strDeviceIsAllinone = drDevice["is_allinone"].ToString();
                string strDeviceIsPTZ = "0";
                if (drDevice["is_PTZ"].ToString() == "1" || drDevice["is_PTZ_direct"].ToString() == "1")
                    strDeviceIsPTZ = "1";

                // Devices with a loopback source that are not NVR/DVR get a cloud symbol in front
                // of their display name.
                if (drDevice["SourceIp"].ToString() == "127.0.0.1" && strDeviceIsNVR != "1" && strDeviceIsDVR != "1")
                {
                    strDeviceName = " ☁ " + strDeviceName;
                }

                // Only NVR/DVR rows with a parent id keep it; all other rows, and rows with a
                // blank parent, become top level with "0".
                if (strDeviceParentId.Trim() == "" || (strDeviceIsNVR != "1" && strDeviceIsDVR != "1"))
                    strDeviceParentId = "0";

                // Read from privilege_device table
                string strDeviceStatus = drDevice["status"].ToString();

                // Rec stats
                string strRecStatus = "";
                bool blnRecSupport = false;
                bool blnRecDisabled = false;

                // device_info
                string device_model = drDevice["device_info"].ToString();
                // When device_info contains both substrings of one listed pair, the model becomes
                // a fixed name. Otherwise the model is the first comma-separated field of
                // device_info.
                if (device_model.Contains("557") && device_model.Contains("403"))
                {
                    device_model = "AVM403";
                }
                else if (device_model.Contains("515") && device_model.Contains("401"))
                {
                    device_model = "AVM401";
                }
                else if (device_model.Contains("526A") && device_model.Contains("402"))
                {
                    device_model = "AVM402";
                }
                else
                {
                    device_model = device_model.Split(',')[0];
                }

                // device_group_name
                if (drDevice["dvrch_group_id"] != System.DBNull.Value && drDevice["dvrch_group_id"].ToString() != "0")
                {
                    strSql = "SELECT device_group_name FROM privilege_device_group WHERE device_group_id = " + drDevice["dvrch_group_id"].ToString();
                    string groupName = DA.GetInfoData(strSql).Tables[0].Rows[0]["device_group_name"].ToString();
                    if (groupName != "")
                    {
                        if (groupName.Contains("AVT Series")) //AVT Series
                            device_model = groupName;
                        else if (groupName == "PTZ_DEVICE") //AVT PTZ DEVICE
                            device_model = groupName.Split('_')[0];
                        else
                            device_model = "AVT" + CleanLetters(groupName);
                    }
                }
                // Recording status starts empty, becomes "Stop" when a recording row is joined,
                // and is replaced by the DictRecStats entry when one exists.
                if (drDevice["rec_device_id"].ToString() != "")
                    strRecStatus = "Stop";
                if (DictRecStats.Keys.Contains(drDevice["device_id"].ToString()))
                {
                    strRecStatus = DictRecStats[drDevice["device_id"].ToString()];
                }
                if (strDeviceIsNVR == "1" || strDeviceIsDVR == "1")
                    blnRecSupport = true;
                // Recording is marked disabled while the device is present in ListLive.
                if (ListLive.Find(x => x.DeviceId == drDevice["device_id"].ToString()) != null)
                {
                    blnRecDisabled = true;
                }

                // ListEnabledId collects every loaded device id in query order.
                ListEnabledId.Add(drDevice["device_id"].ToString());

                // Expanded
                bool isExp = false;
                // Expansion state survives reloads through DictIsExpanded. A device seen for the
                // first time starts collapsed, except the first row of the ordered result, and
                // that default is stored.
                if (DictIsExpanded.ContainsKey(drDevice["device_id"].ToString()))
                {
                    isExp = DictIsExpanded[drDevice["device_id"].ToString()];
                }

                else
                {
                    if (i == 0)
                        isExp = true; // Default status
                    DictIsExpanded[drDevice["device_id"].ToString()] = isExp;
                }

                // SourceCh loses its first three characters, so "/ch2" becomes "2". Every row
                // therefore needs a SourceCh at least three characters long.
                ListDevice.Add(new Device(drDevice["device_id"].ToString(), strDeviceName, drDevice["SourceIp"].ToString(),
                            strDevicePort, drDevice["SourceCh"].ToString().Substring(3), drDevice["SourceUserId"].ToString(),
                            drDevice["SourceUserPw"].ToString(), strDeviceStatus, strRecStatus, blnRecSupport, drDevice["device_group_id"].ToString(),
                            device_model, strDeviceParentId, drDevice["parent_model"].ToString(), drDevice["is_multicast"].ToString(), drDevice["StreamingState"].ToString(),
                            strDeviceIsNVR, strDeviceIsDVR, strDeviceIsAllinone, strDeviceIsPTZ, drDevice["live"].ToString(),
                            drDevice["playback"].ToString(), drDevice["backup"].ToString(), drDevice["record"].ToString(), drDevice["device_channels"].ToString(),
                            drDevice["mapping_ch_id"].ToString(), drDevice["device_args"].ToString(), drDevice["device_path"].ToString(), drDevice["live_format"].ToString(), blnRecDisabled, isExp, 0));
            }

            #region Load Multi-Res Proxy
            List<Proxy> multiResLst = new List<Proxy>();
            multiResLst.Clear();

            // Loads every proxy stream joined with its server. The query runs once to check that a
            // table exists and again to read it.
            strSql = "SELECT proxy_server.DeviceID, Proxy_IP, Proxy_Port, Proxy_Account, Proxy_Password, Proxy_Suffix, Suffix_Source, Resolution_level FROM proxy_stream LEFT JOIN proxy_server ON ServerKey = proxy_server.Key";

            if (DA.GetInfoData(strSql).Tables.Count > 0)
            {
                DataTable dtMultiRes = DA.GetInfoData(strSql).Tables[0];
                for(int i = 0; i < dtMultiRes.Rows.Count; i++)
                {
                    DataRow drMultiRes = dtMultiRes.Rows[i];
                    multiResLst.Add( new Proxy(drMultiRes["DeviceID"].ToString(), drMultiRes["Proxy_IP"].ToString(),
                                               drMultiRes["Proxy_Port"].ToString(), drMultiRes["Proxy_Account"].ToString(),
                                               drMultiRes["Proxy_Password"].ToString(), drMultiRes["Proxy_Suffix"].ToString(),
                                               drMultiRes["Suffix_Source"].ToString(), drMultiRes["Resolution_level"].ToString()));
                }
            }

            foreach(Device device in ListDevice)
            {
                // NVR/DVR channels use their parent's proxy entries. A match needs the parent id,
                // and the fifth '/'-separated segment of the proxy source with "ch" removed must
                // equal the channel; a segment "ch3" matches channel "3".
                if ( device.IsDVR == "1" || device.IsNVR == "1" )
                {
                    Proxy drpxy = multiResLst.Find(pxy => pxy.Id == device.DeviceParentId && pxy.Source.Split('/')[4].Replace("ch","") == device.DeviceChannel);
                    if (drpxy != null)
                    {
                        drpxy.SuffixPc = drpxy.Suffix;
                        DictProxy[device.DeviceId] = drpxy;
                    }
                    else
                    {
                        // Every device gets a key in DictProxy, holding null when no proxy
                        // matched.
                        DictProxy[device.DeviceId] = null;
                    }
                }
                else
                {
                    // Standalone devices take resolution "1" as the PC stream. The record ("0")
                    // and mobile ("2") suffixes fall back to the PC suffix when absent. Without a
                    // PC entry the device gets null, even if other levels exist.
                    Proxy drpxy = multiResLst.Find(pxy => pxy.Id == device.DeviceId && pxy.Resolution == "1");
                    if (drpxy != null)
                    {
                        drpxy.SuffixPc = drpxy.Suffix;
                        DictProxy[device.DeviceId] = drpxy;

                        Proxy drpxyRecord = multiResLst.Find(pxy => pxy.Id == device.DeviceId && pxy.Resolution == "0"); //record

                        if (drpxyRecord != null)
                        {
                            DictProxy[device.DeviceId].SuffixRecord = drpxyRecord.Suffix;
                        }
                        else
                        {
                            DictProxy[device.DeviceId].SuffixRecord = drpxy.Suffix; //assign PC level if record doesn't exist
                        }

                        Proxy drpxyMobile = multiResLst.Find(pxy => pxy.Id == device.DeviceId && pxy.Resolution == "2"); //mobile

                        if (drpxyMobile != null)
                        {
                            DictProxy[device.DeviceId].SuffixMobile = drpxyMobile.Suffix;
                        }
                        else
                        {
                            DictProxy[device.DeviceId].SuffixMobile = drpxy.Suffix; //assign PC level if mobile doesn't exist
                        }
                    }
                    else
                    {
                        DictProxy[device.DeviceId] = null;
                    }
                }
            }

            #endregion



        }

        /// <summary>
        /// Load device users' permission for device page
        /// </summary>
        public void LoadDevicePermsList(string userId)
        {
            // Runs the same query as LoadDeviceList but without a name filter, filling
            // ListDevicePerms only. ListEnabledId, DictIsExpanded and DictProxy are left alone,
            // names get no cloud mark, and the model is always the first comma field of
            // device_info.
            string strSql = String.Format(StrDeviceSQL, userId);
            strSql += "ORDER BY PDG.is_NVR ASC, PDG.is_DVR ASC, PD.device_id ASC, AVM.SourceIp ASC, parent_id ASC, direct_port ASC, AVM.SourcePort ASC";
            
            DataTable dt = DA.GetInfoData(strSql).Tables[0];

            ListDevicePerms.Clear();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow drDevice = dt.Rows[i];
                string strDevicePort = drDevice["direct_port"].ToString();
                if (strDevicePort.Trim() == "")
                    strDevicePort = drDevice["SourcePort"].ToString();
                string strDeviceParentId = drDevice["parent_id"].ToString();
                string strDeviceIsNVR = drDevice["is_NVR"].ToString();
                string strDeviceIsDVR = drDevice["is_DVR"].ToString();
                string strDeviceIsAllinone = drDevice["is_allinone"].ToString();
                string strDeviceIsPTZ = "0";
                if (drDevice["is_PTZ"].ToString() == "1" || drDevice["is_PTZ_direct"].ToString() == "1")
                    strDeviceIsPTZ = "1";

                if (strDeviceParentId.Trim() == "" || (strDeviceIsNVR != "1" && strDeviceIsDVR != "1"))
                    strDeviceParentId = "0";

                // Read from privilege_device table
                string strDeviceStatus = drDevice["status"].ToString();

                // Rec stats
                string strRecStatus = "";
                bool blnRecSupport = false;
                if (drDevice["rec_device_id"].ToString() != "")
                    strRecStatus = "Stop";
                // Unlike LoadDeviceList, a row whose id equals its parent id is not marked as
                // supporting recording.
                if ((strDeviceIsNVR == "1" || strDeviceIsDVR == "1") && drDevice["device_id"].ToString() != strDeviceParentId)
                    blnRecSupport = true;

                ListDevicePerms.Add(new Device(drDevice["device_id"].ToString(), drDevice["device_name"].ToString(), drDevice["SourceIp"].ToString(),
                            strDevicePort, drDevice["SourceCh"].ToString().Substring(3), drDevice["SourceUserId"].ToString(),
                            drDevice["SourceUserPw"].ToString(), strDeviceStatus, strRecStatus, blnRecSupport, drDevice["device_group_id"].ToString(),
                            drDevice["device_info"].ToString().Split(',')[0], strDeviceParentId, drDevice["parent_model"].ToString(), drDevice["is_multicast"].ToString(), drDevice["StreamingState"].ToString(),
                            strDeviceIsNVR, strDeviceIsDVR, strDeviceIsAllinone, strDeviceIsPTZ, drDevice["live"].ToString(),
                            drDevice["playback"].ToString(), drDevice["backup"].ToString(), drDevice["record"].ToString(), drDevice["device_channels"].ToString(),
                            drDevice["mapping_ch_id"].ToString(), drDevice["device_args"].ToString(), drDevice["device_path"].ToString(), drDevice["live_format"].ToString(), false, false, 0));
            }
        }

        /// <summary>
        /// Copies each device's IsExpanded back into DictIsExpanded, but only for ids already
        /// known, so the next LoadDeviceList restores what was left open.
        /// </summary>
        private void UpdateExpanderStatus()
        {
            foreach (Device device in ListDevice)
            {
                if (DictIsExpanded.ContainsKey(device.DeviceId))
                {
                    DictIsExpanded[device.DeviceId] = device.IsExpanded;
                }
            }
        }

        /// <summary>
        /// Get status of devices via API
        /// </summary>
        public void RefreshDeviceStatus(string deviceId = "0")
        {
            // Saves expansion state first so it is not lost if ListDevice is rebuilt later. The
            // status work then builds a list of UPDATE statements.
            UpdateExpanderStatus();

            List<string> listBatch = new List<string>();

            foreach (Device device in ListDevice)
            {
                // deviceId "0" refreshes every device; any other value refreshes only the matching
                // one.
                if (deviceId == "0" || deviceId == device.DeviceId)
                {
                    if (device.IsParent && (device.IsNVR == "1" || device.IsDVR == "1"))
                    {
                        //Encoder with several channels
                        int parentId = int.Parse(device.DeviceId);
                        int totalChannel = int.Parse(device.DeviceTotalChannels);

                        bool gotVloss = false;
                        string tmpvloss = "0";
                        // The Login.cgi reply is split into lines. A first line of "false" counts
                        // as a failed request and leaves tmpvloss at "0" with gotVloss false.
                        string[] ary = GetResultFromConfigCGI(device.DeviceIp, device.DevicePort, device.DeviceUsername, device.DevicePassword, "Login.cgi", "", "", 2000).Split('\n');

                        if (ary[0] != "false")
                        {
                            // Scans for "HTTP-PUSH=YES", which queues a support_push update, and
                            // stops at the first VLOSS line, so lines after it are not read.
                            for (int i = 0; i < ary.Length; i++)
                            {
                                if (ary[i].Split('=')[0] == "HTTP-PUSH" && ary[i].Split('=')[1] == "YES")
                                {
                                    listBatch.Add($"UPDATE privilege_device SET support_push = 1 WHERE device_id = {device.DeviceId}");
                                }
                                else if (ary[i].Split('=')[0] == "VLOSS")
                                {
                                    gotVloss = true;
                                    tmpvloss = ary[i].Split('=')[1];
                                    break;
                                }
                            }
                        }

                        Hashtable h = new Hashtable();
                        h.Clear();

                        // A zero mask marks every channel Normal when VLOSS was reported, and
                        // Unknown when it was not, which includes a failed request.
                        if (tmpvloss == "0")
                        {
                            string hstatus = "Normal";
                            if (!gotVloss)
                            {
                                hstatus = "Unknown";
                            }

                            for (int i = 1; i <= totalChannel; i++)
                            {
                                h[i] = hstatus;
                            }
                        }
                        else
                        {
                            // Each character of HexToBin's result maps to channel index + 1, and
                            // '1' means video loss. A result of "0100" marks channel 2 as VLOSS
                            // and channels 1, 3 and 4 as Normal.
                            char[] bin = HexToBin(tmpvloss, totalChannel).ToCharArray();
                            for (int i = 0; i < bin.Length; i++)
                            {
                                if (bin[i] == '1')
                                {
                                    h[i + 1] = "VLOSS";
                                }
                                else
                                {
                                    h[i + 1] = "Normal";
                                }
                            }
                        }

                        // Channel rows are addressed as parentId + channel number, so parent 20
                        // with four channels updates devices 21 to 24. Channels missing from h
                        // default to Normal.
                        for (int i = 1; i <= totalChannel; i++)
                        {
                            string hs = "Normal";
                            if (h[i] != null)
                                hs = h[i].ToString();
                            listBatch.Add($"UPDATE privilege_device SET status='{hs}' WHERE device_id = {parentId + i}");
                        }
                    }
                    else
                    {
                        // Camera/Child Channels
                        if (device.DeviceChannel == "0")
                        {
                            string hstatus = "Unknown";
                            string[] ary = GetResultFromConfigCGI(device.DeviceIp, device.DevicePort, device.DeviceUsername, device.DevicePassword, "Login.cgi", "", "", 2000).Split('\n');
                            // Status becomes Normal only when the first line is exactly "0"; any
                            // other reply leaves it Unknown.
                            if (ary[0] != "false" && ary[0] == "0")
                            {
                                hstatus = "Normal";
                                for (int i = 0; i < ary.Length; i++)
                                {
                                    if (ary[i].Split('=')[0] == "HTTP-PUSH" && ary[i].Split('=')[1] == "YES")
                                    {
                                        listBatch.Add($"UPDATE privilege_device SET support_push = 1 WHERE device_id = {device.DeviceId}");
                                        break;
                                    }
                                }
                            }
                            listBatch.Add($"UPDATE privilege_device SET status='{hstatus}' WHERE device_id = {device.DeviceId}");
                        }
                    }
                }
            }

            // All updates go to the database in one batch. ListDevice itself is not changed, so
            // the new statuses appear only after the list is loaded again.
            DA.UpdateBatchInfoData(listBatch);
        }

        /// <summary>
        /// Walks ListDevice from the end and returns the parent id of the last child channel whose
        /// status is Unknown and whose parent is in the list. Returns "0" when there is none.
        /// </summary>
        public string GetUnknownParentID()
        {
            for (int i = ListDevice.Count - 1; i >= 0; i--)
            {
                Device device = ListDevice[i];
                if (device.DeviceStatus == "Unknown" && device.DeviceChannel != "0")
                {
                    Device parent = ListDevice.Find(dev => dev.DeviceId == device.DeviceParentId);
                    if (parent != null)
                        return parent.DeviceId;
                }
            }

            return "0";
        }
    }
}
