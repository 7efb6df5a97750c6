/*
 * Holds one device or channel row, mostly as strings, together with a few flags and the texts its
 * buttons and menus show. The constructor copies each argument into its property unchanged, with
 * no parsing or checks, so flags such as IsNVR and the permission fields stay strings exactly as
 * given. IsParent and IsSingleChannel are worked out on each read by string comparison. For
 * IsParent, two null ids compare equal, so a row with both null counts as a parent. The button and
 * menu texts are not set by the constructor and stay null until assigned.
 */
namespace VMS
{
    /// <summary>
    /// A device or a channel of an NVR/DVR as the device table, the live list and the groups show it.
    /// </summary>
    public class Device
    {
        /// <summary>
        /// The 32 arguments are matched by position, and most are neighbouring strings. Swapping
        /// two of them, for example isLivePerm and isPlaybackPerm, still compiles and silently
        /// stores the wrong values.
        /// </summary>
        public Device(string deviceId, string deviceName, string deviceIp, string devicePort, string deviceChannel, string deviceUsername,
                      string devicePassword, string deviceStatus, string deviceRecStatus, bool devicePlayback, string deviceModelId,
                      string deviceModelName, string deviceParentId, string parentModel, string isMulticast, string streamProtocol,
                      string isNVR, string isDVR, string isAllInOne, string isPTZ, string isLivePerm,
                      string isPlaybackPerm, string isBackupPerm, string isRecordPerm, string deviceTotalChannels,
                      string mappingId, string profile, string path, string format, bool isRecDisabled, bool isExpanded, int parentLivePerms)
        {
            // Values are stored as given: a null stays null and nothing is trimmed.
            DeviceId = deviceId;
            DeviceName = deviceName;
            DeviceIp = deviceIp;
            DevicePort = devicePort;
            DeviceChannel = deviceChannel;
            DeviceUsername = deviceUsername;
            DevicePassword = devicePassword;
            DeviceStatus = deviceStatus;
            DeviceRecStatus = deviceRecStatus;
            DevicePlayback = devicePlayback;
            DeviceModelId = deviceModelId;
            DeviceModelName = deviceModelName;
            DeviceParentId = deviceParentId;
            ParentModel = parentModel;
            IsMulticast = isMulticast;
            StreamProtocol = streamProtocol;
            IsNVR = isNVR;
            IsDVR = isDVR;
            IsAllInOne = isAllInOne;
            IsPTZ = isPTZ;
            IsLivePerm = isLivePerm;
            IsPlaybackPerm = isPlaybackPerm;
            IsBackupPerm = isBackupPerm;
            IsRecordPerm = isRecordPerm;
            DeviceTotalChannels = deviceTotalChannels;
            MappingId = mappingId;
            Profile = profile;
            Path = path;
            Format = format;
            IsRecDisabled = isRecDisabled;
            IsExpanded = isExpanded;
            ParentLivePerms = parentLivePerms;
        }

        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string DeviceIp { get; set; }
        public string DevicePort { get; set; }
        public string DeviceChannel { get; set; }
        public string DeviceUsername { get; set; }
        public string DevicePassword { get; set; }
        public string DeviceStatus { get; set; }
        public string DeviceRecStatus { get; set; }
        /// <summary>
        /// A bool, unlike the string status fields on either side.
        /// </summary>
        public bool DevicePlayback { get; set; }
        public string DeviceModelId { get; set; }
        public string DeviceModelName { get; set; }
        public string DeviceParentId { get; set; }
        public string ParentModel { get; set; }
        public string IsMulticast { get; set; }
        public string StreamProtocol { get; set; }
        public string IsNVR { get; set; }
        public string IsDVR { get; set; }
        public string IsAllInOne { get; set; }
        public string IsPTZ { get; set; }
        public string IsLivePerm { get; set; }
        public string IsPlaybackPerm { get; set; }
        public string IsBackupPerm { get; set; }
        public string IsRecordPerm { get; set; }
        public string DeviceTotalChannels { get; set; }
        public string MappingId { get; set; }
        public string Profile { get; set; }
        public string Path { get; set; }
        public string Format { get; set; }
        /// <summary>
        /// Set only by the constructor argument; nothing here derives it from DeviceRecStatus or
        /// IsRecordPerm.
        /// </summary>
        public bool IsRecDisabled { get; set; }
        public bool IsExpanded { get; set; }
        /// <summary>
        /// The one int among the permission values; the per-device permissions above are strings.
        /// </summary>
        public int ParentLivePerms { get; set; }

        // The NVR/DVR itself (channel 0), not one of its channels
        public bool IsParent { get { return DeviceId == DeviceParentId; } }
        /// <summary>
        /// An exact text comparison, so "01", " 1" or null give false.
        /// </summary>
        public bool IsSingleChannel { get { return DeviceTotalChannels == "1"; } }

        #region Texts of the device's buttons and menus
        /// <summary>
        /// These texts are not constructor arguments. The class implements no
        /// INotifyPropertyChanged, so assigning them after a view has read them raises no update.
        /// </summary>
        public string TooltipBtnPlayback { get; set; }
        public string TooltipBtnRemoveLive { get; set; }
        public string TooltipBtnDeleteMember { get; set; }
        public string DevContextMenuLiveHeader { get; set; }
        public string DevContextMenuAddToLiveHeader { get; set; }
        public string DevContextMenuAddToVideoGroupHeader { get; set; }
        public string DevContextMenuStartRecordingHeader { get; set; }
        public string DevContextMenuStopRecordingHeader { get; set; }
        public string DevContextMenuRecordingPlaybackHeader { get; set; }
        public string DevContextMenuBackupRecordingHeader { get; set; }
        public string DevContextMenuAddNVRDVRChHeader { get; set; }
        public string DevContextMenuUpdateDeviceHeader { get; set; }
        public string DevContextMenuSetPTZHeader { get; set; }
        public string DevContextMenuRenameDeviceHeader { get; set; }
        public string DevContextMenuDeleteDeviceHeader { get; set; }
        public string DevContextMenuOpenDevWebHeader { get; set; }
        public string DevContextMenuBackupDeviceHeader { get; set; }
        public string DevContextMenuUpdateFirmwareHeader { get; set; }
        public string LivePermissionText { get; set; }
        public string PlaybackPermissionText { get; set; }
        public string BackupPermissionText { get; set; }
        public string RecordPermissionText { get; set; }
        #endregion
    }
}
