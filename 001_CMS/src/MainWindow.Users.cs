/*
 * Runs the user-management and live-view parts of the main window. Double-clicking a user group,
 * or using its context menu, loads that group's users from Controller into dgUser. Picking a user
 * fills dgDevicePerms, where clicking a cell flips one of four per-device permissions and reloads
 * the table. Add and edit actions open modal dialogs whose button handlers capture the group and
 * user selected when the dialog opened. The live handlers use the shared state ScaledDevice,
 * StrCurrentLiveType, IActiveLayoutId and orlSelectDev to decide which tile or view is switched
 * between medium and high resolution.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Interop;
using System.Timers;
using System.Windows.Media.Animation;
using VMS.CustomMessageBox.WPFControls;
using VMS.Helpers;

namespace VMS
{
    public partial class MainWindow : Window
    {
        #region USERGROUP

        /// <summary>
        /// A double click (ClickCount of 2 or more) opens the selected group's user list; a single
        /// click only selects the group.
        /// </summary>
        private void UserGroup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount >= 2)
            {
                UserGroup selectedGroup = (UserGroup)lbUserGroup.SelectedItem;
                Controller.LoadUserList(selectedGroup);

                // Every loaded row gets the localized edit and delete tooltip text from HtLang, so
                // the row buttons in the grid show translated hints.
                foreach (User u in Controller.ListUser)
                {
                    u.TooltipBtnEditUser = HtLang["MW:btnEditUser"].ToString();
                    u.TooltipBtnDeleteUser = HtLang["MW:btnDeleteUser"].ToString();
                }                
                // The ItemsSource is set and then Refresh is called, so the grid redraws even when
                // the same list instance is assigned again.
                dgUser.ItemsSource = Controller.ListUser;
                dgUser.Items.Refresh();

                // Swaps the panel from group view to user view; btnUserGroupBack_Click restores
                // each of these visibilities.
                lbUserGroup.Visibility = Visibility.Hidden;
                dgUser.Visibility = Visibility.Visible;
                btnUserGroupBack.Visibility = Visibility.Visible;
                btnAddUserGroup.Visibility = Visibility.Hidden;
                btnAddUser.Visibility = Visibility.Visible;
                txtBlockUserGroupName.Text = selectedGroup.GroupName;
            }
        }

        /// <summary>
        /// Context-menu route to the same drill-down as the double click, with the same steps, so
        /// both entry points leave the panel in the same state.
        /// </summary>
        private void contextUserGroup_Click(object sender, RoutedEventArgs e)
        {
            UserGroup selectedGroup = (UserGroup)lbUserGroup.SelectedItem;
            Controller.LoadUserList(selectedGroup);

            foreach (User u in Controller.ListUser)
            {
                u.TooltipBtnEditUser = HtLang["MW:btnEditUser"].ToString();
                u.TooltipBtnDeleteUser = HtLang["MW:btnDeleteUser"].ToString();
            }            
            dgUser.ItemsSource = Controller.ListUser;
            dgUser.Items.Refresh();

            lbUserGroup.Visibility = Visibility.Hidden;
            dgUser.Visibility = Visibility.Visible;
            btnUserGroupBack.Visibility = Visibility.Visible;
            btnAddUserGroup.Visibility = Visibility.Hidden;
            btnAddUser.Visibility = Visibility.Visible;
            txtBlockUserGroupName.Text = selectedGroup.GroupName;
        }

        // Back from a group's users (contextUserGroup_Click) to the user groups
        private void btnUserGroupBack_Click(object sender, RoutedEventArgs e)
        {
            lbUserGroup.Visibility = Visibility.Visible;
            dgUser.Visibility = Visibility.Hidden;
            // dgDevicePerms is hidden as well, because dgUser_SelectionChanged may have shown it
            // while a user was selected.
            dgDevicePerms.Visibility = Visibility.Hidden;
            btnUserGroupBack.Visibility = Visibility.Hidden;
            btnAddUserGroup.Visibility = Visibility.Visible;
            btnAddUser.Visibility = Visibility.Hidden;
            // The header is reset to a fixed English text here, while the drill-down shows the
            // group name.
            txtBlockUserGroupName.Text = "User Groups";
        }

        /// <summary>
        /// Opens the group dialog with this window as Owner and DataContext; InitDialogUserGroup
        /// fills it with the selected group before the save handlers are attached.
        /// </summary>
        private void contextEditUserGroup_Click(object sender, RoutedEventArgs e)
        {
            UserGroup selectedGroup = (UserGroup)lbUserGroup.SelectedItem;

            DialogAddEditUserGroup = new AddEditUserGroup
            {
                DataContext = this,
                Owner = this
            };

            InitDialogUserGroup(selectedGroup);

            // Overwrite saves with true and Continue saves with false. Both lambdas capture
            // selectedGroup, so the save applies to the group that was selected when the dialog
            // opened.
            DialogAddEditUserGroup.btnOverwrite.Click += (s, args) =>
            {
                SaveUserGroupSettings(selectedGroup, true);
            };

            DialogAddEditUserGroup.btnContinue.Click += (s, args) =>
            {
                SaveUserGroupSettings(selectedGroup, false);
            };

            // A new dialog is created on each call, so handlers from earlier openings never stay
            // attached to these buttons.
            DialogAddEditUserGroup.ShowDialog();
        }

        private void contextDeleteUserGroup_Click(object sender, RoutedEventArgs e)
        {
            UserGroup selectedGroup = (UserGroup)lbUserGroup.SelectedItem;

            // Groups whose id parses to 4 or less are refused before any confirmation; for example
            // "3" is refused and "5" goes on to the Yes/No prompt. int.Parse throws on an id that
            // is not numeric.
            if (int.Parse(selectedGroup.GroupId) <= 4)
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgUserGroupCannotDel"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
                return;
            }

            WPFMessageBoxResult Result = WPFMessageBox.Show("Confirmation", HtLang["MW:msgDelUserGroup"].ToString(), WPFMessageBoxButtons.YesNo, WPFMessageBoxImage.Question);
            if (Result == WPFMessageBoxResult.Yes)
            {
                // The current user level is passed as a string. On success the list box is bound
                // again to Controller.ListUserGroup; on failure the same cannot-delete message as
                // for the protected groups is shown.
                bool IsSuccess = Controller.DeleteUserGroup(ICurrentUserLvl.ToString(), selectedGroup);
                if (IsSuccess)
                {
                    lbUserGroup.ItemsSource = Controller.ListUserGroup;
                    lbUserGroup.Items.Refresh();
                }
                else
                    WPFMessageBox.Show("Message", HtLang["MW:msgUserGroupCannotDel"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
            }
        }

        /// <summary>
        /// A new group starts from an empty dialog, and only Continue is wired, with a null group;
        /// there is no overwrite path here.
        /// </summary>
        private void btnAddUserGroup_Click(object sender, RoutedEventArgs e)
        {
            DialogAddEditUserGroup = new AddEditUserGroup
            {
                DataContext = this,
                Owner = this
            };

            InitDialogUserGroup(null);

            DialogAddEditUserGroup.btnContinue.Click += (s, args) =>
            {
                SaveUserGroupSettings(null, false);
            };

            DialogAddEditUserGroup.ShowDialog();
        }

        #endregion

        #region USER

        /// <summary>
        /// The lambda captures the group that is selected now; the null user tells SaveUserSettings
        /// that a new user is being created in that group.
        /// </summary>
        private void btnAddUser_Click(object sender, RoutedEventArgs e)
        {
            UserGroup selectedGroup = (UserGroup)lbUserGroup.SelectedItem;

            DialogAddEditUser = new AddEditUser(true)
            {
                DataContext = this,
                Owner = this
            };
            InitDialogUser(null);
                        
            DialogAddEditUser.btnContinue.Click += (s, args) =>
            {
                SaveUserSettings(selectedGroup, null);
            };

            DialogAddEditUser.ShowDialog();
        }

        /// <summary>
        /// Captures both the group and the user at open time, so the save applies to that user even
        /// if the selection changes while the dialog is open.
        /// </summary>
        private void btnEditUser_Click(object sender, RoutedEventArgs e)
        {
            UserGroup selectedGroup = (UserGroup)lbUserGroup.SelectedItem;
            User selectedUser = (User)dgUser.SelectedItem;
                        
            DialogAddEditUser = new AddEditUser(true)
            {
                DataContext = this,
                Owner = this
            };
            InitDialogUser(selectedUser);

            DialogAddEditUser.btnContinue.Click += (s, args) =>
            {
                SaveUserSettings(selectedGroup, selectedUser);
            };

            DialogAddEditUser.ShowDialog();
        }

        private void btnDeleteUser_Click(object sender, RoutedEventArgs e)
        {
            UserGroup selectedGroup = (UserGroup)lbUserGroup.SelectedItem;
            User selectedUser = (User)dgUser.SelectedItem;

            // Deleting the signed-in account is refused before the confirmation prompt.
            if (selectedUser.UserId == StrCurrentUserId.ToString())
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgOwnAccount"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
                return;
            }

            WPFMessageBoxResult Result = WPFMessageBox.Show("Confirmation", HtLang["MW:msgDelUser"].ToString(), WPFMessageBoxButtons.YesNo, WPFMessageBoxImage.Question);
            if (Result == WPFMessageBoxResult.Yes)
            {
                // The result of DeleteUser is not checked. The user list is always reloaded and
                // its tooltips set again, as in the drill-down.
                Controller.DeleteUser(ICurrentUserLvl.ToString(), selectedUser.UserId);

                Controller.LoadUserList(selectedGroup);
                foreach (User u in Controller.ListUser)
                {
                    u.TooltipBtnEditUser = HtLang["MW:btnEditUser"].ToString();
                    u.TooltipBtnDeleteUser = HtLang["MW:btnDeleteUser"].ToString();
                }                
                dgUser.ItemsSource = Controller.ListUser;
                dgUser.Items.Refresh();

                // The permission grid is hidden because it showed the rows of the deleted user.
                dgDevicePerms.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The grid raises a null selection when it is rebound or cleared; the null guard leaves
        /// the permission table untouched in that case.
        /// </summary>
        private void dgUser_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            User selectedUser = (User)dgUser.SelectedItem;
            if (selectedUser != null)
            {
                dgDevicePerms.Visibility = Visibility.Visible;
                // Passes "0" as the second argument, while the permission toggles reload with the
                // clicked device's DeviceParentId.
                LoadDevicePermsTable(selectedUser.UserId, "0");
            }
        }

        /// <summary>
        /// Toggles the live permission for the device row clicked in dgDevicePerms. It runs only
        /// while the user grid is visible and a user is selected.
        /// </summary>
        private void livePerm_Click(object sender, MouseButtonEventArgs e)
        {
            User selectedUser = (User)dgUser.SelectedItem;
            if (dgUser.Visibility == Visibility.Visible && selectedUser != null)
            {
                Device selectedDevice = (Device)dgDevicePerms.SelectedItem;
                // The new value is the inverse of the current flag: "1" becomes "0", and any other
                // value becomes "1".
                string permVal = "1";
                if (selectedDevice.IsLivePerm == "1")
                {
                    permVal = "0";
                }

                //REMOVE FROM LIVE
                if (permVal == "0")
                {
                    if (selectedUser.UserId == StrCurrentUserId)
                    {
                        // A parent recorder row has DeviceId equal to DeviceParentId and IsNVR or
                        // IsDVR set to "1". Every live entry with the same DeviceIp counts as one
                        // of its channels.
                        if (selectedDevice.DeviceId == selectedDevice.DeviceParentId && (selectedDevice.IsNVR == "1" || selectedDevice.IsDVR == "1"))
                        {
                            // Matches are gathered first, so ListLive is no longer being
                            // enumerated when the RemoveFromLive calls run.
                            List<Device> child = new List<Device>();
                            foreach (Device miniDevice in Controller.ListLive)
                            {
                                if (miniDevice.DeviceIp == selectedDevice.DeviceIp)
                                    child.Add(miniDevice);
                            }

                            foreach (Device ch in child)
                            {
                                RemoveFromLive(ch, 0);
                            }
                        }
                        else
                        {
                            Device selectedLive = Controller.ListLive.Find(x => x.DeviceId == selectedDevice.DeviceId);
                            if (selectedLive != null)
                                RemoveFromLive(selectedLive, 0);
                        }
                    }
                    else
                    {
                        // For another user the channels are collected from Controller.ListDevice
                        // by DeviceIp, and only their ids are kept, for DeleteFromLiveByUserId.
                        if (selectedDevice.DeviceId == selectedDevice.DeviceParentId && (selectedDevice.IsNVR == "1" || selectedDevice.IsDVR == "1"))
                        {
                            List<string> child = new List<string>();
                            foreach (Device miniDevice in Controller.ListDevice)
                            {
                                if (miniDevice.DeviceIp == selectedDevice.DeviceIp)
                                    child.Add(miniDevice.DeviceId);
                            }

                            foreach (string dv in child)
                            {
                                Controller.DeleteFromLiveByUserId(dv, selectedUser.UserId);
                            }
                        }
                        else
                            Controller.DeleteFromLiveByUserId(selectedDevice.DeviceId, selectedUser.UserId);
                    }
                }

                // A parent recorder is updated through the ForParent call, which is keyed by
                // DeviceIp. Any other row is written singly with its parent id and IsDVR flag. The
                // playback, backup and record handlers follow the same pattern with their own type
                // string.
                if (selectedDevice.DeviceId == selectedDevice.DeviceParentId && (selectedDevice.IsNVR == "1" || selectedDevice.IsDVR == "1"))
                {
                    Controller.SetUserCameraPermissionForParent(selectedUser.UserId, selectedDevice.DeviceId, selectedDevice.DeviceIp, "live", permVal);
                }
                else
                {
                    Controller.SetUserCameraPermission(selectedUser.UserId, selectedDevice.DeviceId, selectedDevice.DeviceParentId, selectedDevice.DeviceIp, "live", permVal, selectedDevice.IsDVR);
                }

                // The table is reloaded with the clicked device's parent id, so it shows the new
                // flag values.
                LoadDevicePermsTable(selectedUser.UserId, selectedDevice.DeviceParentId);
            }
            else
            {
                // Reached when the user grid is hidden or no user is selected.
                WPFMessageBox.Show("Message", HtLang["MW:msgSelectUser"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Same flip-and-write as the live toggle, for "playback", but without the step that
        /// removes the device from live use.
        /// </summary>
        private void playbackPerm_Click(object sender, MouseButtonEventArgs e)
        {
            User selectedUser = (User)dgUser.SelectedItem;
            if (dgUser.Visibility == Visibility.Visible && selectedUser != null)
            {
                Device selectedDevice = (Device)dgDevicePerms.SelectedItem;
                string permVal = "1";
                if (selectedDevice.IsPlaybackPerm == "1")
                {
                    permVal = "0";
                }

                if (selectedDevice.DeviceId == selectedDevice.DeviceParentId && (selectedDevice.IsNVR == "1" || selectedDevice.IsDVR == "1"))
                {
                    Controller.SetUserCameraPermissionForParent(selectedUser.UserId, selectedDevice.DeviceId, selectedDevice.DeviceIp, "playback", permVal);
                }
                else
                {
                    Controller.SetUserCameraPermission(selectedUser.UserId, selectedDevice.DeviceId, selectedDevice.DeviceParentId, selectedDevice.DeviceIp, "playback", permVal, selectedDevice.IsDVR);
                }

                LoadDevicePermsTable(selectedUser.UserId, selectedDevice.DeviceParentId);
            }
            else
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgSelectUser"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Same flip-and-write pattern, for the "backup" permission and the IsBackupPerm flag.
        /// </summary>
        private void backupPerm_Click(object sender, MouseButtonEventArgs e)
        {
            User selectedUser = (User)dgUser.SelectedItem;
            if (dgUser.Visibility == Visibility.Visible && selectedUser != null)
            {
                Device selectedDevice = (Device)dgDevicePerms.SelectedItem;
                string permVal = "1";
                if (selectedDevice.IsBackupPerm == "1")
                {
                    permVal = "0";
                }

                if (selectedDevice.DeviceId == selectedDevice.DeviceParentId && (selectedDevice.IsNVR == "1" || selectedDevice.IsDVR == "1"))
                {
                    Controller.SetUserCameraPermissionForParent(selectedUser.UserId, selectedDevice.DeviceId, selectedDevice.DeviceIp, "backup", permVal);
                }
                else
                {
                    Controller.SetUserCameraPermission(selectedUser.UserId, selectedDevice.DeviceId, selectedDevice.DeviceParentId, selectedDevice.DeviceIp, "backup", permVal, selectedDevice.IsDVR);
                }

                LoadDevicePermsTable(selectedUser.UserId, selectedDevice.DeviceParentId);
            }
            else
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgSelectUser"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Same flip-and-write pattern, for the "record" permission and the IsRecordPerm flag.
        /// </summary>
        private void recordPerm_Click(object sender, MouseButtonEventArgs e)
        {
            User selectedUser = (User)dgUser.SelectedItem;
            if (dgUser.Visibility == Visibility.Visible && selectedUser != null)
            {
                Device selectedDevice = (Device)dgDevicePerms.SelectedItem;
                string permVal = "1";
                if (selectedDevice.IsRecordPerm == "1")
                {
                    permVal = "0";
                }

                if (selectedDevice.DeviceId == selectedDevice.DeviceParentId && (selectedDevice.IsNVR == "1" || selectedDevice.IsDVR == "1"))
                {
                    Controller.SetUserCameraPermissionForParent(selectedUser.UserId, selectedDevice.DeviceId, selectedDevice.DeviceIp, "record", permVal);
                }
                else
                {
                    Controller.SetUserCameraPermission(selectedUser.UserId, selectedDevice.DeviceId, selectedDevice.DeviceParentId, selectedDevice.DeviceIp, "record", permVal, selectedDevice.IsDVR);
                }

                LoadDevicePermsTable(selectedUser.UserId, selectedDevice.DeviceParentId);
            }
            else
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgSelectUser"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Warning);
            }
        }

        #endregion

        #region LIVE

        /// <summary>
        /// Acts only when live entries exist and an item is selected. A scaled map is first passed
        /// back to Map_OnResMapRequest, and then the camera selection is applied.
        /// </summary>
        private void lbLive_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Controller.ListLive.Count > 0)
            {
                if (lbLive.SelectedItem != null)
                {
                    if (ScaledMap != null) Map_OnResMapRequest(ScaledMap, null);

                    Device selectedDevice = (Device)lbLive.SelectedItem;
                    SetLiveViewSelection(selectedDevice);
                }
            }
        }

        /// <summary>
        /// There are three cases. If a different device is scaled, it drops to medium and the new
        /// one goes to high. If the scaled device is clicked again, it drops to medium. If nothing
        /// is scaled, the clicked device goes to high. Example: ScaledDevice A and a click on B in
        /// mode "0" gives SetMedRes(A) and then SetHighRes(B); a later click on A gives
        /// SetMedRes(A).
        /// </summary>
        private void SetLiveViewSelection(Device selectedDevice)
        {
            if (ScaledDevice != null && ScaledDevice.DeviceId != selectedDevice.DeviceId)
            {
                //scaled dev is not same as the selected dev
                if (StrCurrentLiveType == "0")
                {
                    // For layout ids 48 and 64 the change is sent as text commands to
                    // DictMsgService entries 1 through 4. All medium commands for the old device
                    // are sent before the high commands for the new device.
                    if (IActiveLayoutId == 48 || IActiveLayoutId == 64)
                    {
                        for (int i = 1; i < 5; i++)
                        {
                            DictMsgService[i].Callback.SendCallbackMessage(string.Format("MedResActionByDeviceId={0}", ScaledDevice.DeviceId));
                        }
                        for (int i = 1; i < 5; i++)
                        {
                            DictMsgService[i].Callback.SendCallbackMessage(string.Format("HighResActionByDeviceId={0}", selectedDevice.DeviceId));
                        }
                    }
                    else
                    {
                        // In the other layouts, if orlSelectDev's tile is maximized and
                        // orlSelectDev is a parent, its video decoder is set up again with its
                        // all-in-one flag before resolutions are swapped. orlSelectDev is set in
                        // lbLive_SelectionChanged.
                        if (ListUCLive.Find(x => x.Dev.DeviceId == orlSelectDev.DeviceId).IsMax && orlSelectDev.IsParent)
                        {
                            ListUCLive.Find(x => x.Dev.DeviceId == orlSelectDev.DeviceId).InitVideoDecoder(orlSelectDev.IsAllInOne == "1");
                        }

                        SetMedResByDeviceId(ScaledDevice.DeviceId);
                        SetHighResByDeviceId(selectedDevice.DeviceId);
                    }
                }
                else if (StrCurrentLiveType == "1")
                    LiveSingle.SetHighRes();
                else if (StrCurrentLiveType == "2")
                {
                    LiveGroup.SetMedResByDeviceId(ScaledDevice.DeviceId);
                    LiveGroup.SetHighResByDeviceId(selectedDevice.DeviceId);
                }
            }
            else if (ScaledDevice != null && ScaledDevice.DeviceId == selectedDevice.DeviceId)
            {
                //scaled dev is same as the selected dev
                if (StrCurrentLiveType == "0")
                {
                    if (IActiveLayoutId == 48 || IActiveLayoutId == 64)
                    {
                        for (int i = 1; i < 5; i++)
                        {
                            DictMsgService[i].Callback.SendCallbackMessage(string.Format("MedResActionByDeviceId={0}", selectedDevice.DeviceId));
                        }
                    }
                    else
                        SetMedResByDeviceId(selectedDevice.DeviceId);

                }
                else if (StrCurrentLiveType == "1")
                    LiveSingle.SetMedRes();
                else if (StrCurrentLiveType == "2")
                    LiveGroup.SetMedResByDeviceId(selectedDevice.DeviceId);
            }
            else
            {
                //scaled dev is null
                if (StrCurrentLiveType == "0")
                {
                    if (IActiveLayoutId == 48 || IActiveLayoutId == 64)
                    {
                        for (int i = 1; i < 5; i++)
                        {
                            DictMsgService[i].Callback.SendCallbackMessage(string.Format("HighResActionByDeviceId={0}", selectedDevice.DeviceId));
                        }
                    }
                    else
                        SetHighResByDeviceId(selectedDevice.DeviceId);
                }
                else if (StrCurrentLiveType == "1")
                    LiveSingle.SetHighRes();
                else if (StrCurrentLiveType == "2")
                    LiveGroup.SetHighResByDeviceId(selectedDevice.DeviceId);
            }
        }

        /// <summary>
        /// WPF selects on mouse press, so this handler runs before lbLive_MouseLeftButtonUp.
        /// orlSelectDev therefore holds the previous CurrentLiveDevice when SetLiveViewSelection
        /// reads it.
        /// </summary>
        private void lbLive_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.Controller.ListLive.Count > 1 || this.Controller.ListLive.Count <= 1)
            {
                if (lbLive.SelectedItem != null)
                {
                    // Captured before SetSelectedToLive runs for the new device.
                    orlSelectDev = CurrentLiveDevice;

                    Device selectedDevice = (Device)lbLive.SelectedItem;
                    SetSelectedToLive(selectedDevice);

                    if (selectedDevice.IsParent)
                        IsParentDev = true;
                    else
                        IsParentDev = false;
                }
            }
        }

        /// <summary>
        /// Switches the first tile whose device id matches to high resolution and runs the channel
        /// handling for it. When no tile matches, nothing changes.
        /// </summary>
        private void SetHighResByDeviceId(string deviceId)
        {
            foreach (Live ucLive in ListUCLive)
            {
                if (ucLive.Dev.DeviceId == deviceId)
                {
                    ucLive.SetHighRes();
                    HandleChannelHighRes(ucLive, ucLive.Dev);
                    break;
                }
            }
        }

        /// <summary>
        /// Besides switching a tile to medium resolution, clears its border thickness to 0 and runs
        /// the medium-resolution channel handling.
        /// </summary>
        private void SetMedResByDeviceId(string deviceId)
        {
            foreach (Live ucLive in ListUCLive)
            {
                if (ucLive.Dev.DeviceId == deviceId)
                {
                    ucLive.SetMedRes();
                    ucLive.border.BorderThickness = new Thickness(0);
                    HandleChannelMedRes(ucLive, ucLive.Dev);
                    break;
                }
            }
        }

        void DialogFullScreen_OnLBLiveChannelClick(object sender, object data)
        {

        }

        /// <summary>
        /// Copies the full-screen channel list's selection into lbLive, which also raises
        /// lbLive_SelectionChanged. It then applies the same three scaled-device cases as
        /// SetLiveViewSelection, without the layout 48/64 broadcast or the decoder reset.
        /// </summary>
        private void lbLiveChannel_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            lbLive.SelectedItem = DialogFullScreen.lbLiveChannel.SelectedItem;

            if (Controller.ListLive.Count > 0)
            {
                if (lbLive.SelectedItem != null)
                {
                    if (ScaledMap != null) Map_OnResMapRequest(ScaledMap, null);

                    Device selectedDevice = (Device)lbLive.SelectedItem;

                    if (ScaledDevice != null && ScaledDevice.DeviceId != selectedDevice.DeviceId)
                    {
                        //scaled dev is not same as the selected dev
                        if (StrCurrentLiveType == "0")
                        {
                            SetMedResByDeviceId(ScaledDevice.DeviceId);
                            SetHighResByDeviceId(selectedDevice.DeviceId);
                        }
                        else if (StrCurrentLiveType == "1")
                            LiveSingle.SetHighRes();
                        else if (StrCurrentLiveType == "2")
                        {
                            LiveGroup.SetMedResByDeviceId(ScaledDevice.DeviceId);
                            LiveGroup.SetHighResByDeviceId(selectedDevice.DeviceId);
                        }
                    }
                    else if (ScaledDevice != null && ScaledDevice.DeviceId == selectedDevice.DeviceId)
                    {
                        //scaled dev is same as the selected dev
                        if (StrCurrentLiveType == "0")
                            SetMedResByDeviceId(selectedDevice.DeviceId);
                        else if (StrCurrentLiveType == "1")
                            LiveSingle.SetMedRes();
                        else if (StrCurrentLiveType == "2")
                            LiveGroup.SetMedResByDeviceId(selectedDevice.DeviceId);
                    }
                    else
                    {
                        //scaled dev is null
                        if (StrCurrentLiveType == "0")
                            SetHighResByDeviceId(selectedDevice.DeviceId);
                        else if (StrCurrentLiveType == "1")
                            LiveSingle.SetHighRes();
                        else if (StrCurrentLiveType == "2")
                            LiveGroup.SetHighResByDeviceId(selectedDevice.DeviceId);
                    }
                }
            }
        }

        /// <summary>
        /// Layout ids 48 and 64 get a different confirmation text. The popup is closed before the
        /// prompt is shown.
        /// </summary>
        private void btnRemoveAllFromLive_Click(object sender, RoutedEventArgs e)
        {
            popupCloseLive.IsOpen = false;

            string removeMsg = HtLang["MW:msgRemoveAll"].ToString();
            if (IActiveLayoutId == 48 || IActiveLayoutId == 64)
                removeMsg = HtLang["MW:msgRemoveAllBig"].ToString(); ;

            WPFMessageBoxResult Result = WPFMessageBox.Show("Message", removeMsg, WPFMessageBoxButtons.YesNo, WPFMessageBoxImage.Question);
            if (Result == WPFMessageBoxResult.Yes)
            {
                popupCloseLive.IsOpen = false;

                // The scaled device is returned to medium resolution before the grid and the live
                // views are torn down.
                if (ScaledDevice != null)
                {
                    SetMedResByDeviceId(ScaledDevice.DeviceId);
                }

                ClearLiveGrid(IActiveLayoutId);
                if (LiveSingle != null) LiveSingle.Close();
                if (LiveGroup != null) LiveGroup.Close();
                CloseLayoutLive();
                // Stored live entries are cleared for the active layout and the signed-in user.
                Controller.DeleteAllFromLive(IActiveLayoutId, StrCurrentUserId);

                // ListTextBlock is rebuilt with one block per entry of Controller.ListLiveId.
                // Outside layouts 48 and 64 the text marks what fills the slot: "m" plus the map
                // value, "l" plus the live value, "-1" for the IEventMonitor slot, or else the
                // entry from ListLiveId. For example, if HTMap[2] holds 7, slot 2 gets "m7".
                ListTextBlock.Clear();
                for (int i = 0; i < Controller.ListLiveId.Count; i++)
                {
                    ListTextBlock.Add(new TextBlock());

                    if (IActiveLayoutId != 48 && IActiveLayoutId != 64)
                    {
                        if (HTMap[i] != null)
                            ListTextBlock[i].Text = "m" + HTMap[i];
                        else if (HTLive[i] != null)
                            ListTextBlock[i].Text = "l" + HTLive[i];
                        else if (i == IEventMonitor)
                            ListTextBlock[i].Text = "-1";
                        else
                            ListTextBlock[i].Text = Controller.ListLiveId[i];
                    }
                    else
                        ListTextBlock[i].Text = Controller.ListLiveId[i];

                    // Background and foreground are both black.
                    ListTextBlock[i].Background = Brushes.Black;
                    ListTextBlock[i].Foreground = Brushes.Black;
                }

                // Drop zones, overlays and layout members are set up again for the emptied layout.
                // The remove-all button is then hidden and the layout buttons are enabled again.
                OpenDropZone(IActiveLayoutId);
                OpenCloseOverlays(IActiveLayoutId);
                LoadLayoutMembers(1);

                lbLive.Items.Refresh();

                btnRemoveAllFromLive.Visibility = Visibility.Hidden;
                EnableLayoutButttons(true);
                if (IActiveLayoutId == 48 || IActiveLayoutId == 64)
                {
                    // The two large layouts also close their embedded apps and reset the header
                    // colour.
                    KillEmbeddedApps();
                    txtBlockCurrentLive.Foreground = Brushes.White;
                }
            }
        }

        private void btnRemoveFromLive_Click(object sender, RoutedEventArgs e)
        {
            // The device is resolved from the list item that holds the clicked button, not from
            // lbLive.SelectedItem, so the row whose button was pressed is removed even when
            // another row is selected.
            ListBoxItem selectedContainer = (ListBoxItem)lbLive.ContainerFromElement((Button)sender);
            Device selectedDevice = (Device)selectedContainer.Content;
            popupCloseLive.IsOpen = false;
            RemoveFromLive(selectedDevice, 0);
        }

        #endregion

    }
}
