/*
 * Handles the device table's toolbar actions: stopping recording, starting playback, backing up
 * recordings over a chosen time range, adding devices to the live view, and adding them to a
 * group. Most handlers copy the grid selection into the shared ListSelectedDevices field, check
 * it, and show a localized HtLang message when a check fails. Stopping and backup only set the
 * busy panel texts and then hand off to background workers, which read fields set here such as
 * ListSelectedDevices, StrBeginTime, StrEndTime and StrBackupPath. Adding to live sorts the
 * selection into excluded lists, asks for confirmation, and then delegates to Controller. Channels
 * are then opened in the grid, or sent as callback messages to screen windows for the 48 and 64
 * layouts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Microsoft.WindowsAPICodePack.Taskbar;
using Shell32;
using AdvOCXPlayer;
using Xceed.Wpf.Toolkit;
using VMS.CustomMessageBox.WPFControls;
using AdornedControl;
using Newtonsoft.Json;

namespace VMS
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Stops recording on the selected devices only if all of these hold: the selection is not
        /// empty, at least one selected device is recording, the user answers Yes, and
        /// WorkerStopRecord is idle. It then shows the busy panel and starts the worker.
        /// </summary>
        private void btnStopRecord_Click(object sender, RoutedEventArgs e)
        {
            // Stores the selection in the shared field so IsSelectedDevicesRecording and the
            // worker both see the same list.
            ListSelectedDevices = (System.Collections.IList)dgDeviceTable.SelectedItems;
            if (ListSelectedDevices.Count > 0)
            {
                if (IsSelectedDevicesRecording())
                {
                    WPFMessageBoxResult res = WPFMessageBox.Show("Confirmation", HtLang["MW:msgStopRec"].ToString(), WPFMessageBoxButtons.YesNo, WPFMessageBoxImage.Question);
                    if (res == WPFMessageBoxResult.Yes)
                    {
                        // A BackgroundWorker throws InvalidOperationException from RunWorkerAsync
                        // while IsBusy, so a second request is refused with a message instead.
                        if (WorkerStopRecord.IsBusy)
                            WPFMessageBox.Show("Message", HtLang["MW:msgWait"].ToString() + "...", WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
                        else
                        {
                            // Nothing in this method enables the button again once the worker has
                            // started.
                            btnStopRecord.IsEnabled = false;
                            // The message strings must be set before the change commands run,
                            // because those commands push the current StrMainMessage and
                            // StrSubMessage to the panel; ShowPanelCommand then displays it.
                            StrMainMessage = HtLang["MW:msgStoppingRec"].ToString();
                            StrSubMessage = "";
                            ChangeMainMessageCommand.Execute(null);
                            ChangeSubMessageCommand.Execute(null);
                            ShowPanelCommand.Execute(null);
                            acAdd.IsAdornerVisible = true;
                            // Indeterminate taskbar progress shows that work is running without a
                            // measurable percentage.
                            Taskbar.SetProgressState(TaskbarProgressBarState.Indeterminate);
                            WorkerStopRecord.RunWorkerAsync();
                        }
                    }
                }
                else
                    WPFMessageBox.Show("Message", HtLang["MW:msgNotRecorded"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Information);
            }
            else
                WPFMessageBox.Show("Message", HtLang["MW:msgNoSel"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);

        }

        /// <summary>
        /// Returns true at the first selected device whose DeviceRecStatus is neither empty nor
        /// "Stop". For statuses "Stop", "" and any third value, the result is true at the third
        /// device. An empty selection returns false.
        /// </summary>
        private bool IsSelectedDevicesRecording()
        {
            foreach (Device dev in ListSelectedDevices)
            {
                if (dev.DeviceRecStatus != "" && dev.DeviceRecStatus != "Stop")
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Starts the external playback process configured in EERecordPlaybackProcess, passing the
        /// user, the database path and the selected device ids on its command line. The user must
        /// have playback permission on at least one device.
        /// </summary>
        private void btnLocalPlayback_Click(object sender, RoutedEventArgs e)
        {
            // The multi-display index stays 0 unless IsPlus is set and DictMultiDisplay has a
            // "Playback" entry.
            int iMultiDisplay = 0;
            if (IsPlus)
            {
                if (DictMultiDisplay.ContainsKey("Playback"))
                    iMultiDisplay = DictMultiDisplay["Playback"];
            }
            popupCloseLive.IsOpen = false;
            string deviceId = "0";
            Device selDev = (Device)dgDeviceTable.SelectedItem;
            if (!Controller.IsThisUserAllowedAnyDevice(StrCurrentUserId, "playback"))
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgNoPBPerm"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Information);
            }
            else
            {
                // Only the focused row's id goes into StrPBDeviceId. With no selection,
                // StrPBDeviceId keeps its previous value and deviceId stays "0".
                if (selDev != null)
                {
                    deviceId = selDev.DeviceId;
                    StrPBDeviceId = deviceId;
                }

                // Builds a comma-separated id list: devices 3, 7 and 12 give "3,7,12". An empty
                // selection gives an empty string, so the last argument is empty.
                string strSelectdIds = "";
                foreach (Device item in dgDeviceTable.SelectedItems)
                {
                    if (strSelectdIds.Length > 0) strSelectdIds += ",";
                    strSelectdIds += item.DeviceId;
                }
                Debug.WriteLine("rr sel cnt = " + strSelectdIds);
                // The database file is expected in the application's base directory.
                string dbName = AppDomain.CurrentDomain.BaseDirectory + "avm600system.db3";

                // Arguments are positional and separated by spaces: multi-display index, user id,
                // the literal 1, StrDBClass, the database path, and the id list. Only the path is
                // quoted, so spaces in the base directory do not split it.
                EERecordPlaybackProcess.StartInfo.Arguments = string.Format("{0} {1} {2} {3} \"{4}\" {5}", iMultiDisplay, StrCurrentUserId, 1, StrDBClass, dbName, strSelectdIds);
                EERecordPlaybackProcess.Start();
            }
        }

        /// <summary>
        /// Shows the playback init popup and adorner and starts TimerPlayback. It then launches
        /// AdvLocalPlayback.exe with mode 0, the current user and StrPBDeviceId, and records in
        /// StrCurrentPB which playback program was started.
        /// </summary>
        private void ProgressWorkerMethodLocalPlayback()
        {
            txtInitPB.Text = TxtBlockInitPB;
            popupInitPB.IsOpen = true;
            acVMS.IsAdornerVisible = true;
            TimerPlayback.Start();
            Process q = new Process();
            StrCurrentPB = "AdvLocalPlayback";
            q.StartInfo.FileName = "AdvLocalPlayback.exe";
            q.StartInfo.Arguments = string.Format("0 {0} {1}", StrCurrentUserId, StrPBDeviceId);
            q.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            q.Start();
            // WaitForInputIdle blocks the calling thread until the new process's message loop is
            // idle. It throws InvalidOperationException if the process has no graphical interface.
            q.WaitForInputIdle();
        }

        /// <summary>
        /// Returns true as soon as any device has IsBackupPerm equal to "0"; any other value counts
        /// as permitted. An empty list returns false.
        /// </summary>
        private bool BackupNotPermitted(System.Collections.IList listDevice)
        {
            foreach (Device sel in listDevice)
            {
                if (sel.IsBackupPerm == "0")
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Tries a strict parse with the given format and provider first. If that fails, it falls
        /// back to DateTime.Parse with the current culture, which throws FormatException when the
        /// text is still not readable. Text with a single-digit month or day fails the two-digit
        /// exact format and is handled by the fallback.
        /// </summary>
        private static DateTime ParseBackupTime(string text, string format, IFormatProvider provider)
        {
            DateTime dt;
            if (DateTime.TryParseExact(text, format, provider, DateTimeStyles.None, out dt))
                return dt;
            return DateTime.Parse(text);
        }

        /// <summary>
        /// Opens the backup time dialog, but only when WorkerBackup is idle, a row is selected, and
        /// every selected device allows backup; those checks run in that order.
        /// </summary>
        private void btnBackup_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItem is only the focused row; a null value means nothing is selected, which
            // is checked before permissions.
            Device devSelected = (Device)dgDeviceTable.SelectedItem;
            ListSelectedDevices = (System.Collections.IList)dgDeviceTable.SelectedItems;

            if (WorkerBackup.IsBusy)
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgWaitBackup"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
            }
            else
                if (devSelected == null)
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgNoSel"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
            }
            else if (BackupNotPermitted(ListSelectedDevices))
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgNoBakPerm"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
            }
            else
            {
                // A new dialog is created on each click, so the Continue handler below is attached
                // only to this instance. Setting DataContext to the window lets the dialog's
                // bindings reach the window's properties.
                DialogPickDateTime = new PickDateTime();
                DialogPickDateTime.DataContext = this;
                DialogPickDateTime.Owner = this;

                // Continue checks the input and, on success, closes the dialog and starts
                // WorkerBackup. On any failed check the dialog stays open for correction.
                DialogPickDateTime.btnContinue.Click += (s, args) =>
                {
                    DateTime dtE;
                    // This TryParse with the current culture only rejects unreadable text; its
                    // value is discarded. The times actually used are parsed below with a format
                    // chosen by separator.
                    if (!DateTime.TryParse(DialogPickDateTime.txtBegin.Text, out dtE))
                    {
                        WPFMessageBox.Show("Message", HtLang["MW:msgInvalidBeginTime"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
                    }
                    else if (!DateTime.TryParse(DialogPickDateTime.txtEnd.Text, out dtE))
                    {
                        WPFMessageBox.Show("Message", HtLang["MW:msgInvalidEndTime"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
                    }
                    else
                    {
                        DateTime dt1;

                        // The separator picks the format: a "." selects the dotted pattern,
                        // otherwise a "-" selects the dashed one, otherwise the slashed one. All
                        // use the invariant culture. The end text is handled the same way below.
                        if (DialogPickDateTime.txtBegin.Text.Contains("."))
                        {
                            dt1 = ParseBackupTime(DialogPickDateTime.txtBegin.Text,
                                                      "yyyy.MM.dd HH:mm:ss",
                                                      CultureInfo.InvariantCulture);
                        }
                        else if (DialogPickDateTime.txtBegin.Text.Contains("-"))
                        {
                            dt1 = ParseBackupTime(DialogPickDateTime.txtBegin.Text,
                                                      "yyyy-MM-dd HH:mm:ss",
                                                      CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            dt1 = ParseBackupTime(DialogPickDateTime.txtBegin.Text,
                                                      "yyyy/MM/dd HH:mm:ss",
                                                      CultureInfo.InvariantCulture);
                        }

                        DateTime dt2;
                        if (DialogPickDateTime.txtEnd.Text.Contains("."))
                        {
                            dt2 = ParseBackupTime(DialogPickDateTime.txtEnd.Text,
                                                       "yyyy.MM.dd HH:mm:ss",
                                                       CultureInfo.InvariantCulture);
                        }
                        else if (DialogPickDateTime.txtEnd.Text.Contains("-"))
                        {
                            dt2 = ParseBackupTime(DialogPickDateTime.txtEnd.Text,
                                                       "yyyy-MM-dd HH:mm:ss",
                                                       CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            dt2 = ParseBackupTime(DialogPickDateTime.txtEnd.Text,
                                                       "yyyy/MM/dd HH:mm:ss",
                                                       CultureInfo.InvariantCulture);
                        }

                        // Begin must be strictly before end, so equal times are rejected. Both
                        // times must also be strictly in the past, and only then is a target
                        // directory required.
                        if (dt1 >= dt2)
                        {
                            WPFMessageBox.Show("Message", HtLang["MW:msgBeginBeforeEnd"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
                        }
                        else if (dt1 >= DateTime.Now)
                        {
                            WPFMessageBox.Show("Message", HtLang["MW:msgBeginBeforeCurrent"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
                        }
                        else if (dt2 >= DateTime.Now)
                        {
                            WPFMessageBox.Show("Message", HtLang["MW:msgEndBeforeCurrent"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
                        }
                        else if (DialogPickDateTime.txtDir.Text == "")
                        {
                            WPFMessageBox.Show("Message", HtLang["MW:msgSelDir"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
                            DialogPickDateTime.txtDir.Focus();
                        }
                        else
                        {
                            // Clears any earlier response and stores the raw begin and end text
                            // for the worker to use.
                            StrBackupResponse = "";
                            StrBeginTime = DialogPickDateTime.txtBegin.Text;
                            StrEndTime = DialogPickDateTime.txtEnd.Text;
                            // The folder name joins begin and end with "_" and then removes
                            // slashes, colons and spaces. A slash-formatted pair in yyyy/MM/dd
                            // HH:mm:ss becomes yyyyMMddHHmmss_yyyyMMddHHmmss.
                            string strBackupDir = DialogPickDateTime.txtBegin.Text + "_" + DialogPickDateTime.txtEnd.Text;
                            strBackupDir = strBackupDir.Replace("/", "").Replace(":", "").Replace(" ", "");

                            StrBackupPath = DialogPickDateTime.txtDir.Text + "\\" + strBackupDir;
                            // Closing the dialog makes ShowDialog below return; the busy panel and
                            // worker start after the dialog is gone.
                            DialogPickDateTime.Close();
                            btnBackup.IsEnabled = false;
                            StrMainMessage = HtLang["MW:msgBackupRec"].ToString();
                            StrSubMessage = HtLang["MW:msgSavingRec"].ToString() + "...";
                            ChangeMainMessageCommand.Execute(null);
                            ChangeSubMessageCommand.Execute(null);
                            ShowPanelCommand.Execute(null);
                            Taskbar.SetProgressState(TaskbarProgressBarState.Indeterminate);
                            WorkerBackup.RunWorkerAsync();
                        }
                    }
                };

                // ShowDialog is modal: the Continue handler runs inside it, and this call returns
                // only when the dialog closes.
                DialogPickDateTime.ShowDialog();
            }
        }

        private void btnAddToGroup_Click(object sender, RoutedEventArgs e)
        {
            // All setup of the group popup is done by InitAddDevicesToGroupPopup.
            InitAddDevicesToGroupPopup();
        }


        /// <summary>
        /// Adds the selected devices to the active live layout. The checks run in this order: a
        /// layout is active (id not 0), the selection is not empty, the channel total is within the
        /// limit, there are enough free blocks, and the user confirms any excluded devices.
        /// </summary>
        private void btnAddToLive_Click(object sender, RoutedEventArgs e)
        {
            ListSelectedDevices = (System.Collections.IList)dgDeviceTable.SelectedItems;
            if (IActiveLayoutId == 0)
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgSelLayout"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
            }
            else if (ListSelectedDevices.Count == 0)
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgNoSel"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
            }
            else

            {
                // Counts the channels the selection would add. When GetDVRLiveMode is false, a
                // parent or multi-channel device adds its DeviceTotalChannels and a single-channel
                // device adds 1; when it is true, each device adds 1. A parent with 16 channels
                // plus one single channel adds 17.
                int selected_cnt = 0;
                foreach (Device sel in ListSelectedDevices)
                {
                    bool is4_4 = Controller.GetDVRLiveMode(sel.DeviceId);
                    if (!is4_4)
                    {
                        if (sel.IsParent || !sel.IsSingleChannel)
                            selected_cnt += Convert.ToInt32(sel.DeviceTotalChannels);
                        else
                            selected_cnt += 1;
                    }
                    else
                        selected_cnt += 1;
                }
                int liveExistChs = Controller.GetLiveExistChannels();
                // Adds the channels already live to the new count and compares the sum with
                // MAX_DEVICE_NAME. With 20 live and 17 new, the sum is 37. Going over the limit
                // only shows a message; nothing is added.
                if ((liveExistChs + selected_cnt) > MAX_DEVICE_NAME)
                {
                    WPFMessageBox.Show("The maximum number of channels supported by the CMS Lite is 32.    \n( If you need to use more channels, please upgrade to CMS Plus. )");
                }
                else
                {
                    // These lists are fields reused across calls, so they are cleared before the
                    // selection is sorted into them.
                    ListCannotLive.Clear();
                    ListNotAllowLive.Clear();

                    foreach (Device sel in ListSelectedDevices)
                    {
                        // Model names containing "fish" or "mag" (any case) and devices with
                        // status "VLOSS" cannot go live. The permission check is separate, so one
                        // device can land in both lists.
                        if (sel.DeviceModelName.ToLower().Contains("fish") ||
                            sel.DeviceModelName.ToLower().Contains("mag"))
                        {
                            ListCannotLive.Add(sel);
                        }
                        else if (sel.DeviceStatus == "VLOSS")
                            ListCannotLive.Add(sel);

                        if (sel.IsLivePerm == "0")
                            ListNotAllowLive.Add(sel);
                    }
                    // When the live list already holds as many entries as the active layout has
                    // channels, nothing is added.
                    if (Controller.ListLive.Count == IActiveLayoutCh)
                    {
                        global::VMS.CustomMessageBox.WPFControls.WPFMessageBox.Show("Messsage", HtLang["MW:msgTooManyCh"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Information);
                    }
                    else if (CountBlankBlocks() < ListSelectedDevices.Count - ListCannotLive.Count - ListNotAllowLive.Count)
                    {
                        global::VMS.CustomMessageBox.WPFControls.WPFMessageBox.Show("Messsage", HtLang["MW:msgTooManyCh"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Information);
                    }
                    else
                    {
                        // Excluded devices are listed as bullet lines under localized headings;
                        // only non-empty sections are included. OK adds the remaining devices.
                        // Cancel adds nothing, but the selection is still cleared below.
                        if (ListCannotLive.Count > 0 || ListNotAllowLive.Count > 0)
                        {
                            string msg_cant = "";
                            for (int i = 0; i < ListCannotLive.Count; i++)
                            {
                                msg_cant += "    • " + ListCannotLive[i].DeviceName + "\n";
                            }
                            string msg_not = "";
                            for (int i = 0; i < ListNotAllowLive.Count; i++)
                            {
                                msg_not += "    • " + ListNotAllowLive[i].DeviceName + "\n";
                            }


                            string msg1 = HtLang["MW:msgCannotLives"].ToString() + ":\n" + msg_cant;
                            string msg2 = "\n" + HtLang["MW:msgNoLivePerms"].ToString() + ":\n" + msg_not;
                            string msg = "";
                            if (ListCannotLive.Count > 0) msg += msg1;
                            if (ListNotAllowLive.Count > 0) msg += msg2;

                            MessageBoxResult result = System.Windows.MessageBox.Show(msg,
                                            "Message",
                                            MessageBoxButton.OKCancel,
                                            MessageBoxImage.Asterisk);
                            if (result == MessageBoxResult.OK)
                            {
                                // Layout ids 48 and 64 use AddToBigLive; every other layout uses
                                // AddToLive.
                                if (IActiveLayoutId == 48 || IActiveLayoutId == 64)
                                    AddToBigLive();
                                else
                                    AddToLive();
                            }
                        }
                        else
                        {
                            if (IActiveLayoutId == 48 || IActiveLayoutId == 64)
                                AddToBigLive();
                            else
                                AddToLive();
                        }

                        // Runs after both OK and Cancel and after a direct add, so the table
                        // selection is always cleared once this point is reached.
                        dgDeviceTable.UnselectAll();
                    }
                }
            }
        }

        /// <summary>
        /// Controller places the devices into the layout page. LoadLiveList reloads the page, and
        /// both the main and full-screen live lists are rebound to Controller.ListLive before
        /// channels are opened.
        /// </summary>
        private void AddToLive()
        {
            Controller.AddToLive(IActiveLayoutId, ICurrentLayoutPage, ListSelectedDevices, ListCannotLive, ListNotAllowLive, StrCurrentUserId, HTMap, HTLive, IEventMonitor);
            LoadLiveList(IActiveLayoutId, ICurrentLayoutPage, true);

            lbLive.ItemsSource = Controller.ListLive;
            lbLive.Items.Refresh();
            DialogFullScreen.lbLiveChannel.ItemsSource = Controller.ListLive;
            DialogFullScreen.lbLiveChannel.Items.Refresh();
            if (Controller.ListLive.Count > 0)
            {
                // With no Live controls present, the grid is cleared and rebuilt by InitLive
                // instead of opening channels one by one.
                if (ListUCLive.Count == 0)//clear live form emap double click
                {
                    ClearLiveGrid(IActiveLayoutId);
                    InitLive("0", "0", false);
                }
                else
                {
                    // Looks for each live device's grid cell by finding the text block whose Text
                    // equals its id, then reads the Grid column and row of that block's parent. A
                    // channel is opened only when no Live control exists for the device and the
                    // cell was found.
                    foreach (Device device in Controller.ListLive)
                    {
                        Live live = ListUCLive.Find(liv => liv.Dev.DeviceId == device.DeviceId);
                        int col = -1, row = -1;
                        for (int i = 0; i < ListTextBlock.Count; i++)
                        {
                            if (ListTextBlock[i].Text == device.DeviceId)
                            {
                                col = Grid.GetColumn(VisualTreeHelper.GetParent(ListTextBlock[i]) as UIElement);
                                row = Grid.GetRow(VisualTreeHelper.GetParent(ListTextBlock[i]) as UIElement);
                                break;
                            }
                        }
                        if (live == null)
                        {
                            if (col != -1 && row != -1)
                                OpenChannelByDevice(device, col, row);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// add to live for layout48
        /// </summary>
        private void AddToBigLive()
        {
            // The keys of the returned dictionary are matched against ListTextBlock indices below
            // to decide which cells to open.
            Dictionary<int, string> dev_exsit = Controller.AddToBigLive(IActiveLayoutId, ListSelectedDevices, ListCannotLive, ListNotAllowLive, StrCurrentUserId);
            LoadLiveList(IActiveLayoutId, ICurrentLayoutPage, true);

            lbLive.ItemsSource = Controller.ListLive;
            lbLive.Items.Refresh();
            DialogFullScreen.lbLiveChannel.ItemsSource = Controller.ListLive;
            DialogFullScreen.lbLiveChannel.Items.Refresh();
            if (Controller.ListLive.Count > 0)
            {
                // If grLive is visible, OpenBigLayout opens the whole layout. Otherwise each
                // channel is sent to the screen window that shows its cell.
                if (grLive.IsVisible)
                    OpenBigLayout();//init layout48
                else
                { //init 48 chs page1-4
                    for (int i = 0; i < ListTextBlock.Count; i++)
                    {
                        if (dev_exsit.Keys.Contains(i))
                        {

                            int col = Grid.GetColumn(VisualTreeHelper.GetParent(ListTextBlock[i]) as UIElement);
                            int row = Grid.GetRow(VisualTreeHelper.GetParent(ListTextBlock[i]) as UIElement);
                            int screen = 1;
                            int curr_col = col;
                            int curr_row = row;
                            // Splits the big grid into four screens at column 4, and at row 3 for
                            // layout 48 or row 4 for layout 64, then converts to local
                            // coordinates. For layout 48, column 5, row 4 becomes screen 4 at
                            // column 1, row 1. Top-left cells stay on screen 1 unchanged.
                            if (IActiveLayoutId == 48)
                            {
                                if (col > 3 && row < 3)
                                {
                                    screen = 2;
                                    curr_col -= 4;
                                }
                                else if (col < 4 && row > 2)
                                {
                                    screen = 3;
                                    curr_row -= 3;
                                }
                                else if (col > 3 && row > 2)
                                {
                                    screen = 4;
                                    curr_col -= 4;
                                    curr_row -= 3;
                                }
                            }
                            else if (IActiveLayoutId == 64)
                            {
                                if (col > 3 && row < 4)
                                {
                                    screen = 2;
                                    curr_col -= 4;
                                }
                                else if (col < 4 && row > 3)
                                {
                                    screen = 3;
                                    curr_row -= 4;
                                }
                                else if (col > 3 && row > 3)
                                {
                                    screen = 4;
                                    curr_col -= 4;
                                    curr_row -= 4;
                                }
                            }

                            // Sends "OpenChannelByDeviceId=id,col,row" through the callback for
                            // that screen. DictMsgService must have an entry for every screen
                            // number used, or the indexer throws KeyNotFoundException.
                            DictMsgService[screen].Callback.SendCallbackMessage(string.Format("OpenChannelByDeviceId={0},{1},{2}", ListTextBlock[i].Text, curr_col, curr_row));
                        }
                    }
                    // PTZ controls are disabled after the channels are handed to the screen
                    // windows.
                    EnableDisablePTZControls(false, null, false, false, false);
                }
            }
        }

        private void btnAddNewDevice_Click(object sender, RoutedEventArgs e)
        {
            // Index 1 is the scanned-device tab. The two tab backgrounds are swapped to show which
            // tab is active.
            tabsDevices.SelectedIndex = 1;
            tabScannedDevice.Background = (System.Windows.Media.Brush)BrushConvert.ConvertFrom("#FF2389C6");
            tabDeviceTable.Background = (System.Windows.Media.Brush)BrushConvert.ConvertFrom("#FF2A65AF");
            // The scan runs only the first time. While WorkerScanner is still running, the scan
            // adorner is shown over the tab.
            if (!IsDeviceScanned)
                InitScanDevice();
            if (WorkerScanner.IsBusy)
                acScan.IsAdornerVisible = true;
        }

        #region EventHandler...
        //available radio buttons
        private void rdoCurrentGroup_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Setting SelectedIndex to 0 raises SelectionChanged when the index changes, and that
            // handler sets the layout buttons from the first group.
            cbSelectGroup.IsEnabled = true;
            cbSelectGroup.SelectedIndex = 0;
            txtGroupName.IsEnabled = false;
        }

        private void rdoNewGroup_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            cbSelectGroup.IsEnabled = false;
            // Setting -1 raises SelectionChanged with a null group, which disables and unchecks
            // every layout toggle and enables both type radios. The enabling below must therefore
            // come after this line.
            cbSelectGroup.SelectedIndex = -1;
            txtGroupName.IsEnabled = true;
            btnGroupLayout1.IsEnabled = true;
            btnGroupLayout4.IsEnabled = true;
            btnGroupLayout6.IsEnabled = true;
            btnGroupLayout9.IsEnabled = true;
            btnGroupLayout12.IsEnabled = true;
            btnGroupLayout16.IsEnabled = true;
            btnGroupLayout20.IsEnabled = true;
            btnGroupLayout24.IsEnabled = true;
            btnGroupLayout25.IsEnabled = true;
            btnGroupLayout32.IsEnabled = true;
            btnGroupLayout13.IsEnabled = true;
            btnGroupLayout8.IsEnabled = true;
            btnGroupLayoutMax.IsEnabled = true;
            btnGroupLayout1.IsChecked = false;
            btnGroupLayout4.IsChecked = false;
            btnGroupLayout6.IsChecked = false;
            btnGroupLayout9.IsChecked = false;
            btnGroupLayout12.IsChecked = false;
            btnGroupLayout16.IsChecked = false;
            btnGroupLayout20.IsChecked = false;
            btnGroupLayout24.IsChecked = false;
            btnGroupLayout25.IsChecked = false;
            btnGroupLayout32.IsChecked = false;
            btnGroupLayout13.IsChecked = false;
            btnGroupLayout8.IsChecked = false;
            btnGroupLayoutMax.IsChecked = false;
            // A new video group starts with the 16-channel layout checked.
            if (rdoVideoGroup.IsChecked == true)
                btnGroupLayout16.IsChecked = true;
        }

        private void rdoVideoGroup_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            separatorGroup.Visibility = Visibility.Visible;
            gridLayoutBtns.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The Max button is hidden here, but the video handler does not change its visibility.
        /// </summary>
        private void rdoAudioGroup_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            separatorGroup.Visibility = Visibility.Collapsed;
            gridLayoutBtns.Visibility = Visibility.Collapsed;
            btnGroupLayoutMax.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// First unchecks and disables every layout toggle. For an existing group, both type radios
        /// are locked to that group's type. GroupLayout "0" means audio; any other value means
        /// video, and the matching toggle is checked and enabled, with "256" mapped to the Max
        /// button. An unlisted value leaves all toggles off. With no group selected, both type
        /// radios are enabled again.
        /// </summary>
        private void cbSelectGroup_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Group selGroup = (Group)cbSelectGroup.SelectedItem;
            btnGroupLayout1.IsChecked = false;
            btnGroupLayout4.IsChecked = false;
            btnGroupLayout6.IsChecked = false;
            btnGroupLayout9.IsChecked = false;
            btnGroupLayout12.IsChecked = false;
            btnGroupLayout16.IsChecked = false;
            btnGroupLayout20.IsChecked = false;
            btnGroupLayout24.IsChecked = false;
            btnGroupLayout25.IsChecked = false;
            btnGroupLayout32.IsChecked = false;
            btnGroupLayout13.IsChecked = false;
            btnGroupLayout8.IsChecked = false;
            btnGroupLayoutMax.IsChecked = false;
            btnGroupLayout1.IsEnabled = false;
            btnGroupLayout4.IsEnabled = false;
            btnGroupLayout6.IsEnabled = false;
            btnGroupLayout9.IsEnabled = false;
            btnGroupLayout12.IsEnabled = false;
            btnGroupLayout16.IsEnabled = false;
            btnGroupLayout20.IsEnabled = false;
            btnGroupLayout24.IsEnabled = false;
            btnGroupLayout25.IsEnabled = false;
            btnGroupLayout32.IsEnabled = false;
            btnGroupLayout13.IsEnabled = false;
            btnGroupLayout8.IsEnabled = false;
            btnGroupLayoutMax.IsEnabled = false;
            if (selGroup != null)
            {
                if (selGroup.GroupLayout == "0")
                {
                    rdoVideoGroup.IsChecked = false;
                    rdoVideoGroup.IsEnabled = false;
                    rdoAudioGroup.IsChecked = true;
                    rdoAudioGroup.IsEnabled = false;
                    separatorGroup.Visibility = Visibility.Collapsed;
                    gridLayoutBtns.Visibility = Visibility.Collapsed;
                }
                else
                {
                    rdoVideoGroup.IsChecked = true;
                    rdoVideoGroup.IsEnabled = false;
                    rdoAudioGroup.IsChecked = false;
                    rdoAudioGroup.IsEnabled = false;
                    separatorGroup.Visibility = Visibility.Visible;
                    gridLayoutBtns.Visibility = Visibility.Visible;
                    if (selGroup.GroupLayout == "1")
                    {
                        btnGroupLayout1.IsChecked = true;
                        btnGroupLayout1.IsEnabled = true;
                    }
                    else if (selGroup.GroupLayout == "4")
                    {
                        btnGroupLayout4.IsChecked = true;
                        btnGroupLayout4.IsEnabled = true;
                    }
                    else if (selGroup.GroupLayout == "6")
                    {
                        btnGroupLayout6.IsChecked = true;
                        btnGroupLayout6.IsEnabled = true;
                    }
                    else if (selGroup.GroupLayout == "9")
                    {
                        btnGroupLayout9.IsChecked = true;
                        btnGroupLayout9.IsEnabled = true;
                    }
                    else if (selGroup.GroupLayout == "12")
                    {
                        btnGroupLayout12.IsChecked = true;
                        btnGroupLayout12.IsEnabled = true;
                    }
                    else if (selGroup.GroupLayout == "16")
                    {
                        btnGroupLayout16.IsChecked = true;
                        btnGroupLayout16.IsEnabled = true;
                    }
                    else if (selGroup.GroupLayout == "20")
                    {
                        btnGroupLayout20.IsChecked = true;
                        btnGroupLayout20.IsEnabled = true;
                    }
                    else if (selGroup.GroupLayout == "24")
                    {
                        btnGroupLayout24.IsChecked = true;
                        btnGroupLayout24.IsEnabled = true;
                    }
                    else if (selGroup.GroupLayout == "25")
                    {
                        btnGroupLayout25.IsChecked = true;
                        btnGroupLayout25.IsEnabled = true;
                    }
                    else if (selGroup.GroupLayout == "32")
                    {
                        btnGroupLayout32.IsChecked = true;
                        btnGroupLayout32.IsEnabled = true;
                    }
                    else if (selGroup.GroupLayout == "13")
                    {
                        btnGroupLayout13.IsChecked = true;
                        btnGroupLayout13.IsEnabled = true;
                    }
                    else if (selGroup.GroupLayout == "8")
                    {
                        btnGroupLayout8.IsChecked = true;
                        btnGroupLayout8.IsEnabled = true;
                    }
                    else if (selGroup.GroupLayout == "256")
                    {
                        btnGroupLayoutMax.IsChecked = true;
                        btnGroupLayoutMax.IsEnabled = true;
                    }
                }
            }
            else
            {
                rdoVideoGroup.IsEnabled = true;
                rdoAudioGroup.IsEnabled = true;
            }
        }
        //available Layout buttons
        private void btnGroupLayout1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Makes layout 1 the only checked toggle in the group popup.
            btnGroupLayout1.IsChecked = true;
            btnGroupLayout4.IsChecked = false;
            btnGroupLayout6.IsChecked = false;
            btnGroupLayout9.IsChecked = false;
            btnGroupLayout12.IsChecked = false;
            btnGroupLayout16.IsChecked = false;
            btnGroupLayout20.IsChecked = false;
            btnGroupLayout24.IsChecked = false;
            btnGroupLayout25.IsChecked = false;
            btnGroupLayout32.IsChecked = false;
            btnGroupLayout13.IsChecked = false;
            btnGroupLayout8.IsChecked = false;
            btnGroupLayoutMax.IsChecked = false;
        }

        private void btnGroupLayout_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Checks only the clicked toggle and unchecks the rest. Every child of gridLayoutBtns
            // must be a ToggleButton, or the foreach cast throws InvalidCastException.
            foreach (System.Windows.Controls.Primitives.ToggleButton btn in gridLayoutBtns.Children)
                btn.IsChecked = btn == sender;
        }

        //the devices selected in the table (InitAddDevicesToGroupPopup unselected it) join the new or the chosen group
        private void btnOkSelectGroup_Click(object sender, RoutedEventArgs e)
        {
            // The selection is read again here, since the table can change while the popup is
            // open.
            ListSelectedDevices = (System.Collections.IList)dgDeviceTable.SelectedItems;
            if (ListSelectedDevices.Count == 0)
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgNoSel"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
                return;
            }
            // Name checks apply only to a new group: the text must pass ValidateTextInput and must
            // not match an existing group name.
            if (rdoNewGroup.IsChecked == true && !Controller.ValidateTextInput(txtGroupName.Text))
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgInvalidGroupName"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Error);
                return;
            }
            if (rdoNewGroup.IsChecked == true && !Controller.IsGroupNameUnique(txtGroupName.Text))
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgGroupNameExist"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Error);
                return;
            }

            ListCannotGroup.Clear();
            ListNotAllowGroup.Clear();
            foreach (Device sel in ListSelectedDevices)
            {
                // Uses the same exclusion rules and message headings as adding to live. Model
                // names with "fish" or "mag", or status "VLOSS", go in one list; live permission
                // "0" goes in the other.
                if (sel.DeviceModelName.ToLower().Contains("fish") || sel.DeviceModelName.ToLower().Contains("mag") || sel.DeviceStatus == "VLOSS")
                    ListCannotGroup.Add(sel);
                if (sel.IsLivePerm == "0")
                    ListNotAllowGroup.Add(sel);
            }
            if (ListCannotGroup.Count > 0 || ListNotAllowGroup.Count > 0)
            {
                string msg = "";
                if (ListCannotGroup.Count > 0)
                    msg += HtLang["MW:msgCannotLives"].ToString() + ":\n    • " + string.Join("\n    • ", ListCannotGroup.Select(d => d.DeviceName)) + "\n";
                if (ListNotAllowGroup.Count > 0)
                    msg += "\n" + HtLang["MW:msgNoLivePerms"].ToString() + ":\n    • " + string.Join("\n    • ", ListNotAllowGroup.Select(d => d.DeviceName)) + "\n";
                // Any answer other than OK returns early and leaves the popup and the selection as
                // they are.
                if (System.Windows.MessageBox.Show(msg, "Message", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) != MessageBoxResult.OK)
                    return;
            }

            if (rdoNewGroup.IsChecked == true)
            {
                // The checked toggle's Tag must hold numeric text for int.Parse: a toggle tagged
                // "9" gives 9. A video group with no toggle checked keeps 16.
                int groupLayout = rdoVideoGroup.IsChecked == true ? 16 : 0; //an audio group has layout 0
                foreach (System.Windows.Controls.Primitives.ToggleButton btn in gridLayoutBtns.Children)
                {
                    if (rdoVideoGroup.IsChecked == true && btn.IsChecked == true)
                        groupLayout = int.Parse(btn.Tag.ToString());
                }
                // A new group is created with the name and layout. Otherwise the members are added
                // to the chosen group. In both cases the exclusion lists are passed along with the
                // selection.
                Controller.AddDeviceGroup(txtGroupName.Text, groupLayout, ListSelectedDevices, ListCannotGroup, ListNotAllowGroup);
            }
            else
                Controller.AddGroupMembers((Group)cbSelectGroup.SelectedItem, ListSelectedDevices, ListCannotGroup, ListNotAllowGroup);

            LoadGroupList();
            lbGroup.Items.Refresh();
            btnGroupBack_Click(btnGroupBack, null); //the groups are loaded anew: none is selected
            popupSelectGroup.IsOpen = false;
            // The name box is cleared and the table selection removed only after a successful add.
            txtGroupName.Text = "";
            dgDeviceTable.UnselectAll();
        }

        private void btnCancelSelectGroup_Click(object sender, RoutedEventArgs e)
        {
            // Only hides the popup; the table selection and the typed group name are left
            // unchanged.
            popupSelectGroup.IsOpen = false;
        }
        #endregion
    }
}
