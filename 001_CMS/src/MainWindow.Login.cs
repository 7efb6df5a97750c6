/*
 * Handles the main window's login and what happens right after it. The login click sends the
 * entered credentials to Controller.Login and reads the returned XML. On success it reads the
 * user's rights and settings, loads devices, maps, events and plugins, builds the live view and
 * starts the timers. On failure it either shows an error or falls back to the login screen. The
 * other methods support that path: they place windows on chosen monitors, open the configured
 * multi-display windows and third-party apps, answer the password-change prompt, handle keys in
 * the login form, and switch and re-page live layouts, writing the new slot order back to the
 * device_live table.
 */
using DataAccessLibrary;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml;
using System.Web;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using VMS.CustomMessageBox.WPFControls;
using Path = System.IO.Path;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xceed.Wpf.Toolkit;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Image = System.Windows.Controls.Image;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;
using Timer = System.Windows.Forms.Timer;
using UserControl = System.Windows.Controls.UserControl;
using ComboBox = System.Windows.Controls.ComboBox;

namespace VMS
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region LOGIN, HEALTH CHECK, SPLASH
        #region LOGIN (SUB-Section #1)
        /// <summary>
        /// The XML from Controller.Login carries a "login" element. The value
        /// "windows_blank_password" is refused with a warning, an empty value counts as a failed
        /// login, and any other value is a success. Every other tag read below must exist in the
        /// response, or the [0] index throws.
        /// </summary>
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            XmlDocument xmldoc = Controller.Login(txtLoginUsername.Text, txtLoginPassword.Password, chkAutoLogin.IsChecked == true ? true : false);
            if (xmldoc.GetElementsByTagName("login")[0].InnerText == "windows_blank_password")
            {
                WPFMessageBox.Show("Message", "Cannot login with Windows account without password.", WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Warning);
                // Sets both fields back to white, in case an earlier failed attempt turned them
                // yellow.
                txtLoginUsername.Background = (Brush)BrushConvert.ConvertFrom("White");
                txtLoginPassword.Background = (Brush)BrushConvert.ConvertFrom("White");
                txtLoginUsername.Focus();
            }
            else if (xmldoc.GetElementsByTagName("login")[0].InnerText != "")
            {
                // Culture, date/time and language are set before the user-facing UI is filled, so
                // the text and formats below use the server's settings.
                SetSplashText("Logging in...");

                SetCultureInfo();
                SetDateTime();

                // Get server language setting
                StrLang = xmldoc.GetElementsByTagName("language")[0].InnerText;
                SetLanguage(StrLang);

                // If cbLanguage has no item equal to StrLang, FirstOrDefault returns null and the
                // combo is left with no selection.
                cbLanguage.SelectedItem = cbLanguage.Items.OfType<string>().Where(item => item == StrLang).FirstOrDefault();

                // Web DB Path
                var fileName = AppDomain.CurrentDomain.BaseDirectory + @"avm600system.db3";
                // Uses the database file in the application folder if it exists; otherwise it uses
                // the copy in the folder above it. Directory.GetParent on a path that ends in a
                // separator returns that same folder, so the second GetParent is the one that
                // moves up a level.
                if (!File.Exists(fileName))
                {
                    fileName = Directory.GetParent(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).ToString()) + @"\avm600system.db3";
                }
                // For a MySQL backend the argument passed to RecordSetting is the config file
                // name, not a database file path.
                if (StrDBClass.Contains("MySQL")) fileName = "CMS.exe.config";

                // Setup for RecordSetting
                RecordSettingProcess = new Process();
                RecordSettingProcess.StartInfo.FileName = StrRootPath + @"\RecordSetting\RecordSetting.exe";
                RecordSettingProcess.StartInfo.WorkingDirectory = StrRootPath + @"\RecordSetting";
                // The file path is wrapped in quotes so a path with spaces stays one argument. The
                // result is "0 lite", then StrDBClass, the quoted path, then StrLang. The
                // processes set up here are only configured; they are started elsewhere.
                RecordSettingProcess.StartInfo.Arguments = string.Format("0 lite {0} \"{1}\" {2}", StrDBClass, fileName, StrLang);

                EEPlaybackProcess = new Process();
                EEPlaybackProcess.StartInfo.FileName = "EEPlayback.exe";

                EERecordPlaybackProcess = new Process();
                EERecordPlaybackProcess.StartInfo.FileName = "EEPlayback.exe";

                AudioGroupProcess = new Process();
                AudioGroupProcess.StartInfo.FileName = "AudioGroup.exe";

                // The activate button is locked once the license that matches the running edition
                // is present: the Plus license for Plus, the standard license otherwise.
                if (IsPlus && HasPlusLicense || (!IsPlus && HasLicense))
                {
                    ContentBtnActivate = HtLang["MW:activated"].ToString();
                    btnActivateVMS.FontSize = 12;
                    btnActivateVMS.IsEnabled = false;
                }

                StrCurrentUserId = xmldoc.GetElementsByTagName("userId")[0].InnerText;
                StrCurrentUserNickName = xmldoc.GetElementsByTagName("userName")[0].InnerText.Trim();
                // Falls back to the typed login name when the server returns a blank nickname.
                if (StrCurrentUserNickName == "") StrCurrentUserNickName = txtLoginUsername.Text;
                // int.Parse throws if userLv is not an integer.
                ICurrentUserLvl = int.Parse(xmldoc.GetElementsByTagName("userLv")[0].InnerText);
                StrAllowAddDevice = xmldoc.GetElementsByTagName("addDevice")[0].InnerText;
                StrAllowDeviceWeb = xmldoc.GetElementsByTagName("deviceWeb")[0].InnerText;
                StrAllowAddMember = xmldoc.GetElementsByTagName("addMember")[0].InnerText;
                StrAllowChangePassword = xmldoc.GetElementsByTagName("changePassword")[0].InnerText;
                StrAllowLive = xmldoc.GetElementsByTagName("live")[0].InnerText;
                StrAllowPlayback = xmldoc.GetElementsByTagName("playback")[0].InnerText;
                StrAllowBackup = xmldoc.GetElementsByTagName("backup")[0].InnerText;
                StrAllowRecord = xmldoc.GetElementsByTagName("record")[0].InnerText;
                StrIsWindowsAccount = xmldoc.GetElementsByTagName("isWindows")[0].InnerText;
                StrLayoutPos = xmldoc.GetElementsByTagName("layoutPos")[0].InnerText;

                // A fixed default layout position is used when the stored one is blank.
                if (StrLayoutPos.Trim() == "") StrLayoutPos = "-8,-8,1936,1056";

                StrAccountType = "CMS ";
                if (StrIsWindowsAccount == "1") StrAccountType = "Windows ";

                txtBlockUserInfo.Text = StrAccountType + HtLang["MW:uiAccount"].ToString() + ": " + StrCurrentUserNickName;
                if (Controller.GetTutorStatus(StrCurrentUserId))
                {
                    string path;
                    if (IsPlus)
                    {
                        path = string.Format(@"{0}\tutorial_plus\{1}.jpg", StrRootPath, IndexTutorImage);
                    }
                    else
                    {
                        path = string.Format(@"{0}\tutorial\tutor{1}.jpg", StrRootPath, IndexTutorImage);
                    }
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    // OnLoad reads the whole image at EndInit and closes the file, and
                    // IgnoreImageCache skips WPF's image cache. Together they mean the file is not
                    // kept open, and a changed image on disk is read again.
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    bi.UriSource = new Uri(path);
                    bi.EndInit();
                    tutorImage.Source = bi;
                    panelTutorMask.Visibility = Visibility.Visible;
                }
                //configure according to rights allowed
                if (StrAllowAddDevice == "0")
                {
                    tabScannedDevice.Visibility = Visibility.Collapsed;

                    btnAddNewDevice.IsEnabled = false;
                    addnewdeviceimage.Opacity = 0.5;
                }
                // The user tab is hidden only when the user cannot add members and also has no
                // password to manage here. That is the case when password change is denied or the
                // account is a Windows account.
                if (StrAllowAddMember == "0" && (StrAllowChangePassword == "0" || StrIsWindowsAccount == "1"))
                {
                    tabUser.Visibility = Visibility.Hidden;
                }
                // The map setup control is built with the current user and language table, and its
                // buttons are wired to handlers in this window.
                UCMapSetup = new MapSetup(StrCurrentUserId, StrDBClass, HtLang);
                UCMapSetup.btnCancelMap.Click += new RoutedEventHandler(btnCancelMap_Click);
                UCMapSetup.lbMap.SelectionChanged += new SelectionChangedEventHandler(lbMap_SelectionChanged);
                UCMapSetup.btnMapLive.MouseLeftButtonUp += new MouseButtonEventHandler(btnMapLive_MouseLeftButtonUp);

                // The status worker starts before the devices are loaded. When it finishes,
                // WorkerStatus_RunWorkerCompleted checks IWaitRecordStatus to decide whether the
                // connection to the record service failed.
                WorkerStatus = new System.ComponentModel.BackgroundWorker();
                WorkerStatus.WorkerReportsProgress = true;
                WorkerStatus.WorkerSupportsCancellation = true;
                WorkerStatus.DoWork += new System.ComponentModel.DoWorkEventHandler(WorkerStatus_DoWork);
                WorkerStatus.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(WorkerStatus_RunWorkerCompleted);
                WorkerStatus.RunWorkerAsync();

                SetSplashText("Loading devices...");

                LoadDeviceTable("");
                LoadDevicePermsTable(StrCurrentUserId, "0");
                LoadGroupList();
                LoadUserGroupList();
                LoadMapIndices();

                // Created even when the edition is not Plus. WorkerStatus_RunWorkerCompleted uses
                // a null DictMultiDisplay to tell that login has not reached this point.
                DictMultiDisplay = new Dictionary<string, int>();
                if (IsPlus)
                {
                    string value = Controller.GetMultiDisplay(StrCurrentUserId);
                    if (value != "")
                    {
                        // The stored value is a comma-separated list of "screenId:name" pairs. For
                        // example, "0:Main Window,1:Playback" gives Main Window→0 and Playback→1.
                        // A repeated name keeps the last screen id, and a pair without a colon
                        // throws.
                        string[] ss = value.Split(',');
                        foreach (string s in ss)
                        {
                            string name = s.Split(':')[1];
                            int iScreenId = int.Parse(s.Split(':')[0]);
                            DictMultiDisplay[name] = iScreenId;
                        }
                        // The main window is moved to its assigned monitor before the other
                        // windows are opened. With no stored multi-display setting, the window is
                        // simply maximized on its current screen.
                        if (DictMultiDisplay.ContainsKey("Main Window")) MaximizeToMonitor(DictMultiDisplay["Main Window"]);
                        StartMultiDisplay();
                    }
                    else WindowState = WindowState.Maximized;

                    LoadEventSound();

                    IEventMonitor = Controller.GetEventPos(StrCurrentUserId);
                    tabEvent.Visibility = Visibility.Visible;
                    // The event list is loaded before it is bound to dgEvent, and TimerEventList
                    // starts only after that binding.
                    Controller.LoadEventList();
                    dgEvent.ItemsSource = Controller.ListEvent;
                    dgEvent.Items.Refresh();
                    TimerEventList.Start();

                    if (HasPlusLicense)
                    {
                        // The dictionary must contain all twelve keys used below, or the indexer
                        // throws. itemPluginNO is shown only when none of the twelve is true.
                        Dictionary<string, bool> dict = Controller.GetPlugins();
                        itemPluginNO.Visibility = (!dict["AC"] && !dict["BA"] && !dict["FD"] && !dict["FR"] && !dict["IVS"] && !dict["LPR"] && !dict["M"] && !dict["MS"] && !dict["OV"] && !dict["POS"] && !dict["TL"] && !dict["VF"]) ? Visibility.Visible : Visibility.Collapsed;
                        itemPluginAC.Visibility = dict["AC"] ? Visibility.Visible : Visibility.Collapsed;
                        itemPluginBA.Visibility = dict["BA"] ? Visibility.Visible : Visibility.Collapsed;
                        itemPluginFD.Visibility = dict["FD"] ? Visibility.Visible : Visibility.Collapsed;
                        itemPluginFR.Visibility = dict["FR"] ? Visibility.Visible : Visibility.Collapsed;
                        itemPluginIVS.Visibility = dict["IVS"] ? Visibility.Visible : Visibility.Collapsed;
                        itemPluginLPR.Visibility = dict["LPR"] ? Visibility.Visible : Visibility.Collapsed;
                        itemPluginM.Visibility = dict["M"] ? Visibility.Visible : Visibility.Collapsed;
                        itemPluginMS.Visibility = dict["MS"] ? Visibility.Visible : Visibility.Collapsed;
                        itemPluginOV.Visibility = dict["OV"] ? Visibility.Visible : Visibility.Collapsed;
                        itemPluginPOS.Visibility = dict["POS"] ? Visibility.Visible : Visibility.Collapsed;
                        itemPluginTL.Visibility = dict["TL"] ? Visibility.Visible : Visibility.Collapsed;
                        itemPluginVF.Visibility = dict["VF"] ? Visibility.Visible : Visibility.Collapsed;

                        // A plugin's button is enabled only while that plugin is absent. Each item
                        // shows an installed plugin, and the matching button stays active for one
                        // that is not yet installed.
                        btnPluginAC.IsEnabled = !dict["AC"];
                        btnPluginBA.IsEnabled = !dict["BA"];
                        btnPluginFD.IsEnabled = !dict["FD"];
                        btnPluginFR.IsEnabled = !dict["FR"];
                        btnPluginIVS.IsEnabled = !dict["IVS"];
                        btnPluginLPR.IsEnabled = !dict["LPR"];
                        btnPluginM.IsEnabled = !dict["M"];
                        btnPluginMS.IsEnabled = !dict["MS"];
                        btnPluginOV.IsEnabled = !dict["OV"];
                        btnPluginPOS.IsEnabled = !dict["POS"];
                        btnPluginTL.IsEnabled = !dict["TL"];
                        btnPluginVF.IsEnabled = !dict["VF"];
                    }
                }

                StrCurrentEzUsername = xmldoc.GetElementsByTagName("ezUsername")[0].InnerText;
                StrCurrentEzPassword = xmldoc.GetElementsByTagName("ezPassword")[0].InnerText;
                // The EaZy account is added to the user info line only when the server returns a
                // non-empty username.
                if (StrCurrentEzUsername != "")
                {
                    txtBlockUserInfo.Text += " | EaZy " + HtLang["MW:uiAccount"].ToString() + ": " + StrCurrentEzUsername;
                }

                // LoadLiveList returns the layout id in use. Ids 40, 60, 90, 160 and 240 map to
                // one tenth as many channels, so 90 gives 9. Any other id is its own channel
                // count.
                IActiveLayoutId = LoadLiveList(0, 1, true);
                IActiveLayoutCh = IActiveLayoutId;
                if (IActiveLayoutId == 40 || IActiveLayoutId == 60 || IActiveLayoutId == 90 || IActiveLayoutId == 160 || IActiveLayoutId == 240) IActiveLayoutCh = IActiveLayoutId / 10;

                foreach (Device d in Controller.ListLive)
                {
                    // Sets the localized tooltip on each live device, because the Device objects
                    // are not built with it.
                    d.TooltipBtnRemoveLive = HtLang["MW:btnRemoveLive"].ToString();
                }

                ICurrentLayoutPage = 1;
                SetSelectedLayout(IActiveLayoutId);
                LoadLayoutMembers(1);
                StrCurrentLiveType = "0";

                // The grid is cleared for the active layout before live starts. With no live
                // devices, PTZ controls are turned off instead of starting live.
                ClearLiveGrid(IActiveLayoutId);
                if (Controller.ListLive.Count > 0)
                {
                    SetSplashText("Initializing live...");
                    InitLive("0", "0", false);
                }
                else
                {
                    EnableDisablePTZControls(false, null, false, false, false);
                }

                Controller.GetSnapshotDir();
                txtSnapshotDir.Text = Controller.StrSnapshotDir;

                GetPTZSpeed();
                // Hiding the login mask shows the main UI. The keyboard handler is attached only
                // after a successful login.
                panelLoginMask.Visibility = Visibility.Hidden;
                StrLoginPrompt = xmldoc.GetElementsByTagName("loginPrompt")[0].InnerText;

                KeyUp += new KeyEventHandler(MainWindow_KeyUp);

                // When the user has no devices and may add one, the add-device flow opens by
                // raising the button's click event.
                if (Controller.ListDevice.Count == 0 && StrAllowAddDevice != "0")
                {
                    btnAddNewDevice.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }

                // The record timers start last, after the live view and settings are ready.
                TimerRestartRecord.Start();
                TimerRecordSetting.Start();
                TimerRecordStatus.Start();
                TimerRecData.Start();

                SetBrowserEmulation();

            }
            else
            {
                // IsUserLogin is false when this click was raised by code rather than by the user,
                // for example an automatic login. In that case no error is shown and the window
                // falls back through ShowMainWindowCloseSplash(true). It is then set to true, so
                // any later failure shows the invalid-login message.
                if (IsUserLogin)
                {
                    // Inform user that login has failed
                    WPFMessageBox.Show("Message", "Invalid Login. Please try again.", WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Exclamation);
                    txtLoginUsername.Background = (Brush)BrushConvert.ConvertFrom("Yellow");
                    txtLoginPassword.Background = (Brush)BrushConvert.ConvertFrom("Yellow");
                    txtLoginUsername.Focus();
                }
                else
                {
                    ShowMainWindowCloseSplash(true);
                }
                IsUserLogin = true;
            }
        }

        /// <summary>
        /// Returns true if the current Windows user is in the Administrators role, or on Vista and
        /// later if the process token is split or elevated. It throws InvalidOperationException
        /// when the identity or the token information cannot be read.
        /// </summary>
        public bool IsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            if (identity == null) throw new InvalidOperationException("Couldn't get the current user identity");
            WindowsPrincipal principal = new WindowsPrincipal(identity);

            // Check if this user has the Administrator role. If they do, return immediately.
            // If UAC is on, and the process is not elevated, then this will actually return false.
            if (principal.IsInRole(WindowsBuiltInRole.Administrator)) return true;

            // If we're not running in Vista onwards, we don't have to worry about checking for UAC.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT
                || Environment.OSVersion.Version.Major < 6)
            {
                // Operating system does not support UAC; skipping elevation check.
                return false;
            }

            // TokenElevationType is returned as a 32-bit value, so an unmanaged buffer the size of
            // an int is enough. It is read back with ReadInt32 and freed in the finally block on
            // every path, including the throws.
            int tokenInfLength = Marshal.SizeOf(typeof(int));
            IntPtr tokenInformation = Marshal.AllocHGlobal(tokenInfLength);

            try
            {
                IntPtr token = identity.Token;
                bool result = GetTokenInformation(token, TokenInformationClass.TokenElevationType, tokenInformation, tokenInfLength, out tokenInfLength);

                if (!result)
                {
                    Exception exception = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
                    throw new InvalidOperationException("Couldn't get token information", exception);
                }

                TokenElevationType elevationType = (TokenElevationType)Marshal.ReadInt32(tokenInformation);

                switch (elevationType)
                {
                    case TokenElevationType.TokenElevationTypeDefault:
                        // TokenElevationTypeDefault - User does not have a split token (default UAC setting, or UAC disabled).
                        // The user is not an administrator.
                        return false;
                    case TokenElevationType.TokenElevationTypeFull:
                        // TokenElevationTypeFull - User has a split token, and the process is running elevated.
                        // The user is an administrator.
                        return true;
                    case TokenElevationType.TokenElevationTypeLimited:
                        // TokenElevationTypeLimited - User has a split token, but the process is not running elevated.
                        // The user is an administrator, but isn't running elevated.
                        return true;
                    default:
                        // Shouldn't reach here unless Microsoft introduces new token elevation types.
                        return false;
                }
            }
            finally
            {
                if (tokenInformation != IntPtr.Zero) Marshal.FreeHGlobal(tokenInformation);
            }
        }

        /// <summary>
        /// Adds an Allow rule giving the Everyone group (WorldSid) full control of the folder,
        /// inherited by files and subfolders. NoPropagateInherit limits that inheritance to the
        /// folder's direct children. The method returns true whenever it finishes; security or IO
        /// errors propagate to the caller.
        /// </summary>
        private bool GrantAccess(string fullPath)
        {
            DirectoryInfo dInfo = new DirectoryInfo(fullPath);
            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            dSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
            dInfo.SetAccessControl(dSecurity);
            return true;
        }

        private void MaximizeToMonitor(int iScreenID)
        {
            MaximizeToMonitor(this, iScreenID);
        }

        /// <summary>
        /// Moves the window onto the working area of the screen at index iScreenID in
        /// Screen.AllScreens, and does nothing if the index is out of range.
        /// </summary>
        private void MaximizeToMonitor(Window window, int iScreenID)
        {
            Screen targetScreen = iScreenID >= 0 && iScreenID < System.Windows.Forms.Screen.AllScreens.Length ? System.Windows.Forms.Screen.AllScreens[iScreenID] : null;
            if (targetScreen != null)
            {
                // An unloaded window gets WindowStartupLocation.Manual so that its Left and Top
                // values are kept when it is shown.
                if (!window.IsLoaded) window.WindowStartupLocation = WindowStartupLocation.Manual;

                var workingArea = targetScreen.WorkingArea;
                // Screen gives pixels and WPF uses device-independent units, so the scale comes
                // from the primary screen. At 150% with a 1080-pixel-high primary screen,
                // PrimaryScreenHeight is 720 and the scale is 0.667, so a 1920-pixel-wide working
                // area becomes 1280 units.
                double dpiScale = SystemParameters.PrimaryScreenHeight / System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
                window.Left = workingArea.Left * dpiScale;
                window.Top = workingArea.Top * dpiScale;
                window.Width = workingArea.Width * dpiScale;
                window.Height = workingArea.Height * dpiScale;
                // Maximizing happens only for a loaded window; the window is maximized on the
                // screen it was just moved to.
                if (window.IsLoaded) window.WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// Opens each window named in DictMultiDisplay. Names it does not recognize, such as "Main
        /// Window", are skipped here. Playback opens only if the user may play back at least one
        /// device, and the custom live layout opens only if the user's stored layout does not start
        /// with "0".
        /// </summary>
        private void StartMultiDisplay()
        {
            foreach (KeyValuePair<string, int> kvp in DictMultiDisplay)
            {
                if (kvp.Key == "Playback")
                {
                    if (Controller.IsThisUserAllowedAnyDevice(StrCurrentUserId, "playback")) StartPlayback();
                }
                else if (kvp.Key == "Custom Live Layout")
                {
                    string[] multiDisplayInfo = Controller.GetUserLayout(StrCurrentUserId);
                    if (multiDisplayInfo[0] != "0") StartCustomLiveLayout(multiDisplayInfo);
                }
                else if (kvp.Key == "Custom Layout Setup")
                {
                    StartCustomLayoutSetup();
                }
                else if (kvp.Key == "Health Check")
                {
                    StartHealthCheck();
                }
                else if (kvp.Key == "Event Monitor")
                {
                    StartEventMonitor();
                }
                else if (kvp.Key == "3rd-party Program")
                {
                    // Errors from reading the third-party files, such as a malformed line, are
                    // only written to the debug output, so a bad entry does not stop login.
                    try
                    {
                        Start3rdParty();
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine("EXCEPTION in Start3rdParty: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Reads two optional files from the application folder. In "tpp", each line is
        /// "screen|path|path…", and every listed executable that exists is started, recorded in
        /// Controller.List3rdPartyProcess, and added to a Display for that screen. In "tpl", each
        /// line is "screen|url|url…", and each URL opens in its own Browser window maximized to
        /// that screen.
        /// </summary>
        private void Start3rdParty()
        {
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "tpp"))
            {
                string[] lines = File.ReadAllLines(AppDomain.CurrentDomain.BaseDirectory + "tpp");
                foreach (string line in lines)
                {
                    // For the line "1|a.exe|b.exe", the screen is 1 and the paths are a.exe and
                    // b.exe. A screen index past the number of monitors throws when the Display is
                    // created.
                    int iScreenID = int.Parse(line.Split('|')[0]);
                    string pathString = line.Substring(line.IndexOf('|') + 1);
                    string[] paths = pathString.Split('|');
                    foreach (string path in paths)
                    {
                        if (File.Exists(path))
                        {
                            App a = new App(path, "");
                            a.StartApp();
                            Controller.List3rdPartyProcess.Add(a.Process);
                            Display d1 = new Display(System.Windows.Forms.Screen.AllScreens[iScreenID]);
                            d1.AddApp(a);
                        }
                    }
                }
            }
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "tpl"))
            {
                string[] lines = File.ReadAllLines(AppDomain.CurrentDomain.BaseDirectory + "tpl");
                foreach (string line in lines)
                {
                    int iScreenID = int.Parse(line.Split('|')[0]);
                    string urlString = line.Substring(line.IndexOf('|') + 1);
                    string[] urls = urlString.Split('|');
                    foreach (string url in urls)
                    {
                        Browser w = new Browser(url);
                        w.Show();
                        MaximizeToMonitor(w, iScreenID);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds both position tables from the user's map rows. HTMap maps map_pos to map_id.
        /// HTLive maps live_pos to map_id, skipping -1, and when two rows share a live_pos the
        /// first row is kept. Both are cleared first so the method can be called again after a
        /// layout change. A repeated map_pos throws on Add.
        /// </summary>
        private void LoadMapIndices()
        {
            HTMap.Clear();
            HTLive.Clear();
            System.Data.DataTable mapInfo = Controller.GetMapPos(StrCurrentUserId);
            for (int i = 0; i < mapInfo.Rows.Count; i++)
            {
                System.Data.DataRow dr = mapInfo.Rows[i];
                HTMap.Add(Convert.ToInt32(dr["map_pos"]), dr["map_id"].ToString());
                if (Convert.ToInt32(dr["live_pos"]) != -1 && !HTLive.ContainsKey(Convert.ToInt32(dr["live_pos"]))) HTLive.Add(Convert.ToInt32(dr["live_pos"]), dr["map_id"].ToString());
            }
        }

        private void WorkerStatus_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // An IWaitRecordStatus of 10 or more is treated as a failure to reach the record
            // service. The loading overlays are closed, the window is shown, the record timers are
            // stopped and the errors are reported. Below that value nothing happens here.
            if (IWaitRecordStatus >= 10)
            {
                popupInitPB.IsOpen = false;
                acVMS.IsAdornerVisible = false;
                acScan.IsAdornerVisible = false;

                ShowMainWindowCloseSplash(DictMultiDisplay == null);

                Activate();
                TimerRestartRecord.Stop();
                TimerRecordStatus.Stop();
                if (IsJoystickFailed) MessageBox.Show("Failed to start Joystick Monitor.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                MessageBox.Show("Failed to connect to CMS Record.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens the user dialog with the name and nickname locked, so that only the password can
        /// change. The new password is saved only when it is non-empty and both entries match, and
        /// the prompt value 1 is then stored. On a validation failure the dialog stays open and
        /// focuses the field to fix.
        /// </summary>
        private void btnPromptNow_Click(object sender, RoutedEventArgs e)
        {
            popupLoginPrompt.IsOpen = false;
            AddEditUser dialogEditUser = new AddEditUser(false)
            {
                DataContext = this,
                Owner = this,
            };
            dialogEditUser.txtUserName.Text = txtLoginUsername.Text;
            dialogEditUser.txtUserName.IsEnabled = false;
            dialogEditUser.txtUserNickName.Text = StrCurrentUserNickName;
            dialogEditUser.txtUserNickName.IsEnabled = false;
            dialogEditUser.txtPassword1.Password = "";
            dialogEditUser.txtPassword2.Password = "";

            dialogEditUser.btnContinue.Click += (object s, RoutedEventArgs args) =>
            {
                if (dialogEditUser.txtPassword1.Password == "")
                {
                    WPFMessageBox.Show("Message", HtLang["MW:msgPasswordEmpty"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
                    dialogEditUser.txtPassword1.Focus();
                }
                else if (dialogEditUser.txtPassword1.Password != dialogEditUser.txtPassword2.Password)
                {
                    WPFMessageBox.Show("Message", HtLang["MW:msgPasswordNotMatch"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
                    dialogEditUser.txtPassword2.Focus();
                }
                else
                {
                    Controller.UpdateUserPassword(StrCurrentUserId, dialogEditUser.txtPassword2.Password);
                    Controller.SetLoginPrompt(StrCurrentUserId, 1);
                    dialogEditUser.Close();
                }
            };
            dialogEditUser.ShowDialog();
        }

        /// <summary>
        /// Stores prompt value 0 for this user and closes the popup without changing the password.
        /// </summary>
        private void btnPromptLater_Click(object sender, RoutedEventArgs e)
        {
            Controller.SetLoginPrompt(StrCurrentUserId, 0);
            popupLoginPrompt.IsOpen = false;
        }

        /// <summary>
        /// Stores prompt value -1 for this user and closes the popup.
        /// </summary>
        private void btnPromptNever_Click(object sender, RoutedEventArgs e)
        {
            Controller.SetLoginPrompt(StrCurrentUserId, -1);
            popupLoginPrompt.IsOpen = false;
        }

        /// <summary>
        /// Enter sets IsUserLogin, so that a failed attempt shows the invalid-login message, and
        /// then raises the login click. Escape clears whichever login control raised the event.
        /// </summary>
        private void OnLoginKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                IsUserLogin = true;
                btnLogin.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (e.Key == Key.Escape)
            {
                if (sender is TextBox)
                {
                    (sender as TextBox).Text = "";
                }
                else if (sender is PasswordBox)
                {
                    (sender as PasswordBox).Password = "";
                }
                else if (sender is CheckBox)
                {
                    (sender as CheckBox).IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Selecting all the text on focus means the next keys replace the old password instead of
        /// adding to it.
        /// </summary>
        private void txtLoginPassword_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            (sender as PasswordBox).SelectAll();
        }

        /// <summary>
        /// Unchecks every layout button and then checks the one for layoutId. An id of 0 leaves all
        /// of them unchecked, and any other id must be a key in DictLayoutButton. It also resets
        /// StrCurrentLiveType to "0".
        /// </summary>
        private void ToggleLayoutButtons(int layoutId)
        {
            foreach (int l in DictLayoutButton.Keys)
            {
                DictLayoutButton[l].IsChecked = false;
            }
            if (layoutId != 0) DictLayoutButton[layoutId].IsChecked = true;
            StrCurrentLiveType = "0";
        }

        private void ToggleFullScreenLayoutButtons(int layoutId)
        {
            foreach (int l in DictFullScreenLayoutButton.Keys)
            {
                DictFullScreenLayoutButton[l].IsChecked = false;
            }
            if (layoutId != 0) DictFullScreenLayoutButton[layoutId].IsChecked = true;
        }

        /// <summary>
        /// The clicked button's Tag holds the layout id. The steps run in order: restore maps and
        /// embedded apps, reset a scaled device's resolution, update the buttons and page, save the
        /// choice, load the live list and maps, then start live.
        /// </summary>
        private void btnLayout_Click(object sender, RoutedEventArgs e)
        {
            ReAttachMaps();

            ToggleButton tb = (ToggleButton)sender;
            int layoutId = Convert.ToInt32(tb.Tag);
            int layoutChannels = layoutId;
            if (layoutId == 40 || layoutId == 60 || layoutId == 90 || layoutId == 160 || layoutId == 240) layoutChannels = layoutId / 10;

            KillEmbeddedApps();
            txtBlockCurrentLive.Foreground = Brushes.White;
            popupCloseLive.IsOpen = false;

            // This check runs before ToggleLayoutButtons resets StrCurrentLiveType, so it sees the
            // live type that was in use before the click.
            if (StrCurrentLiveType == "0" && ScaledDevice != null)
            {
                SetMedResByDeviceId(ScaledDevice.DeviceId);
            }

            dgDeviceTable.UnselectAll();
            ToggleLayoutButtons(layoutId);
            ToggleFullScreenLayoutButtons(layoutId);
            DialogFullScreen.layoutimage.Source = new BitmapImage(new Uri(string.Format("pack://application:,,,/CMS;component/Resources/layout-{0}.png", layoutId)));

            // Layouts 48 and 64 always stay on page 1. For other layouts, UpdateLayoutPage either
            // moves to the next page or re-sorts, using the values from before LoadLiveList
            // replaces them.
            if (layoutId != 48 && layoutId != 64) UpdateLayoutPage(layoutId); else ICurrentLayoutPage = 1;
            Controller.UpdateSelectedLayout(layoutId, StrCurrentUserId);

            IActiveLayoutId = LoadLiveList(layoutId, ICurrentLayoutPage, true);
            IActiveLayoutCh = IActiveLayoutId;
            if (IActiveLayoutId == 40 || IActiveLayoutId == 60 || IActiveLayoutId == 90 || IActiveLayoutId == 160 || IActiveLayoutId == 240) IActiveLayoutCh = IActiveLayoutId / 10;

            ClearLiveGrid(layoutId);
            LoadMapIndices();
            if (Controller.ListLive.Count > 0)
            {
                // Layouts 48 and 64 open through OpenBigLayout. Other layouts show a loading
                // overlay while live is clipped or restarted.
                if (layoutId == 48 || layoutId == 64)
                {
                    OpenBigLayout();
                }
                else
                {
                    OpenLoadingInNewThread();
                    // ToggleLayoutButtons set StrCurrentLiveType to "0" earlier in this handler,
                    // so InitLive runs only if a call in between changes it.
                    if (StrCurrentLiveType == "0")
                    {
                        ClipLive(IActiveLayoutId, ICurrentLayoutPage);
                    }
                    else
                    {
                        InitLive("0", "0", false);
                    }
                    HideLoadingInNewThread(InitDialog);
                }
            }
            else
            {
                // With no live devices, layouts 48 and 64 still detach the maps.
                if (layoutId == 48 || layoutId == 64)
                {
                    DetachMaps();
                }
            }
        }

        /// <summary>
        /// Clicking the active layout again while it is full moves to the next page if members
        /// remain. For id 90 (9 channels) with 9 live and 20 members, page 1 goes to 2 (9&lt;20)
        /// and page 2 goes to 3 (18&lt;20). On page 3 the test 27&lt;20 fails, so the layout is
        /// re-sorted and returns to page 1.
        /// </summary>
        private void UpdateLayoutPage(int layoutId)
        {
            int layoutChannels = layoutId;
            if (layoutId == 40 || layoutId == 60 || layoutId == 90 || layoutId == 160 || layoutId == 240) layoutChannels = layoutId / 10;
            // if user clicked the same layout as current one, then go to next page
            if (IActiveLayoutId == layoutId && Controller.ListLive.Count == layoutChannels && ICurrentLayoutPage * layoutChannels < Controller.ListLayoutMembers.Count)
            {
                ICurrentLayoutPage++;
            }
            else
            {
                ReSortCurrentLayout();
                ICurrentLayoutPage = 1;
            }
        }

        /// <summary>
        /// Doubles each single quote and turns null into an empty string, for values placed inside
        /// quoted SQL literals below.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Rewrites the stored device order for the active layout. The query must return a row, or
        /// Rows[0] throws. Zero entries are removed, and for layouts other than 48 and 64 a "0" is
        /// kept wherever a map, a live map or the event monitor occupies a slot. The list is then
        /// padded with "0" up to IActiveLayoutCh.
        /// </summary>
        private void ReSortCurrentLayout()
        {
            string strQuery = string.Format("SELECT device_ids FROM device_live WHERE layout_id={0} AND user_id='{1}'", IActiveLayoutId, EscapeSqlValue(StrCurrentUserId));
            string[] deviceIds = DataAccess.GetInfoData(strQuery).Tables[0].Rows[0]["device_ids"].ToString().Split(',');

            string newDeviceIds = "";
            int index = 0;
            foreach (string id in deviceIds)
            {
                // At most one reserved slot is checked before each stored entry. The entry then
                // takes the next position only if it is not "0".
                if (IActiveLayoutId != 48 && IActiveLayoutId != 64)
                {
                    if (HTMap[index] != null)
                    {
                        newDeviceIds += "0,";
                        index++;
                    }
                    else if (HTLive[index] != null)
                    {
                        newDeviceIds += "0,";
                        index++;
                    }
                    else if (index == IEventMonitor)
                    {
                        newDeviceIds += "0,";
                        index++;
                    }
                }
                if (id != "0")
                {
                    newDeviceIds += id + ",";
                    index++;
                }
            }
            // With IActiveLayoutCh 4, HTMap holding slot 1 and stored "5,0,7,0": 5 takes slot 0,
            // slot 1 becomes "0", 7 takes slot 2, and padding fills slot 3. The result is
            // "5,0,7,0" with index 4.
            while (index < IActiveLayoutCh)
            {
                newDeviceIds += "0,";
                index++;
            }
            newDeviceIds = newDeviceIds.TrimEnd(',');
            strQuery = string.Format("UPDATE device_live SET device_ids = '{2}' WHERE layout_id = {0} AND user_id = '{1}'", IActiveLayoutId, EscapeSqlValue(StrCurrentUserId), EscapeSqlValue(newDeviceIds));
            DataAccess.UpdateInfoData(strQuery);
        }
        #endregion
        #endregion
    }
}
