/*
 * Drives the main window's user-administration dialogs, the show/hide logic for the side panes,
 * and the mouse handling for the device table and the live video tiles. The two Init methods fill
 * or clear a dialog's controls before it is used. The two Save methods then check that dialog's
 * fields in a fixed order and, only when every check passes, hand the values to Controller and
 * reload the affected list. The mouse handlers share window state (StrCurrentLiveType,
 * ScaledDevice, IActiveLayoutId, DraggedItem, IsDraggingLive, ContextDevice). A left press records
 * what is being dragged, and a left release on a tile syncs the selection and ends with
 * ResetDragDrop.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics.Eventing;
using System.Diagnostics.Eventing.Reader;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using VMS.CustomMessageBox.WPFControls;
using VMS.Helpers;
using VisualTreeHelper = System.Windows.Media.VisualTreeHelper;
using DataGrid = System.Windows.Controls.DataGrid;
using ListView = System.Windows.Controls.ListView;
using MenuItem = System.Windows.Controls.MenuItem;

namespace VMS
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Fills the group dialog from an existing group, or clears it when the group is null. A
        /// group whose GroupAllowedModule contains "all" gets all four module boxes checked.
        /// CameraPermissions is read as positional flags: characters 0 to 3 drive live, playback,
        /// backup and record in that order. For example, "1010" checks live and backup only.
        /// Substring throws ArgumentOutOfRangeException if the string is shorter than four
        /// characters.
        /// </summary>
        private void InitDialogUserGroup(UserGroup selectedGroup)
        {
            if (selectedGroup != null)
            {
                DialogAddEditUserGroup.txtUserGroupName.Text = selectedGroup.GroupName;
                DialogAddEditUserGroup.chkAddDevice.IsChecked = selectedGroup.GroupAllowedModule.Contains("all") || selectedGroup.GroupAllowedModule.Contains("addDevice");
                DialogAddEditUserGroup.chkDevicePage.IsChecked = selectedGroup.GroupAllowedModule.Contains("all") || selectedGroup.GroupAllowedModule.Contains("deviceWeb");
                DialogAddEditUserGroup.chkUserAccount.IsChecked = selectedGroup.GroupAllowedModule.Contains("all") || selectedGroup.GroupAllowedModule.Contains("addMember");
                DialogAddEditUserGroup.chkPasswordChange.IsChecked = selectedGroup.GroupAllowedModule.Contains("all") || selectedGroup.GroupAllowedModule.Contains("changePassword");
                DialogAddEditUserGroup.chkLive.IsChecked = (selectedGroup.CameraPermissions.Substring(0, 1) == "1");
                DialogAddEditUserGroup.chkPlayback.IsChecked = (selectedGroup.CameraPermissions.Substring(1, 1) == "1");
                DialogAddEditUserGroup.chkBackup.IsChecked = (selectedGroup.CameraPermissions.Substring(2, 1) == "1");
                DialogAddEditUserGroup.chkRecord.IsChecked = (selectedGroup.CameraPermissions.Substring(3, 1) == "1");

                // Group id "4" gets every checkbox disabled, so its rights are shown but cannot be
                // changed in the dialog. This method never sets IsEnabled back to true in any
                // branch.
                if (selectedGroup.GroupId == "4")
                {
                    DialogAddEditUserGroup.chkAddDevice.IsEnabled = false;
                    DialogAddEditUserGroup.chkDevicePage.IsEnabled = false;
                    DialogAddEditUserGroup.chkUserAccount.IsEnabled = false;
                    DialogAddEditUserGroup.chkPasswordChange.IsEnabled = false;
                    DialogAddEditUserGroup.chkLive.IsEnabled = false;
                    DialogAddEditUserGroup.chkPlayback.IsEnabled = false;
                    DialogAddEditUserGroup.chkBackup.IsEnabled = false;
                    DialogAddEditUserGroup.chkRecord.IsEnabled = false;
                }
            }
            else
            {
                // A null group means a new group is being added, so the name is blanked and every
                // module and camera right starts unchecked.
                DialogAddEditUserGroup.txtUserGroupName.Text = "";
                DialogAddEditUserGroup.chkAddDevice.IsChecked = false;
                DialogAddEditUserGroup.chkDevicePage.IsChecked = false;
                DialogAddEditUserGroup.chkUserAccount.IsChecked = false;
                DialogAddEditUserGroup.chkPasswordChange.IsChecked = false;
                DialogAddEditUserGroup.chkLive.IsChecked = false;
                DialogAddEditUserGroup.chkPlayback.IsChecked = false;
                DialogAddEditUserGroup.chkBackup.IsChecked = false;
                DialogAddEditUserGroup.chkRecord.IsChecked = false;
            }
        }

        /// <summary>
        /// Fills the user dialog for editing, or clears it for a new user. The password boxes are
        /// emptied in both cases. Because SaveUserSettings rejects an empty password, saving an
        /// edited user also requires the password to be entered again.
        /// </summary>
        private void InitDialogUser(User selectedUser)
        {
            if (selectedUser != null)
            {
                DialogAddEditUser.txtUserName.Text = selectedUser.UserName;
                DialogAddEditUser.txtUserNickName.Text = selectedUser.UserNickname;
                DialogAddEditUser.txtPassword1.Password = "";
                DialogAddEditUser.txtPassword2.Password = "";
            }
            else
            {
                DialogAddEditUser.txtUserName.Text = "";
                DialogAddEditUser.txtUserNickName.Text = "";
                DialogAddEditUser.txtPassword1.Password = "";
                DialogAddEditUser.txtPassword2.Password = "";
            }
        }

        /// <summary>
        /// Checks the group dialog and saves it only when it is valid. Id "0" stands for a new
        /// group, and an existing group passes its own GroupId. On any failed check an error
        /// message is shown, focus returns to the name box, and the dialog stays open. isOverwrite
        /// is passed through to Controller unchanged.
        /// </summary>
        private void SaveUserGroupSettings(UserGroup selectedGroup, bool isOverwrite = false)
        {
            string StrUserGroupId = "0";

            if (selectedGroup != null)
                StrUserGroupId = selectedGroup.GroupId;

            // The name's format is checked before its uniqueness, so an invalid name never reaches
            // the uniqueness query.
            if (!Controller.ValidateTextInput(DialogAddEditUserGroup.txtUserGroupName.Text))
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgInvalidGroupName"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Error);
                DialogAddEditUserGroup.txtUserGroupName.Focus();
            }
            else if (!Controller.IsUserGroupNameUnique(StrUserGroupId, DialogAddEditUserGroup.txtUserGroupName.Text))
            {
                // The id goes along with the name, so the uniqueness check can tell an edited
                // group (its GroupId) from a new one ("0").
                WPFMessageBox.Show("Message", HtLang["MW:msgGroupNameExist"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Error);
                DialogAddEditUserGroup.txtUserGroupName.Focus();
            }
            else
            {
                // Each IsChecked is a bool?, and comparing it with true turns an indeterminate
                // (null) state into false. The order of the eight flags must match the parameter
                // order of Controller.SaveUserGroupSettings.
                Controller.SaveUserGroupSettings(StrUserGroupId, DialogAddEditUserGroup.txtUserGroupName.Text, DialogAddEditUserGroup.chkAddDevice.IsChecked == true, DialogAddEditUserGroup.chkDevicePage.IsChecked == true, DialogAddEditUserGroup.chkUserAccount.IsChecked == true, DialogAddEditUserGroup.chkPasswordChange.IsChecked == true, DialogAddEditUserGroup.chkLive.IsChecked == true, DialogAddEditUserGroup.chkPlayback.IsChecked == true, DialogAddEditUserGroup.chkBackup.IsChecked == true, DialogAddEditUserGroup.chkRecord.IsChecked == true, isOverwrite);
                DialogAddEditUserGroup.Close();
                // The list is reloaded only after a successful save, so the shown groups reflect
                // the stored data.
                LoadUserGroupList();
            }
        }

        /// <summary>
        /// Checks the user dialog and saves the user into selectedGroup. Five checks run in order:
        /// login format, login uniqueness, nickname format, non-empty password, and password
        /// confirmation. Only the first failing check is reported, and focus goes to the field that
        /// failed. selectedGroup must not be null, because its GroupId and the list reload are used
        /// on success.
        /// </summary>
        private void SaveUserSettings(UserGroup selectedGroup, User selectedUser)
        {
            string StrUserId = "0";

            if (selectedUser != null)
                StrUserId = selectedUser.UserId;

            if (!Controller.ValidateTextInput(DialogAddEditUser.txtUserName.Text))
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgInvalidLogin"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Error);
                DialogAddEditUser.txtUserName.Focus();
            }
            else if (!Controller.IsUserNameUnique(StrUserId, DialogAddEditUser.txtUserName.Text))
            {
                // StrUserId is "0" for a new user, so uniqueness is checked against all logins.
                // For an edited user it is checked with that user's own id.
                WPFMessageBox.Show("Message", HtLang["MW:msgLoginExist"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Error);
                DialogAddEditUser.txtUserName.Focus();
            }
            else if (!Controller.ValidateTextInput(DialogAddEditUser.txtUserNickName.Text))
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgInvalidUserName"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Error);
                DialogAddEditUser.txtUserNickName.Focus();
            }
            else if (DialogAddEditUser.txtPassword1.Password == "")
            {
                // This also applies to edits, since InitDialogUser always clears both password
                // boxes.
                WPFMessageBox.Show("Message", HtLang["MW:msgPasswordEmpty"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Error);
                DialogAddEditUser.txtPassword1.Focus();
            }
            else if (DialogAddEditUser.txtPassword1.Password != DialogAddEditUser.txtPassword2.Password)
            {
                // Focus goes to the second box, because the first is treated as the reference
                // value.
                WPFMessageBox.Show("Message", HtLang["MW:msgPasswordNotMatch"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Error);
                DialogAddEditUser.txtPassword2.Focus();
            }
            else
            {
                // StrCurrentUserId (the logged-in user) is passed along with the edited user's id.
                // The trailing 0 is passed as is.
                Controller.SaveUserSettings(StrCurrentUserId, StrUserId, DialogAddEditUser.txtUserName.Text, DialogAddEditUser.txtPassword1.Password, selectedGroup.GroupId, DialogAddEditUser.txtUserNickName.Text, 0);
                DialogAddEditUser.Close();
                // The group's users are reloaded into Controller.ListUser, which is then rebound
                // to the grid below.
                Controller.LoadUserList(selectedGroup);

                // The edit and delete tooltip texts are set on every user in the list from the
                // HtLang table before the list is bound.
                foreach (User user in Controller.ListUser)
                {
                    user.TooltipBtnEditUser = HtLang["MW:btnEditUser"].ToString();
                    user.TooltipBtnDeleteUser = HtLang["MW:btnDeleteUser"].ToString();
                }

                // Setting ItemsSource to a reference it already holds does not make WPF re-read
                // the items, so Items.Refresh forces the grid to show the reloaded users.
                dgUser.ItemsSource = Controller.ListUser;
                dgUser.Items.Refresh();
            }
        }

        /// <summary>
        /// Hides (slideOut true) or shows one side pane and gives the freed or needed space to the
        /// middle column. Any strLeftOrRight other than "left" is treated as the right pane. The
        /// star weights are 13 for left, 19 for right and 67 for middle, and a hidden pane's weight
        /// moves to the middle: 67+13=80, 67+19=86, 67+13+19=99. grMiddle gets a pixel width: the
        /// sum of the design widths of the middle and every hidden pane, times DWidthRatio.
        /// </summary>
        private void ShowHidePane(bool slideOut, string strLeftOrRight)
        {
            if (slideOut)
            {
                if (strLeftOrRight == "left")
                {
                    // An unchecked toggle button means the other pane is currently shown. Any
                    // other IsChecked value, including null, falls to the else branch and is
                    // treated as the other pane being hidden.
                    if (btnShowHideRight.IsChecked == false)
                    {
                        // Left is hidden while right stays: middle takes 67+13=80, and grMiddle
                        // covers the middle plus left widths.
                        Middle.Width = new GridLength(80, GridUnitType.Star);
                        grMiddle.Width = (DMiddleColumnWidth + DLeftColumnWidth) * DWidthRatio;
                    }
                    else
                    {
                        // Both panes end up hidden: middle takes 67+13+19=99, and grMiddle spans
                        // all three design widths.
                        Middle.Width = new GridLength(99, GridUnitType.Star);
                        grMiddle.Width = (DMiddleColumnWidth + DLeftColumnWidth + DRightColumnWidth) * DWidthRatio;
                    }
                    LeftColumn.Width = new GridLength(0, GridUnitType.Star);
                    IsLeftPanelVisible = false;
                }
                else
                {
                    if (btnShowHideLeft.IsChecked == false)
                    {
                        // Right is hidden while left stays: middle takes 67+19=86.
                        Middle.Width = new GridLength(86, GridUnitType.Star);
                        grMiddle.Width = (DMiddleColumnWidth + DRightColumnWidth) * DWidthRatio;
                    }
                    else
                    {
                        Middle.Width = new GridLength(99, GridUnitType.Star);
                        grMiddle.Width = (DMiddleColumnWidth + DLeftColumnWidth + DRightColumnWidth) * DWidthRatio;
                    }
                    Right.Width = new GridLength(0, GridUnitType.Star);
                    IsRightPanelVisible = false;
                }
            }
            else
            {
                if (strLeftOrRight == "left")
                {
                    if (btnShowHideRight.IsChecked == false)
                    {
                        // Left is shown while right is already shown: the middle goes back to its
                        // base 67 and its own design width.
                        Middle.Width = new GridLength(67, GridUnitType.Star);
                        grMiddle.Width = DMiddleColumnWidth * DWidthRatio;
                    }
                    else
                    {
                        // Left is shown while right stays hidden, so the middle keeps right's
                        // share: 67+19=86.
                        Middle.Width = new GridLength(86, GridUnitType.Star);
                        grMiddle.Width = (DMiddleColumnWidth + DRightColumnWidth) * DWidthRatio;
                    }
                    LeftColumn.Width = new GridLength(13, GridUnitType.Star);
                    IsLeftPanelVisible = true;
                }
                else
                {
                    if (btnShowHideLeft.IsChecked == false)
                    {
                        Middle.Width = new GridLength(67, GridUnitType.Star);
                        grMiddle.Width = DMiddleColumnWidth * DWidthRatio;
                    }
                    else
                    {
                        // Right is shown while left stays hidden, so the middle keeps left's
                        // share: 67+13=80.
                        Middle.Width = new GridLength(80, GridUnitType.Star);
                        grMiddle.Width = (DMiddleColumnWidth + DLeftColumnWidth) * DWidthRatio;
                    }
                    Right.Width = new GridLength(19, GridUnitType.Star);
                    IsRightPanelVisible = true;
                }
            }
            // This runs on every path, after the column widths have changed, so the embedded apps
            // follow the new middle size.
            ResizeEmbeddedApps();
        }

        /// <summary>
        /// Toggles row selection on a single click and, under certain conditions, starts dragging a
        /// device out of the table. popupCloseLive is closed on every press.
        /// </summary>
        private void dgDeviceTable_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            popupCloseLive.IsOpen = false;
            if (e.ClickCount == 1)
            {
                // Walks up the visual tree from the element actually clicked (a cell, text or
                // border) until it reaches its DataGridRow. A click outside any row, such as on a
                // header or empty space, ends the handler here.
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                while ((dep != null) && !(dep is DataGridRow))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }
                if (dep == null) return;

                if (dep is DataGridRow)
                {
                    DataGridRow row = dep as DataGridRow;
                    // The selection is flipped by hand, and Handled is set so the grid's own click
                    // selection does not undo the toggle. Execution still continues below.
                    row.IsSelected = !row.IsSelected;
                    e.Handled = true;
                }
            }

            // This runs for single and multi-clicks alike. The row is found again by hit-testing
            // the pointer position relative to dgDeviceTable.
            var theRow = UIHelpers.TryFindFromPoint<DataGridRow>((UIElement)sender, e.GetPosition(dgDeviceTable));

            if (theRow != null)
            {
                // The row's Item is cast directly, so a non-Device item would throw
                // InvalidCastException.
                Device dev = (VMS.Device)theRow.Item;
                // When the current-live label contains "Custom", no drag is started.
                if (txtBlockCurrentLive.Text.Contains("Custom"))
                {
                }
                else
                {
                    // Dragging starts only in live type "0". It is blocked for any model name
                    // containing "fish" (case-insensitive), for devices with IsLivePerm "0", and
                    // while a device is scaled.
                    if (StrCurrentLiveType != "0") return;
                    if (dev.DeviceModelName.ToLower().Contains("fish")) return;
                    if (dev.IsLivePerm == "0") return;
                    if (ScaledDevice != null) return;
                    IsDraggingDevice = true;
                    DraggedItem = (Device)theRow.Item;
                    // While the map window is visible, it is prepared to accept the dragged device
                    // as well.
                    if (WindowMap != null && WindowMap.IsVisible) SetMapsDropping(DraggedItem);

                }
            }
        }

        /// <summary>
        /// Starts a possible drag of a live tile. It does nothing unless the live type is "0", no
        /// device is scaled, and layout 1 is not active. data is cast with as, so if it is not a
        /// Device, reading DeviceId throws NullReferenceException.
        /// </summary>
        private void HandleLMouseButtonDown(object sender, object data)
        {
            if (StrCurrentLiveType != "0") return;
            if (ScaledDevice != null) return;
            if (IActiveLayoutId == 1) return;

            // IsDraggingLive is reset first. If no live entry matches, it stays false, but
            // DraggedDeviceId is still overwritten.
            IsDraggingLive = false;
            DraggedDeviceId = (data as Device).DeviceId;
            for (int i = 0; i < Controller.ListLive.Count; i++)
            {
                if (Controller.ListLive[i].DeviceId == DraggedDeviceId)
                {
                    IsDraggingLive = true;
                    DraggedItem = Controller.ListLive[i];
                    // IsMDTimerTicked is cleared before TimerLiveDrag starts, so its tick can mark
                    // that the button has been held long enough. Only the first matching entry in
                    // ListLive is used.
                    IsMDTimerTicked = false;
                    TimerLiveDrag.Start();
                    return;
                }
            }
        }

        /// <summary>
        /// Ends a tile click. Live type "1" skips the whole handler. A scaled device, layout 1, or
        /// a busy recording worker returns early, and then ResetDragDrop is not reached.
        /// </summary>
        private void HandleLMouseButtonUp(object sender, object data)
        {
            if (StrCurrentLiveType != "1")
            {
                if (ScaledDevice != null) return;
                if (IActiveLayoutId == 1) return;
                if (WorkerStartRecord.IsBusy) return;

                if (StrCurrentLiveType == "0")
                {
                    // Only in live type "0" is the clicked tile highlighted: tiles whose device id
                    // matches the sender's tile get a 4-pixel border, and all others get none.
                    // sender must be a Live, otherwise the as-cast yields null and throws.
                    foreach (Live l in ListUCLive)
                    {
                        if (l.Dev.DeviceId == (sender as Live).Dev.DeviceId)
                        {
                            l.border.BorderThickness = new Thickness(4);
                        }
                        else
                        {
                            l.border.BorderThickness = new Thickness(0);
                        }
                    }
                }

                // The clicked device is then selected in both lists by DeviceId. The live list box
                // gets its first match, and the device table gets its first match and scrolls it
                // into view.
                Device dev = (Device)data;
                for (int i = 0; i < Controller.ListLive.Count; i++)
                {
                    if (Controller.ListLive[i].DeviceId == dev.DeviceId)
                    {
                        lbLive.SelectedItem = Controller.ListLive[i];
                        break;
                    }
                }
                for (int i = 0; i < Controller.ListDevice.Count; i++)
                {
                    if (Controller.ListDevice[i].DeviceId == dev.DeviceId)
                    {
                        dgDeviceTable.SelectedItem = Controller.ListDevice[i];
                        dgDeviceTable.ScrollIntoView(Controller.ListDevice[i]);
                        break;
                    }
                }

                // Clears the drag state once the release has been handled.
                ResetDragDrop();
            }
        }

        private void HandleRMouseButtonUp(object sender, object data)
        {
            // The data is cast directly to Device, so null passes through, while any other type
            // throws.
            RMouseButtonUpAction((Device)data);
        }

        /// <summary>
        /// Handles a right-button release on a tile. A null device keeps the previous
        /// ContextDevice. With no scaled device, it syncs and shows the full-screen dialog when
        /// live is full screen, then opens the tile context popup. With a scaled parent DVR, it
        /// opens the DVR live-mode popup instead.
        /// </summary>
        private void RMouseButtonUpAction(Device theDevice)
        {
            if (theDevice != null) ContextDevice = theDevice;

            if (ScaledDevice == null)
            {
                if (isLiveFullScreen)
                {
                    // The first checked layout button in this chain sets the full-screen dialog's
                    // layout image and its layout buttons. If none is checked, both are left as
                    // they were.
                    if (btnLayout1.IsChecked == true)
                    {
                        DialogFullScreen.layoutimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/layout-1.png"));
                        ToggleFullScreenLayoutButtons(1);
                    }
                    else if (btnLayout4.IsChecked == true)
                    {
                        DialogFullScreen.layoutimage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/CMS;component/Resources/layout-4.png"));
                        ToggleFullScreenLayoutButtons(4);
                    }
                    else if (btnLayout6.IsChecked == true)
                    {
                        DialogFullScreen.layoutimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/layout-6.png"));
                        ToggleFullScreenLayoutButtons(6);
                    }
                    else if (btnLayout9.IsChecked == true)
                    {
                        DialogFullScreen.layoutimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/layout-9.png"));
                        ToggleFullScreenLayoutButtons(9);
                    }
                    else if (btnLayout12.IsChecked == true)
                    {
                        DialogFullScreen.layoutimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/layout-12.png"));
                        ToggleFullScreenLayoutButtons(12);
                    }
                    else if (btnLayout16.IsChecked == true)
                    {
                        DialogFullScreen.layoutimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/layout-16.png"));
                        ToggleFullScreenLayoutButtons(16);
                    }
                    else if (btnLayout20.IsChecked == true)
                    {
                        DialogFullScreen.layoutimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/layout-20.png"));
                        ToggleFullScreenLayoutButtons(20);
                    }
                    else if (btnLayout24.IsChecked == true)
                    {
                        DialogFullScreen.layoutimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/layout-24.png"));
                        ToggleFullScreenLayoutButtons(24);
                    }
                    else if (btnLayout25.IsChecked == true)
                    {
                        DialogFullScreen.layoutimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/layout-25.png"));
                        ToggleFullScreenLayoutButtons(25);
                    }
                    else if (btnLayout32.IsChecked == true)
                    {
                        DialogFullScreen.layoutimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/layout-32.png"));
                        ToggleFullScreenLayoutButtons(32);
                    }
                    else if (btnLayout13.IsChecked == true)
                    {
                        DialogFullScreen.layoutimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/layout-13.png"));
                        ToggleFullScreenLayoutButtons(13);
                    }
                    else if (btnLayout8.IsChecked == true)
                    {
                        DialogFullScreen.layoutimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/layout-8.png"));
                        ToggleFullScreenLayoutButtons(8);
                    }
                    else if (btnLayout40.IsChecked == true)
                    {
                        DialogFullScreen.layoutimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/layout-40.png"));
                        ToggleFullScreenLayoutButtons(40);
                    }
                    else if (btnLayout60.IsChecked == true)
                    {
                        DialogFullScreen.layoutimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/layout-60.png"));
                        ToggleFullScreenLayoutButtons(60);
                    }
                    else if (btnLayout90.IsChecked == true)
                    {
                        DialogFullScreen.layoutimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/layout-90.png"));
                        ToggleFullScreenLayoutButtons(90);
                    }
                    else if (btnLayout160.IsChecked == true)
                    {
                        DialogFullScreen.layoutimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/layout-160.png"));
                        ToggleFullScreenLayoutButtons(160);
                    }
                    else if (btnLayout240.IsChecked == true)
                    {
                        DialogFullScreen.layoutimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/layout-240.png"));
                        ToggleFullScreenLayoutButtons(240);
                    }
                    else if (btnLayout36.IsChecked == true)
                    {
                        DialogFullScreen.layoutimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/layout-36.png"));
                        ToggleFullScreenLayoutButtons(36);
                    }
                    else if (btnLayout48.IsChecked == true)
                    {
                        DialogFullScreen.layoutimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/layout-48.png"));
                        ToggleFullScreenLayoutButtons(48);
                    }
                    else if (btnLayout64.IsChecked == true)
                    {
                        DialogFullScreen.layoutimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/layout-64.png"));
                        ToggleFullScreenLayoutButtons(64);
                    }

                    // The layout button is enabled only in live type "0", and the channel button
                    // is disabled only in live type "1". A disabled button is dimmed to half
                    // opacity.
                    if (StrCurrentLiveType == "0")
                    {
                        DialogFullScreen.btnLayout.IsEnabled = true;
                        DialogFullScreen.btnLayout.Opacity = 1.0;
                    }
                    else
                    {
                        DialogFullScreen.btnLayout.IsEnabled = false;
                        DialogFullScreen.btnLayout.Opacity = 0.5;
                    }

                    if (StrCurrentLiveType == "1")
                    {
                        DialogFullScreen.btnChannel.IsEnabled = false;
                        DialogFullScreen.btnChannel.Opacity = 0.5;
                    }
                    else
                    {
                        DialogFullScreen.btnChannel.IsEnabled = true;
                        DialogFullScreen.btnChannel.Opacity = 1.0;
                    }

                    DialogFullScreen.Show();
                    DialogFullScreen.Hide();
                    DialogFullScreen.Show();
                }

                // The context popup opens only for a device passed in this call, even though
                // ContextDevice may hold an earlier one. The DVR section is visible only for a
                // parent device with IsDVR "1".
                if (theDevice != null)
                {
                    if (ContextDevice.IsDVR == "1" && ContextDevice.IsParent)
                    {
                        panelContextDVR.Visibility = System.Windows.Visibility.Visible;
                        separatorContextDVR.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        panelContextDVR.Visibility = System.Windows.Visibility.Collapsed;
                        separatorContextDVR.Visibility = System.Windows.Visibility.Collapsed;
                    }

                    popupLiveContext.IsOpen = true;
                }
            }
            else
            {
                // In scaled mode, only a scaled parent with IsDVR "1" reacts. Live type "0" looks
                // up ContextDevice, live type "2" looks up LiveGroup.CurrentDev, and any other
                // type does nothing.
                if (theDevice != null)
                {
                    if (ScaledDevice.IsParent)
                    {
                        if (ScaledDevice.IsDVR == "1")
                        {

                            foreach (Device dev in Controller.ListLive)
                            {
                                if (StrCurrentLiveType == "0")
                                {
                                    if (dev.DeviceId == ContextDevice.DeviceId)
                                    {
                                        // The stored DVR live mode sets the two radio buttons as
                                        // opposites: true checks rdoAllInOne. The popup's Tag
                                        // holds the matched device, and the context popup is
                                        // closed so only one popup is open.
                                        bool tmpMode = Controller.GetDVRLiveMode(dev.DeviceId);
                                        rdoAllInOne.IsChecked = tmpMode;
                                        rdoNetworkIndependent.IsChecked = !tmpMode;
                                        popupDVRLive.Tag = dev;
                                        popupDVRLive.IsOpen = true;
                                        popupLiveContext.IsOpen = false;
                                        break;
                                    }
                                }
                                else if (StrCurrentLiveType == "2")
                                {
                                    if (dev.DeviceId == LiveGroup.CurrentDev.DeviceId)
                                    {
                                        bool tmpMode = Controller.GetDVRLiveMode(dev.DeviceId);
                                        rdoAllInOne.IsChecked = tmpMode;
                                        rdoNetworkIndependent.IsChecked = !tmpMode;
                                        popupDVRLive.Tag = dev;
                                        popupDVRLive.IsOpen = true;
                                        popupLiveContext.IsOpen = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when both windows lie on the same monitor. Each window's HWND is mapped to
        /// its Windows Forms Screen, and the two screens are compared by DeviceName.
        /// </summary>
        private bool IsWindowsInSameScreen(Window window1, Window window2)
        {
            var scrformwindow1 = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(window1).Handle);
            var scrformwindow2 = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(window2).Handle);
            if (scrformwindow1.DeviceName == scrformwindow2.DeviceName) return true;
            else return false;
        }
    }
}
