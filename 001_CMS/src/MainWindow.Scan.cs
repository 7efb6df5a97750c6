/*
 * Removes devices from the live view, runs background workers for recording backup, configuration
 * backup and network scanning, and handles timer ticks that poll database status, process
 * existence and device reachability. The scan flow runs in a set order. InitScanDevice locks the
 * scan controls and starts WorkerScanner. WorkerScanner_DoWork fills Controller.ListScannedDevice
 * off the UI thread. WorkerScanner_RunWorkerCompleted then binds a grouped, sorted view to
 * dgScannedDevice and unlocks the controls. When a scanned row's address is edited, the change
 * goes through Controller.EditScannedDevice and TimerEditIP polls the new address until it answers
 * or gives up. The grid selection handlers keep a channel and its parent recorder selected
 * together, and switch the add-device form between filling from the selected row and blank manual
 * entry.
 */
#undef STRESS

#define DEBUG

using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Forms;
using System.ComponentModel;
using System.Windows.Media.Animation;
using System.Timers;
using System.Management;

using Microsoft.WindowsAPICodePack.Taskbar;
using Xceed.Wpf.Toolkit;

using System.Runtime.InteropServices;
using System.Security;

using VMS.CustomMessageBox.WPFControls;

namespace VMS
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Takes one of three paths, chosen by StrCurrentLiveType: "0" or "-1" for a layout, "1" to
        /// rebuild the layout for the current page, and "2" for a live group. A page of 0 means
        /// every display service; any other page picks the service with that key.
        /// </summary>
        private void RemoveFromLive(Device selectedDevice, int page = 0)
        {
            ResetAudio();
            // If the device being removed is the scaled one, its resolution is reset through
            // SetMedResByDeviceId before it leaves the view.
            if (ScaledDevice != null && ScaledDevice.DeviceId == selectedDevice.DeviceId)
            {
                SetMedResByDeviceId(selectedDevice.DeviceId);
            }

            if (StrCurrentLiveType == "0" || StrCurrentLiveType == "-1") //if in layout
            {
                string deviceid = selectedDevice.DeviceId;
                // Controller.DeleteFromLive updates Controller.ListLive. Both the main list and
                // the full-screen list are then rebound and refreshed, so they show the shortened
                // collection.
                Controller.DeleteFromLive(IActiveLayoutId, ICurrentLayoutPage, selectedDevice, StrCurrentUserId);

                lbLive.ItemsSource = Controller.ListLive;
                lbLive.Items.Refresh();
                DialogFullScreen.lbLiveChannel.ItemsSource = Controller.ListLive;
                DialogFullScreen.lbLiveChannel.Items.Refresh();

                // For layout ids 48 and 64, channels are closed by sending a text message through
                // DictMsgService. With page 0 the message goes to keys 1 through 4, so all four
                // keys must exist or the dictionary indexer throws.
                if (IActiveLayoutId == 48 || IActiveLayoutId == 64)
                {
                    if (page == 0)
                    {
                        for (int i = 1; i < 5; i++)
                        {
                            DictMsgService[i].Callback.SendCallbackMessage(string.Format("CloseChannelByDeviceId={0}", selectedDevice.DeviceId));
                        }
                    }
                    else DictMsgService[page].Callback.SendCallbackMessage(string.Format("CloseChannelByDeviceId={0}", selectedDevice.DeviceId));

                    // After the last device is gone, the remove-all button is hidden.
                    if (Controller.ListLive.Count == 0)
                        btnRemoveAllFromLive.Visibility = Visibility.Hidden;
                }
                else
                {
                    // For the other layouts, the grid channel is closed while devices remain. When
                    // exactly one device is left, it becomes CurrentLiveDevice and the PTZ
                    // controls are enabled for it.
                    if (Controller.ListLive.Count > 0)
                    {
                        CloseChannelByDeviceId(deviceid);

                        if (Controller.ListLive.Count == 1)
                        {
                            CurrentLiveDevice = Controller.ListLive[0];
                            EnableDisablePTZControls(true, Controller.ListLive[0], true);
                        }
                    }
                    else //if list live is empty
                    {
                        // If the list is empty and the view is past page 1, the view returns to
                        // page 1, the layout is reloaded and the live view is reinitialised.
                        if (ICurrentLayoutPage > 1)
                        {
                            ICurrentLayoutPage = 1;
                            IActiveLayoutId = LoadLiveList(0, 1, true);

                            // IActiveLayoutCh equals the layout id, except for ids 40, 60, 90, 160
                            // and 240, which are divided by 10. For example, 90 gives 9 and 160
                            // gives 16, while 48 stays 48.
                            IActiveLayoutCh = IActiveLayoutId;
                            if (IActiveLayoutId == 40 || IActiveLayoutId == 60 || IActiveLayoutId == 90 || IActiveLayoutId == 160 || IActiveLayoutId == 240)
                                IActiveLayoutCh = IActiveLayoutId / 10;

                            InitLive("0", "0", false);
                            EnableLayoutButttons(true);
                        }
                        else if (IActiveLayoutId == 1)
                        {
                            // For an empty single-channel layout, a click on btnLayout1 is raised
                            // so that its handler rebuilds the view.
                            btnLayout1.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
                        }
                        else
                        {
                            // Any other empty layout has its channel closed and its grid cleared,
                            // and the layout buttons are enabled again.
                            CloseChannelByDeviceId(deviceid);

                            ClearLiveGrid(IActiveLayoutId);
                            EnableLayoutButttons(true);
                        }
                    }
                }

                // ListTextBlock is rebuilt with one block per entry in Controller.ListLiveId. The
                // text is chosen in a fixed order of precedence: an HTMap entry with prefix "m",
                // then an HTLive entry with prefix "l", then "-1" for the IEventMonitor slot, and
                // otherwise the device id. Layouts 48 and 64 always use the device id.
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
                    else ListTextBlock[i].Text = Controller.ListLiveId[i];

                    // The foreground matches the background, so the stored text does not show.
                    ListTextBlock[i].Background = Brushes.Black;
                    ListTextBlock[i].Foreground = Brushes.Black;
                }
                
                // The drop zones, overlays and layout members are refreshed only after the text
                // blocks exist, so they use the updated slot list.
                OpenDropZone(IActiveLayoutId);
                OpenCloseOverlays(IActiveLayoutId);
                LoadLayoutMembers(1);
            }
            else if (StrCurrentLiveType == "1")
            {
                // Live type "1" reloads the layout for the current page and then sets the type to
                // "0", so the next removal takes the layout path.
                IActiveLayoutId = LoadLiveList(0, ICurrentLayoutPage, true);

                IActiveLayoutCh = IActiveLayoutId;
                if (IActiveLayoutId == 40 || IActiveLayoutId == 60 || IActiveLayoutId == 90 || IActiveLayoutId == 160 || IActiveLayoutId == 240)
                    IActiveLayoutCh = IActiveLayoutId / 10;

                SetSelectedLayout(IActiveLayoutId);
                StrCurrentLiveType = "0";
                ClearLiveGrid(IActiveLayoutId);

                // InitLive runs only when devices remain in the live list.
                if (Controller.ListLive.Count > 0)
                    InitLive("0", "0", false);
            }
            else if (StrCurrentLiveType == "2")
            {
                // The deviceid copy is kept so that LiveGroup.CloseChannelByDeviceId can still use
                // it after the device has been removed from the lists.
                string deviceid = selectedDevice.DeviceId;
                Controller.DeleteGroupMember(CurrentLiveGroup, selectedDevice);

                // The member list is reloaded only when it is visible and shows the same group as
                // the live group. Each reloaded member gets its delete tooltip again from HtLang.
                if (lbGroupMember.Visibility == Visibility.Visible)
                {
                    Group selectedGroup = (Group)lbGroup.SelectedItem;
                    if (CurrentLiveGroup.GroupId == selectedGroup.GroupId)
                    {
                        Controller.LoadGroupMembers(selectedGroup, StrCurrentUserId);
                        foreach (Device d in Controller.ListGroupMember)
                        {
                            d.TooltipBtnDeleteMember = HtLang["MW:btnDeleteMember"].ToString();
                        }
                        lbGroupMember.ItemsSource = Controller.ListGroupMember;
                        lbGroupMember.Items.Refresh();
                    }
                }
                // In group mode the device is also removed from ListLive directly and marked as no
                // longer live, and both live lists are rebound.
                Controller.ListLive.Remove(selectedDevice);
                Controller.UpdateLiveStatus(selectedDevice.DeviceId, false);
                lbLive.ItemsSource = Controller.ListLive;
                lbLive.Items.Refresh();
                DialogFullScreen.lbLiveChannel.ItemsSource = Controller.ListLive;
                DialogFullScreen.lbLiveChannel.Items.Refresh();

                // The checks for remaining members use ListGroupMember, not ListLive. A single
                // remaining member becomes the current device and has PTZ enabled.
                if (Controller.ListGroupMember.Count > 0)
                {
                    LiveGroup.CloseChannelByDeviceId(deviceid);

                    if (Controller.ListGroupMember.Count == 1)
                    {
                        CurrentLiveDevice = Controller.ListGroupMember[0];
                        EnableDisablePTZControls(true, Controller.ListGroupMember[0], true);
                    }
                }
                else
                {
                    // When the group is empty, the view falls back to layout page 1, using the
                    // same id-to-channel rule as above.
                    IActiveLayoutId = LoadLiveList(0, 1, true);
                    IActiveLayoutCh = IActiveLayoutId;
                    if (IActiveLayoutId == 40 || IActiveLayoutId == 60 || IActiveLayoutId == 90 || IActiveLayoutId == 160 || IActiveLayoutId == 240)
                        IActiveLayoutCh = IActiveLayoutId / 10;

                    SetSelectedLayout(IActiveLayoutId);
                    ClearLiveGrid(IActiveLayoutId);

                    if (Controller.ListLive.Count > 0)
                        InitLive("0", "0", false);
                }
            }
        }

        /// <summary>
        /// The IsPlus build opens the activation dialog. Otherwise WorkerOnline starts only when it
        /// is idle, since RunWorkerAsync on a busy BackgroundWorker throws
        /// InvalidOperationException.
        /// </summary>
        private void btnActivateVMS_Click(object sender, RoutedEventArgs e)
        {
            if (IsPlus)
                ShowActivationDialog(true, false);
            else
            {
                if (!WorkerOnline.IsBusy)
                {
                    ContentBtnActivate = "Connecting...";
                    WorkerOnline.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Hides the tutorial mask and stores tutorial status 0 for the current user.
        /// </summary>
        private void btnSkipTutor_Click(object sender, RoutedEventArgs e)
        {
            panelTutorMask.Visibility = Visibility.Hidden;
            Controller.UpdateTutorStatus(0, StrCurrentUserId);
        }

        /// <summary>
        /// Runs on the worker thread and makes one backup request per selected device. For example,
        /// device id 5 named Door sends
        /// "Backup.cgi?Key=5,begin=&lt;StrBeginTime&gt;,end=&lt;StrEndTime&gt;" and saves to
        /// StrBackupPath + "_Door". Each response is appended to StrBackupResponse, which this
        /// method does not reset.
        /// </summary>
        private void WorkerBackup_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            foreach (Device d in ListSelectedDevices)
            {
                StrBackupResponse += Controller.BackupRecordCGI(Controller.StrRemoteRecordIp,
                    Controller.StrRemoteRecordPort,
                    "Backup.cgi?" +
                    "Key=" + d.DeviceId +
                    ",begin=" + StrBeginTime +
                    ",end=" + StrEndTime,
                    StrBackupPath + "_" + d.DeviceName);
            }
        }

        /// <summary>
        /// The concatenated responses are classified. Only "false" means nothing was saved. Both
        /// "false" and "true" means some devices were saved. Anything else, including an empty
        /// string or only "true", is reported as fully saved.
        /// </summary>
        private void WorkerBackup_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (StrBackupResponse.Contains("false") && !StrBackupResponse.Contains("true"))
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgRecNotAvailable"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Stop);
            }
            else if (StrBackupResponse.Contains("false") && StrBackupResponse.Contains("true"))
            {
                WPFMessageBox.Show("Message",
                    HtLang["MW:msgRecSaved"].ToString() + ": '" + StrBackupPath + "_...'. " + Environment.NewLine + HtLang["MW:msgRecNotSaved"].ToString(),
                    WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Error);
            }
            else
            {
                WPFMessageBox.Show("Message",
                    HtLang["MW:msgRecSaved"].ToString() + ": '" + StrBackupPath + "_...'.",
                    WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
            }
            HidePanelCommand.Execute(null);
            btnBackup.IsEnabled = true;
            Taskbar.SetProgressState(TaskbarProgressBarState.NoProgress);
        }

        private void WorkerBackupConfig_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // e.Argument must be a string array with at least five elements. Elements 0 to 3 are
            // passed in order ahead of the fixed path, action and file name, and element 4 is
            // passed last.
            string[] args = (string[])e.Argument;
            StrBackupConfigResponse = Controller.BackupConfigCGI(args[0],
                args[1],
                args[2],
                args[3],
                "cgi-bin/supervisor/System.cgi",
                "download",
                "filename=System.bin",
                args[4]);
        }

        private void WorkerBackupConfig_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Only the exact text "true" counts as success. Any other response is shown after the
            // failure message. The adorner, messages and panel are cleared in both cases.
            if (StrBackupConfigResponse == "true")
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgSystemConfigBackupSuccess"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Error);
            }
            else
            {
                System.Windows.MessageBox.Show(HtLang["MW:msgSystemConfigBackupFail"].ToString() + Environment.NewLine + StrBackupConfigResponse, "Message", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            acAdd.IsAdornerVisible = false;
            StrMainMessage = "";
            StrSubMessage = "";
            ChangeMainMessageCommand.Execute(null);
            ChangeSubMessageCommand.Execute(null);
            HidePanelCommand.Execute(null);
            Taskbar.SetProgressState(TaskbarProgressBarState.NoProgress);
        }

        /// <summary>
        /// Each tick runs this window's database queries first and then the controller's own
        /// keep-alive.
        /// </summary>
        private void TimerKeepDBAlive_Tick(object sender, System.EventArgs e)
        {
            MainKeepAlive();
            Controller.KeepAlive();
        }

        /// <summary>
        /// Each call runs one SELECT on selections and one UPDATE on cms_logo. The UPDATE has no
        /// WHERE clause, so it writes the same colour value to every row.
        /// </summary>
        public void MainKeepAlive()
        {
            string query = "SELECT deviceid FROM selections";
            DataAccess.GetInfoData(query);

            query = "UPDATE cms_logo SET color = '-14540254'";
            DataAccess.UpdateInfoData(query);

            System.Diagnostics.Debug.WriteLine("SCHEDULED DATABASE CHECK COMPLETED AT " + DateTime.Now);
        }

        /// <summary>
        /// Called when this MainWindow's OnlineTimer has elapsed for the first time.
        /// </summary>
        private void OnlineTimer_FirstElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Sends the online status once, then switches the timer to its repeating schedule.
            Controller.SendOnlineStatus(IsPlus);

            OnlineTimer.Stop();
            // 8.64e+7 / 3.0 is 28,800,000 milliseconds. From here on, OnlineTimer_Elapsed sends
            // the status at that interval.
            OnlineTimer.Interval = 8.64e+7 / 3.0; // Set the interval to 8 hours.
            OnlineTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnlineTimer_Elapsed); // When timer second elapsed
            OnlineTimer.Start();
        }

        /// <summary>
        /// Called when this MainWindow's OnlineTimer has elapsed after the first time.
        /// </summary>
        private void OnlineTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Sends the same status as the first tick. Only the timing differs.
            Controller.SendOnlineStatus(IsPlus);
        }

        /// <summary>
        /// A one-shot delay timer: its first tick stops it and does nothing else.
        /// </summary>
        private void TimerLiveOpen_Tick(object sender, System.EventArgs e)
        {
            TimerLiveOpen.Stop();
        }

        /// <summary>
        /// IHDTimerCount is not reset here. Once the count reaches 1, the WinForms host is shown,
        /// the busy adorner is hidden and the timer stops.
        /// </summary>
        private void TimerHighRes_Tick(object sender, System.EventArgs e)
        {
            IHDTimerCount++;
            if (IHDTimerCount >= 1)
            {
                WinFormHost.Visibility = Visibility.Visible;
                acVMS.IsAdornerVisible = false;
                TimerHighRes.Stop();
            }
        }

        /// <summary>
        /// On its first tick, this one-shot reveals the WinForms host, hides the busy adorner and
        /// stops.
        /// </summary>
        private void TimerLiveDrop_Tick(object sender, System.EventArgs e)
        {
            WinFormHost.Visibility = Visibility.Visible;
            acVMS.IsAdornerVisible = false;
            TimerLiveDrop.Stop();
        }

        /// <summary>
        /// IsMDTimerTicked records that the drag delay has passed. The timer stops after setting
        /// it.
        /// </summary>
        private void TimerLiveDrag_Tick(object sender, System.EventArgs e)
        {
            IsMDTimerTicked = true;
            TimerLiveDrag.Stop();
        }

        /// <summary>
        /// Polls until playback has started or its process is gone. It reads playbackstatus from
        /// the first row of selections, and any value other than "0" ends the wait. The lookup
        /// throws if selections has no rows. GetProcessesByName takes the process name without an
        /// extension.
        /// </summary>
        private void TimerPlayback_Tick(object sender, System.EventArgs e)
        {
            string stat = "0";
            string query = string.Format("SELECT * FROM selections");
            DataRow dr = DataAccess.GetInfoData(query).Tables[0].Rows[0];

            stat = dr["playbackstatus"].ToString();

            System.Diagnostics.Process[] process = System.Diagnostics.Process.GetProcessesByName(StrCurrentPB);

            if (stat != "0" || process.Length == 0)
            {
                acVMS.IsAdornerVisible = false;

                popupInitPB.IsOpen = false;

                TimerPlayback.Stop();
            }
        }

        /// <summary>
        /// While IsRestartRecord is false, each tick only hides the adorner and the timer keeps
        /// running. Once the flag is true, recording restarts, the splash closes, the main window
        /// is shown and activated, and the timer stops.
        /// </summary>
        private void TimerRestartRecord_Tick(object sender, System.EventArgs e)
        {
            if (IsRestartRecord)
            {
                RestartRecord();

                popupInitPB.IsOpen = false;
                // The argument is true only when DictMultiDisplay is null.
                ShowMainWindowCloseSplash(DictMultiDisplay == null);
                Activate();
                TimerRestartRecord.Stop();
            }
            else
                acVMS.IsAdornerVisible = false;
        }

        /// <summary>
        /// Acts only on a change of recsettingstat from "1" to "0". For ticks reading "1", "1",
        /// "0", "0", only the third tick cancels WorkerStatus and reloads the remote record IP and
        /// port, because StrRecSettingStat stores the previous value every tick.
        /// </summary>
        private void TimerRecordSetting_Tick(object sender, System.EventArgs e)
        {
            string query = string.Format("SELECT recsettingstat FROM selections");
            string stat = DataAccess.GetInfoData(query).Tables[0].Rows[0]["recsettingstat"].ToString();

            if (StrRecSettingStat == "1" && stat == "0")
            {
                WorkerStatus.CancelAsync();
                Controller.GetRemoteRecordIpPort();
            }
            StrRecSettingStat = stat;
        }

        /// <summary>
        /// Starts WorkerStatus only when it is idle and IWaitRecordStatus is below 10, so
        /// overlapping runs cannot start.
        /// </summary>
        private void TimerRecordStatus_Tick(object sender, System.EventArgs e)
        {
            if (!WorkerStatus.IsBusy && IWaitRecordStatus < 10)
                WorkerStatus.RunWorkerAsync();
        }

        /// <summary>
        /// Each tick asks the edited device's new address for its capability page. A first response
        /// line of "false" means it has not answered yet. The wait ends on any other first line, or
        /// once IWaitNewAddress passes 20, which is at most 21 ticks. The counter is then reset to
        /// 0.
        /// </summary>
        private void TimerEditIP_Tick(object sender, System.EventArgs e)
        {
            IWaitNewAddress++;

            string[] result = Controller.GetResultFromConfigCGIET(StrNewIp,
                StrNewPort,
                "admin",
                "admin",
                "/cgi-bin/nobody/Capability.cgi",
                "get",
                "").Split('\n');

            if (result[0] != "false" || IWaitNewAddress > 20)
            {
                acAdd.IsAdornerVisible = false;
                StrMainMessage = "";
                StrSubMessage = "";
                ChangeMainMessageCommand.Execute(null);
                ChangeSubMessageCommand.Execute(null);
                HidePanelCommand.Execute(null);
                IWaitNewAddress = 0;
                TimerEditIP.Stop();
            }
        }

        /// <summary>
        /// When groups exist, the popup opens in existing-group mode with the first group selected
        /// and the name box disabled. With no groups, new-group mode is forced and the group type
        /// and layout buttons are enabled. The existing-group path leaves those buttons as they
        /// were.
        /// </summary>
        private void InitAddDevicesToGroupPopup()
        {
            dgDeviceTable.UnselectAll();

            if (Controller.ListGroup.Count > 0) //existing group
            {
                rdoCurrentGroup.IsChecked = true;
                rdoCurrentGroup.IsEnabled = true;

                cbSelectGroup.ItemsSource = Controller.ListGroup;
                cbSelectGroup.Items.Refresh();
                cbSelectGroup.SelectedIndex = 0;
                cbSelectGroup.IsEnabled = true;

                txtGroupName.IsEnabled = false;
            }
            else //new group
            {
                rdoCurrentGroup.IsChecked = false;
                rdoCurrentGroup.IsEnabled = false;

                cbSelectGroup.IsEnabled = false;

                rdoNewGroup.IsChecked = true;
                txtGroupName.IsEnabled = true;
                rdoVideoGroup.IsEnabled = true;
                rdoAudioGroup.IsEnabled = true;
                btnGroupLayout1.IsEnabled = true;
                btnGroupLayout4.IsEnabled = true;
                btnGroupLayout9.IsEnabled = true;
                btnGroupLayout16.IsEnabled = true;
                btnGroupLayout6.IsEnabled = true;
                btnGroupLayout12.IsEnabled = true;
                btnGroupLayout20.IsEnabled = true;
                btnGroupLayout24.IsEnabled = true;
                btnGroupLayout25.IsEnabled = true;
                btnGroupLayout32.IsEnabled = true;
                btnGroupLayout13.IsEnabled = true;
                btnGroupLayout8.IsEnabled = true;
            }

            popupSelectGroup.IsOpen = true;
        }

        private void InitScanDevice()
        {
            // The scan controls stay disabled until WorkerScanner_RunWorkerCompleted turns them
            // back on. With btnRescan disabled, no second RunWorkerAsync can start while the scan
            // runs.
            acScan.IsAdornerVisible = true;
            btnRescan.IsEnabled = false;
            txtDevicePrefix.IsEnabled = false;
            btnAddScanned.IsEnabled = false;
            dgScannedDevice.IsEnabled = false;

            StrMainMessage = HtLang["MW:msgScan"].ToString();
            StrSubMessage = HtLang["MW:msgScanStarted"].ToString() + "...";
            ChangeMainMessageCommand.Execute(null);
            ChangeSubMessageCommand.Execute(null);
            ShowPanelCommand.Execute(null);

            IsDeviceScanned = true;
            // Taskbar progress is shown only when the window appears in the taskbar and is not
            // minimized. The completion handler uses the same check.
            if (ShowInTaskbar && (WindowState == WindowState.Maximized || WindowState == WindowState.Normal))
                Taskbar.SetProgressState(TaskbarProgressBarState.Indeterminate);

            WorkerScanner.RunWorkerAsync();
        }

        /// <summary>
        /// Exceptions from the scan are only logged, so the completion handler shows whatever
        /// Controller.ListScannedDevice holds at that point.
        /// </summary>
        private void WorkerScanner_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                Controller.ScanDevice();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("ScanDevice: " + ex.Message);
            }
        }

        private void WorkerScanner_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // The panel message shows the device count before the grid is rebuilt.
                StrSubMessage = "Network scan complete, " + Controller.ListScannedDevice.Count + " device(s) found.";
                ChangeSubMessageCommand.Execute(null);

                foreach (ScannedDevice sd in Controller.ListScannedDevice)
                {
                    sd.TooltipBtnSetting = HtLang["MW:btnSetting"].ToString();
                }

                // A new ListCollectionView is built on every completion. Rows are grouped by
                // DeviceType and then sorted by DeviceSort, with DeviceIp breaking ties.
                ListCollectionView view = new ListCollectionView(Controller.ListScannedDevice);
                view.GroupDescriptions.Add(new PropertyGroupDescription("DeviceType"));
                view.SortDescriptions.Add(new System.ComponentModel.SortDescription("DeviceSort", ListSortDirection.Ascending));
                view.SortDescriptions.Add(new System.ComponentModel.SortDescription("DeviceIp", ListSortDirection.Ascending));
                dgScannedDevice.ItemsSource = view;
                dgScannedDevice.Items.Refresh();
                dgScannedDevice.UnselectAll();
                
                btnRescan.IsEnabled = true;
                txtDevicePrefix.IsEnabled = true;
                btnAddScanned.IsEnabled = true;
                dgScannedDevice.IsEnabled = true;

                // The expand and collapse buttons are enabled and fully opaque only when at least
                // one device was found. Otherwise they are disabled and shown at half opacity.
                if (Controller.ListScannedDevice.Count > 0)
                {
                    btnExpand.IsEnabled = true; btnExpand.Opacity = 1;
                    btnCollapse.IsEnabled = true; btnCollapse.Opacity = 1;
                }
                else
                {
                    btnExpand.IsEnabled = false; btnExpand.Opacity = 0.5;
                    btnCollapse.IsEnabled = false; btnCollapse.Opacity = 0.5;
                }

                acScan.IsAdornerVisible = false;
                HidePanelCommand.Execute(null);
                if (ShowInTaskbar && (WindowState == WindowState.Maximized || WindowState == WindowState.Normal))
                    Taskbar.SetProgressState(TaskbarProgressBarState.NoProgress);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void dgScannedDevice_Loaded(object sender, RoutedEventArgs e)
        {
            StyleSelectAllButton(dgScannedDevice, false, true);
        }

        /// <summary>
        /// Editing is allowed only in display columns 0 and 1. Channel rows are never editable, and
        /// NVR rows allow only column 0. For example, the port of a DVR row can be edited, but the
        /// port of an NVR row cannot. When an edit starts, the current IP and port are saved for
        /// the comparison in RowEditEnding.
        /// </summary>
        private void dgScannedDevice_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            if ((e.Column.DisplayIndex != 0 && e.Column.DisplayIndex != 1) //0: ip, 1: port
                || (e.Row.Item as ScannedDevice).DeviceType == "Channel"
                || ((e.Row.Item as ScannedDevice).DeviceType == "NVR" && e.Column.DisplayIndex != 0))
            {
                e.Cancel = true;
            }
            else
            {
                StrEditIp = (e.Row.Item as ScannedDevice).DeviceIp;
                StrEditPort = (e.Row.Item as ScannedDevice).DevicePort;
            }
        }

        /// <summary>
        /// Acts only when the IP or port differs from the values saved when the edit began. The old
        /// and new address are both passed to EditScannedDevice, and TimerEditIP then waits for the
        /// new address to answer.
        /// </summary>
        private void dgScannedDevice_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            ScannedDevice scannedDevice = (ScannedDevice)e.Row.Item;
            if (StrEditIp != scannedDevice.DeviceIp || StrEditPort != scannedDevice.DevicePort)
            {
                Controller.EditScannedDevice(StrEditIp,
                    StrEditPort,
                    scannedDevice.DeviceIp,
                    scannedDevice.DevicePort,
                    scannedDevice.DeviceMac,
                    scannedDevice.DeviceDns,
                    scannedDevice.DeviceMask,
                    scannedDevice.DeviceGateway,
                    "admin",
                    "admin",
                    false);

                StrNewIp = scannedDevice.DeviceIp;
                StrNewPort = scannedDevice.DevicePort;
                acAdd.IsAdornerVisible = true;
                StrMainMessage = HtLang["MW:btnSetting"].ToString();
                StrSubMessage = HtLang["MW:msgUpdateIpPort"].ToString();
                ChangeMainMessageCommand.Execute(null);
                ChangeSubMessageCommand.Execute(null);
                ShowPanelCommand.Execute(null);
                IWaitNewAddress = 0;
                TimerEditIP.Start();

                // Every row sharing the edited row's DeviceParentId gets the new IP, and the
                // edited row is one of them. For an NVR, each port becomes the parent port plus
                // that row's DeviceChannel: port 8000 with channel 3 gives 8003. A port that is
                // not numeric leaves DevicePort unchanged, but DeviceParentPort is still set. For
                // a DVR, every row takes the parent port.
                if (scannedDevice.DeviceType == "NVR" || scannedDevice.DeviceType == "DVR")
                {
                    for (int i = 0; i < Controller.ListScannedDevice.Count; i++)
                    {
                        if (Controller.ListScannedDevice[i].DeviceParentId == scannedDevice.DeviceParentId)
                        {
                            Controller.ListScannedDevice[i].DeviceChannelIp = scannedDevice.DeviceIp;
                            if (scannedDevice.DeviceType == "NVR")
                            {
                                int parentPort;
                                if (int.TryParse(scannedDevice.DevicePort, out parentPort))
                                    Controller.ListScannedDevice[i].DevicePort = (parentPort + Controller.ListScannedDevice[i].DeviceChannel).ToString();
                                Controller.ListScannedDevice[i].DeviceParentPort = scannedDevice.DevicePort;
                            }
                            else if (scannedDevice.DeviceType == "DVR")
                            {
                                Controller.ListScannedDevice[i].DevicePort = scannedDevice.DevicePort;
                                Controller.ListScannedDevice[i].DeviceParentPort = scannedDevice.DevicePort;
                            }
                        }
                    }
                    // The refresh is deferred with BeginInvoke, because calling Items.Refresh
                    // during a row edit transaction throws InvalidOperationException.
                    this.Dispatcher.BeginInvoke(new Action(() => dgScannedDevice.Items.Refresh()),
                        System.Windows.Threading.DispatcherPriority.Background);
                }
            }
        }

        /// <summary>
        /// Selecting a Channel also selects the first NVR or DVR row with the same DeviceParentId.
        /// Deselecting an NVR or DVR deselects every row with its parent id. Changing SelectedItems
        /// here raises this handler again, and the nested call processes those rows.
        /// </summary>
        private void dgScannedDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
          foreach (ScannedDevice sd in e.AddedItems)
          {
            if (sd.DeviceType == "Channel")
            {
              foreach (ScannedDevice sd_ in Controller.ListScannedDevice)
              {
                if (sd_.DeviceParentId == sd.DeviceParentId && (sd_.DeviceType == "NVR" || sd_.DeviceType == "DVR"))
                {
                  dgScannedDevice.SelectedItems.Add(sd_);
                  break;
                }
              }
            }
          }
          foreach (ScannedDevice sd in e.RemovedItems)
          {
            if (sd.DeviceType == "NVR" || sd.DeviceType == "DVR")
            {
              foreach (ScannedDevice sd_ in Controller.ListScannedDevice)
              {
                if (sd_.DeviceParentId == sd.DeviceParentId)
                  dgScannedDevice.SelectedItems.Remove(sd_);
              }
            }
          }

          // With exactly one row selected, the form is filled from that row, and the device name
          // starts from txtDevicePrefix. With any other count, including zero, the form is cleared
          // for manual entry, with mask and gateway hidden and label colours that follow
          // IsCustomColor.
          if (IsSingleSelection())
          {
            txtBlockManuallyAddDevice.Text = HtLang["MW:uiAddSel"].ToString();
            txtDeviceName.Text = txtDevicePrefix.Text;
            txtIPAddress.Text = (dgScannedDevice.SelectedItem as ScannedDevice).DeviceIp;
            txtPort.Text = (dgScannedDevice.SelectedItem as ScannedDevice).DevicePort;

            txtSubnetMask.Text = (dgScannedDevice.SelectedItem as ScannedDevice).DeviceMask;
            txtSubnetMask.IsEnabled = true;
            txtSubnetMask.Visibility = Visibility.Visible;
            lblSubnetmask.Foreground = Brushes.White;
            lblSubnetmask.Visibility = Visibility.Visible;

            txtGateway.Text = (dgScannedDevice.SelectedItem as ScannedDevice).DeviceGateway;
            txtGateway.IsEnabled = true;
            txtGateway.Visibility = Visibility.Visible;
            lblGateway.Foreground = Brushes.White;
            lblGateway.Visibility = Visibility.Visible;

            txtAccount.Text = "admin";
            txtPassword.Password = "admin";

            chkCustom.IsChecked = false;
            chkCustom.IsEnabled = false;
            chkCustom.Visibility = Visibility.Hidden;
            lblCustom.Foreground = Brushes.Gray;
            lblCustom.Visibility = Visibility.Hidden;
          }
          else
          {
            txtBlockManuallyAddDevice.Text = HtLang["MW:uiAddMan"].ToString();
            txtDeviceName.Text = "";
            txtIPAddress.Text = "";
            txtIPAddress.IsEnabled = true;
            lblIPAddress.Foreground = IsCustomColor ? Brushes.Black : Brushes.White;
            txtPort.Text = "";
            txtPort.IsEnabled = true;
            lblPort.Foreground = IsCustomColor ? Brushes.Black : Brushes.White;

            txtSubnetMask.Text = "";
            txtSubnetMask.IsEnabled = false;
            txtSubnetMask.Visibility = Visibility.Hidden;
            lblSubnetmask.Foreground = Brushes.Gray;
            lblSubnetmask.Visibility = Visibility.Hidden;

            txtGateway.Text = "";
            txtGateway.IsEnabled = false;
            txtGateway.Visibility = Visibility.Hidden;
            lblGateway.Foreground = Brushes.Gray;
            lblGateway.Visibility = Visibility.Hidden;

            txtAccount.Text = "";
            txtPassword.Password = "";

            chkCustom.IsEnabled = true;
            chkCustom.Visibility = Visibility.Visible;
            lblCustom.Foreground = IsCustomColor ? Brushes.Black : Brushes.White;
            lblCustom.Visibility = Visibility.Visible;
          }
          // btnEditIp stays hidden after every selection change. It appears only after an address
          // key is typed in single-selection mode.
          btnEditIp.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// A single click toggles the row's selection without Ctrl, so several rows can be picked.
        /// The walk climbs the visual tree from the clicked element to its DataGridRow. Clicks
        /// outside a row return early and keep the default handling. Marking the event handled
        /// stops the grid's own click selection, which would replace the selection.
        /// </summary>
        private void dgScannedDevice_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(e.ClickCount == 1)
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                // iteratively traverse the visual tree
                while ((dep != null) && !(dep is DataGridRow))
                    dep = VisualTreeHelper.GetParent(dep);

                if (dep == null)
                    return;

                if (dep is DataGridRow)
                {
                    DataGridRow row = dep as DataGridRow;
                    row.IsSelected = !row.IsSelected;
                    e.Handled = true;                    
                }
            }
        }

        /// <summary>
        /// The device name and prefix boxes mirror each other only in single-selection mode.
        /// </summary>
        private void txtDevicePrefix_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if(IsSingleSelection())
                txtDeviceName.Text = txtDevicePrefix.Text;
        }

        private void txtDeviceName_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if(IsSingleSelection())
              txtDevicePrefix.Text = txtDeviceName.Text;
        }

        /// <summary>
        /// In single-selection mode, any key typed in an address box reveals the edit-IP button.
        /// </summary>
        private void txtAddress_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if(IsSingleSelection())
              btnEditIp.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The tooltip shows the full IP text and opens only when the text is not empty.
        /// </summary>
        private void txtAddress_MouseEnter(object sender, RoutedEventArgs e)
        {
            TooltipIp.Content = txtIPAddress.Text;
            if (txtIPAddress.Text != "")
                TooltipIp.IsOpen = true;
        }

        private void txtAddress_MouseLeave(object sender, RoutedEventArgs e)
        {
            TooltipIp.IsOpen = false;
        }

        /// <summary>
        /// Selecting all text on focus means that typing replaces the prefilled password instead of
        /// adding to it.
        /// </summary>
        private void txtPassword_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            (sender as PasswordBox).SelectAll();
        }

        /// <summary>
        /// Pressing Enter in the password box starts a manual add by raising the add button's click
        /// event.
        /// </summary>
        private void txtPassword_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                btnAddManually.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
            }
        }
        
        private bool IsSingleSelection()
        {
            return dgScannedDevice.SelectedItems.Count == 1;
        }

        /// <summary>
        /// Counts only IP Camera and Channel rows. For example, an NVR selected with two of its
        /// channels counts as 2.
        /// </summary>
        private int CountSelectedChannels()
        {
            int count = 0;
            foreach (ScannedDevice device in dgScannedDevice.SelectedItems)
            {
                if (device.DeviceType == "IP Camera" || device.DeviceType == "Channel")
                    count++;
            }
            return count;
        }
    }
}
