/*
 * Sets up the main window's startup state and runs the timer and worker handlers that hang off it.
 * InitializeAttributes resets the window's flags, counters and collections, then creates the
 * BackgroundWorkers and timers and wires them to handlers in other parts of the partial class. It
 * also opens the data layer and Controller and launches the helper processes. The tick handlers
 * here mostly run on the UI thread, and several are one-shot timers that stop themselves.
 * TimerEventList_Tick drives event alerts: it overlays a live or playback tile on the monitor cell
 * chosen by IEventMonitor, and TimerEventLive later removes the live tile.
 */
namespace VMS
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using DataAccessLibrary;
    using VMS.CustomMessageBox.WPFControls;
    using JoystickProcess.UI;

    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region Methods

        /// <summary>
        /// Because it creates the timers and workers, this method must run before anything starts
        /// them. OnlineTimer is the only timer it starts itself; every DispatcherTimer built here
        /// begins stopped and does nothing until its Start is called.
        /// </summary>
        private void InitializeAttributes(bool isPlus)
        {
            SetSplashText("Initializing CMS data...");
            // KillAll runs before any state is reset and before this method launches its own
            // processes further down.
            KillAll(true, false);

            IsUserLogin = true;
            IsLeftPanelVisible = true;
            IsRightPanelVisible = true;
            IsDeviceScanned = false;
            IsInit = false;
            IsResetFramerate = false;
            IsResetBitrate = false;
            IsLocal = true;
            IsPreparePTZConsole = false;
            IsPtzDirectionPressed = false;
            IsMDTimerTicked = false;
            IsRestartRecord = false;
            IsMediumRes = false;
            IsEZAdded = false;
            IsTiltDragStarted = false;
            IsPanDragStarted = false;
            IsStreamMediaServer = false;
            IsSoftwareDecoding = false;

            // IEventMonitor at -1 means no monitor cell is chosen, so TimerEventList_Tick falls
            // through to map alerts until it is set to 0 or above.
            IAddDeviceCount = 0;
            IActivateSuccess = 0;
            IWaitRecordStatus = 0;
            IEventMonitor = -1;

            StrDevicePrefix = "Device";
            StrMainMessage = "";
            StrSubMessage = "";
            StrCurrentPB = "";
            StrPBDeviceId = "0";
            StrLang = "English";
            StrRecSettingStat = "0";
            StrLoginPrompt = "";
            StrMaxMapID = "0";

            BrushConvert = new BrushConverter();
            ThickConvert = new ThicknessConverter();
            ScaledDevice = null;
            SelectedDevicePB = null;

            // Rows and columns added with no size default to one star each, so GridBigLayout
            // starts as an even 2x2 grid.
            GridBigLayout = new Grid();
            Row1 = new RowDefinition();
            Row2 = new RowDefinition();
            Col1 = new ColumnDefinition();
            Col2 = new ColumnDefinition();
            GridBigLayout.RowDefinitions.Add(Row1);
            GridBigLayout.RowDefinitions.Add(Row2);
            GridBigLayout.ColumnDefinitions.Add(Col1);
            GridBigLayout.ColumnDefinitions.Add(Col2);

            ListExpanderState = new List<bool>();
            ListAddChannels = new List<int>();
            ListVloss = new List<int>();
            ListNotAddedVloss = new List<int>();
            ListExceededRec = new List<string>();
            ListOpenedMapId = new List<string>();
            ListCurrentlyAddedName = new List<string>();
            ListCurrentlyAddedAddr = new List<string>();
            ListCurrentlyAddedNvrAddr = new List<string>();
            ListTextBlock = new List<TextBlock>();
            ListClosePanel = new List<StackPanel>();
            ListMaximImage = new List<Image>();
            ListCloseImage = new List<Image>();
            ListCannotLive = new List<Device>();
            ListNotAllowLive = new List<Device>();
            ListCannotGroup = new List<Device>();
            ListNotAllowGroup = new List<Device>();
            ListUCMap = new List<Map>();
            ListUCLive = new List<Live>();
            ListCurrentlyAddedNvrInfo = new List<List<NVR>>();
            HTMap = new Hashtable();
            HTLive = new Hashtable();
            DictChannelsToAdd = new Dictionary<string, Dictionary<int, bool>>();
            DictMapLive = new Dictionary<string, Border>();
            DictStartedRec = new Dictionary<string, Device>();
            DictEZProcess = new Dictionary<string, Process>();

            // The data layer and the Controller are both built from StrDBClass, so it must already
            // hold the database class name when this method runs.
            DataAccess = new DataAccessLibrary.DataAccess(StrDBClass, "");
            this.Controller = new Controller(StrDBClass);

            // DoWork runs on a thread-pool thread, while ProgressChanged and RunWorkerCompleted
            // are raised through the synchronization context captured by RunWorkerAsync, which is
            // the UI thread when started from the UI. ReportProgress throws on any worker below
            // that was not built with WorkerReportsProgress = true.
            WorkerScanner = new BackgroundWorker();
            WorkerScanner.DoWork += WorkerScanner_DoWork;
            WorkerScanner.RunWorkerCompleted += WorkerScanner_RunWorkerCompleted;

            WorkerAdder = new BackgroundWorker { WorkerReportsProgress = true };
            WorkerAdder.DoWork += WorkerAdder_DoWork;
            WorkerAdder.ProgressChanged += WorkerAdder_ProgressChanged;
            WorkerAdder.RunWorkerCompleted += WorkerAdder_RunWorkerCompleted;

            WorkerAdderManual = new BackgroundWorker { WorkerReportsProgress = true };
            WorkerAdderManual.DoWork += WorkerAdderManual_DoWork;
            WorkerAdderManual.ProgressChanged += WorkerAdderManual_ProgressChanged;
            WorkerAdderManual.RunWorkerCompleted += WorkerAdderManual_RunWorkerCompleted;

            WorkerAdderEZ = new BackgroundWorker();
            WorkerAdderEZ.DoWork += WorkerAdderEZ_DoWork;
            WorkerAdderEZ.RunWorkerCompleted += WorkerAdderEZ_RunWorkerCompleted;

            WorkerChannels = new BackgroundWorker { WorkerReportsProgress = true };
            WorkerChannels.DoWork += WorkerChannels_DoWork;
            WorkerChannels.ProgressChanged += WorkerChannels_ProgressChanged;
            WorkerChannels.RunWorkerCompleted += WorkerChannels_RunWorkerCompleted;

            // WorkerPreset allows progress reports and cancellation, but no ProgressChanged
            // handler is attached here, so its reports reach no handler from this method.
            WorkerPreset = new BackgroundWorker { WorkerSupportsCancellation = true, WorkerReportsProgress = true };
            WorkerPreset.DoWork += WorkerPreset_DoWork;
            WorkerPreset.RunWorkerCompleted += WorkerPreset_RunWorkerCompleted;

            WorkerStartRecord = new BackgroundWorker { WorkerReportsProgress = true };
            WorkerStartRecord.DoWork += WorkerStartRecord_DoWork;
            WorkerStartRecord.ProgressChanged += WorkerStartRecord_ProgressChanged;
            WorkerStartRecord.RunWorkerCompleted += WorkerStartRecord_RunWorkerCompleted;

            WorkerStopRecord = new BackgroundWorker { WorkerReportsProgress = true };
            WorkerStopRecord.DoWork += WorkerStopRecord_DoWork;
            WorkerStopRecord.ProgressChanged += WorkerStopRecord_ProgressChanged;
            WorkerStopRecord.RunWorkerCompleted += WorkerStopRecord_RunWorkerCompleted;

            WorkerBackup = new BackgroundWorker();
            WorkerBackup.DoWork += WorkerBackup_DoWork;
            WorkerBackup.RunWorkerCompleted += WorkerBackup_RunWorkerCompleted;

            WorkerActivate = new BackgroundWorker();
            WorkerActivate.DoWork += WorkerActivate_DoWork;
            WorkerActivate.RunWorkerCompleted += WorkerActivate_RunWorkerCompleted;

            WorkerLimit = new BackgroundWorker();
            WorkerLimit.DoWork += WorkerLimit_DoWork;
            WorkerLimit.RunWorkerCompleted += WorkerLimit_RunWorkerCompleted;

            WorkerOnline = new BackgroundWorker();
            WorkerOnline.DoWork += WorkerOnline_DoWork;
            WorkerOnline.RunWorkerCompleted += WorkerOnline_RunWorkerCompleted;

            WorkerBackupConfig = new BackgroundWorker();
            WorkerBackupConfig.DoWork += WorkerBackupConfig_DoWork;
            WorkerBackupConfig.RunWorkerCompleted += WorkerBackupConfig_RunWorkerCompleted;

            WorkerUpdate = new BackgroundWorker();
            WorkerUpdate.DoWork += WorkerUpdate_DoWork;
            WorkerUpdate.RunWorkerCompleted += WorkerUpdate_RunWorkerCompleted;

            // Only WorkerPreset and WorkerSilentUpdate set WorkerSupportsCancellation; calling
            // CancelAsync on any other worker here throws InvalidOperationException.
            WorkerSilentUpdate = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            WorkerSilentUpdate.DoWork += WorkerSilentUpdate_DoWork;
            WorkerSilentUpdate.ProgressChanged += WorkerSilentUpdate_ProgressChanged;
            WorkerSilentUpdate.RunWorkerCompleted += WorkerSilentUpdate_RunWorkerCompleted;

            Worker80X = new BackgroundWorker();
            Worker80X.DoWork += Worker80X_DoWork;
            Worker80X.RunWorkerCompleted += Worker80X_RunWorkerCompleted;

            WorkerCheckNewVersion = new BackgroundWorker();
            WorkerCheckNewVersion.DoWork += WorkerCheckNewVersion_DoWork;
            WorkerCheckNewVersion.RunWorkerCompleted += WorkerCheckNewVersion_RunWorkerCompleted;

            WorkerRefreshStatus = new BackgroundWorker();
            WorkerRefreshStatus.DoWork += WorkerRefreshStatus_DoWork;
            WorkerRefreshStatus.RunWorkerCompleted += WorkerRefreshStatus_RunWorkerCompleted;

            WorkerEditDevice = new BackgroundWorker();
            WorkerEditDevice.DoWork += WorkerEditDevice_DoWork;
            WorkerEditDevice.RunWorkerCompleted += WorkerEditDevice_RunWorkerCompleted;

            WorkerInit = new BackgroundWorker();
            WorkerInit.DoWork += WorkerInit_DoWork;
            WorkerInit.RunWorkerCompleted += WorkerInit_RunWorkerCompleted;

            WorkerRecData = new BackgroundWorker();
            WorkerRecData.DoWork += WorkerRecData_DoWork;
            WorkerRecData.RunWorkerCompleted += WorkerRecData_RunWorkerCompleted;

            WorkerAlarm = new BackgroundWorker();
            WorkerAlarm.DoWork += WorkerAlarm_DoWork;
            WorkerAlarm.RunWorkerCompleted += WorkerAlarm_RunWorkerCompleted;

            // DispatcherTimer ticks on the dispatcher thread, so these handlers can touch controls
            // directly; a long handler delays later ticks instead of overlapping them.
            TimerPlayback = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            TimerPlayback.Tick += TimerPlayback_Tick;
            TimerHighRes = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            TimerHighRes.Tick += TimerHighRes_Tick;
            TimerLiveOpen = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
            TimerLiveOpen.Tick += TimerLiveOpen_Tick;
            TimerLiveDrop = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
            TimerLiveDrop.Tick += TimerLiveDrop_Tick;
            TimerLiveDrag = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
            TimerLiveDrag.Tick += TimerLiveDrag_Tick;
            TimerRecordSetting = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            TimerRecordSetting.Tick += TimerRecordSetting_Tick;
            TimerEditIP = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            TimerEditIP.Tick += TimerEditIP_Tick;
            TimerRestartRecord = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            TimerRestartRecord.Tick += TimerRestartRecord_Tick;
            TimerRecordStatus = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            TimerRecordStatus.Tick += TimerRecordStatus_Tick;
            // Intervals run from 100 ms for UI follow-ups up to 50 minutes for TimerKeepDBAlive
            // and one hour for TimerRecData.
            TimerKeepDBAlive = new DispatcherTimer { Interval = TimeSpan.FromMinutes(50) };
            TimerKeepDBAlive.Tick += TimerKeepDBAlive_Tick;
            TimerNewVersion = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
            TimerNewVersion.Tick += TimerNewVersion_Tick;
            TimerDataSync = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            TimerDataSync.Tick += TimerDataSync_Tick;
            TimerEventList = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            TimerEventList.Tick += TimerEventList_Tick;
            // new TimeSpan(0, 0, 10) is 10 seconds, the time an event live tile stays on screen
            // before TimerEventLive_Tick removes it.
            TimerEventLive = new DispatcherTimer { Interval = new TimeSpan(0, 0, 10) };
            TimerEventLive.Tick += TimerEventLive_Tick;

            // System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread, so
            // its handler needs the dispatcher before it touches controls. The interval is 10000
            // ms, that is 10 seconds, and it is set again with the same value.
            OnlineTimer = new System.Timers.Timer(10000);
            OnlineTimer.Elapsed += OnlineTimer_FirstElapsed;
            OnlineTimer.Interval = 10000;
            OnlineTimer.Start();

            // Both resize timers share RESIZE_PROCESS_WAIT_TIME, so changing that constant changes
            // both delays.
            TimerProcessResize = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(RESIZE_PROCESS_WAIT_TIME) };
            TimerProcessResize.Tick += TimerProcessResize_Tick;
            TimerEventResize = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(RESIZE_PROCESS_WAIT_TIME) };
            TimerEventResize.Tick += TimerEventResize_Tick;
            TimerDrag = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
            TimerDrag.Tick += TimerDrag_Tick;
            TimerSelectClickedLive = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            TimerSelectClickedLive.Tick += TimerSelectClickedLive_Tick;
            TimerRecData = new DispatcherTimer { Interval = TimeSpan.FromHours(1) };
            TimerRecData.Tick += TimerRecData_Tick;
            TimerRecStream = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            TimerRecStream.Tick += TimerRecStream_Tick;

            TooltipIp = new ToolTip();
            txtIPAddress.ToolTip = TooltipIp;
            SBSlideDevices = new Storyboard();
            WinFormHost = new System.Windows.Forms.Integration.WindowsFormsHost();
            // Setting DataContext to the window itself makes XAML bindings resolve against its own
            // properties, whose changes reach the UI through INotifyPropertyChanged.
            this.DataContext = this;

            StartEZProcesses();

            // The record database is looked for first in the application base directory, then
            // under the path reached by two Directory.GetParent calls from it.
            var recordDbPath = AppDomain.CurrentDomain.BaseDirectory + "avm600system.db3";
            if (!File.Exists(recordDbPath))
            {
                recordDbPath = Directory.GetParent(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).ToString()) + "\\avm600system.db3";
            }

            RecordProcess = new Process();
            RecordProcess.StartInfo.FileName = "CMSRecordT.exe";
            // Only SQLite setups pass the database path; for example, the arguments become 0 1
            // false "C:\App\avm600system.db3". Any other StrDBClass gives an empty quoted last
            // argument.
            RecordProcess.StartInfo.Arguments = string.Format("0 {0} false \"{1}\"", 1, StrDBClass.Contains("SQLite") ? recordDbPath : "");
            Debug.WriteLine("Record Path: " + RecordProcess.StartInfo.Arguments);
            RecordProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            SetSplashText("Starting CMS Record...");
            // This Start is not guarded: if CMSRecordT.exe can't be launched, the exception leaves
            // the method and nothing after this line runs, including the IsPlus processes and
            // SyncWindow.
            RecordProcess.Start();

            // The branch reads the IsPlus property. After the two assignments below, imgPlugin
            // ends up collapsed and its column has zero width.
            if (IsPlus)
            {
                imgPlus.Visibility = Visibility.Visible;
                imgPlusLive.Visibility = Visibility.Visible;
                imgPlugin.Visibility = Visibility.Visible;
                imgPlugin.Visibility = Visibility.Collapsed;
                colPlugin.Width = (GridLength)GLConverter.ConvertFromString("0");

                // These two helper processes are also started without a try block, so a launch
                // failure ends initialization here.
                var pushProcess = new Process();
                pushProcess.StartInfo.FileName = "PushDataProcessor.exe";
                pushProcess.Start();

                var triggerProcess = new Process();
                triggerProcess.StartInfo.FileName = "TriggerRulesProcess.exe";
                triggerProcess.StartInfo.Arguments = StrDBClass;
                triggerProcess.Start();
            }

            // A missing or failing data server is only written to debug output, and initialization
            // continues without it.
            try
            {
                var dataServerProcess = new Process();
                dataServerProcess.StartInfo.FileName = "DataServer\\CMSDataServer.exe";
                dataServerProcess.Start();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Failed to start CMS Data Server: " + ex.Message);
            }

            // One Sync window is built here and reused; TimerDataSync_Tick shows it, and
            // btnSyncOK_Click handles its OK button.
            SyncWindow = new Sync();
            SyncWindow.Controller = Controller;
            SyncWindow.btnOK.Click += btnSyncOK_Click;
        }

        /// <summary>
        /// RunWorkerAsync throws InvalidOperationException on a busy worker, so an hourly tick that
        /// arrives while the previous fetch is still running is logged and skipped.
        /// </summary>
        private void TimerRecData_Tick(object sender, EventArgs e)
        {
            if (!WorkerRecData.IsBusy)
                WorkerRecData.RunWorkerAsync();
            else
                Debug.WriteLine("[RECDATA] WorkerRecData IsBusy...");
        }

        private void WorkerRecData_DoWork(object sender, DoWorkEventArgs e)
        {
            this.Controller.GetAllRecData();
        }

        /// <summary>
        /// Nothing is done on completion; an exception thrown by GetAllRecData ends up in e.Error,
        /// which is not read here.
        /// </summary>
        private void WorkerRecData_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// The timer keeps polling each second while any process named RecordSetting exists. Once
        /// none is left, it calls UpdateRecStatus once and stops itself.
        /// </summary>
        private void TimerRecStream_Tick(object sender, EventArgs e)
        {
            var recordSettingProcesses = Process.GetProcessesByName("RecordSetting");
            if (recordSettingProcesses.Length == 0)
            {
                this.Controller.UpdateRecStatus();
                TimerRecStream.Stop();
            }
        }

        /// <summary>
        /// A one-shot step: 200 ms after being started, it brings this window to the front, moves
        /// focus to grVMS and stops, so each Start gives exactly one activation.
        /// </summary>
        private void TimerDrag_Tick(object sender, EventArgs e)
        {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            SwitchToThisWindow(handle, false);
            grVMS.Focus();
            TimerDrag.Stop();
        }

        /// <summary>
        /// A one-shot step 100 ms after starting: it selects the clicked tile in lbLive only when
        /// no device is scaled, then stops whether or not it selected anything.
        /// </summary>
        private void TimerSelectClickedLive_Tick(object sender, EventArgs e)
        {
            if (ScaledDevice == null && ClickedLiveDevice != null)
            {
                lbLive.SelectedItem = ClickedLiveDevice;
            }
            TimerSelectClickedLive.Stop();
        }

        /// <summary>
        /// Runs every 2 seconds. It pulls new events into Controller.ListEvent and refreshes the
        /// grid, then shows the newest one as a live tile, a playback tile or a map alert, and
        /// finally plays the event sound.
        /// </summary>
        private void TimerEventList_Tick(object sender, EventArgs e)
        {
            int lastNewEventId = this.Controller.GetNewEvents();
            dgEvent.Items.Refresh();

            // A returned id of 0 means no new event, so the grid is refreshed but no alert or
            // sound is produced.
            if (lastNewEventId == 0 || this.Controller.ListEvent.Count == 0)
                return;

            // Event ids are stored as strings, so the numeric id is converted before comparing;
            // for example, 42 is matched against "42".
            var newEvent = this.Controller.ListEvent.Find(ev => ev.Id == lastNewEventId.ToString());
            var eventDevice = this.Controller.ListDevice.Find(dev => dev.DeviceId == newEvent.DeviceId);

            // A tile is overlaid only when a monitor cell is chosen and no earlier event live tile
            // is still showing. If neither toggle is checked or the device is unknown, this branch
            // shows nothing and maps are not alerted.
            if (IEventMonitor > -1 && !TimerEventLive.IsEnabled)
            {
                bool showLive = eventDevice != null && BtnEventLive != null && BtnEventLive.IsChecked == true;
                if (showLive)
                {
                    // The proxy is looked up by the event device's id in Controller.DictProxy.
                    var proxy = this.Controller.DictProxy[eventDevice.DeviceId];
                    // The last argument is true when Controller.StrCompany, lower-cased, contains
                    // a fixed company name.
                    LiveEvent = new Live(eventDevice, proxy, 1, false, true, IsStreamMediaServer, IsSoftwareDecoding, this.Controller.StrCompany.ToLower().Contains("honeywell"));
                    LiveEvent.border.BorderBrush = (Brush)BrushConvert.ConvertFrom("#FFFF6E25");
                    LiveEvent.border.BorderThickness = new Thickness(4);

                    // The tile copies the row, column and spans of ListBorder[IEventMonitor], so
                    // it sits exactly over that monitor cell in grLive.
                    var monitorBorder = ListBorder[IEventMonitor];
                    Grid.SetRow(LiveEvent, Grid.GetRow(monitorBorder));
                    Grid.SetColumn(LiveEvent, Grid.GetColumn(monitorBorder));
                    Grid.SetRowSpan(LiveEvent, Grid.GetRowSpan(monitorBorder));
                    Grid.SetColumnSpan(LiveEvent, Grid.GetColumnSpan(monitorBorder));
                    grLive.Children.Add(LiveEvent);

                    // While this timer is enabled, later events skip the overlay branch and go to
                    // map alerts until TimerEventLive_Tick removes the tile.
                    TimerEventLive.Start();
                    dgEvent.SelectedItem = newEvent;
                }
                else if (eventDevice != null && BtnEventPB != null && BtnEventPB.IsChecked == true)
                {
                    // A playback tile has no removal timer; it stays in grLive until it raises
                    // OnCloseTimeline.
                    QuickPlay.Play playbackEvent = new QuickPlay.Play();
                    playbackEvent.OnCloseTimeline += PlaybackEvent_OnCloseTimeline;
                    playbackEvent.OnQuickPlayMosueDown += PlaybackEvent_OnQuickPlayMosueDown;

                    var monitorBorder = ListBorder[IEventMonitor];
                    Grid.SetRow(playbackEvent, Grid.GetRow(monitorBorder));
                    Grid.SetColumn(playbackEvent, Grid.GetColumn(monitorBorder));
                    Grid.SetRowSpan(playbackEvent, Grid.GetRowSpan(monitorBorder));
                    Grid.SetColumnSpan(playbackEvent, Grid.GetColumnSpan(monitorBorder));
                    grLive.Children.Add(playbackEvent);
                    dgEvent.SelectedItem = newEvent;
                }
            }
            else
            {
                // Reached when no monitor cell is set or an event live tile is still up: each
                // visible map flashes the event's camera.
                foreach (var map in ListUCMap)
                {
                    if (map.IsVisible)
                    {
                        map.AlertCamera(newEvent.DeviceId);
                    }
                }
            }

            // The player is stopped and rewound so that back-to-back events restart the sound from
            // the beginning. A new sound is loaded only when the event device is known.
            MPlayerEvent.Stop();
            if (eventDevice != null) LoadEventSound(eventDevice);
            MPlayerEvent.Position = TimeSpan.Zero;
            MPlayerEvent.Play();
        }

        /// <summary>
        /// Removes the playback tile that raised the event from grLive and then forces a garbage
        /// collection.
        /// </summary>
        private void PlaybackEvent_OnCloseTimeline(object sender, EventArgs e)
        {
            grLive.Children.Remove((QuickPlay.Play)sender);
            sender = null;
            GC.Collect();
        }

        private void PlaybackEvent_OnQuickPlayMosueDown(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Fires once, 10 seconds after an event live tile is shown. It takes the tile out of
        /// grLive, closes its stream and clears the grid selection. Stopping the timer lets
        /// TimerEventList_Tick overlay the next event.
        /// </summary>
        private void TimerEventLive_Tick(object sender, EventArgs e)
        {
            grLive.Children.Remove(LiveEvent);
            LiveEvent.Close();
            TimerEventLive.Stop();
            dgEvent.UnselectAll();
        }

        /// <summary>
        /// Checked every second against the text HH:mm:ss; with StrSyncTime "02:30" the prompt
        /// appears only on the tick whose time reads 02:30:00.
        /// </summary>
        private void TimerDataSync_Tick(object sender, EventArgs e)
        {
            var now = DateTime.Now.ToString("HH:mm:ss");
            if (now == StrSyncTime + ":00")
            {
                var result = WPFMessageBox.Show("Message", "CMS is scheduled to sync at " + StrSyncTime + ". Do you wish to sync now?", WPFMessageBoxButtons.YesNo, WPFMessageBoxImage.Question);
                if (result == WPFMessageBoxResult.Yes)
                {
                    SyncWindow.ShowDialog();
                }
            }
        }

        /// <summary>
        /// A successful sync closes the main window; otherwise only the sync dialog is closed.
        /// </summary>
        private void btnSyncOK_Click(object sender, RoutedEventArgs e)
        {
            if (SyncWindow.IsSuccess)
            {
                Close();
            }
            else
            {
                SyncWindow.Close();
            }
        }

        /// <summary>
        /// Maps a layout's tile count to its toggle button, for the main window and for
        /// DialogFullScreen, so DialogFullScreen must exist before this is called. Both maps hold
        /// the same 20 keys; key order plays no part in lookups.
        /// </summary>
        private void LoadDictLayoutButtons()
        {
            this.DictLayoutButton = new Dictionary<int, System.Windows.Controls.Primitives.ToggleButton>()
            {
                { 1, btnLayout1 }, { 4, btnLayout4 }, { 6, btnLayout6 }, { 9, btnLayout9 }, { 12, btnLayout12 }, { 16, btnLayout16 }, { 20, btnLayout20 }, { 24, btnLayout24 }, { 25, btnLayout25 }, { 32, btnLayout32 }, { 13, btnLayout13 }, { 8, btnLayout8 }, { 40, btnLayout40 }, { 60, btnLayout60 }, {90, btnLayout90 }, { 160, btnLayout160 }, { 240, btnLayout240 }, { 36, btnLayout36 }, { 48, btnLayout48 }, { 64, btnLayout64 }
            };
            this.DictFullScreenLayoutButton = new Dictionary<int, System.Windows.Controls.Primitives.ToggleButton>()
            {
                { 1, DialogFullScreen.btnLayout1 }, { 4, DialogFullScreen.btnLayout4 }, { 6, DialogFullScreen.btnLayout6 }, { 9, DialogFullScreen.btnLayout9 }, { 12, DialogFullScreen.btnLayout12 }, { 16, DialogFullScreen.btnLayout16 }, { 20, DialogFullScreen.btnLayout20 }, { 24, DialogFullScreen.btnLayout24 }, { 25, DialogFullScreen.btnLayout25 }, { 32, DialogFullScreen.btnLayout32 }, { 13, DialogFullScreen.btnLayout13 }, { 8, DialogFullScreen.btnLayout8 }, { 40, DialogFullScreen.btnLayout40 }, { 60, DialogFullScreen.btnLayout60 }, {90, DialogFullScreen.btnLayout90 }, { 160, DialogFullScreen.btnLayout160 }, { 240, DialogFullScreen.btnLayout240 }, { 36, DialogFullScreen.btnLayout36 }, { 48, DialogFullScreen.btnLayout48 }, { 64, DialogFullScreen.btnLayout64 }
            };
        }

        /// <summary>
        /// Builds the joystick monitor panel and sizes its cells from the widest device id. Any
        /// failure, in the query or in the panel, is logged and sets IsJoystickFailed, and
        /// borderJoystick then gets no panel.
        /// </summary>
        private void DoPrepareJoyStickPanel()
        {
            SetSplashText("Preparing joystick monitor...");

            try
            {
                var joystickPanel = new JoystickMontior();

                joystickPanel.UserName = "1";
                joystickPanel.MySQLIP = "127.0.0.1";
                joystickPanel.IsEnable583 = true;
                joystickPanel.FocusColor = new SolidColorBrush(Colors.Gray);
                joystickPanel.TextColor = new SolidColorBrush(Colors.WhiteSmoke);
                // MAX over an empty table still returns one row holding NULL, which the DBNull
                // check below leaves at the default of 5.
                var devMaxIDCmd = string.Format("SELECT MAX(device_id) AS maxid FROM privilege_device");
                var devMaxIDTable = DataAccess.GetInfoData(devMaxIDCmd).Tables[0];
                // The width grows with the digit count of the largest id: above 999 gives 7, above
                // 99 gives 6, otherwise 5. For example, a max id of 150 gives 6.
                int maxT = 5;
                if (devMaxIDTable.Rows[0][0] != DBNull.Value)
                {
                    if (Convert.ToInt32(devMaxIDTable.Rows[0]["maxid"]) > 999) maxT = 7;
                    else if (Convert.ToInt32(devMaxIDTable.Rows[0]["maxid"]) > 99) maxT = 6;
                }
                joystickPanel.MaxTextCount = maxT;
                // With borderJoystick.Width 300 and maxT 6, each cell is 50 wide; if Width is not
                // set explicitly it is NaN, and so is CellWidth.
                joystickPanel.CellWidth = this.borderJoystick.Width / maxT;
                joystickPanel.SetJoystick();
                joystickPanel.IsEnableKeyboard = false;
                this.borderJoystick.Child = joystickPanel;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.Write("EXCEPTION IN DoPrepareJoyStickPanel: ");
                System.Diagnostics.Debug.WriteLine(ex.Message);
                IsJoystickFailed = true;
            }
        }
        #endregion
    }
}
