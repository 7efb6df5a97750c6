/*
 * Holds one user row. The constructor copies its eight values, and the two tooltip texts stay null
 * until assigned. CameraPermissions is kept as the string given, unchecked. CanChangePassword and
 * AllowDelete are fixed when the row is built unless reassigned later.
 */
namespace VMS
{
    /// <summary>
    /// A CMS user as the users table shows it.
    /// </summary>
    public class User
    {
        /// <summary>
        /// The arguments are positional; userName and userNickname, like groupId and groupName, are
        /// adjacent strings that would swap silently.
        /// </summary>
        public User(string userId, string userName, string userNickname, string groupId, string groupName, string cameraPermissions,
                    bool canChangePassword, bool allowDelete)
        {
            UserId = userId;
            UserName = userName;
            UserNickname = userNickname;
            GroupId = groupId;
            GroupName = groupName;
            CameraPermissions = cameraPermissions;
            CanChangePassword = canChangePassword;
            AllowDelete = allowDelete;
        }

        public string UserId { get; set; }
        public string UserName { get; set; }
        public string UserNickname { get; set; }
        public string GroupId { get; set; }
        public string GroupName { get; set; }
        public string CameraPermissions { get; set; }
        public bool CanChangePassword { get; set; }
        public bool AllowDelete { get; set; }
        public string TooltipBtnEditUser { get; set; }
        public string TooltipBtnDeleteUser { get; set; }
    }
}
