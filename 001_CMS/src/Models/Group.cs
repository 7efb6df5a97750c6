namespace VMS
{
    /// <summary>
    /// A device group (video or audio group) with its devices ("1,5,7") and its live layout ("0" for an audio group).
    /// </summary>
    public class Group
    {
        public Group(string groupId, string groupName, string deviceIds, string groupLayout)
        {
            GroupId = groupId;
            GroupName = groupName;
            DeviceIds = deviceIds;
            GroupLayout = groupLayout;
        }

        public string GroupId { get; set; }
        public string GroupName { get; set; }
        public string DeviceIds { get; set; }
        public string GroupLayout { get; set; }
        public string TooltipStackPanelGroup { get; set; }
        public string GroupContextMenuLiveHeader { get; set; }
        public string GroupContextMenuEditHeader { get; set; }
        public string GroupContextMenuRenameHeader { get; set; }
        public string GroupContextMenuDeleteHeader { get; set; }
    }
}
