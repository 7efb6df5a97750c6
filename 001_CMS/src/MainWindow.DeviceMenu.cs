/*
 * Handles the device-table context menu and the popups around it: renaming groups, updating a
 * device login, deleting devices, backing up configuration, opening firmware and device web pages,
 * launching playback and starting recordings. Most handlers read the selected row or rows of
 * dgDeviceTable, check a permission string or the typed input, then call Controller and refresh
 * the lists that changed. Long-running work goes to background workers or external processes,
 * after the busy panel, the adorner and indeterminate taskbar progress have been shown. Deletion
 * is the widest path: it closes every live view, map entry and popup tied to the removed devices
 * and their child channels, then rebuilds the live grid.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Diagnostics;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using System.Management;

using Microsoft.WindowsAPICodePack.Taskbar;

namespace VMS
{
    public partial class MainWindow
    {
        #region Event Handlers
        /// <summary>
        /// Confirms the group rename popup. The name must first pass text validation and then the
        /// uniqueness check. Only then is the group selected in lbGroup renamed through Controller.
        /// </summary>
        private void btnOkRenameGroup_Click(object sender, RoutedEventArgs e)
        {
            if (!this.Controller.ValidateTextInput(txtRenameGroup.Text))
            {
                _ = CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", HtLang["MW:msgInvalidGroupName"].ToString(), CustomMessageBox.WPFControls.WPFMessageBoxButtons.Ok, CustomMessageBox.WPFControls.WPFMessageBoxImage.Warning);
                // The popup is set open again after the modal message box, and focus returns to
                // the text box, so the user can correct the name without reopening the dialog.
                this.popupRenameGroup.IsOpen = true;
                this.txtRenameGroup.Focus();
            }
            else if (!this.Controller.IsGroupNameUnique(this.txtRenameGroup.Text))
            {
                _ = CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", HtLang["MW:msgGroupNameExist"].ToString(), CustomMessageBox.WPFControls.WPFMessageBoxButtons.Ok, CustomMessageBox.WPFControls.WPFMessageBoxImage.Warning);
                this.popupRenameGroup.IsOpen = true;
                this.txtRenameGroup.Focus();
            }
            else
            {
                Group selectedItem = (Group)this.lbGroup.SelectedItem;
                this.Controller.RenameGroup(selectedItem.GroupId, this.txtRenameGroup.Text);

                // When the live view type is "2" and the group shown live is the one just renamed,
                // the cached CurrentLiveGroup and the live header text are updated too. Without
                // this the header would keep the old name until the live view is reloaded.
                if (StrCurrentLiveType == "2" && CurrentLiveGroup.GroupId == selectedItem.GroupId)
                {
                    CurrentLiveGroup.GroupName = this.txtRenameGroup.Text;
                    this.txtBlockCurrentLive.Text = HtLang["MW:uiGroup"].ToString() + ": " + CurrentLiveGroup.GroupName;
                }
                // Items.Refresh makes the list box redraw its existing items, so the renamed group
                // shows its new name.
                this.lbGroup.Items.Refresh();
                this.popupRenameGroup.IsOpen = false;
            }
        }

        private void btnCancelRename_Click(object sender, RoutedEventArgs e)
        {
            this.popupRenameDevice.IsOpen = false;
        }

        private void btnCancelRenameGroup_Click(object sender, RoutedEventArgs e)
        {
            this.popupRenameGroup.IsOpen = false;
        }

        /// <summary>
        /// Switches from the device rename popup to the login popup. The user name is prefilled
        /// from the rename popup and the password is cleared, so a new password must always be
        /// typed.
        /// </summary>
        private void btnUpdateLogin_Click(object sender, RoutedEventArgs e)
        {
            this.popupRenameDevice.IsOpen = false;
            this.txtUpdateUser.Text = this.txtReUser.Text;
            this.txtUpdatePass.Password = "";
            this.popupUpdateLogin.IsOpen = true;
        }

        /// <summary>
        /// Applies a new login to the one selected device. An empty user name or an empty password
        /// shows the same message and focuses whichever field is empty. A failed
        /// Controller.UpdateLogin leaves the popup open and focuses the password.
        /// </summary>
        private void btnOkUpdateLogin_Click(object sender, RoutedEventArgs e)
        {
            if (this.dgDeviceTable.SelectedItems.Count == 1)
            {
                if (this.txtUpdateUser.Text == "")
                {
                    _ = CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", HtLang["MW:msgUsernamePasswordEmpty"].ToString(), CustomMessageBox.WPFControls.WPFMessageBoxButtons.Ok, CustomMessageBox.WPFControls.WPFMessageBoxImage.Exclamation);
                    this.txtUpdateUser.Focus();
                }
                else if (this.txtUpdatePass.Password == "")
                {
                    _ = CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", HtLang["MW:msgUsernamePasswordEmpty"].ToString(), CustomMessageBox.WPFControls.WPFMessageBoxButtons.Ok, CustomMessageBox.WPFControls.WPFMessageBoxImage.Exclamation);
                    this.txtUpdatePass.Focus();
                }
                else
                {
                    Device selectedDevice = (Device)this.dgDeviceTable.SelectedItem;
                    bool flag = this.Controller.UpdateLogin(selectedDevice, this.txtUpdateUser.Text, this.txtUpdatePass.Password);
                    if (flag)
                    {
                        // The device table is reloaded after a successful update, so the row is
                        // selected again by looking up its DeviceId in Controller.ListDevice
                        // rather than by reusing the earlier object. The rename popup then reopens
                        // with the new login shown.
                        this.LoadDeviceTable("");
                        this.dgDeviceTable.SelectedItem = this.Controller.ListDevice.Find((Device dev) => dev.DeviceId == selectedDevice.DeviceId);
                        this.popupUpdateLogin.IsOpen = false;
                        this.txtReLogin.Text = this.txtUpdateUser.Text;
                        this.popupRenameDevice.IsOpen = true;
                    }
                    else
                    {
                        _ = CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", HtLang["MW:msgInvalidLogin"].ToString(), CustomMessageBox.WPFControls.WPFMessageBoxButtons.Ok, CustomMessageBox.WPFControls.WPFMessageBoxImage.Exclamation);
                        this.txtUpdatePass.Focus();
                    }
                }
            }
            else
            {
                _ = CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", HtLang["MW:msgSelectOne"].ToString(), CustomMessageBox.WPFControls.WPFMessageBoxButtons.Ok, CustomMessageBox.WPFControls.WPFMessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Cancelling the login update returns to the device rename popup that btnUpdateLogin_Click
        /// closed.
        /// </summary>
        private void btnCancelUpdateLogin_Click(object sender, RoutedEventArgs e)
        {
            this.popupUpdateLogin.IsOpen = false;
            this.popupRenameDevice.IsOpen = true;
        }

        /// <summary>
        /// Asks for confirmation before deleting the selected devices. A StrAllowAddDevice value of
        /// "0" blocks deletion. The prompt is the generic one for multiple rows, and a parent or
        /// child specific one when exactly one row is selected.
        /// </summary>
        private void contextDeleteDevice_Click(object sender, RoutedEventArgs e)
        {
            if (StrAllowAddDevice == "0") { _ = CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", HtLang["MW:msgNoDelPerm"].ToString(), CustomMessageBox.WPFControls.WPFMessageBoxButtons.Ok, CustomMessageBox.WPFControls.WPFMessageBoxImage.Exclamation); return; }

            string str = HtLang["MW:msgDelDevice"].ToString();
            if (dgDeviceTable.SelectedItems.Count == 1)
            {
                Device dev = (Device)dgDeviceTable.SelectedItem;
                if (dev.IsParent)
                    str = HtLang["MW:msgDelParent"].ToString();
                else
                    str = HtLang["MW:msgDelChild"].ToString();
            }

            CustomMessageBox.WPFControls.WPFMessageBoxResult wPFMessageBoxResult = CustomMessageBox.WPFControls.WPFMessageBox.Show("Confirmation", str, CustomMessageBox.WPFControls.WPFMessageBoxButtons.YesNo, CustomMessageBox.WPFControls.WPFMessageBoxImage.Question);
            if (wPFMessageBoxResult == CustomMessageBox.WPFControls.WPFMessageBoxResult.Yes)
                DeleteSelectedDevice();
        }

        /// <summary>
        /// Deletes every selected device and removes it from the running UI. First everything is
        /// stopped with KillAll and any silent update is cancelled. Each device's SQL statements
        /// are gathered from Controller.DeleteDevice and applied in a single batch after the loop.
        /// The record server is then told to reload, and the device, permission, group and live
        /// lists are rebuilt.
        /// </summary>
        private void DeleteSelectedDevice()
        {
            int j;
            KillAll(false, false);
            if (WorkerSilentUpdate.IsBusy)
                WorkerSilentUpdate.CancelAsync();
            // Counts deletions. The check at the end resets the counter once it passes 3, so a
            // fourth deletion leaves it at 0 again.
            IDeleteDevice += 1;

            List<string> sqlUpdate = new List<string>();
            foreach (Device s in this.dgDeviceTable.SelectedItems)
            {
                sqlUpdate.AddRange(this.Controller.DeleteDevice(s));

                // Close medres live & popup if open
                if (ScaledDevice != null)
                    SetMedResByDeviceId(ScaledDevice.DeviceId);

                if (LiveSingle != null && (LiveSingle.Dev.DeviceId == s.DeviceId || LiveSingle.Dev.DeviceParentId == s.DeviceParentId))
                {
                    LiveSingle.Close();
                    LiveSingle = null;
                }

                RemoveDeviceFromMaps(s.DeviceId);
                CloseEmapPopupLive(s.DeviceId);

                // Close live & re-add the emap icon
                Live OpenedLive = GetLiveByDeviceId(s.DeviceId);
                if (OpenedLive != null)
                {
                    Border parent = (Border)OpenedLive.Parent;
                    OpenedLive.Close();
                    ListUCLive.Remove(OpenedLive);
                    parent.Child = CreateEmapIcon("setmap");
                }

                // A parent's child channels are addressed as the parent id plus the channel
                // number. For example, parent "100" with DeviceTotalChannels "4" covers ids "101"
                // to "104", and each of these is closed the same way as the parent.
                if (s.IsParent)
                {
                    for (j = 1; j <= int.Parse(s.DeviceTotalChannels); j++)
                    {
                        // Close medres live & popup if open
                        if (ScaledDevice != null)
                            SetMedResByDeviceId(ScaledDevice.DeviceId);

                        if (LiveSingle != null && LiveSingle.Dev.DeviceId == (int.Parse(s.DeviceId) + j).ToString())
                        {
                            LiveSingle.Close();
                            LiveSingle = null;
                        }

                        this.RemoveDeviceFromMaps((int.Parse(s.DeviceId) + j).ToString());
                        CloseEmapPopupLive((int.Parse(s.DeviceId) + j).ToString());

                        // Close live & re-add the emap icon
                        OpenedLive = GetLiveByDeviceId((int.Parse(s.DeviceId) + j).ToString());
                        if (OpenedLive != null)
                        {
                            Border parent = (Border)OpenedLive.Parent;
                            OpenedLive.Close();
                            ListUCLive.Remove(OpenedLive);
                            parent.Child = CreateEmapIcon("setmap");
                        }
                    }
                }
            }
            // All collected statements are written in one batch only after every device has been
            // handled, so the UI cleanup above runs against the pre-deletion state.
            DataAccess.UpdateBatchInfoData(sqlUpdate);
            Controller.RecordCGI(Controller.StrRemoteRecordIp, Controller.StrRemoteRecordPort, "Reload.cgi");   // the record server drops the deleted devices

            this.LoadDeviceTable("");
            this.LoadDevicePermsTable(StrCurrentUserId, "0");
            this.Controller.RefreshGroups();

            // The group shown live keeps its own DeviceIds. These are reloaded so the live group
            // no longer lists deleted devices.
            if (CurrentLiveGroup != null)
                CurrentLiveGroup.DeviceIds = this.Controller.GetGroupDeviceIds(CurrentLiveGroup.GroupId);
            // The member list is only rebuilt while it is visible. Each member gets the localised
            // delete tooltip again because the list is loaded fresh from Controller.
            if (lbGroupMember.Visibility == Visibility.Visible)
            {
                Group selectedItem = (Group)lbGroup.SelectedItem;
                this.Controller.LoadGroupMembers(selectedItem, StrCurrentUserId);
                foreach (Device device2 in this.Controller.ListGroupMember)
                {
                    device2.TooltipBtnDeleteMember = HtLang["MW:btnDeleteMember"].ToString();
                }
                this.lbGroupMember.ItemsSource = this.Controller.ListGroupMember;
                this.lbGroupMember.Items.Refresh();
            }
            // After deletion the live layout is reloaded. IActiveLayoutCh equals the layout id
            // except for 40, 60, 90, 160 and 240, which are divided by 10 (160 gives 16). In live
            // type "1" the type is switched to "0", the grid is cleared, and live views restart
            // only if ListLive has entries.
            if (StrCurrentLiveType == "1")
            {
                IActiveLayoutId = this.LoadLiveList(0, 1, true);
                this.IActiveLayoutCh = this.IActiveLayoutId;
                if (IActiveLayoutId == 40 || IActiveLayoutId == 60 || IActiveLayoutId == 90 || IActiveLayoutId == 160 || IActiveLayoutId == 240)
                    IActiveLayoutCh = IActiveLayoutId / 10;
                SetSelectedLayout(this.IActiveLayoutId);
                StrCurrentLiveType = "0";

                this.ClearLiveGrid(this.IActiveLayoutId);
                if (this.Controller.ListLive.Count > 0)
                    this.InitLive("0", "0", false);
            }
            else
            {
                this.IActiveLayoutId = this.LoadLiveList(0, 1, true);
                this.IActiveLayoutCh = this.IActiveLayoutId;
                if (this.IActiveLayoutId == 40 || this.IActiveLayoutId == 60 || this.IActiveLayoutId == 90 || this.IActiveLayoutId == 160 || this.IActiveLayoutId == 240)
                    this.IActiveLayoutCh = this.IActiveLayoutId / 10;
                this.SetSelectedLayout(this.IActiveLayoutId);
                // Here the layout is kept. If exactly one live entry remains, PTZ controls are
                // enabled for it. If none remain on a page after the first, the page resets to 1
                // and the list reloads. Otherwise the grid is cleared and PTZ is disabled.
                this.LoadLayoutMembers(1);
                if (this.Controller.ListLive.Count > 0)
                {
                    if (this.Controller.ListLive.Count == 1)
                        this.EnableDisablePTZControls(true, this.Controller.ListLive[0], true, false, false);
                }
                else if (this.ICurrentLayoutPage > 1)
                {
                    this.ICurrentLayoutPage = 1;
                    this.IActiveLayoutId = this.LoadLiveList(0, 1, true);
                    this.IActiveLayoutCh = this.IActiveLayoutId;
                    if (this.IActiveLayoutId == 40 || this.IActiveLayoutId == 60 || this.IActiveLayoutId == 90 || this.IActiveLayoutId == 160 || this.IActiveLayoutId == 240)
                        this.IActiveLayoutCh = this.IActiveLayoutId / 10;
                    this.InitLive("0", "0", false);
                }
                else
                {
                    this.ClearLiveGrid(this.IActiveLayoutId);
                    this.EnableDisablePTZControls(false, null, false, false, false);
                }
            }

            // In the IsPlus build the event list is reloaded, so events of deleted devices
            // disappear from dgEvent.
            if (IsPlus)
            {
                this.Controller.LoadEventList();
                this.dgEvent.ItemsSource = this.Controller.ListEvent;
                this.dgEvent.Items.Refresh();
            }

            if (IDeleteDevice > 3)
                IDeleteDevice = 0;
        }

        /// <summary>
        /// Backs up the selected device's system configuration into a chosen folder. The file is
        /// named System_&lt;device name&gt;.bin inside that folder. An empty SelectedPath, as after
        /// a cancelled dialog, skips the backup.
        /// </summary>
        private void contextDeviceConfig_Click(object sender, RoutedEventArgs e)
        {
            string text = "";
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.Description = HtLang["MW:uiBackupFolder"].ToString();
            folderBrowserDialog.ShowDialog();
            if (folderBrowserDialog.SelectedPath != "")
            {
                Device device = (Device)dgDeviceTable.SelectedItem;
                text = folderBrowserDialog.SelectedPath + "\\System_" + device.DeviceName + ".bin";
                string ipUser = device.DeviceUsername;
                string ipPass = device.DevicePassword;
                // A child channel of an NVR does not use its own stored credentials. A fixed user
                // name and password replace them, and the same substitution appears in the
                // firmware and web page handlers.
                if (device.IsNVR == "1" && !device.IsParent)
                {
                    ipUser = "admin";
                    ipPass = "admin";
                }
                // WorkerBackupConfig receives its arguments in this order: ip, port, user,
                // password, target file and device name.
                string[] arguments = new string[] { device.DeviceIp, device.DevicePort, ipUser, ipPass, text, device.DeviceName };

                // The adorner, the busy panel messages and indeterminate taskbar progress are set
                // before the worker starts, so the UI shows work in progress while the backup runs
                // off the UI thread.
                acAdd.IsAdornerVisible = true;
                StrMainMessage = HtLang["MW:msgSystemConfigBackup"].ToString() + "...";
                StrSubMessage = "";
                ChangeMainMessageCommand.Execute(null);
                ChangeSubMessageCommand.Execute(null);
                ShowPanelCommand.Execute(null);
                Taskbar.SetProgressState(TaskbarProgressBarState.Indeterminate);
                WorkerBackupConfig.RunWorkerAsync(arguments);
            }
        }

        /// <summary>
        /// Opens the modal firmware update window for the selected device. A StrAllowDeviceWeb
        /// value of "0" blocks it, and NVR child channels use the substituted credentials.
        /// </summary>
        private void contextDeviceFirmware_Click(object sender, RoutedEventArgs e)
        {
            if (StrAllowDeviceWeb == "0")
            {
                _ = CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", HtLang["MW:msgNoFWPerm"].ToString(), CustomMessageBox.WPFControls.WPFMessageBoxButtons.Ok, CustomMessageBox.WPFControls.WPFMessageBoxImage.Exclamation);
                return;
            }
            Device device = (Device)dgDeviceTable.SelectedItem;
            string ipUser = device.DeviceUsername;
            string ipPass = device.DevicePassword;
            if (device.IsNVR == "1" && !device.IsParent)
            {
                ipUser = "admin";
                ipPass = "admin";
            }

            acVMS.IsAdornerVisible = true;

            // The thirteen localised strings reach Firmware as one positional array, so their
            // order here is the order Firmware receives them.
            string[] arrLanguage = new string[]
            {
                HtLang["FW:txtBlockTitle"].ToString(),
                HtLang["FW:txtBlockVersion"].ToString(),
                HtLang["FW:txtBlockFiles"].ToString(),
                HtLang["FW:txtBlockProgress"].ToString(),
                HtLang["FW:btnAddFile"].ToString(),
                HtLang["FW:btnUpdate"].ToString(),
                HtLang["FW:btnClose"].ToString(),
                HtLang["FW:msgFileFilter"].ToString(),
                HtLang["FW:msgFileTitle"].ToString(),
                HtLang["FW:msgAddFile"].ToString(),
                HtLang["FW:msgUpdateComplete"].ToString(),
                HtLang["FW:msgUpdateFailed"].ToString(),
                HtLang["FW:msgInitializing"].ToString()
            };

            Firmware oFirmware = new Firmware(device.DeviceIp, device.DevicePort, ipUser, ipPass, arrLanguage)
            {
                Owner = this
            };
            // The adorner set above is cleared only through this closing callback, so the handler
            // must be attached before ShowDialog blocks.
            oFirmware.OnWindowClosing += HandleFWWindowClosing;
            oFirmware.ShowDialog();
        }

        private void HandleFWWindowClosing()
        {
            acVMS.IsAdornerVisible = false;
        }

        /// <summary>
        /// The device page and remote desktop entries share OpenDevicePage and differ only in the
        /// page argument.
        /// </summary>
        private void contextDevicePage_Click(object sender, RoutedEventArgs e)
        {
            Device selectedDevice = (Device)dgDeviceTable.SelectedItem;
            OpenDevicePage(selectedDevice, "config");
        }

        private void contextRemoteDesktop_Click(object sender, RoutedEventArgs e)
        {
            Device selectedDevice = (Device)dgDeviceTable.SelectedItem;
            OpenDevicePage(selectedDevice, "remote");
        }

        /// <summary>
        /// Looks for an open shell window named Internet Explorer, navigates it to the URL, shows
        /// it and brings it to the foreground. Only if no such window exists is a new iexplore.exe
        /// process started with the URL.
        /// </summary>
        private void LaunchInIE(string strURL)
        {
            SHDocVw.ShellWindows shellWindows = new SHDocVw.ShellWindowsClass();
            bool foundIE = false;

            foreach (SHDocVw.InternetExplorer ie in shellWindows)
            {
                if (ie.Name == "Internet Explorer" || ie.Name == "Windows Internet Explorer")
                {
                    ie.Navigate(strURL, 2048);
                    ie.Visible = true;
                    SetForegroundWindow((IntPtr)ie.HWND);
                    foundIE = true;
                    break;
                }
            }

            if (!foundIE)
            {
                Process pro = new Process();
                pro.StartInfo.FileName = "iexplore.exe";
                pro.StartInfo.Arguments = strURL;
                pro.Start();
            }
        }

        /// <summary>
        /// Launches DeviceWebPage.exe from the application folder with the device ip, port, encoded
        /// credentials, quoted name, device type and page. StrAllowDeviceWeb "0" blocks it. The
        /// type is chosen in this order: IsDVR "1" gives DVR. Otherwise IsNVR "1" gives NVR, or NEW
        /// for the listed model names. Otherwise a model name containing 80X gives 80X, and IPC is
        /// the default.
        /// </summary>
        private void OpenDevicePage(Device selectedDevice, string page = "config")
        {
            if (StrAllowDeviceWeb == "0")
            {
                _ = CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", HtLang["MW:msgNoWebPerm"].ToString(), CustomMessageBox.WPFControls.WPFMessageBoxButtons.Ok, CustomMessageBox.WPFControls.WPFMessageBoxImage.Exclamation);
                return;
            }

            string ipUser = selectedDevice.DeviceUsername;
            string ipPass = selectedDevice.DevicePassword;
            if (selectedDevice.IsNVR == "1" && !selectedDevice.IsParent)
            {
                ipUser = "admin";
                ipPass = "admin";
            }
            string m = "-";
            // The credentials are passed through EncodeTo64 as user:password. For the NEW type
            // they are re-encoded in the apUserName=...;apPassword=... form instead.
            m = EncodeTo64(ipUser + ":" + ipPass);
            string strType = "IPC";

            string strPort = selectedDevice.DevicePort;

            if (selectedDevice.IsDVR == "1")
                strType = "DVR";
            else if (selectedDevice.IsNVR == "1")
            {
                strType = "NVR";

                if ((selectedDevice.DeviceModelName == "AVH8516" || selectedDevice.DeviceModelName == "AVH517") || selectedDevice.ParentModel == "AVH8516")
                {
                    strType = "NEW";
                    m = EncodeTo64(string.Format("apUserName={0};apPassword={1}", ipUser, ipPass));
                }
                // For NVR channels the channel number is subtracted from the stored port. For
                // example, port "8003" with channel "3" gives "8000". Both strings must parse as
                // integers, or int.Parse throws.
                strPort = (int.Parse(selectedDevice.DevicePort) - int.Parse(selectedDevice.DeviceChannel)).ToString();
            }
            else if (selectedDevice.DeviceModelName.Contains("80X"))
                strType = "80X";

            string fileName = AppDomain.CurrentDomain.BaseDirectory + "DeviceWebPage.exe";
            ProcessStartInfo proc = new ProcessStartInfo()
            {
                FileName = Path.GetFileName(fileName),
                WorkingDirectory = Path.GetDirectoryName(fileName),
                Arguments = string.Format("{0} {1} {2} \"{3}\" {4} {5}", selectedDevice.DeviceIp, strPort, m, selectedDevice.DeviceName, strType, page)
            };
            _ = System.Diagnostics.Process.Start(proc);
        }

        /// <summary>
        /// Starts playback for the selected device only when DevicePlayback is set. An
        /// IsPlaybackPerm value of "0" shows a message and stops. SelectedDevicePB must be set
        /// before ProgressWorkerMethodPlayback, which reads it.
        /// </summary>
        private void btnPlayback_Click(object sender, RoutedEventArgs e)
        {
            this.popupCloseLive.IsOpen = false;
            Device selectedDevice = (Device)this.dgDeviceTable.SelectedItem;
            if (selectedDevice.DevicePlayback)
            {
                if (selectedDevice.IsPlaybackPerm == "0")
                {
                    _ = CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", HtLang["MW:msgNoPBPerm"].ToString(), CustomMessageBox.WPFControls.WPFMessageBoxButtons.Ok, CustomMessageBox.WPFControls.WPFMessageBoxImage.Exclamation);
                    return;
                }
                SelectedDevicePB = selectedDevice;
                this.ProgressWorkerMethodPlayback();
            }
        }

        /// <summary>
        /// Starts the EE playback process when the current user has playback permission on at least
        /// one device, as checked by Controller.IsThisUserAllowedAnyDevice.
        /// </summary>
        private void btnEEPlayback_Click(object sender, RoutedEventArgs e)
        {
            this.popupCloseLive.IsOpen = false;
            if (!this.Controller.IsThisUserAllowedAnyDevice(this.StrCurrentUserId, "playback"))
            {
                _ = CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", HtLang["MW:msgNoPBPerm"].ToString(), CustomMessageBox.WPFControls.WPFMessageBoxButtons.Ok, CustomMessageBox.WPFControls.WPFMessageBoxImage.Exclamation);
                return;
            }

            this.StartPlayback();
        }

        /// <summary>
        /// The first argument is the display index for playback, taken from DictMultiDisplay only
        /// in the IsPlus build. It is 0 otherwise, so a non-Plus run passes "0 &lt;user id&gt; 0
        /// &lt;db class&gt; \"&lt;path&gt;\"". The database path is quoted because the base
        /// directory may contain spaces.
        /// </summary>
        private void StartPlayback()
        {
            int dm = 0;
            if (IsPlus && DictMultiDisplay.ContainsKey("Playback"))
                dm = DictMultiDisplay["Playback"];

            string strDBTrans = AppDomain.CurrentDomain.BaseDirectory + "avm600system.db3";
            EEPlaybackProcess.StartInfo.Arguments = $"{dm} {StrCurrentUserId} 0 {StrDBClass} \"{strDBTrans}\"";
            EEPlaybackProcess.Start();
        }

        /// <summary>
        /// Shows the init popup and the adorner, starts TimerPlayback, then launches one of two
        /// playback programs. A device whose DeviceId equals its DeviceParentId gets the all-in-one
        /// player with its id and total channels. Any other device gets the full player with the
        /// user id and device id. StrCurrentPB records which program was chosen.
        /// </summary>
        private void ProgressWorkerMethodPlayback()
        {
            this.txtInitPB.Text = this.TxtBlockInitPB;
            this.popupInitPB.IsOpen = true;
            this.acVMS.IsAdornerVisible = true;
            this.TimerPlayback.Start();
            Process proc = new Process();
            if (SelectedDevicePB.DeviceId == SelectedDevicePB.DeviceParentId)
            {
                this.StrCurrentPB = "AdvAllinOnePlayback";
                proc.StartInfo.FileName = "AdvAllinOnePlayback.exe";
                proc.StartInfo.Arguments = string.Format("0 {0} {1}", this.SelectedDevicePB.DeviceId, this.SelectedDevicePB.DeviceTotalChannels);
            }
            else
            {
                this.StrCurrentPB = "AdvFullPlayback";
                proc.StartInfo.FileName = "AdvFullPlayback.exe";
                proc.StartInfo.Arguments = string.Format("0 {0} {1}", this.StrCurrentUserId, this.SelectedDevicePB.DeviceId);
            }
            proc.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            _ = proc.Start();
            // WaitForInputIdle blocks the UI thread until the started program reaches an idle
            // message loop.
            _ = proc.WaitForInputIdle();
        }



        /// <summary>
        /// TimerRecStream is started before the record setting process is launched.
        /// </summary>
        private void btnRecordSetting_Click(object sender, RoutedEventArgs e)
        {
            this.TimerRecStream.Start();
            RecordSettingProcess.Start();
        }

        /// <summary>
        /// Rebuilds one checkbox per entry of Controller.DictPartitionOverwrite, checked when
        /// overwrite is on. Each name keeps only the first character of the key. For example, key
        /// "D:\" gives the name "cbPO_D", which btnOkRecDir_Click later splits on '_' to get "D"
        /// back. num tracks the index of the checkbox just added.
        /// </summary>
        private void PreparePartition()
        {
            this.panelPartitionOverwrite.Children.Clear();
            int num = 0;
            foreach (KeyValuePair<string, bool> item in this.Controller.DictPartitionOverwrite)
            {
                this.panelPartitionOverwrite.Children.Add(new CheckBox());
                (this.panelPartitionOverwrite.Children[num] as CheckBox).Name = "cbPO_" + item.Key[0].ToString();
                (this.panelPartitionOverwrite.Children[num] as CheckBox).Content = item.Key;
                (this.panelPartitionOverwrite.Children[num] as CheckBox).Foreground = Brushes.White;
                (this.panelPartitionOverwrite.Children[num] as CheckBox).FontSize = 14.0;
                (this.panelPartitionOverwrite.Children[num] as CheckBox).Margin = new Thickness(0.0, 0.0, 0.0, 2.0);
                (this.panelPartitionOverwrite.Children[num] as CheckBox).IsChecked = item.Value;
                num++;
            }
        }

        /// <summary>
        /// Picks the record folder. A trailing backslash is appended, so the stored directory
        /// always ends with a separator; a cancelled dialog leaves the text unchanged.
        /// </summary>
        private void txtRecDir_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.Description = HtLang["MW:uiRecordFolder"].ToString();
            folderBrowserDialog.ShowDialog();
            if (folderBrowserDialog.SelectedPath != "")
                this.txtRecDir.Text = folderBrowserDialog.SelectedPath + "\\";
        }

        /// <summary>
        /// Saves the record folder for every selected device and the overwrite flag for every
        /// partition checkbox. Both a selection and a non-empty folder are required. The record
        /// server is then told to reload.
        /// </summary>
        private void btnOkRecDir_Click(object sender, RoutedEventArgs e)
        {
            if (this.dgDeviceTable.SelectedItems.Count == 0)
            {
                _ = CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", HtLang["MW:msgNoSel"].ToString(), CustomMessageBox.WPFControls.WPFMessageBoxButtons.Ok, CustomMessageBox.WPFControls.WPFMessageBoxImage.Warning);
            }
            else if (this.txtRecDir.Text == "")
            {
                _ = CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", HtLang["MW:msgSelDir"].ToString(), CustomMessageBox.WPFControls.WPFMessageBoxButtons.Ok, CustomMessageBox.WPFControls.WPFMessageBoxImage.Warning);
            }
            else
            {
                foreach (Device selectedItem in this.dgDeviceTable.SelectedItems)
                {
                    this.Controller.SetRecDir(selectedItem.DeviceId, this.txtRecDir.Text);
                }
                foreach (CheckBox child in this.panelPartitionOverwrite.Children)
                {
                    // The partition key is recovered from the checkbox name built in
                    // PreparePartition, and a null IsChecked counts as off.
                    this.Controller.SetPartitionOverwrite(child.Name.Split('_')[1], child.IsChecked == true);
                }
                _ = this.Controller.RecordCGI(this.Controller.StrRemoteRecordIp, this.Controller.StrRemoteRecordPort, "Reload.cgi");
                this.popupRecordDir.IsOpen = false;
            }
        }

        private void btnCancelRecDir_Click(object sender, RoutedEventArgs e)
        {
            this.popupRecordDir.IsOpen = false;
        }

        /// <summary>
        /// Loads the current record folders and the folder groups before opening the record popup,
        /// so the folder group combo box lists current data.
        /// </summary>
        private void btnRecord_Click(object sender, RoutedEventArgs e)
        {
            this.Controller.GetRecDir();
            this.Controller.LoadFolderGroupList();
            this.cbFolderGroup.ItemsSource = this.Controller.ListFolderGroup;
            this.cbFolderGroup.Items.Refresh();
            popupRecord.IsOpen = true;
        }

        /// <summary>
        /// Starts recording for the selected rows. The rule is that channels already recording plus
        /// the newly selected must not exceed IMaxRecord. For example, with 14 recording, 3
        /// selected and a maximum of 16, the total of 17 is refused. A busy WorkerStartRecord also
        /// refuses, so only one start runs at a time.
        /// </summary>
        private void btnStartRecSel_Click(object sender, RoutedEventArgs e)
        {
            ListSelectedDevices = dgDeviceTable.SelectedItems;
            if (ListSelectedDevices.Count == 0)
            {
                _ = CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", HtLang["MW:msgNoSel"].ToString(), CustomMessageBox.WPFControls.WPFMessageBoxButtons.Ok, CustomMessageBox.WPFControls.WPFMessageBoxImage.Warning);
            }
            else if (IRecordingChannels + ListSelectedDevices.Count > this.Controller.IMaxRecord)
            {
                _ = CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", "The maximum number of channels for Record is " + this.Controller.IMaxRecord, CustomMessageBox.WPFControls.WPFMessageBoxButtons.Ok, CustomMessageBox.WPFControls.WPFMessageBoxImage.Warning);
            }
            else
            {
                if (WorkerStartRecord.IsBusy)
                {
                    _ = CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", HtLang["MW:msgWait"].ToString() + "...", CustomMessageBox.WPFControls.WPFMessageBoxButtons.Ok, CustomMessageBox.WPFControls.WPFMessageBoxImage.Warning);
                }
                else
                {
                    this.btnRecord.IsEnabled = false;
                    StrMainMessage = HtLang["MW:msgStartingRec"].ToString();
                    StrSubMessage = "";
                    ChangeMainMessageCommand.Execute(null);
                    ChangeSubMessageCommand.Execute(null);
                    ShowPanelCommand.Execute(null);
                    this.acVMS.IsAdornerVisible = true;
                    Taskbar.SetProgressState(TaskbarProgressBarState.Indeterminate);
                    // The worker's argument tells it the start did not come from the record button
                    // itself.
                    bool isButtonRecordPressed = false;
                    WorkerStartRecord.RunWorkerAsync(argument: isButtonRecordPressed);
                    this.popupRecord.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Selecting a folder group starts recording for every device recorded into that folder.
        /// The same channel limit and busy-worker checks apply, using the group's Count in place of
        /// a selection count.
        /// </summary>
        private void cbFolderGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cbFolderGroup.SelectedItem != null)
            {
                FolderGroup folderGroup = (FolderGroup)this.cbFolderGroup.SelectedItem;
                if (IRecordingChannels + folderGroup.Count > this.Controller.IMaxRecord)
                {
                    _ = CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", "The maximum number of channels for Record is " + this.Controller.IMaxRecord, CustomMessageBox.WPFControls.WPFMessageBoxButtons.Ok, CustomMessageBox.WPFControls.WPFMessageBoxImage.Warning);
                }
                else if (WorkerStartRecord.IsBusy)
                {
                    _ = CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", HtLang["MW:msgWait"].ToString() + "...", CustomMessageBox.WPFControls.WPFMessageBoxButtons.Ok, CustomMessageBox.WPFControls.WPFMessageBoxImage.Warning);
                }
                else
                {
                    // The grid selection is replaced by the folder's devices first, because the
                    // worker reads ListSelectedDevices, which SelectDeviceByRecFolder sets.
                    this.SelectDeviceByRecFolder(folderGroup.Path);
                    this.btnRecord.IsEnabled = false;
                    StrMainMessage = HtLang["MW:msgStartingRec"].ToString();
                    StrSubMessage = "";
                    ChangeMainMessageCommand.Execute(null);
                    ChangeSubMessageCommand.Execute(null);
                    ShowPanelCommand.Execute(null);
                    this.acVMS.IsAdornerVisible = true;
                    Taskbar.SetProgressState(TaskbarProgressBarState.Indeterminate);
                    bool isButtonRecordPressed = false;
                    WorkerStartRecord.RunWorkerAsync(argument: isButtonRecordPressed);
                    this.popupRecord.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Clears the grid selection, then selects each device whose id Controller returns for the
        /// folder, matched by string DeviceId in Controller.ListDevice. ListSelectedDevices is set
        /// to the grid's SelectedItems afterwards.
        /// </summary>
        private void SelectDeviceByRecFolder(string strPath)
        {
            this.dgDeviceTable.UnselectAll();
            foreach (int dev in this.Controller.GetDeviceIDByRecFolder(strPath))
            {
                this.dgDeviceTable.SelectedItems.Add( this.Controller.ListDevice.Find((Device device) => device.DeviceId == dev.ToString()) );
            }
            this.ListSelectedDevices = this.dgDeviceTable.SelectedItems;
        }
        #endregion
    }
}
