/*
 * Handles the device table and the scanned-device grid: select-all checkboxes placed into grid
 * header buttons, selection of grouped channel rows, right-click selection, and the device
 * context-menu actions. The actions are opening live view, adding channels, updating, setting PTZ,
 * switching DVR live mode, and renaming or editing a device. Long-running work goes through
 * BackgroundWorkers. The UI thread shows the busy overlay and taskbar progress before calling
 * RunWorkerAsync, and the matching RunWorkerCompleted handler hides them. Edit values pass to the
 * worker through the StrNew* fields, which btnOkRename_Click sets before WorkerEditDevice_DoWork
 * reads them.
 */
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Taskbar;

using Newtonsoft.Json;


using QuickPlay;

using VMS.CustomMessageBox.WPFControls;
using VMS.Helpers;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Sockets;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using DataFormat = System.Windows.DataFormat;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MessageBox = System.Windows.MessageBox;
using VisualTreeHelper = System.Windows.Media.VisualTreeHelper;

namespace VMS
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region MouseEvents
        /// <summary>
        /// Walks the visual tree under dependencyObject depth-first. At each Button it finds, it
        /// replaces the contents of the Button's first child Grid with either a select-all CheckBox
        /// or an empty Border. The CheckBox is wired to the device-table or the scan handler,
        /// depending on isDeviceTable. The children of a Button found this way are not searched
        /// further; every other child is recursed into.
        /// </summary>
        private void StyleSelectAllButton(DependencyObject dependencyObject, bool isDeviceTable, bool isNeedSelectAll)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(dependencyObject, i);
                if (child != null && child is Button)
                {

                    // Requires the Button's first visual child to be a Grid, because the cast
                    // throws InvalidCastException for any other element.
                    Grid childDevice = (Grid)VisualTreeHelper.GetChild(child, 0);
                    // Clearing first keeps repeated calls from stacking several checkboxes or
                    // borders in the same header.
                    childDevice.Children.Clear();
                    if (isNeedSelectAll)
                    {
                        CheckBox chk = new CheckBox()
                        {
                            VerticalAlignment = System.Windows.VerticalAlignment.Center,
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        };

                        // The device table uses a plain select-all, while the scan grid uses a
                        // filtered one (see OnScanCheckBoxClicked), so the handler and tooltip
                        // differ per grid.
                        if (isDeviceTable)
                        {
                            chk.Click += OnDeviceCheckBoxClicked;
                            chk.ToolTip = TooltipChkSelectAllDevice;
                        }
                        else
                        {
                            chk.Click += OnScanCheckBoxClicked;
                            chk.ToolTip = TooltipChkSelectAllScan;
                        }

                        childDevice.Children.Add(chk);
                    }
                    else
                    {

                        Border border = new Border()
                        {
                            VerticalAlignment = VerticalAlignment.Center,
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        };
                        childDevice.Children.Add(border);
                    }

                }
                else
                {
                    StyleSelectAllButton(child, isDeviceTable, isNeedSelectAll);
                }
            }
        }

        /// <summary>
        /// Mirrors the header checkbox state onto the whole device table: checked selects every
        /// row, and unchecked or indeterminate clears the selection.
        /// </summary>
        private void OnDeviceCheckBoxClicked(object sender, RoutedEventArgs e)
        {
            if (!(sender is CheckBox chkBox)) { return; }
            if (chkBox.IsChecked == true)
            {
                dgDeviceTable.SelectAll();
            }
            else
            {
                dgDeviceTable.UnselectAll();
            }
        }

        private void OnScanCheckBoxClicked(object sender, RoutedEventArgs e)
        {
            if (!(sender is CheckBox chkBox))
            {
                return;
            }

            if (chkBox.IsChecked == true)
            {
                // Clears the selection first so that only recording-capable device types end up
                // selected. For example, a list of IP Camera, Router and NVR selects two rows and
                // leaves the Router unselected.
                dgScannedDevice.UnselectAll();
                foreach (ScannedDevice item in Controller.ListScannedDevice)
                {
                    if (item.DeviceType == "IP Camera" || item.DeviceType == "DVR" || item.DeviceType == "NVR")
                    {
                        dgScannedDevice.SelectedItems.Add(item);
                    }
                }

                Collection<Expander> expanders;
                // Expands every group Expander in the scanned grid so the rows that were just
                // selected are visible.
                expanders = Helpers.VisualTreeHelper.GetVisualChildren<Expander>(dgScannedDevice);
                foreach (var exp in expanders)
                    exp.IsExpanded = true;
            }
            else
            {
                dgScannedDevice.UnselectAll();
            }
        }
        /// <summary>
        /// Toggles a scanned parent device together with its channel rows. The checkbox Tag must
        /// hold the parent's DeviceNo as text, because int.Parse throws on anything else.
        /// </summary>
        private void dgexpcb_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chkBox = (CheckBox)sender;

            string chkboxID = chkBox.Tag.ToString();

            foreach (var item in Controller.ListScannedDevice)
            {
                if (item.DeviceNo == int.Parse(chkboxID))
                {
                    if (chkBox.IsChecked == true)
                    {
                        dgScannedDevice.SelectedItems.Add(item);

                        // f counts the channels matched so far. A row is treated as the next
                        // channel when its DeviceNo equals the parent's DeviceNo + f, and matching
                        // stops once f passes DeviceChannels. Example: parent DeviceNo 10 with
                        // DeviceChannels 4 picks up rows 11, 12, 13 and 14. This is a single pass
                        // in list order, so a channel row placed before its predecessor in the
                        // list is not matched.
                        int f = 1;
                        foreach (ScannedDevice devicefind in Controller.ListScannedDevice)
                        {
                            if (devicefind.DeviceNo == item.DeviceNo + f)
                            {
                                if (!(f > item.DeviceChannels))
                                {
                                    dgScannedDevice.SelectedItems.Add(devicefind);
                                    f++;
                                }
                            }

                        }

                    }
                    else
                    {

                        // Deselection uses the same +f matching as the checked branch, so it
                        // removes exactly the rows that branch would have added.
                        dgScannedDevice.SelectedItems.Remove(item);

                        int f = 1;
                        foreach (ScannedDevice devicefind in Controller.ListScannedDevice)
                        {
                            if (devicefind.DeviceNo == item.DeviceNo + f)
                            {
                                if (!(f > item.DeviceChannels))
                                {
                                    dgScannedDevice.SelectedItems.Remove(devicefind);
                                    f++;
                                }
                            }

                        }
                    }


                }


            }
        }
        /// <summary>
        /// Clicking a row checkbox clears both drag flags, so the click is not taken as the start
        /// of a device or event drag.
        /// </summary>
        private void dgcb_Click(object sender, RoutedEventArgs e)
        {
            IsDraggingDevice = false;
            IsDraggingEvent = false;
        }
        /// <summary>
        /// Chooses the row selection before the context menu opens. If nothing is selected, the
        /// clicked row becomes the selection. If the clicked row is a parent or lies outside the
        /// current selection, the selection is replaced by that row. Otherwise an existing
        /// multi-selection is kept, so menu actions apply to all selected rows. A click that hits
        /// no row leaves the selection unchanged.
        /// </summary>
        private void dgDeviceTable_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var row = UIHelpers.TryFindFromPoint<DataGridRow>((UIElement)sender, e.GetPosition(dgDeviceTable));
            if (row != null)
            {
                var device = (Device)row.Item;
                if (dgDeviceTable.SelectedItems.Count == 0)
                {
                    dgDeviceTable.SelectedItem = device;
                }
                else
                {
                    if (device.IsParent || !dgDeviceTable.SelectedItems.Contains(device))
                    {
                        dgDeviceTable.SelectedItems.Clear();
                        dgDeviceTable.SelectedItem = device;
                    }
                }
            }
        }
        /// <summary>
        /// Closes the close-live popup first so it does not stay open over the live view that
        /// TryAddSingleToLive may start.
        /// </summary>
        private void dgDeviceTable_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            popupCloseLive.IsOpen = false;

            TryAddSingleToLive();
        }
        #endregion

        #region Context Menu
        private void contextDeviceLive_Click(object sender, RoutedEventArgs e)
        {
            popupCloseLive.IsOpen = false;
            TryAddSingleToLive();


        }
        /// <summary>
        /// Runs a chain of guards on the first selected device and stops at the first one that
        /// fails, showing its message. Only a device that passes every guard reaches
        /// AddSingleToLive. ResetDragDrop runs first, so any pending drag state is dropped even
        /// when a guard rejects the device.
        /// </summary>
        private void TryAddSingleToLive()
        {
            ResetDragDrop();
            var device = (Device)dgDeviceTable.SelectedItem;
            if (device == null)
                return;

            if (txtBlockCurrentLive.Text.Contains("[DPTZ]"))
            {
                WPFMessageBox.Show("Message", "Please close DPTZ.", WPFMessageBoxButtons.Ok);
                return;
            }

            if (device.IsLivePerm == "0")
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgNoLivePerm"].ToString(), WPFMessageBoxButtons.Ok);
                return;
            }

            if (device.DeviceStatus == "VLOSS")
            {
                WPFMessageBox.Show("Message", device.DeviceName + " VLOSS", WPFMessageBoxButtons.Ok);
                return;
            }

            // This model-name check is case-sensitive, unlike the fisheye check below, which
            // lowercases the name first.
            if (device.DeviceModelName.Contains("MAG"))
            {
                WPFMessageBox.Show("Message", device.DeviceModelName + " " + HtLang["MW:msgNotSupported"], WPFMessageBoxButtons.Ok);
                return;
            }

            if (WorkerPreset.IsBusy)
            {
               
                WPFMessageBox.Show("Message", HtLang["MW:msgWaitPreset"].ToString(), WPFMessageBoxButtons.Ok);
                // While the preset worker is busy, the table selection is restored to the current
                // PTZ device, so the highlighted row keeps matching the PTZ controls.
                dgDeviceTable.SelectedItem = CurrentPTZDevice;
                return;
            }

            if (device.DeviceModelName.ToLower().Contains("fish"))
            {
                System.Windows.MessageBox.Show(HtLang["MW:msgCannotLive"].ToString(), "Message", System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            AddSingleToLive(device);
        }
        /// <summary>
        /// Checks the add-channel permission and the overall device count before anything else. The
        /// selected parent is kept in AddChannelDevice, and its available channels are loaded into
        /// Controller.ListChannel for the dialog.
        /// </summary>
        private void contextAddChannel_Click(object sender, RoutedEventArgs e)
        {
            if (StrAllowAddDevice == "0")
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgNoAddChPerm"].ToString(), WPFMessageBoxButtons.Ok);
                return;
            }

            if (Controller.GetTotalDeviceCount() >= MAX_DEVICES) // max device here
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgMaxCh"].ToString(), WPFMessageBoxButtons.Ok);
                return;
            }

            AddChannelDevice = (Device)dgDeviceTable.SelectedItem;
            Controller.LoadAvailableChannels(AddChannelDevice);
            string dvrnvr = HtLang["MW:uiAddCh"].ToString() + " NVR:";
            // The dialog title says DVR only when IsDVR is "1" and defaults to NVR in every other
            // case.
            if (AddChannelDevice.IsDVR == "1") dvrnvr = HtLang["MW:uiAddCh"].ToString() + " DVR:";
            var getTotalDeviceCount = Controller.GetTotalDeviceCount();

            // DeviceTotalChannels must be a numeric string, because int.Parse throws otherwise.
            DialogAddChannels = new AddChannels(dvrnvr, AddChannelDevice.DeviceName, AddChannelDevice.DeviceIp, AddChannelDevice.DevicePort, int.Parse(AddChannelDevice.DeviceTotalChannels), getTotalDeviceCount, Controller.ListChannel)
            {
                DataContext = this,
                Owner = this,
            };

            // The Continue handler is attached before ShowDialog, because ShowDialog blocks until
            // the dialog closes.
            DialogAddChannels.btnContinue.Click += (s, args) =>
           {
               ListAddChannels.Clear();

               // Starts at index 1, so child 0 of the stack panel is skipped, and for the
               // remaining children the child index itself is recorded as the channel number.
               // Example: with children 0 to 4 and boxes 2 and 4 checked, ListAddChannels becomes
               // {2, 4}.
               for (int i = 1; i < DialogAddChannels.stackPanelCB.Children.Count; i++)
                   if ((DialogAddChannels.stackPanelCB.Children[i] as CheckBox).IsChecked == true)
                   {
                       ListAddChannels.Add(i);
                   }
               InitAddChannels(false);
           };

            DialogAddChannels.ShowDialog();
        }
        /// <summary>
        /// Requires exactly one selected, non-parent device. SelectedDevice is set before
        /// WorkerUpdate starts. The update and rename buttons are disabled and the busy overlay is
        /// shown while the worker runs.
        /// </summary>
        private void contextUpdateDevice_Click(object sender, RoutedEventArgs e)
        {
            if (dgDeviceTable.SelectedItems.Count != 1)
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgSelectOne"].ToString(), WPFMessageBoxButtons.Ok);
                return;
            }

            var selected = (Device)dgDeviceTable.SelectedItem;

            if (selected.IsParent)
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgSelectDeviceForUpdate"].ToString(), WPFMessageBoxButtons.Ok);
                return;
            }

            SelectedDevice = selected;
            acAdd.IsAdornerVisible = true;
            StrMainMessage = HtLang["MW:msgUpdateDevice"].ToString() + "...";
            StrSubMessage = "";
            ChangeMainMessageCommand.Execute(null);
            ChangeSubMessageCommand.Execute(null);
            ShowPanelCommand.Execute(null);
            Taskbar.SetProgressState(TaskbarProgressBarState.Indeterminate);
            btnUpdateDevice.IsEnabled = false;
            btnOkRename.IsEnabled = false;
            btnCancelRename.IsEnabled = false;
            WorkerUpdate.RunWorkerAsync();
        }
        /// <summary>
        /// More than one selected row is rejected. After SetAsPTZDevice, the device table is
        /// reloaded and the scanned-grid selection is cleared before the PTZ controls are enabled
        /// for the chosen device.
        /// </summary>
        private void contextSetPTZ_Click(object sender, RoutedEventArgs e)
        {
            if (dgDeviceTable.SelectedItems.Count > 1)
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgSelectOne"].ToString(), WPFMessageBoxButtons.Ok);
                return;
            }

            var selected = (Device)dgDeviceTable.SelectedItem;

            if (selected.IsParent)
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgSelectDeviceForUpdate"].ToString(), WPFMessageBoxButtons.Ok);
                return;
            }

            Controller.SetAsPTZDevice(selected);
            LoadDeviceTable("");
            dgScannedDevice.UnselectAll();
            EnableDisablePTZControls(true, selected, true);
        }
        /// <summary>
        /// Presets the two radio buttons from the stored live mode of the single selected device.
        /// The device is parked in the popup's Tag so that btnOKDVRLive_Click acts on the same
        /// device even if the table selection changes meanwhile.
        /// </summary>
        private void contextDVRLive_Click(object sender, RoutedEventArgs e)
        {
            if (dgDeviceTable.SelectedItems.Count != 1)
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgSelectOne"].ToString(), WPFMessageBoxButtons.Ok);
                return;
            }

            var selected = (Device)dgDeviceTable.SelectedItem;

            bool isallinone = Controller.GetDVRLiveMode(selected.DeviceId);
            rdoAllInOne.IsChecked = isallinone;
            rdoNetworkIndependent.IsChecked = !isallinone;
            popupDVRLive.Tag = selected;
            popupDVRLive.IsOpen = true;
        }
        /// <summary>
        /// Keeps the two toggle buttons mutually exclusive by hand. The clicked button is forced
        /// back to checked, so clicking the one already checked does not leave both unchecked.
        /// </summary>
        private void rdoDVRLive_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton currentButton = (ToggleButton)sender;

            currentButton.IsChecked = true;
            if (currentButton.Name == "rdoNetworkIndependent")
            {
                rdoAllInOne.IsChecked = false;
            }
            else
            {
                rdoNetworkIndependent.IsChecked = false;
            }

        }
        /// <summary>
        /// Works in two stages: a capacity check when leaving all-in-one mode, then an apply step
        /// that runs only when the chosen mode differs from the stored one.
        /// </summary>
        private void btnOKDVRLive_Click(object sender, RoutedEventArgs e)
        {
            bool IsAllInOne = rdoAllInOne.IsChecked == true;
            Device device = (Device)popupDVRLive.Tag;

            // Only switching from all-in-one ("1") to independent can add live channels. The
            // device contributes 1 channel if it is a single-channel non-parent, or
            // DeviceTotalChannels otherwise. The switch is refused when the existing live channels
            // plus that count exceed MAX_DEVICE_NAME. Example: a parent with 8 channels on top of
            // exist live channels is checked as exist + 8.
            if (device.IsAllInOne == "1" && rdoAllInOne.IsChecked == false)
            {
                int totalCh = 1;
                if (device.IsParent || !device.IsSingleChannel)
                    totalCh = Convert.ToInt32(device.DeviceTotalChannels);

                int exist = Controller.GetLiveExistChannels();
                if (exist + totalCh > MAX_DEVICE_NAME)
                {
                    popupDVRLive.IsOpen = false;
                    WPFMessageBox.Show("Split Failed", "The maximum number of channels supported by the CMS Lite is 32.    \n( If you need to use more channels, please upgrade to CMS Plus. )", WPFMessageBoxImage.Warning);
                    return;
                }
            }

            // True only when the selection differs from device.IsAllInOne. Picking the mode the
            // device already has skips persisting and reopening, and just closes the popup.
            if ((device.IsAllInOne == "0" && rdoAllInOne.IsChecked == true) || (device.IsAllInOne == "1" && rdoAllInOne.IsChecked == false))
            {
                if (IsAllInOne)
                    device.IsAllInOne = "1";
                else
                    device.IsAllInOne = "0";

                Controller.SetDVRLiveMode(device.DeviceId, IsAllInOne);

                // Reopens the device's video in whichever live view is active. For type "0",
                // layouts 48 and 64 notify the message services, and any other layout re-creates
                // decoders in the alive Live controls showing this device. Type "1" re-creates the
                // single live decoder, and type "2" hands the change to the group live view.
                if (StrCurrentLiveType == "0")
                {
                    if (IActiveLayoutId == 48 || IActiveLayoutId == 64)
                    {
                        for (int p = 1; p < 5; p++)
                        {
                            // Sends to message-service entries 1 to 4 a message of the form
                            // "ReOpenDVR=<DeviceId>,<IsAllInOne>", for example "ReOpenDVR=7,1"
                            // after switching device 7 to all-in-one.
                            DictMsgService[p].Callback.SendCallbackMessage($"ReOpenDVR={device.DeviceId},{device.IsAllInOne}");
                        }
                    }
                    else if (ListUCLive.Count > 0)
                    {
                        foreach (Live live in ListUCLive)
                        {
                            if (live != null && live.IsAlive)
                            {
                                if (live.Dev.DeviceId == device.DeviceId)
                                {
                                    live.InitVideoDecoder(IsAllInOne);
                                }
                            }
                        }
                    }
                }
                else if (StrCurrentLiveType == "1")
                {
                    if (LiveSingle != null && LiveSingle.IsAlive)
                    {
                        LiveSingle.InitVideoDecoder(IsAllInOne);
                    }
                }
                else if (StrCurrentLiveType == "2")
                {
                    if (LiveGroup != null)
                        LiveGroup.ReInitLiveForDVR(device.DeviceId, IsAllInOne);
                }
            }

            popupDVRLive.IsOpen = false;
        }
        private void btnCancelDVRLive_Click(object sender, RoutedEventArgs e)
        {
            popupDVRLive.IsOpen = false;
        }
        /// <summary>
        /// Fills the rename popup from the first selected device, removing the " ☁ " marker from
        /// the displayed name. The IP, port and login fields are editable only for DeviceChannel
        /// "0" rows, and channel rows show them read-only.
        /// </summary>
        private void contextRenameDevice_Click(object sender, RoutedEventArgs e)
        {
            if (dgDeviceTable.SelectedItems.Count > 1)
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgSelectOne"].ToString(), WPFMessageBoxButtons.Ok);
                return;
            }

            var device = (Device)dgDeviceTable.SelectedItem;
            txtRename.Text = device.DeviceName.Replace(" ☁ ", "");
            txtReIp.Text = device.DeviceIp;
            txtRePort.Text = device.DevicePort;
            txtReUser.Text = device.DeviceUsername;
            txtRePass.Password = device.DevicePassword;
            txtReModel.Text = device.DeviceModelName;
            if (txtReModel.Text == "")
                txtReModel.Text = "-";

            if (device.DeviceChannel == "0")
            {
                txtReIp.IsEnabled = true;
                txtRePort.IsEnabled = true;
                txtReUser.IsEnabled = true;
                txtRePass.IsEnabled = true;
            }
            else
            {
                txtReIp.IsEnabled = false;
                txtRePort.IsEnabled = false;
                txtReUser.IsEnabled = false;
                txtRePass.IsEnabled = false;
            }

            // Parent rows hide the update button, matching the parent check in
            // contextUpdateDevice_Click.
            if (device.IsParent) btnUpdateDevice.Visibility = Visibility.Hidden;
            else btnUpdateDevice.Visibility = Visibility.Visible;

            txtReLogin.Text = device.DeviceUsername;
            if (device.DeviceChannel == "0") btnUpdateLogin.Visibility = Visibility.Visible;
            else btnUpdateLogin.Visibility = Visibility.Hidden;

            // The multicast option is offered only for base rows (DeviceChannel "0") of an NVR, or
            // of a DVR flagged multicast-capable. btnOkRename_Click applies the protocol under the
            // same condition.
            if (device.DeviceChannel == "0" && (device.IsNVR == "1" || (device.IsDVR == "1" && device.IsMulticast == "1")))
            {
                txtBlockReInit.Visibility = Visibility.Visible;
                chkMulticast.Visibility = Visibility.Visible;
                chkMulticast.IsChecked = device.StreamProtocol == "MULTICAST";
                btnReinitialize.Visibility = chkMulticast.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                txtBlockReInit.Visibility = Visibility.Collapsed;
                chkMulticast.Visibility = Visibility.Collapsed;
                btnReinitialize.Visibility = Visibility.Collapsed;
            }

            popupRenameDevice.IsOpen = true;
        }

        #endregion
        #region Rename
        /// <summary>
        /// Pressing Enter in the name box raises a Click event on the OK button, so keyboard
        /// submission runs the same validation path.
        /// </summary>
        private void txtRename_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                btnOkRename.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
        }
        /// <summary>
        /// Validates in order: name uniqueness, allowed characters, name length, IP or domain,
        /// port, then the NVR port range. Each failure shows a message and focuses the offending
        /// field, and nothing has been saved by that point.
        /// </summary>
        private void btnOkRename_Click(object sender, RoutedEventArgs e)
        {
            var selected = (Device)dgDeviceTable.SelectedItem;

            if (dgDeviceTable.SelectedItems.Count > 1)
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgSelectOne"].ToString(), WPFMessageBoxButtons.Ok);
                return;
            }

            // The uniqueness check checks both the stored names and ListCurrentlyAddedName. A name
            // equal to the device's current name passes, so saving without renaming is allowed.
            if ((!Controller.IsDeviceNameUnique(txtRename.Text) || ListCurrentlyAddedName.Contains(txtRename.Text)) && txtRename.Text != selected.DeviceName)
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgNameExist"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Error);
                popupRenameDevice.IsOpen = true;
                txtRename.Focus();
                return;
            }

            if (!Controller.ValidateTextInput(txtRename.Text))
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgInvalidName"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Error);
                popupRenameDevice.IsOpen = true;
                txtRename.Focus();
                return;
            }           

            if (txtRename.Text.Length > MAX_DEVICE_NAME)
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgNameTooLong"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Error);
                popupRenameDevice.IsOpen = true;
                txtRename.Focus();
                return;
            }

            if (txtReIp.Text == "" || (!Controller.IsValidIpAddress(txtReIp.Text) && !Controller.IsValidDomainName(txtReIp.Text)))
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgInvalidIp"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Error);
                txtReIp.Focus();
                return;
            }

            if (!Controller.IsValidPort(txtRePort.Text))
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgInvalidPort"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Error);
                txtRePort.Focus();
                return;
            }

            // Stored in fields because WorkerEditDevice_DoWork reads them on the worker thread
            // rather than from the textboxes.
            StrNewIp = txtReIp.Text;
            StrNewPort = txtRePort.Text;
            StrNewUsername = txtReUser.Text;
            StrNewPassword = txtRePass.Password;

            int newport = int.Parse(StrNewPort);
            int curport = int.Parse(selected.DevicePort);
            int totalch = int.Parse(selected.DeviceTotalChannels);

            // For an NVR whose port changes, the new port is rejected anywhere from curport -
            // totalch to curport + totalch. Example: curport 8000 with 16 channels rejects 7984 to
            // 8016, while 7983 and 8017 are accepted.
            if (selected.IsNVR == "1" && newport != curport
                && newport + totalch >= curport && !(newport > curport + totalch))
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgPortInUse"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Error);
                txtRePort.Focus();
                return;
            }

            // The rename is saved before the IP and port edit runs, so the new name stays even if
            // that edit later fails.
            Controller.RenameDevice(selected.DeviceId, txtRename.Text);

            Live live = GetLiveByDeviceId(selected.DeviceId);
            if (live != null)
                live.RenameDevice(txtRename.Text);

            if (selected.DeviceChannel == "0" && (selected.IsNVR == "1" || (selected.IsDVR == "1" && selected.IsMulticast == "1")))
            {
                // An unchecked multicast box maps to "TCP", and the controller is called only when
                // the protocol actually changes.
                string streamprotocol = chkMulticast.IsChecked == true ? "MULTICAST" : "TCP";
                if (streamprotocol != selected.StreamProtocol)
                {
                    selected.StreamProtocol = streamprotocol;

                    Controller.SetStreamingProtocol(selected);
                }
            }

            // Refreshes every list that shows device names so the rename appears everywhere at
            // once.
            dgDeviceTable.Items.Refresh();
            dgDevicePerms.Items.Refresh();
            lbLive.Items.Refresh();
            lbGroupMember.Items.Refresh();
            popupRenameDevice.IsOpen = false;

            // At this point selected still holds the old IP and port, so the worker runs only when
            // either one was changed in the popup.
            if (txtReIp.Text != selected.DeviceIp || txtRePort.Text != selected.DevicePort)
            {
                acAdd.IsAdornerVisible = true;
                StrMainMessage = HtLang["MW:btnSetting"].ToString() + "...";
                StrSubMessage = "";
                ChangeMainMessageCommand.Execute(null);
                ChangeSubMessageCommand.Execute(null);
                ShowPanelCommand.Execute(null);
                Taskbar.SetProgressState(TaskbarProgressBarState.Indeterminate);

                WorkerEditDevice.RunWorkerAsync(selected);
            }
        }
        /// <summary>
        /// Runs on the worker thread. The controller's return code is passed through e.Result to
        /// the completed handler.
        /// </summary>
        private void WorkerEditDevice_DoWork(object sender, DoWorkEventArgs e)
        {
            Device dev = (Device)e.Argument;
            e.Result = Controller.EditDevice(dev, StrNewIp, StrNewPort, StrNewUsername, StrNewPassword);
        }
        private void WorkerEditDevice_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only a result of 1 counts as success and reloads the table. A null result converts
            // to 0 and takes the error path.
            if (Convert.ToInt32(e.Result) == 1)
                LoadDeviceTable("");
            else
                WPFMessageBox.Show("Message", "Failed to edit IP/Port.", WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Error);
            // The overlay and taskbar progress are cleared on both the success and the failure
            // path.
            acAdd.IsAdornerVisible = false;
            HidePanelCommand.Execute(null);
            Taskbar.SetProgressState(TaskbarProgressBarState.NoProgress);
        }
        #endregion
        #region Reinitialize Multicast
        /// <summary>
        /// The reinitialize button is shown only while the multicast box is checked.
        /// </summary>
        private void chkMulticast_Click(object sender, RoutedEventArgs e)
        {
            btnReinitialize.Visibility = chkMulticast.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Closes the rename popup and shows the busy overlay before handing the first selected
        /// device to WorkerInit.
        /// </summary>
        private void btnReinitialize_Click(object sender, RoutedEventArgs e)
        {
            popupRenameDevice.IsOpen = false;

            acAdd.IsAdornerVisible = true;
            StrMainMessage = "Reinitializing...";
            StrSubMessage = "";
            ChangeMainMessageCommand.Execute(null);
            ChangeSubMessageCommand.Execute(null);
            ShowPanelCommand.Execute(null);
            Taskbar.SetProgressState(TaskbarProgressBarState.Indeterminate);

            var selected = (Device)dgDeviceTable.SelectedItem;
            WorkerInit.RunWorkerAsync(selected);
        }
        private void WorkerInit_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. The `as` cast yields null when the argument is not a
            // Device.
            Controller.Reinitialize(e.Argument as Device);
        }
        /// <summary>
        /// Clears the overlay and taskbar progress once the worker ends, whatever its outcome.
        /// </summary>
        private void WorkerInit_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            acAdd.IsAdornerVisible = false;
            HidePanelCommand.Execute(null);
            Taskbar.SetProgressState(TaskbarProgressBarState.NoProgress);
        }
        #endregion
    }
}
