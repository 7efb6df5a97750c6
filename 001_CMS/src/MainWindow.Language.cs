/*
 * Switches the main window's user-interface text to a chosen language. It loads a CSV file of
 * key,value pairs into the shared HtLang table and then pushes the looked-up strings into window
 * properties, grid column headers, control tooltips and the items in the Controller lists. It also
 * rebuilds the argument string for the record-setting process so that process receives the same
 * language. Work on Controller lists and the EZ dialog is gated on HasLoaded. Lookups that call
 * ToString on the result need their key to exist in the file.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace VMS
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Expects the language name to match a file named Language_{language}.csv under
        /// Controller.StrRootPath. The table is refilled in place rather than replaced, so anything
        /// holding the same HtLang reference sees the new strings. Later steps read from the table
        /// only, so the method can be called again at any time to re-apply the current text.
        /// </summary>
        private void SetLanguage(string language)
        {
            // reload language files
            string langFile = string.Format("{0}\\Language_{1}.csv", Controller.StrRootPath, language);
            // Falls back to the English file only when the requested file is missing and the table
            // is still empty, as on a first load. If a later switch names a missing file,
            // langLines stays empty and HtLang is not cleared, so the previous language's strings
            // are applied again.
            if (!File.Exists(langFile) && HtLang.Count == 0) langFile = string.Format("{0}\\Language_English.csv", Controller.StrRootPath);
            // Empty by default, so the loop below adds nothing when no file was found.
            List<string> langLines = new List<string>();
            // check if file exists
            if (File.Exists(langFile))
            {
                //read language file
                HtLang.Clear();

                // Turkish files, under either spelling of the name, are decoded with the
                // ISO-8859-9 code page. Every other language uses File.ReadAllLines' default
                // detection, which reads UTF-8 when there is no byte order mark.
                if (language == "Turkish" || language == "Türkçe")
                {
                    langLines = File.ReadAllLines(langFile, Encoding.GetEncoding("ISO-8859-9")).ToList();
                }
                else
                {
                    langLines = File.ReadAllLines(langFile).ToList();
                }
            }

            // Each line must contain at least one comma. The key is the text before the first
            // comma and the value is the text between the first and second commas, so a value
            // cannot itself contain a comma. A key that appears twice in the file is passed to Add
            // twice.
            foreach (string line in langLines)
            {
                HtLang.Add(line.Split(',')[0], line.Split(',')[1]);
            }

            #region Bind Controls to Language
            // Works out the database location that is passed to the record-setting process. It is
            // first looked for next to the executable.
            string strDatabasePath = System.AppDomain.CurrentDomain.BaseDirectory + "avm600system.db3";
            
            if (!File.Exists(strDatabasePath))
            {
                // When BaseDirectory ends with a separator, the inner GetParent only trims that
                // separator and the outer call goes up one level. For example, C:\App\bin\ gives
                // C:\App\avm600system.db3.
                strDatabasePath = Directory.GetParent(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).ToString()) + "\\avm600system.db3";
            }
            // For a database class name containing "MySQL", the config file name is passed in
            // place of the SQLite-style file path.
            if (StrDBClass.Contains("MySQL")) strDatabasePath = "CMS.exe.config";

            // Only StartInfo is updated here, so the new arguments take effect the next time the
            // process is started. The path is quoted so that spaces in it keep it a single
            // argument. The language comes last.
            if (RecordSettingProcess != null)
            {
                //pass language info to the record process
                RecordSettingProcess.StartInfo.Arguments = string.Format("0 lite {0} \"{1}\" {2}", StrDBClass, strDatabasePath, language);
            }

            #region Toolbar Right

            // StrAccountType is joined directly to the localized account word, with no separator
            // added between them.
            txtBlockUserInfo.Text = StrAccountType + HtLang["MW:uiAccount"] + ": " + StrCurrentUserNickName;

            // The live-view caption depends on StrCurrentLiveType. "0" shows the layout channel
            // count, "1" the device, "2" the group, and "-1" a layout or group followed by an
            // arrow and a device. For any other value the caption keeps its previous text.
            if (StrCurrentLiveType == "0")
            {
                txtBlockCurrentLive.Text = HtLang["MW:uiLayout"] + ": " + IActiveLayoutCh + " " + HtLang["MW:uiChannel"];
            }
            else if (StrCurrentLiveType == "1")
            {
                txtBlockCurrentLive.Text = HtLang["MW:uiDevice"] + ": " + CurrentLiveDevice.DeviceName;
            }
            else if (StrCurrentLiveType == "2")
            {
                txtBlockCurrentLive.Text = HtLang["MW:uiGroup"] + ": " + CurrentLiveGroup.GroupName;
            }

            // In the "-1" case CurrentLiveDevice is always read, and CurrentLiveGroup is read when
            // no layout is active (IActiveLayoutId is 0). Both must be set before this method runs
            // in that state.
            if (StrCurrentLiveType == "-1")
            {
                if (IActiveLayoutId != 0)
                {
                    txtBlockCurrentLive.Text = HtLang["MW:uiLayout"] + ": " + IActiveLayoutCh + " " + HtLang["MW:uiChannel"];
                }
                else
                {
                    txtBlockCurrentLive.Text = HtLang["MW:uiGroup"] + ": " + CurrentLiveGroup.GroupName;
                }

                txtBlockCurrentLive.Text += " → " + CurrentLiveDevice.DeviceName;
            }



            TooltipBtnShowHideLeft = HtLang["MW:btnShowHideLeft"].ToString();
            TooltipBtnShowHideRight = HtLang["MW:btnShowHideRight"].ToString();
            // The activation caption is fixed English text when IsPlus and IsAct are true and
            // CanRunPlus is false. Otherwise it uses the localized activated or not-activated
            // string, depending on whether either license flag is set.
            if (IsPlus && !CanRunPlus && IsAct)
            {
                ContentBtnActivate = "Activate Full Ver.";
            }
            else
            {
                if (HasLicense || HasPlusLicense)
                {
                    ContentBtnActivate = HtLang["MW:activated"].ToString();
                }
                else
                {
                    ContentBtnActivate = HtLang["MW:notActivated"].ToString();
                }
            }
            TooltipBtnConfig = HtLang["MW:btnConfig"].ToString();
            TooltipBtnFullScreen = HtLang["MW:btnFullScreen"].ToString();
            TooltipBtnRestore = HtLang["MW:uiRestore"].ToString();
            TooltipBtnLayout = HtLang["MW:uiLayout"].ToString();
            TooltipBtnChannel = HtLang["MW:uiMappingCh"].ToString();
            TooltipBtnClose = HtLang["FW:btnClose"].ToString();

            UpgradeAd = HtLang["MW:videoGuide"].ToString();

            #endregion

            #region Left Top Toolbar
            // These tooltips are stored in window properties. The layouts 36, 48 and 64 near the
            // end of the method set their ToolTip directly on the buttons instead.
            LayoutText = HtLang["MW:layoutTitle"].ToString();
            TooltipBtnLayout1 = HtLang["MW:btnLayout1"].ToString();
            TooltipBtnLayout4 = HtLang["MW:btnLayout4"].ToString();
            TooltipBtnLayout6 = HtLang["MW:btnLayout6"].ToString();
            TooltipBtnLayout8 = HtLang["MW:btnLayout8"].ToString();
            TooltipBtnLayout9 = HtLang["MW:btnLayout9"].ToString();
            TooltipBtnLayout12 = HtLang["MW:btnLayout12"].ToString();
            TooltipBtnLayout13 = HtLang["MW:btnLayout13"].ToString();
            TooltipBtnLayout16 = HtLang["MW:btnLayout16"].ToString();
            TooltipBtnLayout20 = HtLang["MW:btnLayout20"].ToString();
            TooltipBtnLayout24 = HtLang["MW:btnLayout24"].ToString();
            TooltipBtnLayout25 = HtLang["MW:btnLayout25"].ToString();
            TooltipBtnLayout32 = HtLang["MW:btnLayout32"].ToString();


            TooltipCbRes = HtLang["MW:cbRes"].ToString();
            TooltipCbResHigh = HtLang["MW:cbResHigh"].ToString();
            TooltipCbResMed = HtLang["MW:cbResMed"].ToString();
            TooltipCbResLow = HtLang["MW:cbResLow"].ToString();
            TooltipBtnHotPoint = HtLang["MW:btnHotpoint"].ToString();
            TooltipBtnSnapshot = HtLang["MW:btnSnapshot"].ToString();
            TooltipBtnAudio = HtLang["MW:btnAudio"].ToString();
            TooltipBtnAudioOut = HtLang["MW:btnAudioOut"].ToString();
            TooltipBtnHighRes = HtLang["MW:btnHighRes"].ToString();
            TooltipBtnRemoveLive = HtLang["MW:btnRemoveLive"].ToString();
            TooltipBtnRemoveAllLive = HtLang["MW:btnRemoveAllLive"].ToString();
            #endregion

            #region Right Top Toolbar
            TooltipBtnPTZ1 = HtLang["MW:btnPTZ_1"].ToString();
            TooltipBtnPTZ2 = HtLang["MW:btnPTZ_2"].ToString();
            TooltipBtnPTZ3 = HtLang["MW:btnPTZ_3"].ToString();
            TooltipBtnPTZ4 = HtLang["MW:btnPTZ_4"].ToString();
            TooltipBtnPTZ5 = HtLang["MW:btnPTZ_5"].ToString();
            TooltipBtnPTZ6 = HtLang["MW:btnPTZ_6"].ToString();
            TooltipBtnPTZ7 = HtLang["MW:btnPTZ_7"].ToString();
            TooltipBtnPTZ8 = HtLang["MW:btnPTZ_8"].ToString();
            TooltipBtnPTZ9 = HtLang["MW:btnPTZ_9"].ToString();
            TooltipBtnFocusNear = HtLang["MW:btnFocusNear"].ToString();
            TooltipBtnZoomIn = HtLang["MW:btnZoomIn"].ToString();
            TooltipBtnZoomMax = HtLang["MW:btnZoomMax"].ToString();
            TooltipBtnFocusFar = HtLang["MW:btnFocusFar"].ToString();
            TooltipBtnZoomOut = HtLang["MW:btnZoomOut"].ToString();
            TooltipBtnZoomMin = HtLang["MW:btnZoomMin"].ToString();
            TooltipBtnAutoFocus = HtLang["MW:btnAutoFocus"].ToString();
            TooltipBtnSmartZoom = HtLang["MW:btnSmartZoom"].ToString();
            TooltipBtnAutoTracking = HtLang["MW:btnAutoTracking"].ToString();
            TooltipJoystick = HtLang["MW:ttJoystick"].ToString();

            TextBlockLanguage = HtLang["MW:txtBlockLanguage"].ToString();
            TooltipBtnAddLanguage = HtLang["MW:btnAddLanguage"].ToString();
            #endregion

            #region Device Tab
            TabDeviceLabel = HtLang["MW:lblDevice"].ToString();
            TooltipTabDeviceLabel = HtLang["MW:lblDeviceList"].ToString();
            TooltipTabScanDeviceLabel = HtLang["AEUG:chkAddDevice"].ToString();
            TooltipTabUsersLabel = HtLang["AEUG:chkUserAccount"].ToString();
            SearchDeviceWatermark = HtLang["MW:txtBlockSearchDeviceWatermark"].ToString();
            // Each grid column is checked for null before its Header is set, because the columns
            // can be null when this runs. Headers receive the table value as an object, without
            // ToString.
            if (DeviceNameColumn != null)
            {
                DeviceNameColumn.Header = HtLang["MW:DeviceNameColumn"];
            }
            if (IPAddrColumnDev != null)
            {
                IPAddrColumnDev.Header = HtLang["MW:IPAddrColumnDev"];
            }
            if (PortColumnDev != null)
            {
                PortColumnDev.Header = HtLang["MW:PortColumnDev"];
            }
            if (DeviceModelColumn != null)
            {
                DeviceModelColumn.Header = HtLang["MW:DeviceModelColumn"];
                // The model column is shown only when the trimmed Controller.StrCompany equals
                // this one value. For every other company the column is collapsed, and the scan
                // tab's ModelColumn follows the same rule.
                DeviceModelColumn.Visibility = Controller.StrCompany.Trim() == "MELBETRA" ? Visibility.Visible : Visibility.Collapsed;
            }
            if (RecordColumnDev != null)
            {
                RecordColumnDev.Header = HtLang["MW:RecordColumnDev"];
            }
            TooltipBtnSearch = HtLang["MW:btnSearchDevice"].ToString();
            TooltipBtnClearSearch = HtLang["MW:btnClearSearch"].ToString();
            TooltipRefreshDeviceStatus = HtLang["MW:refreshDevStats"].ToString();
            TooltipChkSelectAllDevice = HtLang["MW:chkSelectAllDevice"].ToString();
            TooltipChkSelectAllScan = HtLang["MW:chkSelectAllScan"].ToString();
            TooltipBtnRecordSetting = HtLang["MW:btnRecordSetting"].ToString();
            TooltipBtnRecord = HtLang["MW:btnRecord"].ToString();
            TooltipBtnStopRecord = HtLang["MW:btnStopRecord"].ToString();
            TooltipBtnLocalPlayback = HtLang["MW:btnLocalPlayback"].ToString();
            TooltipBtnBackup = HtLang["MW:btnBackup"].ToString();
            TooltipBtnAddToGroup = HtLang["MW:btnAddToGroup"].ToString();
            TooltipBtnAddToLive = HtLang["MW:btnAddToLive"].ToString();
            TooltipBtnEEPlayback = HtLang["MW:btnPlayback"].ToString();
            TooltipBtnAddNewDevice = HtLang["MW:msgAddDevice"].ToString();
            TooltipBtnGroupBack = HtLang["MW:btnGroupBack"].ToString();

            // Per-item texts for Controller's lists, the device tab buttons and the EZ dialog are
            // only set once HasLoaded is true. Before that, only window-level properties are
            // localized.
            if (HasLoaded)
            {
                #region Device List (Groups)
                foreach (Group obj in Controller.ListGroup)
                {
                    // Every group first gets the video-group tooltip and live header. A group
                    // whose GroupLayout is "0" then has both replaced by the audio-group texts, so
                    // this default must come before the check below.
                    obj.TooltipStackPanelGroup = HtLang["MW:stackPanelGroup"].ToString();
                    obj.GroupContextMenuLiveHeader = HtLang["MW:groupContextMenuLive"].ToString();
                    if (obj.GroupLayout == "0")
                    {
                        obj.TooltipStackPanelGroup = HtLang["MW:stackPanelAudioGroup"].ToString();
                        obj.GroupContextMenuLiveHeader = HtLang["MW:groupContextMenuAudio"].ToString();
                    }
                    obj.GroupContextMenuEditHeader = HtLang["MW:groupContextMenuEdit"].ToString();
                    obj.GroupContextMenuRenameHeader = HtLang["MW:groupContextMenuRename"].ToString();
                    obj.GroupContextMenuDeleteHeader = HtLang["MW:groupContextMenuDelete"].ToString();
                }
                // The delete button tooltip is set on the members of the currently listed group as
                // well as on the devices in ListDevice below, which are a separate list.
                foreach (Device dev in Controller.ListGroupMember)
                {
                    dev.TooltipBtnDeleteMember = HtLang["MW:btnDeleteMember"].ToString();
                }
                #endregion

                #region Scanned Device List
                foreach (ScannedDevice obj in Controller.ListScannedDevice)
                {
                    obj.TooltipBtnSetting = HtLang["MW:btnSetting"].ToString();
                }
                #endregion

                #region User List (Groups)
                foreach (UserGroup obj in Controller.ListUserGroup)
                {
                    obj.TooltipStackPanelUserGroup = HtLang["MW:stackPanelUserGroup"].ToString();
                    obj.UserGroupContextMenuMembersHeader = HtLang["MW:userGroupContextMenuMembers"].ToString();
                    obj.UserGroupContextMenuEditHeader = HtLang["MW:userGroupContextMenuEdit"].ToString();
                    obj.UserGroupContextMenuDeleteHeader = HtLang["MW:userGroupContextMenuDelete"].ToString();
                }
                foreach (User obj in Controller.ListUser)
                {
                    obj.TooltipBtnEditUser = HtLang["MW:btnEditUser"].ToString();
                    obj.TooltipBtnDeleteUser = HtLang["MW:btnDeleteUser"].ToString();
                }
                #endregion

                #region Device List
                foreach (Device dev in Controller.ListDevice)
                {
                    dev.TooltipBtnPlayback = HtLang["MW:btnPlayback"].ToString();
                    dev.DevContextMenuLiveHeader = HtLang["MW:devContextMenuLive"].ToString();
                    dev.DevContextMenuAddToLiveHeader = HtLang["MW:devContextMenuAddToLive"].ToString();
                    dev.DevContextMenuAddToVideoGroupHeader = HtLang["MW:devContextMenuAddToVideoGroup"].ToString();
                    dev.DevContextMenuStartRecordingHeader = HtLang["MW:devContextMenuStartRecording"].ToString();
                    dev.DevContextMenuStopRecordingHeader = HtLang["MW:devContextMenuStopRecording"].ToString();
                    dev.DevContextMenuRecordingPlaybackHeader = HtLang["MW:devContextMenuRecordingPlayback"].ToString();
                    dev.DevContextMenuBackupRecordingHeader = HtLang["MW:devContextMenuBackupRecording"].ToString();
                    dev.DevContextMenuAddNVRDVRChHeader = HtLang["MW:devContextMenuAddNVRDVRCh"].ToString();
                    dev.DevContextMenuUpdateDeviceHeader = HtLang["MW:devContextMenuUpdateDevice"].ToString();
                    dev.DevContextMenuSetPTZHeader = HtLang["MW:devContextMenuSetPTZ"].ToString();
                    dev.DevContextMenuRenameDeviceHeader = HtLang["MW:devContextMenuRenameDevice"].ToString();
                    dev.DevContextMenuDeleteDeviceHeader = HtLang["MW:devContextMenuDeleteDevice"].ToString();
                    dev.DevContextMenuOpenDevWebHeader = HtLang["MW:devContextMenuOpenDevWeb"].ToString();
                    dev.DevContextMenuBackupDeviceHeader = HtLang["MW:devContextMenuBackupDevice"].ToString();
                    dev.DevContextMenuUpdateFirmwareHeader = HtLang["MW:devContextMenuUpdateFirmware"].ToString();
                }
                // ListDevicePerms holds the devices shown with per-user permissions. Only their
                // four permission labels are localized.
                foreach (Device dev in Controller.ListDevicePerms)
                {
                    dev.LivePermissionText = HtLang["MW:livePerm"].ToString();
                    dev.PlaybackPermissionText = HtLang["MW:playbackPerm"].ToString();
                    dev.BackupPermissionText = HtLang["MW:backupPerm"].ToString();
                    dev.RecordPermissionText = HtLang["MW:recordPerm"].ToString();
                }
                #endregion

                #region Live Device
                foreach (Device dev in Controller.ListLive)
                {
                    dev.TooltipBtnRemoveLive = HtLang["MW:btnRemoveLive"].ToString();
                }
                
                //device tabs
                btnDevicePage.ToolTip = HtLang["MW:devContextMenuOpenDevWeb"].ToString();
                btnRemoteDesktop.ToolTip = HtLang["MW:ttRemoteDesktop"].ToString();
                
                //ez
                if (DialogEZDevices != null)
                {
                    // Handing over the table itself lets the dialog do its own lookups in the
                    // current language, and its grid headers and button texts are refreshed right
                    // away. The dialog is only touched when it has been created.
                    DialogEZDevices.HtLanguage = HtLang;
                    DialogEZDevices.Title = HtLang["MW:btnEZ"].ToString();
                    DialogEZDevices.EZDeviceNameColumn.Header = HtLang["MW:DeviceNameColumn"];
                    DialogEZDevices.EZDeviceTypeColumn.Header = HtLang["EZ:uiDeviceType"];
                    DialogEZDevices.EZDeviceGlobalAddressColumn.Header = HtLang["EZ:uiGlobalAddress"];
                    DialogEZDevices.EZDevicePortColumn.Header = HtLang["MW:PortColumnDev"];
                    DialogEZDevices.EZDeviceOnlineColumn.Header = HtLang["EZ:uiOnline"];
                    // The EZ scan text and tooltip reuse the login-name column text with an "EZ "
                    // prefix. The logout texts use the EZ-specific key.
                    DialogEZDevices.txtEZScan.Text = "EZ " + HtLang["MW:LoginNameColumn"].ToString();
                    DialogEZDevices.btnEZScan.ToolTip = "EZ " + HtLang["MW:LoginNameColumn"].ToString();
                    DialogEZDevices.txtEZLogout.Text = "EZ " + HtLang["EZ:btnLogout"].ToString();
                    DialogEZDevices.btnEZLogout.ToolTip = "EZ " + HtLang["EZ:btnLogout"].ToString();
                }

                #endregion
            }


            #endregion

            #region Scan Tab
            // Scan tab columns use the same null guard as the device tab. ModelColumn's visibility
            // follows the same company check as DeviceModelColumn.
            TabScanDeviceLabel = HtLang["MW:lblScanDevice"].ToString();
            TextBlockNetworkScan = HtLang["MW:txtBlockNetworkScan"].ToString();
            if (IPAddrColumn != null)
            {
                IPAddrColumn.Header = HtLang["MW:IPAddrColumn"];
            }
            if (PortColumn != null)
            {
                PortColumn.Header = HtLang["MW:PortColumn"];
            }
            if (GatewayColumn != null)
            {
                GatewayColumn.Header = HtLang["MW:GatewayColumn"];
            }
            if (ModelColumn != null)
            {
                ModelColumn.Header = HtLang["MW:ModelColumn"];
                ModelColumn.Visibility = Controller.StrCompany.Trim() == "MELBETRA" ? Visibility.Visible : Visibility.Collapsed;
            }
            TooltipBtnExpand = HtLang["MW:btnExpand"].ToString();
            TooltipBtnCollapse = HtLang["MW:btnCollapse"].ToString();
            TooltipBtnRescan = HtLang["MW:btnRescan"].ToString();
            TooltipBtnEZ = HtLang["MW:btnEZ"].ToString();
            DevicePrefixLabel = HtLang["MW:lblDevicePrefix"].ToString();
            DevicePrefixText = HtLang["MW:txtDevicePrefix"].ToString();
            TooltipBtnAddScanned = HtLang["MW:btnAddScanned"].ToString();
            TextBlockManuallyAddDevice = HtLang["MW:txtBlockManuallyAddDevice"].ToString();
            DeviceNameLabel = HtLang["MW:lblDeviceName"].ToString();
            GroupNameLabel = HtLang["MW:lblGroupName"].ToString();
            IPAddressLabel = HtLang["MW:lblIPAddress"].ToString();
            PortLabel = HtLang["MW:lblPort"].ToString();
            SubnetMaskLabel = HtLang["MW:lblSubnetmask"].ToString();
            GatewayLabel = HtLang["MW:lblGateway"].ToString();
            AccountLabel = HtLang["MW:lblAccount"].ToString();
            PasswordLabel = HtLang["MW:lblPassword"].ToString();
            CustomLabel = HtLang["MW:lblCustom"].ToString();
            // The IP edit button shares the "MW:btnSetting" text with the scanned-device setting
            // buttons set above.
            TooltipBtnEditIp = HtLang["MW:btnSetting"].ToString();
            TooltipBtnAddManually = HtLang["MW:btnAddManually"].ToString();
            #endregion

            #region Users Tab
            TabUsersLabel = HtLang["MW:lblUser"].ToString();
            TooltipBtnUserGroupBack = HtLang["MW:btnUserGroupBack"].ToString();
            TooltipBtnAddUserGroup = HtLang["MW:btnAddUserGroup"].ToString();
            TooltipBtnAddUser = HtLang["MW:btnAddUser"].ToString();
            if (LoginNameColumn != null)
            {
                LoginNameColumn.Header = HtLang["MW:LoginNameColumn"];
            }
            if (UsernameColumn != null)
            {
                UsernameColumn.Header = HtLang["MW:UsernameColumn"];
            }
            if (UserTypeColumn != null)
            {
                UserTypeColumn.Header = HtLang["MW:UserTypeColumn"];
            }
            if (DeviceNameColumnUser != null)
            {
                DeviceNameColumnUser.Header = HtLang["MW:DeviceNameColumnUser"];
            }
            if (IPAddressColumnUser != null)
            {
                IPAddressColumnUser.Header = HtLang["MW:IPAddressColumnUser"];
            }
            if (LiveColumnUser != null)
            {
                LiveColumnUser.Header = HtLang["MW:LiveColumnUser"];
            }
            if (PlaybackColumnUser != null)
            {
                PlaybackColumnUser.Header = HtLang["MW:PlaybackColumnUser"];
            }
            if (RecordColumnUser != null)
            {
                RecordColumnUser.Header = HtLang["MW:RecordColumnUser"];
            }
            #endregion

            #region General
            // The progress text is the wait message with an ellipsis appended. It is not taken
            // from the file as-is.
            TxtBlockInitPB = HtLang["MW:msgWait"] + "...";
            TxtBlockLoginPrompt = HtLang["MW:msgLoginPrompt"].ToString();
            BtnNow = HtLang["MW:btnNow"].ToString();
            BtnLater = HtLang["MW:btnLater"].ToString();
            BtnNever = HtLang["MW:btnNever"].ToString();
            // The event label gets the same localized string as both its content and its tooltip.
            lblEvent.Content = HtLang["MW:uiEvent"].ToString();
            lblEvent.ToolTip = HtLang["MW:uiEvent"].ToString();

            TextBlockRecDirSetting = HtLang["MW:txtBlockRecDirSetting"].ToString();
            TextBlockRecParSetting = HtLang["MW:txtBlockRecParSetting"].ToString();
            TextBlockSelectDevGroup = HtLang["MW:txtBlockSelectDevGroup"].ToString();
            TextBlockNewDevGroup = HtLang["MW:txtBlockNewDevGroup"].ToString();
            TextBlockVideoGroup = HtLang["MW:txtBlockVideoGroup"].ToString();
            TextBlockAudioGroup = HtLang["MW:txtBlockAudioGroup"].ToString();
            TooltipBtnOkSelectGroup = HtLang["MW:btnOkSelectGroup"].ToString();
            TooltipBtnCancelSelectGroup = HtLang["MW:btnCancelSelectGroup"].ToString();



            #region Settings Dialog

            // Strings with SC, PDT, AEUG, AEU, AD and ACs prefixes belong to dialogs whose texts
            // are stored on this window's properties. All of them come from the one language file.
            SCChkAutostart = HtLang["SC:chkAutostart"].ToString();
            SCChkAutologin = HtLang["SC:chkAutologin"].ToString();
            SCChkTutorial = HtLang["SC:chkTutorial"].ToString();
            SCChkCleanTemp = HtLang["SC:chkCleanTemp"].ToString();
            SCChkAutoUpdate = HtLang["SC:chkAutoUpdate"].ToString();
            SCTxtBlockExport = HtLang["SC:txtBlockExport"].ToString();
            SCTxtBlockImport = HtLang["SC:txtBlockImport"].ToString();
            SCBtnExportDir = HtLang["SC:btnExportDir"].ToString();
            SCBtnImportDir = HtLang["SC:btnImportDir"].ToString();
            SCBtnExport = HtLang["SC:btnExport"].ToString();
            SCBtnImport = HtLang["SC:btnImport"].ToString();
            SCTxtBlockExporting = HtLang["SC:txtBlockExporting"].ToString();
            SCTxtBlockImporting = HtLang["SC:txtBlockImporting"].ToString();
            SCTabPath = HtLang["SC:tabPath"].ToString();
            SCTabStartup = HtLang["SC:tabStartup"].ToString();
            SCSnapshotPath = HtLang["SC:lblSnapshotPath"].ToString();
            SCRecordPath = HtLang["SC:lblRecordPath"].ToString();
            SCBtnSave = HtLang["SC:btnSave"].ToString();
            SCExportTarget = HtLang["SC:lblExportTarget"].ToString();


            #endregion

            #region Playback Dialog

            PDTTextBlockBeginTime = HtLang["PDT:txtBlockBeginTime"].ToString();
            PDTTextBlockEndTime = HtLang["PDT:txtBlockEndTime"].ToString();
            PDTTextBlockDirectory = HtLang["PDT:txtBlockDirectory"].ToString();
            PDTTooltipBtnContinue = HtLang["PDT:btnContinue"].ToString();
            PDTTooltipBtnCancel = HtLang["PDT:btnCancel"].ToString();

            #endregion

            #region Add Edit User Group Dialog

            AEUGUserGroupNameLabel = HtLang["AEUG:lblUserGroupName"].ToString();
            AEUGTextBlockAllowedSetting = HtLang["AEUG:txtBlockAllowedSetting"].ToString();
            AEUGCheckBoxAddDevice = HtLang["AEUG:chkAddDevice"].ToString();
            AEUGCheckBoxDevicePage = HtLang["AEUG:chkDevicePage"].ToString();
            AEUGCheckBoxUserAccount = HtLang["AEUG:chkUserAccount"].ToString();
            AEUGCheckBoxPasswordChange = HtLang["AEUG:chkPasswordChange"].ToString();
            AEUGTextBlockDefaultDevPermissions = HtLang["AEUG:txtBlockDefaultDevPermissions"].ToString();
            AEUGCheckBoxLive = HtLang["AEUG:chkLive"].ToString();
            AEUGCheckBoxPlayback = HtLang["AEUG:chkPlayback"].ToString();
            AEUGCheckBoxBackup = HtLang["AEUG:chkBackup"].ToString();
            AEUGCheckBoxRecord = HtLang["AEUG:chkRecord"].ToString();
            AEUGCheckBoxOverwrite = HtLang["AEUG:chkOverwrite"].ToString();
            AEUGTooltipBtnContinue = HtLang["AEUG:btnContinue"].ToString();
            AEUGTooltipBtnCancel = HtLang["AEUG:btnCancel"].ToString();


            #endregion

            #region Add Edit User Dialog

            AEULoginNameLabel = HtLang["AEU:lblLoginName"].ToString();
            AEUFullNameLabel = HtLang["AEU:lblFullName"].ToString();
            AEUPasswordLabel = HtLang["AEU:lblPassword"].ToString();
            AEUConfirmPasswordLabel = HtLang["AEU:lblConfirmPassword"].ToString();
            AEUTooltipBtnContinue = HtLang["AEU:btnContinue"].ToString();
            AEUTooltipBtnCancel = HtLang["AEU:btnCancel"].ToString();

            #endregion

            #region Add Device Dialog

            ADCheckBoxInit = HtLang["AD:chkInit"].ToString();
            ADCheckBoxFramrate = HtLang["AD:chkFramrate"].ToString();
            ADCheckBoxBitrate = HtLang["AD:chkBitrate"].ToString();
            ADRadioButtonLocal = HtLang["AD:rdoLocal"].ToString();
            ADRadioButtonRemote = HtLang["AD:rdoRemote"].ToString();
            ADSupportedDevicesLabel = HtLang["AD:lblSupportedDevices"].ToString();
            ADTooltipBtnContinue = HtLang["AD:btnContinue"].ToString();
            ADTooltipBtnCancel = HtLang["AD:btnCancel"].ToString();

            #endregion

            #region Add Custom/Subnet Dialog

            ACsTextBlockNote = HtLang["ACs:txtBlockNote"].ToString();
            ACsTooltipBtnContinue = HtLang["ACs:btnContinue"].ToString();
            ACsTooltipBtnCancel = HtLang["ACs:btnCancel"].ToString();

            #endregion
            
            // French sets the four tab labels to font size 10. Every other language sets 12, so
            // switching away from French restores the larger size.
            if (language == "French")
            {
                lblDevice.FontSize = 10;
                lblScanDevice.FontSize = 10;
                lblUser.FontSize = 10;
                lblEvent.FontSize = 10;
            }
            else
            {
                lblDevice.FontSize = 12;
                lblScanDevice.FontSize = 12;
                lblUser.FontSize = 12;
                lblEvent.FontSize = 12;
            }
      
            imgPlus.ToolTip = HtLang["MW:uiPlus"].ToString();

            #endregion


            imgPlus.ToolTip = HtLang["MW:uiPlus"].ToString();
            // The plug-in tooltip is fixed English text and does not come from the language file.
            imgPlugin.ToolTip = "Plus Plug-in";
            btnEventMonitor.ToolTip = HtLang["MW:ttEventMonitor"].ToString();
            btnHealthCheck.ToolTip = HtLang["MW:ttHealthCheck"].ToString();
            btnTriggerRules.ToolTip = HtLang["MW:ttTriggerRules"].ToString();
            // The larger layouts and the layout setup buttons get their tooltips assigned straight
            // to the controls. This needs those named controls to exist when the method runs,
            // since they are not null-checked like the grid columns.
            btnLayout36.ToolTip = HtLang["MW:btnLayout36"].ToString();
            btnLayout48.ToolTip = HtLang["MW:btnLayout48"].ToString();
            btnLayout64.ToolTip = HtLang["MW:btnLayout64"].ToString();
            btnLayoutSetup.ToolTip = HtLang["MW:ttLayoutSetup"].ToString();
            btnCustomLayout.ToolTip = HtLang["MW:ttCustomLayout"].ToString();
            // The event tip close button reuses the "FW:btnClose" text, the same key used for the
            // toolbar close tooltip.
            btnCloseEventTip.ToolTip = HtLang["FW:btnClose"].ToString();

            #endregion
        }
    }
}
