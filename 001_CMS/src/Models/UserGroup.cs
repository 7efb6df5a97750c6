/*
 * Holds one user group row. The constructor copies six strings unchanged, and the tooltip and
 * three menu headers stay null until assigned. Nothing checks the formats the summary describes,
 * so a permissions string shorter than four characters, or an unknown module name, is stored as it
 * is.
 */
namespace VMS
{
    /// <summary>
    /// A user group with its allowed modules ("log,addDevice,...", or "all") and camera permissions
    /// ("1111": live, playback, backup, record).
    /// </summary>
    public class UserGroup
    {
        /// <summary>
        /// All six arguments are strings matched by position, so a misordered call still compiles.
        /// </summary>
        public UserGroup(string groupId, string groupName, string groupLevel, string groupSpecialHandle, string groupAllowedModule, string cameraPermissions)
        {
            GroupId = groupId;
            GroupName = groupName;
            GroupLevel = groupLevel;
            GroupSpecialHandle = groupSpecialHandle;
            GroupAllowedModule = groupAllowedModule;
            CameraPermissions = cameraPermissions;
        }

        public string GroupId { get; set; }
        public string GroupName { get; set; }
        public string GroupLevel { get; set; }
        public string GroupSpecialHandle { get; set; }
        public string GroupAllowedModule { get; set; }
        public string CameraPermissions { get; set; }
        public string TooltipStackPanelUserGroup { get; set; }
        public string UserGroupContextMenuMembersHeader { get; set; }
        public string UserGroupContextMenuEditHeader { get; set; }
        public string UserGroupContextMenuDeleteHeader { get; set; }
    }
}
