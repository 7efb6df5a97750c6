using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

namespace VMS
{
    public partial class Controller
    {
        #region Live layouts
        // A user's layout in device_live: layout 0 holds all the devices in live in order, each other layout
        // one device id per position ("0": empty).
        List<string> GetLiveIds(int layoutId, string userId)
        {
            // A missing row and an empty device_ids both fall back to the layout's template below.
            string strSql = string.Format("SELECT device_ids FROM device_live WHERE layout_id = {0} AND user_id = {1}", layoutId, ToNumericLiteral(userId));
            DataTable dt = DA.GetInfoData(strSql).Tables[0];
            string strIds = dt.Rows.Count > 0 ? dt.Rows[0]["device_ids"].ToString() : "";
            if (strIds == "" && DictLiveTemplate.ContainsKey(layoutId))
                strIds = DictLiveTemplate[layoutId];
            // RemoveEmptyEntries makes an empty string give an empty list rather than one "" id.
            List<string> listIds = strIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (layoutId == 0)
                listIds.RemoveAll(id => id == "0");
            return listIds;
        }

        void SetLiveIds(int layoutId, string userId, List<string> listIds)
        {
            string strSql = string.Format("UPDATE device_live SET device_ids = '{0}' WHERE layout_id = {1} AND user_id = {2}",
                string.Join(",", listIds), layoutId, ToNumericLiteral(userId));
            DA.UpdateInfoData(strSql);
        }

        /// <summary>
        /// Loads a page of a layout into ListLiveId (one id a position) and ListLive; layout 0: the user's last layout.
        /// Returns the layout loaded.
        /// </summary>
        public int LoadLiveList(int layoutId, int layoutPage, string userId)
        {
            if (layoutId == 0)
            {
                DataTable dt = DA.GetInfoData("SELECT matrix_layout_id FROM display_config WHERE user_id = " + ToNumericLiteral(userId)).Tables[0];
                // A missing row or a NULL matrix_layout_id falls back to layout 1, as does a
                // stored id that has no template.
                layoutId = dt.Rows.Count > 0 && dt.Rows[0][0] != DBNull.Value ? Convert.ToInt32(dt.Rows[0][0]) : 1;
                if (!DictLiveTemplate.ContainsKey(layoutId))
                    layoutId = 1;
            }

            List<string> listIds = GetLiveIds(layoutId, userId);
            // Page 1 uses the layout's own stored positions. Later pages are cut from layout 0 by
            // the layout's size and padded with "0". For example, with 4 positions, page 3 skips 8
            // devices, takes up to 4, and pads the rest.
            if (layoutPage > 1)
            {
                int count = listIds.Count;
                listIds = GetLiveIds(0, userId).Skip((layoutPage - 1) * count).Take(count).ToList();
                while (listIds.Count < count)
                    listIds.Add("0");
            }

            ListLiveId.Clear();
            ListLiveId.AddRange(listIds);
            ListLive.Clear();
            foreach (string id in listIds)
            {
                Device device = ListDevice.Find(d => d.DeviceId == id);
                // A device listed twice on the page is shown only once in ListLive, while
                // ListLiveId keeps every position.
                if (device != null && !ListLive.Contains(device))
                    ListLive.Add(device);
            }
            return layoutId;
        }

        /// <summary>
        /// All the devices the user has in live, over all pages.
        /// </summary>
        public void LoadLayoutMembers(string userId)
        {
            ListLayoutMembers.Clear();
            foreach (string id in GetLiveIds(0, userId))
            {
                Device device = ListDevice.Find(d => d.DeviceId == id);
                if (device != null)
                    ListLayoutMembers.Add(device);
            }
        }

        /// <summary>
        /// Puts the selected devices in the free positions of the layout's page (not those of maps, lives and the event monitor),
        /// adds them to the user's devices in live, and lays those out anew in the user's other layouts.
        /// </summary>
        public void AddToLive(int layoutId, int layoutPage, IList listSelected, List<Device> listCannotLive, List<Device> listNotAllowLive, string userId,
                              Hashtable htMap, Hashtable htLive, int eventMonitor)
        {
            // Positions held by a map, a live view or the event monitor are never filled.
            Func<int, bool> isTaken = pos => htMap[pos] != null || htLive[pos] != null || pos == eventMonitor;
            // ListLiveId must hold the target page before FillLive writes into it.
            LoadLiveList(layoutId, layoutPage, userId);
            List<string> listAll = GetLiveIds(0, userId);
            FillLive(listSelected, listCannotLive, listNotAllowLive, listAll, isTaken);
            SetLiveIds(0, userId, listAll);
            // Only page 1 is stored per layout. Other pages are rebuilt from layout 0, so the
            // listAll update already persists them.
            if (layoutPage == 1)
                SetLiveIds(layoutId, userId, ListLiveId);
            // Every other layout except the big ones is laid out again from listAll, which
            // replaces its previous arrangement. Each template position becomes "0" if isTaken
            // says so, or the next device in listAll, or "0" once listAll runs out.
            foreach (KeyValuePair<int, string> kvp in DictLiveTemplate.Where(kv => kv.Key != layoutId && kv.Key != 48 && kv.Key != 64))
            {
                int next = 0;
                List<string> listIds = kvp.Value.Split(',').Select((id, i) => isTaken(i) || next >= listAll.Count ? "0" : listAll[next++]).ToList();
                SetLiveIds(kvp.Key, userId, listIds);
            }
            // Reload so ListLiveId and ListLive match what was just stored.
            LoadLiveList(layoutId, layoutPage, userId);
        }

        /// <summary>
        /// AddToLive for the big layouts (48, 64): returns the positions filled and their devices.
        /// </summary>
        public Dictionary<int, string> AddToBigLive(int layoutId, IList listSelected, List<Device> listCannotLive, List<Device> listNotAllowLive, string userId)
        {
            // FillLive works on the positions of this layout's first page.
            LoadLiveList(layoutId, 1, userId);
            List<string> listAll = GetLiveIds(0, userId);
            // The big layouts have no reserved positions, so every empty position may be filled.
            Dictionary<int, string> dictAdded = FillLive(listSelected, listCannotLive, listNotAllowLive, listAll, pos => false);
            SetLiveIds(0, userId, listAll);
            SetLiveIds(layoutId, userId, ListLiveId);
            LoadLiveList(layoutId, 1, userId);
            return dictAdded;
        }

        // Puts the selected devices that may go live, and are not in the loaded page yet, in its empty positions that are not
        // taken, in order, and adds them to listAll (the user's devices in live); returns the positions filled and their devices.
        Dictionary<int, string> FillLive(IList listSelected, List<Device> listCannotLive, List<Device> listNotAllowLive, List<string> listAll, Func<int, bool> isTaken)
        {
            Dictionary<int, string> dictAdded = new Dictionary<int, string>();
            // pos is kept across devices, so positions fill in order and no position is searched
            // twice.
            int pos = 0;
            foreach (Device device in listSelected)
            {
                // A device already on the page is skipped even if it is missing from listAll.
                if (listCannotLive.Contains(device) || listNotAllowLive.Contains(device) || ListLiveId.Contains(device.DeviceId))
                    continue;
                while (pos < ListLiveId.Count && (ListLiveId[pos] != "0" || isTaken(pos)))
                    pos++;
                // Once the page is full, the remaining selected devices are dropped and are not
                // added to listAll either.
                if (pos == ListLiveId.Count)
                    break;
                ListLiveId[pos] = device.DeviceId;
                dictAdded[pos] = device.DeviceId;
                // A device can already be in live on another page; this keeps listAll free of
                // duplicates.
                if (!listAll.Contains(device.DeviceId))
                    listAll.Add(device.DeviceId);
            }
            return dictAdded;
        }

        public void DeleteFromLive(int layoutId, int layoutPage, Device device, string userId)
        {
            DeleteFromLiveByUserId(device.DeviceId, userId);
            LoadLiveList(layoutId, layoutPage, userId);
        }

        /// <summary>
        /// Takes a device out of all the user's layouts.
        /// </summary>
        public void DeleteFromLiveByUserId(string deviceId, string userId)
        {
            List<string> listAll = GetLiveIds(0, userId);
            // Only the first occurrence is removed.
            listAll.Remove(deviceId);
            SetLiveIds(0, userId, listAll);
            foreach (int layout in DictLiveTemplate.Keys)
            {
                List<string> listIds = GetLiveIds(layout, userId);
                // Only layouts that hold the device are written. Its position becomes "0", so the
                // other devices keep their places.
                if (listIds.Contains(deviceId))
                    SetLiveIds(layout, userId, listIds.Select(id => id == deviceId ? "0" : id).ToList());
            }
        }

        public void DeleteAllFromLive(int layoutId, string userId)
        {
            // Layout 0 is stored empty, and every layout gets its template back.
            SetLiveIds(0, userId, new List<string>());
            foreach (KeyValuePair<int, string> kvp in DictLiveTemplate)
                SetLiveIds(kvp.Key, userId, kvp.Value.Split(',').ToList());
            LoadLiveList(layoutId, 1, userId);
        }

        /// <summary>
        /// The channels that the live view shows now (an NVR or DVR shows all its channels unless it is all-in-one).
        /// </summary>
        public int GetLiveExistChannels()
        {
            int count = 0;
            foreach (Device device in ListLive)
            {
                // An NVR/DVR counts all its channels, unless it is in all-in-one mode, in which
                // case it counts as one window.
                if ((device.IsParent || !device.IsSingleChannel) && !GetDVRLiveMode(device.DeviceId))
                    count += Convert.ToInt32(device.DeviceTotalChannels);
                else
                    count += 1;
            }
            return count;
        }

        public bool IsDeviceInLayout(string deviceId, int layoutId, string userId)
        {
            return GetLiveIds(layoutId, userId).Contains(deviceId);
        }

        public bool IsDeviceInAnyLayout(string deviceId, string userId)
        {
            return GetLiveIds(0, userId).Contains(deviceId);
        }

        public void UpdateSelectedLayout(int layoutId, string userId)
        {
            DA.UpdateInfoData(string.Format("UPDATE display_config SET matrix_layout_id = {0} WHERE user_id = {1}", layoutId, ToNumericLiteral(userId)));
        }

        public void UpdateLiveStatus(string deviceId, bool isLive)
        {
            DA.UpdateInfoData(string.Format("UPDATE privilege_device SET is_live = {0} WHERE device_id = {1}", isLive ? 1 : 0, ToNumericLiteral(deviceId)));
        }

        public void ResetLiveStatus()
        {
            DA.UpdateInfoData("UPDATE privilege_device SET is_live = 0");
        }

        /// <summary>
        /// Numbers the user's live devices by their position (the "CH: n" of their live titles); -1 for the others.
        /// </summary>
        public void ResetMappingChId(string userId)
        {
            // This must come first in the batch: it clears every device, and the statements after
            // it then number the live ones.
            List<string> listSql = new List<string> { "UPDATE privilege_device SET mapping_ch_id = -1" };
            List<string> listAll = GetLiveIds(0, userId);
            for (int i = 0; i < listAll.Count; i++)
                listSql.Add(string.Format("UPDATE privilege_device SET mapping_ch_id = {0} WHERE device_id = {1}", i + 1, ToNumericLiteral(listAll[i])));
            DA.UpdateBatchInfoData(listSql);
        }

        /// <summary>
        /// The user's custom live layout: { channels ("0": none), display, layout id, "0" to show it apart or else embedded }.
        /// </summary>
        public string[] GetUserLayout(string userId)
        {
            string strSql = "SELECT channels, screen_id, layout_id, is_embedded FROM custom_layout WHERE user_id = " + ToNumericLiteral(userId) + " ORDER BY layout_id";
            DataTable dt = DA.GetInfoData(strSql).Tables[0];
            // With no custom layout every field is "0".
            if (dt.Rows.Count == 0)
                return new string[] { "0", "0", "0", "0" };
            // Only the row with the lowest layout_id is used.
            DataRow dr = dt.Rows[0];
            return new string[] { dr["channels"].ToString(), dr["screen_id"].ToString(), dr["layout_id"].ToString(), dr["is_embedded"].ToString() };
        }

        /// <summary>
        /// The blocks of a custom layout, one window each.
        /// </summary>
        public string[] GetLayoutBlock(int layoutId)
        {
            DataTable dt = DA.GetInfoData("SELECT block_info FROM custom_layout_block WHERE layout_id = " + layoutId + " ORDER BY block_id").Tables[0];
            return dt.Rows.Cast<DataRow>().Select(dr => dr["block_info"].ToString()).ToArray();
        }
        #endregion

        #region Group members and permissions
        /// <summary>
        /// The group's devices that the user may watch live, in the group's order.
        /// </summary>
        public void LoadGroupMembers(Group group, string userId)
        {
            ListGroupMember.Clear();
            foreach (string id in group.DeviceIds.Split(','))
            {
                Device device = ListDevice.Find(d => d.DeviceId == id);
                if (device != null && device.IsLivePerm == "1")
                    ListGroupMember.Add(device);
            }
        }

        public void DeleteGroupMember(Group group, Device device)
        {
            // The ids are read again from the database rather than taken from group.DeviceIds.
            List<string> listIds = GetGroupDeviceIds(group.GroupId).Split(',').ToList();
            listIds.Remove(device.DeviceId);
            group.DeviceIds = string.Join(",", listIds);
            DA.UpdateInfoData(string.Format("UPDATE device_group SET device_ids = '{0}' WHERE group_id = {1}", group.DeviceIds, ToNumericLiteral(group.GroupId)));
            ListGroupMember.Remove(device);
        }

        /// <summary>
        /// Adds the selected devices that may join (as AddDeviceGroup takes them) to an existing group, after its devices.
        /// </summary>
        public void AddGroupMembers(Group group, IList listSelectedDevices, List<Device> listCannotGroup, List<Device> listNotAllowGroup)
        {
            // RemoveEmptyEntries keeps an empty group from starting with a "" id.
            List<string> listIds = GetGroupDeviceIds(group.GroupId).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            foreach (Device device in listSelectedDevices)
            {
                if (!listCannotGroup.Contains(device) && !listNotAllowGroup.Contains(device) && !listIds.Contains(device.DeviceId))
                    listIds.Add(device.DeviceId);
            }
            group.DeviceIds = string.Join(",", listIds);
            DA.UpdateInfoData(string.Format("UPDATE device_group SET device_ids = '{0}' WHERE group_id = {1}", group.DeviceIds, ToNumericLiteral(group.GroupId)));
        }

        /// <summary>
        /// Whether the user has the permission (live, playback, backup or record) on at least one device.
        /// </summary>
        public bool IsThisUserAllowedAnyDevice(string userId, string permType)
        {
            // permType is used as the column name.
            string strSql = string.Format("SELECT COUNT(*) FROM privilege_user_device_permission WHERE userId = {0} AND {1} = '1'", ToNumericLiteral(userId), permType);
            return DA.GetInfoData(strSql).Tables[0].Rows[0][0].ToString() != "0";
        }

        public bool IsThisUserNotAllowedAnyDeviceInGroup(string userId, Group group)
        {
            string strIds = string.Join(",", group.DeviceIds.Split(',').Where(id => id != "").Select(ToNumericLiteral));
            // A group without devices counts as not allowed.
            if (strIds == "")
                return true;
            string strSql = string.Format("SELECT COUNT(*) FROM privilege_user_device_permission WHERE userId = {0} AND live = '1' AND deviceId IN ({1})", ToNumericLiteral(userId), strIds);
            return DA.GetInfoData(strSql).Tables[0].Rows[0][0].ToString() == "0";
        }
        #endregion

        #region Events
        const int MAX_EVENTS = 100;

        // Events with the name of their device, newest first
        const string EVENT_SQL = "SELECT E.event_id, E.device_id, PD.device_name, E.event_name, E.event_time, E.snapshot_path " +
                                 "FROM event_log AS E LEFT JOIN privilege_device AS PD ON E.device_id = PD.device_id ";

        static Event ToEvent(DataRow dr)
        {
            return new Event(dr["event_id"].ToString(), dr["device_id"].ToString(), dr["device_name"].ToString(), dr["event_name"].ToString(),
                             dr["event_time"].ToString(), dr["snapshot_path"].ToString());
        }

        public void LoadEventList()
        {
            // After loading, every event is marked seen, so GetNewEvents only returns those that
            // come later.
            DataTable dt = DA.GetInfoData(EVENT_SQL + "ORDER BY E.event_id DESC LIMIT " + MAX_EVENTS).Tables[0];
            ListEvent.Clear();
            foreach (DataRow dr in dt.Rows)
                ListEvent.Add(ToEvent(dr));
            DA.UpdateInfoData("UPDATE event_log SET is_new = 0 WHERE is_new = 1");
        }

        /// <summary>
        /// Puts the events that came since the last look on top of the list; returns the newest one's id, 0 if none came.
        /// </summary>
        public int GetNewEvents()
        {
            // Ascending order plus Insert(0) leaves the newest event on top, and lastId ends as
            // the highest id.
            DataTable dt = DA.GetInfoData(EVENT_SQL + "WHERE E.is_new = 1 ORDER BY E.event_id").Tables[0];
            int lastId = 0;
            foreach (DataRow dr in dt.Rows)
            {
                ListEvent.Insert(0, ToEvent(dr));
                lastId = Convert.ToInt32(dr["event_id"]);
            }
            if (lastId > 0)
                DA.UpdateInfoData("UPDATE event_log SET is_new = 0 WHERE event_id <= " + lastId);
            if (ListEvent.Count > MAX_EVENTS)
                ListEvent.RemoveRange(MAX_EVENTS, ListEvent.Count - MAX_EVENTS);
            return lastId;
        }

        /// <summary>
        /// The sound (audio\NAME.mp3) that the device's events play.
        /// </summary>
        public string GetCustomSound(Device device, string language)
        {
            DataTable dt = DA.GetInfoData("SELECT sound_name FROM event_sound WHERE device_id = " + ToNumericLiteral(device.DeviceId)).Tables[0];
            if (dt.Rows.Count > 0 && dt.Rows[0][0].ToString() != "")
                return dt.Rows[0][0].ToString();
            // Without a custom sound, the per-language default is used.
            return "eventTrigger_" + language;
        }
        #endregion

        /// <summary>
        /// The recording status of every device as the record server knows it.
        /// </summary>
        public void GetAllRecData()
        {
            string strXml = RecordCGI(StrRemoteRecordIp, StrRemoteRecordPort, "RecordStatus.cgi");
            // "false" is RecordCGI's failure result; previous statuses are kept.
            if (strXml == "false")
                return;
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities in the reply are not fetched.
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(strXml);
            }
            catch (XmlException)
            {
                // A malformed reply leaves DictRecStats and the devices as they were.
                return;
            }
            foreach (XmlNode nodeList in doc.GetElementsByTagName("RecordStatuss"))
            {
                foreach (XmlNode x in nodeList.ChildNodes)
                {
                    string id = x.Attributes["ID"].Value;
                    // The status sits on the first grandchild of each device node. Ids with no
                    // matching device are still cached.
                    DictRecStats[id] = x.FirstChild.FirstChild.Attributes["Status"].Value;
                    Device device = ListDevice.Find(d => d.DeviceId == id);
                    if (device != null)
                        device.DeviceRecStatus = DictRecStats[id];
                }
            }
        }
    }
}
