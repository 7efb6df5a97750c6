/*
 * Defines the main window's state, startup and window-level event handling. The constructor checks
 * for administrator rights, loads settings and syncs Windows users, then works out the licence
 * state (IsPlus, HasPlusLicense, CanRunPlus) while a splash screen runs. Loaded applies branding,
 * builds the full-screen and device dialogs, and uses HasLicense, IsPlus, CanRunPlus and the "act"
 * file to decide whether login is enabled, limited to live only or blocked, then either auto-logs
 * in or shows the window. Deactivate, resize, move and mouse-leave all end any drag through
 * ResetDragDrop. Closing saves the recording list, cleans temp files, kills child processes and
 * exits the process.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MessageBox = VMS.CustomMessageBox.WPFControls.WPFMessageBox;
using Microsoft.WindowsAPICodePack.Taskbar;
using VMS.CustomMessageBox.WPFControls;

namespace VMS
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {

        #region variables

        /// <summary>
        /// Layout ids that SaveLayout loops over to rewrite each layout's device list. 48 and 64
        /// are not included, so that loop never rewrites them.
        /// </summary>
        private int[] ArrLayouts = new int[] { 1, 4, 6, 9, 12, 16, 20, 24, 25, 32, 13, 8, 40, 60, 90, 160, 240, 36 };

        #region attributes

        private bool IsJoystickFailed = false;

        #endregion

        #region temps

        private int IDeleteDevice = 0;

        #endregion

        /// <summary>
        /// The drag flags are read by the drag handlers, and ResetDragDrop clears all three
        /// together.
        /// </summary>
        private bool IsDraggingDevice { get; set; }
        private bool IsDraggingLive { get; set; }
        private bool IsDraggingEvent { get; set; }
        /// <summary>
        /// DraggedItem is stored as a dependency property, so XAML can bind to it. It is registered
        /// without a default value, so it reads null until a drag sets it.
        /// </summary>
        public static readonly DependencyProperty DraggedItemProperty = DependencyProperty.Register("DraggedItem", typeof(Device), typeof(MainWindow));
        private Device DraggedItem
        {
            get { return (Device)GetValue(DraggedItemProperty); }
            set { SetValue(DraggedItemProperty, value); }
        }

        #region bindable texts

        private string _panelMainMessage = "";
        private string _panelSubMessage = "";
        private bool HasLoaded = false;

        #endregion

        #region language attributes

        /// <summary>
        /// HtLang maps message keys to texts. A Hashtable returns null for a missing key, so any
        /// HtLang[key].ToString() call would then throw.
        /// </summary>
        private Hashtable HtLang = new Hashtable();
        #endregion

        private bool HasLicense = false;

        private bool CanRunPlus = true;
        private bool HasPlusLicense = false;

        private int IndexTutorImage = 0;

        /// <summary>
        /// The folder of the entry assembly. It is used for the update file path and for the temp
        /// marker checked on close.
        /// </summary>
        private string StrRootPath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
        
        private string checkNewVersionResult = "";
        private bool hasPopup = false;
        private int NVTimerCount = 0;
        string savefilepath = "";

        private bool isLiveFullScreen = false;

        private int IPage = 1;

        private GridLengthConverter GLConverter = new GridLengthConverter();
        #endregion

        #region main

        public MainWindow(int licType)
        {
            IsCustomColor = false;
            // When running as administrator, the constructor grants access to the database file in
            // the base directory before anything reads it.
            IsAdmin = IsAdministrator();
            if (IsAdmin)
                GrantAccess(AppDomain.CurrentDomain.BaseDirectory + "avm600system.db3");
            ILicenseType = licType;
            // licType 0 gives IsPlus false; any other value gives IsPlus true, and the licence
            // check below treats 1 as a full licence.
            IsPlus = licType != 0;

            GetDBClass();
            OpenSplashInNewThread();
            savefilepath = string.Format("{0}\\updateF.txt", StrRootPath);
            InitializeComponent();
            InitializeAttributes(IsPlus);
            Debug.WriteLine("AfterInitAttr");
            Controller.GetAllLanguages();
            Debug.WriteLine("AfterGetLang");
            // In the video settings array, index 1 is the stream media server flag and index 2 is
            // the software decoding flag, each on when equal to 1.
            int[] arr = Controller.GetVideoSetting();
            Debug.WriteLine("AfterGetVidSet");
            IsStreamMediaServer = arr[1] == 1;
            IsSoftwareDecoding = arr[2] == 1;
            // A failed Windows user sync is only logged, so startup carries on.
            try
            {
                SetSplashText("Syncing with Windows...");
                Controller.SyncWindowsUsers();
                Debug.WriteLine("AfterSyncWin");
            }
            catch (Exception e)
            {
                Debug.Write("EXCEPTION IN ImportWindowsUser: ");
                Debug.WriteLine(e.Message);
            }
            // The login mask covers the window unless auto-login is already checked.
            if (chkAutoLogin.IsChecked != true)
                panelLoginMask.Visibility = Visibility.Visible;
            txtLoginUsername.Focus();

            #region event delegations

            SizeChanged += MainWindow_SizeChanged;
            popupLiveOverlay.MouseLeftButtonDown += popupLiveOverlay_MouseLeftButtonDown;
            #endregion

            // HasLicense depends only on whether a file named "act" exists in the base directory.
            HasLicense = File.Exists(AppDomain.CurrentDomain.BaseDirectory + "act");

            #region license check

            // With IsPlus, licence type 1 sets HasPlusLicense. Any other type records a validation
            // time, and CanRunPlus then comes from CheckValidateTime.
            if (IsPlus)
            {
                SetSplashText("Validating CMS Plus license...");
                if (ILicenseType == 1)
                    HasPlusLicense = true;
                else
                    Controller.SetValidateDateTime();
                if (!HasPlusLicense)
                    CanRunPlus = CheckValidateTime();
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            #endregion

            DoPrepareJoyStickPanel();
            Debug.WriteLine("AfterPrepJoy");
            TimerKeepDBAlive.Start();
            Taskbar = TaskbarManager.Instance;
            Debug.WriteLine("AfterTaskIns");
        }

        /// <summary>
        /// SourceInitialized is the first point where the window handle exists, so the message hook
        /// is attached here.
        /// </summary>
        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr handle = (new WindowInteropHelper(this)).Handle;
            HwndSource.FromHwnd(handle).AddHook(new HwndSourceHook(WndProc));
        }

        /// <summary>
        /// The low four bits of a WM_SYSCOMMAND wParam are used by the system, so they are masked
        /// off before comparing. Marking SC_MOVE handled stops the window from being dragged.
        /// Marking SC_RESTORE handled while maximized stops it from being restored. Every message
        /// returns IntPtr.Zero, and the handled flag alone decides whether default processing runs.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_SYSCOMMAND:
                    int command = wParam.ToInt32() & 0xfff0;
                    if (command == SC_MOVE)
                    {
                        handled = true;
                    }
                    else if (command == SC_RESTORE)
                    {
                        if (WindowState == System.Windows.WindowState.Maximized) // PREVENTS THE USER FROM UN-MAXIMIZING BY SNAPPING THE WINDOW DOWN
                        {
                            handled = true;
                        }
                    }
                    break;
            }
            return IntPtr.Zero;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The window stays hidden here; ShowMainWindowCloseSplash or the login path shows it
            // later.
            Hide();
            Controller.LoadLogo();
            Controller.GetMaxRecord();
            // With a company name set, the title, login text and logo tooltips are branded with
            // the company and edition, and the tooltip carries the current year. Two specific
            // company names change only the tooltip ending and the upgrade button tooltip. For any
            // other company the upgrade button loses its click handler and hand cursor.
            if (Controller.StrCompany != null && Controller.StrCompany != "")
            {
                string version = "Lite";
                if (IsPlus)
                {
                    version = "Plus";
                    OpenMessageServiceHost();
                }

                Title = this.Controller.StrCompany + " " + Title + " " + version;
                txtBlockVMSLogin.Text += " " + version;
                txtBlockVMS.Text += " " + version;
                string logoTooltip = string.Format("{0} CMS {1}\nVersion {2}\nCopyright © {3} {0}. All rights reserved.\nThe {0} CMS {1} and its user interface are\nprotected by trademark and other pending or existing intellectual property\nrights", Controller.StrCompany, version, Controller.GetVersion(), DateTime.Now.Year);
                if (Controller.StrCompany.ToLower().Contains("melbetra"))
                {
                    logoTooltip += " in the Republic of China (Taiwan) and other countries.";
                }
                else if (Controller.StrCompany.ToLower().Contains("honeywell"))
                {
                    logoTooltip += ".";
                    btnUpgradeCMS.ToolTip = null;
                }
                else
                {
                    logoTooltip += ".";
                    btnUpgradeCMS.Click -= btnUpgradeCMS_Click;
                    btnUpgradeCMS.ToolTip = null; btnUpgradeCMS.Cursor = System.Windows.Input.Cursors.Arrow;
                }
                imgMELBETRALogoLogin.ToolTip = logoTooltip;
                txtBlockVMSLogin.ToolTip = logoTooltip;
                imgMELBETRALogo.ToolTip = logoTooltip;
                txtBlockVMS.ToolTip = logoTooltip;
            }
            if (Controller.ImageLogo != null)
            {
                imgMELBETRALogoLogin.Source = Controller.ImageLogo;
                imgMELBETRALogo.Source = Controller.ImageLogo;
            }
            if (Controller.StrCompany.Trim() == "")
                colLogo.Width = new GridLength(0, GridUnitType.Star);
            // The upgrade image comes from the advert URL when it is set and reachable, otherwise
            // from the controller's built-in image. One company match below replaces it with a
            // packaged image.
            if (Controller.StrAd != null && Controller.StrAd != "" && IsUrlExist(Controller.StrAd))
            {
                BitmapImage logo2 = new BitmapImage();
                logo2.BeginInit();
                logo2.UriSource = new Uri(Controller.StrAd, UriKind.RelativeOrAbsolute);
                logo2.CacheOption = BitmapCacheOption.OnLoad;
                logo2.EndInit();
                upgradeimage.Source = logo2;
            }
            else if (Controller.ImageAd != null)
            {
                upgradeimage.Source = Controller.ImageAd;
            }
            if (Controller.StrCompany.ToLower().Contains("honeywell"))
            {
                BitmapImage logo2 = new BitmapImage();
                logo2.BeginInit();
                logo2.UriSource = new Uri("pack://application:,,,/CMS;component/Resources/HON new logo.jpg", UriKind.RelativeOrAbsolute);
                logo2.CacheOption = BitmapCacheOption.OnLoad;
                logo2.EndInit();
                upgradeimage.Source = logo2;
            }

            // The full-screen dialog is created once, and its layout buttons are wired to the same
            // btnLayout_Click as the main buttons.
            DialogFullScreen = new FullScreenControl()
            {
                DataContext = this,
                Owner = this,
            };
            DialogFullScreen.btnRestore.Click += btnFullScreenRestore_Click;

            #region inner live layout buttons in full screen

            LoadDictLayoutButtons();

            foreach (int key in DictFullScreenLayoutButton.Keys)
            {
                DictFullScreenLayoutButton[key].Click += btnLayout_Click;
            }

            DialogFullScreen.lbLiveChannel.SelectionChanged += lbLiveChannel_SelectionChanged;
            DialogFullScreen.OnLBLiveChannelClick += DialogFullScreen_OnLBLiveChannelClick;
            #endregion

            // In Plus mode the extra layout buttons become visible and the plugin dialog is
            // created. Every odd plugin row gets a darker background.
            if (IsPlus)
            {
                DialogFullScreen.btnLayout40.Visibility = Visibility.Visible;
                DialogFullScreen.btnLayout60.Visibility = Visibility.Visible;
                DialogFullScreen.btnLayout90.Visibility = Visibility.Visible;
                DialogFullScreen.btnLayout160.Visibility = Visibility.Visible;
                DialogFullScreen.btnLayout240.Visibility = Visibility.Visible;
                DialogFullScreen.btnLayout36.Visibility = Visibility.Visible;
                DialogFullScreen.btnLayout48.Visibility = Visibility.Visible;
                DialogFullScreen.btnLayout64.Visibility = Visibility.Visible;

                DialogActivatePlugin = new ActivatePlugin(Controller);
                DialogActivatePlugin.OnPluginInstalled += DialogActivatePluginInstalled;

                int index = 0;
                foreach (ListBoxItem item in lbPlugin.Items)
                {
                    if (index % 2 != 0)
                        (item.Content as Border).Background = (System.Windows.Media.Brush)this.BrushConvert.ConvertFromString("#FF282828");
                    index++;
                }
            }
            cbLanguage.ItemsSource = Controller.vmsLang.LanguageList;
            HasLoaded = true;
            string path = Environment.ExpandEnvironmentVariables("%ProgramW6432%");
            string path2 = Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%");
            string path3 = Environment.ExpandEnvironmentVariables("%ProgramFiles%");

            // The decoder library is looked for under three program-files variables. If it is
            // missing from all three, only an error message is shown and loading continues.
            if (!System.IO.File.Exists(path + @"\AVC_OCX\Bin\VideoDecoder.dll") &&
                !System.IO.File.Exists(path2 + @"\AVC_OCX\Bin\VideoDecoder.dll") &&
                !System.IO.File.Exists(path3 + @"\AVC_OCX\Bin\VideoDecoder.dll"))
            {
                MessageBox.Show("Error", "AVC_OCX not found.", WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Error);
            }

            string[] strarrDefUser = Controller.GetDefaultLogin();
            if (strarrDefUser[0] == "")
            {
                lblDefaultUser.Visibility = Visibility.Hidden;
            }

            string[] strarrLogin = Controller.GetAutoLogin();
            // When not in Plus mode and the "act" file exists, the window shows as activated.
            // Stored auto-login credentials trigger a login by raising the button's click event.
            if (HasLicense && !IsPlus)
            {
                txtLoginUsername.IsEnabled = true;
                txtLoginPassword.IsEnabled = true;
                btnLogin.IsEnabled = true;
                btnActVMS.Content = "Activated";
                btnActVMS.FontSize = 12;
                btnActVMS.IsEnabled = false;
                btnLogin.IsEnabled = true;
                IsUserLogin = false;
                if (strarrLogin[0] != "")
                {
                    txtLoginUsername.Text = strarrLogin[0];
                    txtLoginPassword.Password = strarrLogin[1];
                    chkAutoLogin.IsChecked = true;
                    btnLogin.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                else
                {
                    ShowMainWindowCloseSplash(true);
                }
            }
            else
            {
                DateTime dt;
                // IsAct needs an "act" file, relative to the current directory, whose whole text
                // parses as a date and time.
                IsAct = File.Exists("act") && DateTime.TryParse(File.ReadAllText("act"), out dt);
                // An expired Plus preview without activation disables login entirely and shows the
                // expiry message.
                if (IsPlus &&
                    !CanRunPlus &&
                    !IsAct)
                {
                    txtLoginUsername.IsEnabled = false;
                    txtLoginPassword.IsEnabled = false;
                    btnLogin.IsEnabled = false;
                    btnLogin.Foreground = Brushes.Gray;
                    btnPlus.Visibility = Visibility.Visible;
                    chkAutoLogin.IsEnabled = false;
                    ShowMainWindowCloseSplash(true);
                    MessageBox.Show("Message", "30-days Plus preview has expired. Please activate your license.", WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
                }
                else
                {
                    // An expired Plus preview with activation runs live only. Layout editing,
                    // events, recording, playback and backup are disabled, the saved recording
                    // list is deleted, and three helper processes are killed by name, waiting for
                    // each to exit.
                    if (IsPlus &&
                        !CanRunPlus &&
                        IsAct)
                    {
                        Title += " [Live Only]";
                        txtBlockVMSLogin.Text += " [Live Only]";
                        txtBlockVMS.Text += " [Live Only]";
                        ContentBtnActivate = "Activate Full Ver.";
                        btnActivateVMS.FontSize = 12;
                        btnActivateVMS.IsEnabled = true;
                        btnCustomLayout.IsEnabled = false;
                        btnLayoutSetup.IsEnabled = false;
                        imgPlus.Visibility = Visibility.Collapsed;
                        tabEvent.IsEnabled = false;
                        lblEvent.Foreground = Brushes.Gray;
                        btnRecordSetting.IsEnabled = false;
                        btnRecord.IsEnabled = false;
                        btnStopRecord.IsEnabled = false;
                        btnLocalPlayback.IsEnabled = false;
                        btnBackup.IsEnabled = false;
                        RecordColumnUser.Visibility = Visibility.Collapsed;

                        File.Delete("reclist");
                        Process[] p = Process.GetProcessesByName("PushDataProcessor");
                        if (p.Length != 0)
                        {
                            for (int i = 0; i < p.Length; i++)
                            {
                                p[i].Kill();
                                p[i].WaitForExit();
                            }
                        }

                        p = Process.GetProcessesByName("TriggerRulesProcess");
                        if (p.Length != 0)
                        {
                            for (int i = 0; i < p.Length; i++)
                            {
                                p[i].Kill();
                                p[i].WaitForExit();
                            }
                        }

                        p = Process.GetProcessesByName("CMSDataServer");
                        if (p.Length != 0)
                        {
                            for (int i = 0; i < p.Length; i++)
                            {
                                p[i].Kill();
                                p[i].WaitForExit();
                            }
                        }
                    }
                    txtLoginUsername.IsEnabled = true;
                    txtLoginPassword.IsEnabled = true;
                    btnLogin.IsEnabled = true;
                    IsUserLogin = false;
                    if (strarrLogin[0] != "")
                    {
                        txtLoginUsername.Text = strarrLogin[0];
                        txtLoginPassword.Password = strarrLogin[1];
                        chkAutoLogin.IsChecked = true;
                        btnLogin.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    }
                    else
                    {
                        ShowMainWindowCloseSplash(true);
                    }
                }
            }
            grMiddle.SizeChanged += grMiddle_SizeChanged;

            #region add to group popup
            // Screens shorter than 1080 pixels centre the group popup. Taller screens anchor it to
            // the add-to-group button.
            if (System.Windows.SystemParameters.PrimaryScreenHeight < 1080)
            {
                popupSelectGroup.Placement = PlacementMode.Center;
                popupSelectGroup.PopupAnimation = PopupAnimation.Fade;
            }
            else
            {
                popupSelectGroup.Placement = PlacementMode.RelativePoint;
                popupSelectGroup.PlacementTarget = btnAddToGroup;
                popupSelectGroup.PopupAnimation = PopupAnimation.Scroll;
            }
            #endregion

            #region EZViz
            DialogEZDevices = new EZDevices()
            {
                DataContext = this,
                Owner = this,
                HtLanguage = HtLang
            };
            DialogEZDevices.Closing += EZDevices_Closing;
            DialogEZDevices.btnEZAdd.Click += btnEZAdd_Click;
            DialogEZDevices.OnEZLoggedIn += DialogEZDevices_OnEZLoggedIn;
            DialogEZDevices.OnEZLoggedOut += DialogEZDevices_OnEZLoggedOut;
            #endregion
            // When auto-update is enabled in the update file, the version check starts in the
            // background and a timer starts alongside it.
            if (Controller.IsAutoUpdate(savefilepath))
            {
                WorkerCheckNewVersion.RunWorkerAsync();
                TimerNewVersion.Start();
            }

            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "syncmode"))
            {
                // The syncmode file is split on '_'. A text such as "daily_X" starts the data sync
                // timer with X as StrSyncTime; any other mode is ignored.
                string[] mode = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "syncmode").Split('_');
                if (mode[0] == "daily")
                {
                    StrSyncTime = mode[1];
                    TimerDataSync.Start();
                }
            }
        }

        private void MainWindow_Deactivated(object sender, EventArgs e)
        {
            // Losing focus closes the close-live popup and ends any drag.
            popupCloseLive.IsOpen = false;
            ResetDragDrop();
            // A device dragged from the table drops on a map of the map window with the button still down: a click there or elsewhere ends that drag
            SetMapsDropping(null);
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            popupCloseLive.IsOpen = false;
            ResetDragDrop();

            // DWidthRatio scales layout to the current width; for example, 960 against a full
            // width of 1920 gives 0.5. The three grids then take the actual widths of their
            // columns.
            DWidthRatio = VMS.ActualWidth / DFullWindowWidth;
            grMiddle.Width = Middle.ActualWidth;
            grLeft.Width = LeftColumn.ActualWidth;
            grRight.Width = Right.ActualWidth;
        }

        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            // A normal-state window is forced back to the primary screen's origin and full size,
            // so it never shows as a smaller floating window.
            if (WindowState == WindowState.Normal)
            {
                Left = 0;
                Top = 0;
                Width = System.Windows.SystemParameters.PrimaryScreenWidth;
                Height = System.Windows.SystemParameters.PrimaryScreenHeight;
            }
        }

        private void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            popupCloseLive.IsOpen = false;
            ResetDragDrop();

            Window win = Window.GetWindow(grLive);
            if (win != null)
            {
                // Moving the offset by one and back makes the live overlay popup recompute its
                // position, so it follows the window.
                win.LocationChanged += delegate (object s, EventArgs args)
                {
                    double tmpHOffset = popupLiveOverlay.HorizontalOffset;
                    popupLiveOverlay.HorizontalOffset = tmpHOffset + 1;
                    popupLiveOverlay.HorizontalOffset = tmpHOffset;
                };
            }
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            Hide();
            if (LiveSingle != null)
                LiveSingle.Close();
            if (LiveGroup != null)
                LiveGroup.Close();

            // The current layout is re-sorted only when a layout is active and a user is logged
            // in.
            if (IActiveLayoutId != 0 && !string.IsNullOrEmpty(StrCurrentUserId))
            {
                ReSortCurrentLayout();
            }

            string recList = "";
            // Devices whose recording status is neither empty nor "Stop" are saved as a
            // comma-separated list. The file is written only when running as administrator.
            foreach (var d in Controller.ListDevice)
            {
                if (d.DeviceRecStatus != "" &&
                    d.DeviceRecStatus != "Stop")
                {
                    recList += d.DeviceId + ",";
                }
            }
            recList = recList.TrimEnd(',');
            if (IsAdmin)
                File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "reclist", recList);

            #region CLEAN TEMP

            try
            {
                // A "temp" entry in the root folder triggers deleting every file and subfolder of
                // the user's temp path. Each failed deletion is logged and skipped, so one locked
                // file does not stop the rest.
                if (File.Exists(StrRootPath + "\\temp"))
                {

                    //Delete all files from the Directory  
                    DirectoryInfo cleantemp = new DirectoryInfo(Path.GetTempPath());
                    foreach (FileInfo file in cleantemp.GetFiles())
                    {
                        try { file.Delete(); }
                        catch (Exception EExc)
                        {
                            Debug.WriteLine("[INNER EXCEPTION CleanFile] " + EExc.Message);
                        }
                    }
                    //Delete all folders from the Directory  
                    foreach (DirectoryInfo dir in cleantemp.GetDirectories())
                    {
                        try { dir.Delete(true); }
                        catch (Exception EExc)
                        {
                            Debug.WriteLine("[INNER EXCEPTION CleanDir] " + EExc.Message);
                        }
                    }
                }
            }
            catch (Exception EExc)
            {
                Debug.WriteLine("[EXCEPTION CleanTemp] " + EExc.Message);
            }
            #endregion

            // KillAll stops the child processes, then Environment.Exit ends the process
            // immediately instead of returning to normal window closing.
            KillAll(true, true);
            Environment.Exit(0);
        }

        private void MainWindow_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ResetDragDrop();
        }

        private void MainWindow_KeyUp(object sender, KeyEventArgs e)
        {
            popupCloseLive.IsOpen = false;
            // F11 enters full screen unless it is already active or a custom layout is showing,
            // and otherwise restores. Escape restores only when full screen is active.
            if (e.Key == Key.F11)
            {
                if (!isLiveFullScreen && !txtBlockCurrentLive.Text.Contains("Custom"))
                {
                    GoFullScreen();
                }
                else
                {
                    RestoreFullScreen();
                }
            }
            else if (e.Key == Key.Escape)
            {
                if (isLiveFullScreen)
                {
                    RestoreFullScreen();
                }
            }
            else
            {
                if (e.Key == Key.Snapshot)
                    return;
                if (e.Key == Key.Pause)
                {
                }
            }
        }
        #endregion

        #region overrides

        /// <summary>
        /// Each measure pass resizes the embedded application windows after the base measure. The
        /// base size is returned unchanged.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size temp = base.MeasureOverride(availableSize);
            ResizeEmbeddedApp();
            ResizeEmbeddedApps();
            return temp;
        }

        #endregion
    }
}
