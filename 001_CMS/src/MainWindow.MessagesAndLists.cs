/*
 * Connects the main window to outside processes and fills its lists. For each row of the device
 * query it starts a console helper process, reads its output asynchronously, and restarts it when
 * a line reports a failed connection. It opens named-pipe WCF hosts whose MessageService instances
 * raise OnMessageReceived into three handlers. Those handlers parse "name=param" strings and drive
 * live selection, dragging, the 2x2 grid and full screen. The device, group, user-group and live
 * lists are loaded through Controller and given localized texts from HtLang before binding, and
 * the device table is paged when it holds more than 200 devices.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using VMS.Helpers;

namespace VMS
{
    /// <summary>
    /// The main window. Implements INotifyPropertyChanged.
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Macro of starting QEZ_Connect.exe for every EZip device.
        /// Output of the process will be used to check connection status.
        /// </summary>
        private void StartEZProcesses()
        {
            // The LEFT JOIN keeps every ez_device row even when no avmediaserver row matches;
            // SourceIp and SourcePort are then DBNull and format as empty strings in the argument
            // list below.
            const string connectionSearch = "SELECT device_id, uuid, port, global_address, root_username, root_password, DeviceId, SourceIp, SourcePort FROM ez_device LEFT JOIN avmediaserver ON device_id = DeviceId";
            DataSet ds = MainWindow.DataAccess.GetInfoData(connectionSearch);
            // With no result table, no helper process is started.
            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow row = dt.Rows[i];
                    string deviceId = row["device_id"].ToString();

                    // The indexer assignment replaces any Process already stored under the same
                    // key, so a duplicate device_id leaves only the last one in the dictionary.
                    DictEZProcess[deviceId] = new Process();
                    DictEZProcess[deviceId].StartInfo.FileName = "QEZ_Connect.exe";
                    // The seven values are joined with single spaces and no quoting, so a value
                    // that contains a space is split into extra command-line arguments.
                    DictEZProcess[deviceId].StartInfo.Arguments = string.Format("{0} {1} {2} {3} {4} {5} {6}", row["global_address"], row["port"], row["root_username"], row["root_password"], row["uuid"], row["SourceIp"], row["SourcePort"]);
                    DictEZProcess[deviceId].StartInfo.CreateNoWindow = true;
                    // UseShellExecute must be false for stream redirection; with true, Start
                    // throws instead of launching the process.
                    DictEZProcess[deviceId].StartInfo.UseShellExecute = false;
                    DictEZProcess[deviceId].StartInfo.RedirectStandardInput = true;
                    DictEZProcess[deviceId].StartInfo.RedirectStandardOutput = true;
                    // The handler is attached before Start, so the first output line is not
                    // missed; each line then raises EZProcess_OutputDataReceived on a background
                    // thread, not the UI thread.
                    DictEZProcess[deviceId].OutputDataReceived += EZProcess_OutputDataReceived;
                    DictEZProcess[deviceId].Start();
                    // Without BeginOutputReadLine the redirected output is never read and the
                    // OutputDataReceived event never fires.
                    DictEZProcess[deviceId].BeginOutputReadLine();

                    Debug.WriteLine("[QEZ_Connect] started for Device ID " + deviceId + ". Waiting for response...");
                }
            }
        }

        /// <summary>
        /// Runs once per output line of any helper process; the sender is the Process, which is
        /// matched back to its device ID by reference.
        /// </summary>
        private void EZProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // e.Data is null once the output stream closes, and lines containing "No test" are
            // dropped without logging.
            if (e.Data != null && !e.Data.Contains("No test"))
            {
                Debug.WriteLine("[QEZ_Connect] received response:  " + e.Data);

                // A restart needs both phrases in the same line; a line holding only one of them
                // is logged and ignored.
                if (e.Data.Contains("connection failed") && e.Data.Contains("Failed to communicate"))
                {
                    Console.WriteLine("EDATA CON " + e.Data);
                    // Both lookups scan the dictionary for the entry whose value is this same
                    // Process object, once for the key and once for the value.
                    string deviceId = DictEZProcess.FirstOrDefault(x => x.Value == (Process)sender).Key;
                    Process pro = DictEZProcess.FirstOrDefault(x => x.Value == (Process)sender).Value;

                    // The same Process object is reused, so the restart runs with the StartInfo
                    // and arguments of the first start, and the handler attached in
                    // StartEZProcesses stays attached.
                    pro.Kill();
                    pro.CancelOutputRead();
                    pro.Start();
                    pro.BeginOutputReadLine();
                    Debug.WriteLine("[QEZ_Connect] restarted for Device ID " + deviceId + ". Waiting for response...");
                }
            }
        }

        /// <summary>
        /// Macro to instantiate a WCF ServiceHost for every feature in the client application.
        /// </summary>
        private void OpenMessageServiceHost()
        {
            MsgService = new MessageService();
            MsgService.OnMessageReceived += MsgService_OnCustomMessageReceived;
            // The host is built around this existing MessageService instance, so the
            // OnMessageReceived handler attached above is the one that receives the calls.
            SvcHost = new ServiceHost(MsgService, new Uri("net.pipe://localhost"));
            NetNamedPipeBinding binding = new NetNamedPipeBinding();
            // The ten-day receive timeout keeps idle pipe sessions open; under the binding default
            // of ten minutes, an idle session would be dropped.
            binding.ReceiveTimeout = TimeSpan.FromDays(10);
            SvcHost.AddServiceEndpoint(typeof(IMessageService), binding, "CMSMessageService");
            SvcHost.Open();


            // Keys 1 to 4 are the block IDs carried in layout messages, and the OnLMouseButtonUp
            // branch uses the same keys to reach every other block's callback.
            DictMsgService = new Dictionary<int, MessageService>();
            DictSvcHost = new Dictionary<int, ServiceHost>();
            
            // i runs from 1 to 4 inclusive, so the endpoint names end in 1, 2, 3 and 4.
            for (int i = 1; i < 5; i++)
            {
                DictMsgService[i] = new MessageService();
                DictMsgService[i].OnMessageReceived += MsgService_OnLayoutMessageReceived;
                NetNamedPipeBinding binding2 = new NetNamedPipeBinding();
                binding2.ReceiveTimeout = TimeSpan.FromDays(10);
                DictSvcHost[i] = new ServiceHost(DictMsgService[i], new Uri("net.pipe://localhost"));
                DictSvcHost[i].AddServiceEndpoint(typeof(IMessageService), binding2, "CMSMessageService" + i.ToString());
                DictSvcHost[i].Open();
            }

            // The event host gets its own MessageService so its messages go to
            // MsgService_OnEventMessageReceived and not to the custom or layout handlers.
            MsgServiceEvent = new MessageService();
            MsgServiceEvent.OnMessageReceived += MsgService_OnEventMessageReceived;
            SvcHostEvent = new ServiceHost(MsgServiceEvent, new Uri("net.pipe://localhost"));
            NetNamedPipeBinding binding3 = new NetNamedPipeBinding();
            binding3.ReceiveTimeout = TimeSpan.FromDays(10);
            SvcHostEvent.AddServiceEndpoint(typeof(IMessageService), binding, "CMSMessageServiceE");
            SvcHostEvent.Open();

        }

        /// <summary>
        /// Receives custom messages and executes corresponding method implementation.
        /// </summary>
        private void MsgService_OnCustomMessageReceived(string message)
        {
            // The text before the first '=' is the method name and the text up to the next '=' is
            // the parameter; for example, "OnChannelHighRes=12" gives OnChannelHighRes and "12". A
            // message without '=' throws IndexOutOfRangeException at index 1.
            string callbackMethod = message.Split('=')[0];
            string callbackParam = message.Split('=')[1];
            // Both names lead to SelectCustomLive, with true for high resolution and false for
            // medium; any other name is ignored.
            if (callbackMethod == "OnChannelHighRes")
            {
                SelectCustomLive(callbackParam, true);
            }
            else if (callbackMethod == "OnChannelMedRes")
            {
                SelectCustomLive(callbackParam, false);
            }
        }

        /// <summary>
        /// Receives event messages and executes corresponding method implementation.
        /// </summary>
        private void MsgService_OnEventMessageReceived(string message)
        {
            string callbackMethod = message.Split('=')[0];
            string callbackParam = message.Split('=')[1];
            // Only OnClose is acted on, and its parameter is not used.
            if (callbackMethod == "OnClose")
            {
                grLive.Children.Remove(HostEvent);
            }
        }

        /// <summary>
        /// Receives layout-specific messages and executes relevant methods.
        /// </summary>
        private void MsgService_OnLayoutMessageReceived(string message)
        {
            string callbackMethod = message.Split('=')[0];
            string callbackParam = message.Split('=')[1];
            // The parameter is split on commas: values[0] is a device ID in the channel and mouse
            // branches, while values[1] is a block ID in most branches and a flag in OnKeyUp. For
            // example, "OnChannelHighRes=7,3" calls HandleBigLayoutHighRes("7", "3").
            string[] values = callbackParam.Split(',');
            Debug.WriteLine("Message received..");
            if (callbackMethod == "OnChannelHighRes")
            {
                HandleBigLayoutHighRes(values[0], values[1]);
            }
            else if (callbackMethod == "OnChannelMedRes")
            {
                HandleBigLayoutMedRes(values[0]);
            }
            else if (callbackMethod == "OnLMouseButtonDown")
            {
                // While HandleBigLayoutHighRes has a device scaled up, a button press starts no
                // drag.
                if (ScaledDevice != null)
                {
                    return;
                }
                // The drag state is reset first, so a press on an ID that is not in ListLive
                // leaves IsDraggingLive false and later OnMouseMove messages do nothing.
                IsDraggingLive = false;
                DraggedDeviceId = values[0];
                Device live = Controller.ListLive.Find(delegate (Device dev)
                {
                    return dev.DeviceId == values[0];
                });
                if (live != null)
                {
                    IsDraggingLive = true;
                    DraggedItem = live;
                    // IsMDTimerTicked is cleared before TimerLiveDrag starts, and OnMouseMove does
                    // nothing until it is true again.
                    IsMDTimerTicked = false;
                    TimerLiveDrag.Start();
                }
            }
            else if (callbackMethod == "OnMouseMove")
            {
                // The drag popups open only when a drag began on a known live device, liveBorder
                // is fully on screen and IsMDTimerTicked is true, checked in that order.
                if (!IsDraggingLive)
                    return;
                if (!IsElementFullyOnScreen(liveBorder))
                {
                    return;
                }
                if (!IsMDTimerTicked)
                    return;
                // This block runs once per drag, because later moves find popupDragHelper already
                // open; values[1] must be an integer or Int32.Parse throws FormatException.
                if (!popupDragHelper.IsOpen)
                {
                    DragSourceBlockId = Int32.Parse(values[1]);
                    popupDragHelper.IsOpen = true;
                    // The drop zone takes grLive's current rendered size so that it covers the
                    // whole live grid.
                    popupDropZone.Width = grLive.ActualWidth;
                    popupDropZone.Height = grLive.ActualHeight;
                    popupDropZone.IsOpen = true;
                }
            }
            else if (callbackMethod == "OnLMouseButtonUp")
            {
                // Every block whose key differs from values[1] gets "UnselectAll=0,0" through its
                // callback, leaving the selection only in the sending block; this runs even when a
                // device is scaled.
                for (int i = 1; i < 5; i++)
                {
                    if (i.ToString() != values[1])
                        DictMsgService[i].Callback.SendCallbackMessage(String.Format("UnselectAll=0,0"));
                }
                if (ScaledDevice != null)
                {
                    return;
                }
                // ClickedLiveDevice is null when the ID is not in ListLive, and it is set before
                // TimerSelectClickedLive starts.
                ClickedLiveDevice = Controller.ListLive.Find(delegate (Device dev)
                {
                    return dev.DeviceId == values[0];
                });
                Device dvdata = Controller.ListDevice.Find(delegate (Device dev)
                {
                    return dev.DeviceId == values[0];
                });
                // With no matching device, the table selection and scroll position are left
                // unchanged.
                if (dvdata != null)
                {
                    dgDeviceTable.SelectedItem = dvdata;
                    dgDeviceTable.ScrollIntoView(dvdata);
                }
                TimerSelectClickedLive.Start();
                ResetDragDrop();
            }
            else if (callbackMethod == "OnRMouseButtonUp")
            {
                // An empty device ID passes null to RMouseButtonUpAction, while a nonempty ID with
                // no match in ListDevice causes no call at all.
                if (values[0] != "")
                {
                    Device dvRm = Controller.ListDevice.Find(delegate (Device dev)
                    {
                        return dev.DeviceId == values[0];
                    });
                    if (dvRm != null)
                        RMouseButtonUpAction(dvRm);
                }
                else
                {
                    RMouseButtonUpAction(null);
                }
            }
            else if (callbackMethod == "OnCloseHover")
            {
                Device dvCh = Controller.ListDevice.Find(delegate (Device dev)
                {
                    return dev.DeviceId == values[0];
                });
                if (dvCh != null)
                    ShowCloseHover(dvCh);
            }
            else if (callbackMethod == "OnKeyUp")
            {
                // When the window is not full screen, only a values[1] of "1" enters full screen;
                // when it is already full screen, any OnKeyUp restores it whatever the values are.
                if (!isLiveFullScreen && values[1] == "1")
                {
                    GoFullScreen();
                }
                else if (isLiveFullScreen)
                {
                    RestoreFullScreen();
                }
            }
        }

        /// <summary>
        /// Handles the visual layout transformation.
        /// </summary>
        private void HandleBigLayoutHighRes(string deviceId, string blockId)
        {
            // Blocks form a 2x2 grid: 1 is top-left, 2 top-right, 3 bottom-left and 4
            // bottom-right. Setting the other row and column to 0* leaves the chosen block filling
            // the grid. Block 3, for example, zeroes Row1 and Col2 and keeps Row2 and Col1.
            if (blockId == "1")
            {
                Row2.Height = new GridLength(0, GridUnitType.Star);
                Col2.Width = new GridLength(0, GridUnitType.Star);
            }
            else if (blockId == "2")
            {
                Row2.Height = new GridLength(0, GridUnitType.Star);
                Col1.Width = new GridLength(0, GridUnitType.Star);
            }
            else if (blockId == "3")
            {
                Row1.Height = new GridLength(0, GridUnitType.Star);
                Col2.Width = new GridLength(0, GridUnitType.Star);
            }
            else if (blockId == "4")
            {
                Row1.Height = new GridLength(0, GridUnitType.Star);
                Col1.Width = new GridLength(0, GridUnitType.Star);
            }

            // A blockId outside 1 to 4 leaves the grid unchanged, but the timer start and the
            // state changes below still run.
            TimerProcessResize.Start();

            Device srcLive = Controller.ListLive.Find(delegate (Device dev)
            {
                return dev.DeviceId == deviceId;
            });
            // ScaledDevice becomes null when deviceId is not in ListLive; while it is non-null,
            // drag and left-click handling in the layout handler stop early.
            ScaledDevice = srcLive;
            this.cbRes.SelectedValue = "H";
            IsMediumRes = false;
        }

        /// <summary>
        /// Handles visual layout transformation.
        /// </summary>
        private void HandleBigLayoutMedRes(string deviceId)
        {
            // Setting 50* on both rows and columns undoes HandleBigLayoutHighRes and splits the
            // grid into four equal quarters; deviceId is not used.
            Row1.Height = new GridLength(50, GridUnitType.Star);
            Col1.Width = new GridLength(50, GridUnitType.Star);
            Row2.Height = new GridLength(50, GridUnitType.Star);
            Col2.Width = new GridLength(50, GridUnitType.Star);
            TimerProcessResize.Start();
            // Clearing ScaledDevice lets the layout handler accept drag and click messages again.
            ScaledDevice = null;
            this.cbRes.SelectedValue = "M";
            IsMediumRes = false;
        }

        /// <summary>
        /// Callback for WCF MessageService.
        /// Enables full-screen of channel with specific deviceId.
        /// </summary>
        private void SelectCustomLive(String deviceId, bool enable)
        {
            // Every live border and the list selection are cleared first, even when no device
            // matches the ID.
            foreach (Live uls in ListUCLive)
            {
                uls.border.BorderThickness = new Thickness(0);
            }
            lbLive.UnselectAll();
            // The linear search stops at the first match. IsDVR "1" passes false as the third
            // argument to EnableDisablePTZControls and any other value passes true, while the
            // other arguments are the same.
            for (int i = 0; i < Controller.ListDevice.Count; i++)
            {
                if (Controller.ListDevice[i].DeviceId == deviceId)
                {
                    if (Controller.ListDevice[i].IsDVR == "1")
                        EnableDisablePTZControls(enable, Controller.ListDevice[i], false, false, true);
                    else
                        EnableDisablePTZControls(enable, Controller.ListDevice[i], true, false, true);
                    return;
                }
            }

        }

        private void grMiddle_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the side grids as wide as their columns' current rendered widths whenever the
            // middle grid resizes.
            grLeft.Width = LeftColumn.ActualWidth;
            grRight.Width = Right.ActualWidth;
        }

        private void SetDateTime()
        {
        }

        private void SetCultureInfo()
        {
            // The match is a lower-cased substring test against either the English or the native
            // name, and the first matching branch wins in this order. For example, "Chinese
            // (Traditional)" gives zh-TW, and a language matching no branch gives the invariant
            // culture.
            if (StrLang.ToLower().Contains("chinese") || StrLang.ToLower().Contains("中文"))
            {
                CurrentCulture = new CultureInfo("zh-TW");
            }
            else if (StrLang.ToLower().Contains("czech") || StrLang.ToLower().Contains("čeština"))
            {
                CurrentCulture = new CultureInfo("cs-CZ");
            }
            else if (StrLang.ToLower().Contains("russian") || StrLang.ToLower().Contains("ру́сский"))
            {
                CurrentCulture = new CultureInfo("ru-RU");
            }
            else if (StrLang.ToLower().Contains("french") || StrLang.ToLower().Contains("français"))
            {
                CurrentCulture = new CultureInfo("fr-FR");
            }
            else if (StrLang.ToLower().Contains("japanese") || StrLang.ToLower().Contains("日本語"))
            {
                CurrentCulture = new CultureInfo("ja-JP");
            }
            else if (StrLang.ToLower().Contains("vietnamese") || StrLang.ToLower().Contains("tiếng việt"))
            {
                CurrentCulture = new CultureInfo("vi-VN");
            }
            else if (StrLang.ToLower().Contains("indonesian") || StrLang.ToLower().Contains("indonesia"))
            {
                CurrentCulture = new CultureInfo("id-ID");
            }
            else
            {
                CurrentCulture = CultureInfo.InvariantCulture;
            }
        }

        /// <summary>
        /// Setter for selected layout.
        /// </summary>
        private void SetSelectedLayout(int layoutId)
        {
            ToggleLayoutButtons(layoutId);
        }

        /// <summary>
        /// Reloads the devices for the search string and current user, then copies localized texts
        /// into every device. It binds either the whole list or the page selected by IPage, and
        /// groups the rows by DeviceParentId.
        /// </summary>
        private void LoadDeviceTable(string searchingString)
        {
            Controller.LoadDeviceList(searchingString, StrCurrentUserId);
            ListCollectionView collectionView;

            // The texts are written into each Device on every load, so the bound tooltips and
            // context menus read them from the item itself.
            foreach (Device item in Controller.ListDevice)
            {
                item.TooltipBtnPlayback = HtLang["MW:btnPlayback"].ToString();
                item.DevContextMenuLiveHeader = HtLang["MW:devContextMenuLive"].ToString();
                item.DevContextMenuAddToLiveHeader = HtLang["MW:devContextMenuAddToLive"].ToString();
                item.DevContextMenuAddToVideoGroupHeader = HtLang["MW:devContextMenuAddToVideoGroup"].ToString();
                item.DevContextMenuStartRecordingHeader = HtLang["MW:devContextMenuStartRecording"].ToString();
                item.DevContextMenuStopRecordingHeader = HtLang["MW:devContextMenuStopRecording"].ToString();
                item.DevContextMenuRecordingPlaybackHeader = HtLang["MW:devContextMenuRecordingPlayback"].ToString();
                item.DevContextMenuBackupRecordingHeader = HtLang["MW:devContextMenuBackupRecording"].ToString();
                item.DevContextMenuAddNVRDVRChHeader = HtLang["MW:devContextMenuAddNVRDVRCh"].ToString();
                item.DevContextMenuUpdateDeviceHeader = HtLang["MW:devContextMenuUpdateDevice"].ToString();
                item.DevContextMenuSetPTZHeader = HtLang["MW:devContextMenuSetPTZ"].ToString();
                item.DevContextMenuRenameDeviceHeader = HtLang["MW:devContextMenuRenameDevice"].ToString();
                item.DevContextMenuDeleteDeviceHeader = HtLang["MW:devContextMenuDeleteDevice"].ToString();
                item.DevContextMenuOpenDevWebHeader = HtLang["MW:devContextMenuOpenDevWeb"].ToString();
                item.DevContextMenuBackupDeviceHeader = HtLang["MW:devContextMenuBackupDevice"].ToString();
                item.DevContextMenuUpdateFirmwareHeader = HtLang["MW:devContextMenuUpdateFirmware"].ToString();
            }

            // more than 200 devices
            if (Controller.ListDevice.Count > 200)
            {
                // For example, with an INT_PAGE_LIMIT of 100, 250 devices and IPage 3, start is
                // 200 and duration is 250 - 200 = 50, which stays under the limit.
                int start = (IPage - 1) * INT_PAGE_LIMIT;
                int duration = Controller.ListDevice.Count - (IPage - 1) * INT_PAGE_LIMIT;
                if (duration > INT_PAGE_LIMIT)
                    duration = INT_PAGE_LIMIT;
                // IPage must lie between 1 and the page count; otherwise start or duration falls
                // outside the list and GetRange throws.
                List<Device> subset = Controller.ListDevice.GetRange(start, duration);
                collectionView = new ListCollectionView(subset);
                txtPage.Text = IPage.ToString();
                txtPagePerm.Text = IPage.ToString();
                // The page count rounds up, so 250 devices at 100 per page give 2.5, which becomes
                // 3.
                int totalPage = (int)Math.Ceiling((double)Controller.ListDevice.Count / INT_PAGE_LIMIT);
                txtTotalPages.Text = totalPage.ToString();

                // special handling if there is one page only
                if (totalPage > 1)
                {
                    // First and Prev are enabled only after page 1, and Next and Last only before
                    // the final page.
                    if (IPage > 1)
                    {
                        btnFirstPage.IsEnabled = true;
                        btnPrevPage.IsEnabled = true;
                    }
                    else
                    {
                        btnFirstPage.IsEnabled = false;
                        btnPrevPage.IsEnabled = false;
                    }
                    txtPage.IsEnabled = true;
                    if (IPage < totalPage)
                    {
                        btnNextPage.IsEnabled = true;
                        btnLastPage.IsEnabled = true;
                    }
                    else
                    {
                        btnNextPage.IsEnabled = false;
                        btnLastPage.IsEnabled = false;
                    }
                }
                else
                {
                    btnFirstPage.IsEnabled = false;
                    btnPrevPage.IsEnabled = false;
                    txtPage.IsEnabled = false;
                    btnNextPage.IsEnabled = false;
                    btnLastPage.IsEnabled = false;
                }
                panelPaging.Visibility = Visibility.Visible;
                // Paged mode gives the table 80 star units and the pager 5; unpaged mode gives the
                // table 85 and the pager 0, so the pager row takes no height.
                this.rowDeviceTable.Height = (GridLength)GLConverter.ConvertFromString("80*");
                this.rowDevicePager.Height = (GridLength)GLConverter.ConvertFromString("5*");
            }
            // 200 devices or less
            else
            {
                collectionView = new ListCollectionView(Controller.ListDevice);
                panelPaging.Visibility = Visibility.Collapsed;
                this.rowDeviceTable.Height = (GridLength)GLConverter.ConvertFromString("85*");
                this.rowDevicePager.Height = (GridLength)GLConverter.ConvertFromString("0*");
            }
            
            // Grouping is added in both branches; in paged mode, groups cover only the devices on
            // the current page.
            collectionView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(Device.DeviceParentId)));
            dgDeviceTable.ItemsSource = collectionView;
            dgDeviceTable.Items.Refresh();
            // An empty search string also resets the search box and buttons, and the paging
            // handlers always pass "".
            if (searchingString == "")
            {
                this.txtSearchDevice.Text = "";
                this.btnClearSearch.Visibility = Visibility.Hidden;
                btnSearchDevice.Visibility = Visibility.Visible;
            }
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            IPage = 1;
            LoadDeviceTable("");
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // The Prev and Next buttons are disabled at the first and last page, which keeps IPage
            // inside the range that GetRange accepts.
            IPage--;
            LoadDeviceTable("");
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            IPage++;
            LoadDeviceTable("");
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // The last page uses the same rounding-up division as LoadDeviceTable, over the list
            // from the most recent load.
            IPage = (int)Math.Ceiling((double)Controller.ListDevice.Count / INT_PAGE_LIMIT);
            LoadDeviceTable("");
        }

        private void txtPage_KeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                // A typed page is accepted only on Return and only when it lies in 1 to the page
                // count; any other input puts the current page number back into the box.
                if(int.TryParse(txtPage.Text, out int p))
                {
                    if (p > 0 && p <= (int)Math.Ceiling((double)Controller.ListDevice.Count / INT_PAGE_LIMIT))
                    {
                        IPage = p;
                        LoadDeviceTable("");
                    }
                    else
                        txtPage.Text = IPage.ToString();
                }
                else
                    txtPage.Text = IPage.ToString();
            }
        }

        private void LoadGroupList()
        {
            Controller.LoadGroupList();
            foreach (Group item in Controller.ListGroup)
            {
                item.TooltipStackPanelGroup = HtLang["MW:stackPanelGroup"].ToString();
                item.GroupContextMenuLiveHeader = HtLang["MW:groupContextMenuLive"].ToString();
                // A GroupLayout of "0" overwrites the tooltip and live header set just above with
                // the audio-group texts.
                if (item.GroupLayout == "0")
                {
                    item.TooltipStackPanelGroup = HtLang["MW:stackPanelAudioGroup"].ToString();
                    item.GroupContextMenuLiveHeader = HtLang["MW:groupContextMenuAudio"].ToString();
                }
                item.GroupContextMenuEditHeader = HtLang["MW:groupContextMenuEdit"].ToString();
                item.GroupContextMenuRenameHeader = HtLang["MW:groupContextMenuRename"].ToString();
                item.GroupContextMenuDeleteHeader = HtLang["MW:groupContextMenuDelete"].ToString();
            }
            lbGroup.ItemsSource = Controller.ListGroup;
        }

        private void LoadUserGroupList()
        {
            Controller.LoadUserGroupList();
            foreach (UserGroup item in Controller.ListUserGroup)
            {
                item.TooltipStackPanelUserGroup = HtLang["MW:stackPanelUserGroup"].ToString();
                item.UserGroupContextMenuMembersHeader = HtLang["MW:userGroupContextMenuMembers"].ToString();
                item.UserGroupContextMenuEditHeader = HtLang["MW:userGroupContextMenuEdit"].ToString();
                item.UserGroupContextMenuDeleteHeader = HtLang["MW:userGroupContextMenuDelete"].ToString();
            }
            lbUserGroup.ItemsSource = Controller.ListUserGroup;
            lbUserGroup.Items.Refresh();
        }

        private int LoadLiveList(int layoutId, int layoutPage, bool isNew = true)
        {
            // The layout ID returned by Controller replaces the argument, and it is used for the
            // rest of the method and returned.
            layoutId = Controller.LoadLiveList(layoutId, layoutPage, StrCurrentUserId);
            lbLive.ItemsSource = Controller.ListLive;
            lbLive.Items.Refresh();

            // The same ListLive is bound to both the main live list and the full-screen dialog's
            // list, so both show the same devices.
            DialogFullScreen.lbLiveChannel.ItemsSource = Controller.ListLive;
            DialogFullScreen.lbLiveChannel.Items.Refresh();
            foreach (Device dv in Controller.ListLive)
            {
                dv.TooltipBtnRemoveLive = HtLang["MW:btnRemoveLive"].ToString();
            }

            // With isNew false, ListTextBlock and the drop zone are left as they were, but the
            // overlays are still updated for the layout.
            if (isNew)
            {
                ListTextBlock.Clear();
                List<string> fList2 = new List<string>();
                // Each slot gets one TextBlock: "m" plus its HTMap value, "l" plus its HTLive
                // value, "-1" for the IEventMonitor slot, or otherwise a device ID. fList2 queues
                // IDs displaced by those special slots, and each plain slot takes the oldest
                // queued ID and queues its own. For example, with ListLiveId 5,6,7 and HTMap set
                // for slot 0, the texts are "m…", "5" and "6". An ID of "0" is never queued.
                for (int i = 0; i < Controller.ListLiveId.Count; i++)
                {
                    ListTextBlock.Add(new TextBlock());
                    // Layouts 48 and 64 skip this mapping and show each ListLiveId entry as it is.
                    if (layoutId != 48 && layoutId != 64)
                    {
                        if (HTMap[i] != null)
                        {
                            ListTextBlock[i].Text = "m" + HTMap[i];
                            if (Controller.ListLiveId[i] != "0")
                                fList2.Add(Controller.ListLiveId[i]);
                        }
                        else if (HTLive[i] != null)
                        {
                            ListTextBlock[i].Text = "l" + HTLive[i];
                            if (Controller.ListLiveId[i] != "0")
                                fList2.Add(Controller.ListLiveId[i]);
                        }
                        else if (i == IEventMonitor)
                        {
                            ListTextBlock[i].Text = "-1";
                            if (Controller.ListLiveId[i] != "0")
                                fList2.Add(Controller.ListLiveId[i]);
                        }
                        else
                        {
                            if (fList2.Count > 0)
                            {
                                ListTextBlock[i].Text = fList2[0];
                                if (Controller.ListLiveId[i] != "0" && Controller.ListLiveId[i] != fList2[0])
                                    fList2.Add(Controller.ListLiveId[i]);
                                fList2.RemoveAt(0);
                            }
                            else
                            {
                                ListTextBlock[i].Text = Controller.ListLiveId[i];
                            }
                        }
                    }
                    else
                        ListTextBlock[i].Text = Controller.ListLiveId[i];

                    ListTextBlock[i].Background = System.Windows.Media.Brushes.Black;
                    ListTextBlock[i].Foreground = System.Windows.Media.Brushes.Black;
                }

                OpenDropZone(layoutId);
            }
            OpenCloseOverlays(layoutId);
            return layoutId;
        }

        private void LoadLayoutMembers(int layoutPage = 1)
        {
            Controller.LoadLayoutMembers(StrCurrentUserId);
        }
    }
}
