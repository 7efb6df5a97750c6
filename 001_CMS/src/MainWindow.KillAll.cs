/*
 * Builds the part of the main window that runs a loading dialog on its own UI thread, switches the
 * live view between full screen and its saved grid layout, picks the database backend at startup
 * and shuts down the companion processes. The loading dialog is created on a separate STA thread
 * that runs its own dispatcher, so showing or hiding it from elsewhere goes through that dialog's
 * dispatcher. GoFullScreen saves the current grid sizes into fields that RestoreFullScreen later
 * writes back, so the two must run in that order. GetDBClass can end the whole program through
 * KillAll when the user declines or confirms the client-mode fallback.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using VMS.CustomMessageBox.WPFControls;
using DataAccessLibrary;
using AdvOCXPlayer;
using System.Windows.Threading;

namespace VMS
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Loading
        /// <summary>
        /// Starts the loading thread only while no dialog exists yet; once InitDialog is set, the
        /// same window is shown again through its own dispatcher.
        /// </summary>
        void OpenLoadingInNewThread()
        {
            if (InitDialog == null)
            {
                Thread thread = new Thread(new ThreadStart(LoadingThreadStartingPoint));

                // WPF windows need an STA thread, and marking it background lets the process exit
                // without waiting for this thread's message loop.
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;

                thread.Start();
            }
            else
            {
                ShowLoadingInNewThread(InitDialog);
            }
        }
        /// <summary>
        /// Runs on the loading thread, so the dialog created here belongs to this thread's
        /// dispatcher, not to the main window's.
        /// </summary>
        void LoadingThreadStartingPoint()
        {
            try
            {
                if (InitDialog == null)
                {
                    InitDialog = new Init("Initializing Live Layout...") { Topmost = true, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                }
                InitDialog.Show();

                // Pumps messages for the dialog on this thread and blocks until that dispatcher is
                // shut down, which keeps the dialog responsive while the main UI thread is busy.
                System.Windows.Threading.Dispatcher.Run();
            }
            catch (ThreadAbortException)
            {
                // On thread abort the dialog is closed and this window's dispatcher is asked to
                // shut down.
                if (InitDialog != null) InitDialog.Close();
                this.Dispatcher.InvokeShutdown();
            }
        }

        /// <summary>
        /// Invoke is synchronous, so the caller waits until the dialog thread has actually shown
        /// the window.
        /// </summary>
        void ShowLoadingInNewThread(Window window)
        {
            if (window.Dispatcher.CheckAccess())
                window.Show();
            else
                window.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(window.Show));
        }

        /// <summary>
        /// Same marshalling as ShowLoadingInNewThread, but hides the window instead; the dialog
        /// instance is kept for reuse.
        /// </summary>
        void HideLoadingInNewThread(Window window)
        {
            if (window.Dispatcher.CheckAccess())
                window.Hide();
            else
                window.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(window.Hide));
        }
        #endregion

        #region Window / Pages

        /// <summary>
        /// Returns the 32-bit Program Files folder for both a 64-bit process (pointer size 8) and a
        /// 32-bit process under WOW64, where PROCESSOR_ARCHITEW6432 is set; otherwise the plain
        /// ProgramFiles value is used.
        /// </summary>
        static string ProgramFilesx86()
        {
            if (8 == IntPtr.Size
                || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        private void btnFullScreenRestore_Click(object sender, RoutedEventArgs e)
        {
            // Restoring is only done from full screen, because RestoreFullScreen writes back the
            // sizes saved by GoFullScreen.
            if (isLiveFullScreen)
            {
                RestoreFullScreen();
            }
        }

        /// <summary>
        /// Ratio of the physical to the logical desktop height read from the screen device context;
        /// for example 1080 / 864 gives 1.25.
        /// </summary>
        private float getScalingFactor()
        {
            System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
            IntPtr desktop = g.GetHdc();
            int LogicalScreenHeight = GetDeviceCaps(desktop, 10);
            int PhysicalScreenHeight = GetDeviceCaps(desktop, 117);

            float ScreenScalingFactor = (float)PhysicalScreenHeight / (float)LogicalScreenHeight;
            return ScreenScalingFactor; //1 means 100%, 1.25 means 125 , 1.5 means 150
        }

        /// <summary>
        /// Order matters: the current grid sizes are copied into the saved fields before they are
        /// overwritten with the full-screen values.
        /// </summary>
        private void GoFullScreen()
        {
            //hide controls here
            this.WindowState = WindowState.Maximized;
            this.ResizeMode = ResizeMode.CanMinimize;
            this.WindowStyle = WindowStyle.None;
            // Hiding and showing again follows the style change, so the window reappears
            // borderless and maximized.
            this.Hide();
            this.Show();

            glTitle = rowTitle.Height;
            glLeft = LeftColumn.Width;
            glSpace1 = Space1.Width;
            glMiddle = Middle.Width;
            dGrMiddle = grMiddle.Width;
            glSpace2 = Space2.Width;
            glRight = Right.Width;

            rowTitle.Height = new GridLength(0, GridUnitType.Star);
            LeftColumn.Width = new GridLength(0, GridUnitType.Star);
            Space1.Width = new GridLength(0, GridUnitType.Star);
            // With every other column set to zero stars, the middle column takes the whole width
            // whatever star value it holds.
            Middle.Width = new GridLength(99, GridUnitType.Star);
            // Working-area width times the scaling factor, e.g. 1536 × 1.25 = 1920.
            grMiddle.Width = Extension.GetScreen(this).WorkingArea.Width * getScalingFactor();
            Space2.Width = new GridLength(0, GridUnitType.Star);
            Right.Width = new GridLength(0, GridUnitType.Star);

            // The middle area gives all of its height to the top row, collapsing the bottom row.
            MiddleTop.Height = new GridLength(100, GridUnitType.Star);
            MiddleBottom.Height = new GridLength(0, GridUnitType.Star);

            this.Focus();
            WinFormHost.Visibility = Visibility.Visible;
            isLiveFullScreen = true;

            // Only these two layout ids start the resize timer; the other layouts skip it.
            if (IActiveLayoutId == 48 || IActiveLayoutId == 64)
                TimerProcessResize.Start(); //use this timer to make internal event handlers wait
        }

        /// <summary>
        /// Writes back the sizes saved by GoFullScreen; calling it first would apply whatever those
        /// fields held before.
        /// </summary>
        private void RestoreFullScreen()
        {
            rowTitle.Height = glTitle;
            LeftColumn.Width = glLeft;
            Space1.Width = glSpace1;
            Middle.Width = glMiddle;
            grMiddle.Width = dGrMiddle;
            Space2.Width = glSpace2;
            Right.Width = glRight;
            // The top and bottom rows were not saved, so they are reset to a fixed 95 to 5 split.
            MiddleTop.Height = new GridLength(95, GridUnitType.Star);
            MiddleBottom.Height = new GridLength(5, GridUnitType.Star);

            this.ResizeMode = ResizeMode.CanResize;
            this.WindowStyle = WindowStyle.SingleBorderWindow;
            this.Hide();
            this.Show();
            WinFormHost.Visibility = Visibility.Visible;
            isLiveFullScreen = false;

            // The full-screen dialog is hidden and its separator and both button grids are
            // collapsed, so it starts with them hidden the next time it is shown.
            DialogFullScreen.Hide();
            DialogFullScreen.separator.Visibility = Visibility.Collapsed;
            DialogFullScreen.gridLayoutBtns.Visibility = Visibility.Collapsed;
            DialogFullScreen.gridChannelBtns.Visibility = Visibility.Collapsed;

            if (IActiveLayoutId == 48 || IActiveLayoutId == 64)
                TimerProcessResize.Start(); //use this timer to make internal event handlers wait       
        }

        #endregion

        /// <summary>
        /// Defaults to SQLite and switches to MySQL only when the dbclass file beside the
        /// executable contains "MySQL".
        /// </summary>
        private void GetDBClass()
        {
            StrDBClass = "SQLite";
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "dbclass"))
            {
                string text = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "dbclass");
                if (text.Contains("MySQL"))
                {
                    StrDBClass = "MySQL";

                    MySQL_DataAccess DataAccessLibrary = new MySQL_DataAccess();
                    // Tests the MySQL connection with the host held by the data access object on
                    // port 3306.
                    var result = DataAccessLibrary.TryConnectToDB(DataAccessLibrary.strDBHost_, "3306");

                    if (!result)
                    {
                        WPFMessageBoxResult mboxResult = WPFMessageBox.Show("Message", "Failed to connect to server. Disable client mode?", WPFMessageBoxButtons.YesNo, WPFMessageBoxImage.Exclamation);
                        if (mboxResult == WPFMessageBoxResult.Yes)
                        {
                            // The new dbclass text no longer contains "MySQL", so the next start
                            // falls back to SQLite; the syncmode file is emptied and the database
                            // address is set to the local loopback.
                            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "dbclass", "SQLite_DataAccess");
                            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "syncmode", "");
                            DataAccessLibrary.SetDBIP("127.0.0.1");

                            string EventMonitorExeConfig = "AdvEventMonitor.exe.config";
                            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + EventMonitorExeConfig))
                            {
                                // Opens the event monitor's config file by name, so it is only
                                // edited when that file exists in the base directory, and its DBIP
                                // setting is pointed at the local machine as well.
                                var configFileMap = new System.Configuration.ExeConfigurationFileMap { ExeConfigFilename = EventMonitorExeConfig };
                                System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(configFileMap, System.Configuration.ConfigurationUserLevel.None);
                                config.AppSettings.Settings["DBIP"].Value = "127.0.0.1";
                                config.Save();
                            }

                            WPFMessageBoxResult boxResult = WPFMessageBox.Show("Message", "Client Mode disabled. Please restart CMS.", WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
                            if (boxResult == WPFMessageBoxResult.Ok)
                            {
                                // Both answers end in KillAll with its defaults, which stops the
                                // companion processes and exits this program.
                                KillAll();
                            }
                        }
                        else
                        {
                            KillAll();
                        }
                    }

                }

            }

        }

        /// <summary>
        /// Each named process is killed and waited for in turn, so no later step starts until every
        /// instance of that name has exited. An exception from Kill or WaitForExit is not caught
        /// here and leaves the method before the remaining names and the exit.
        /// </summary>
        public void KillAll(Boolean killNonSetup = true, Boolean killSelf = true)
        {
            Process[] pProcess;
            pProcess = Process.GetProcessesByName("RecordSetting");
            if (pProcess.Length > 0)
            {
                for (int i = 0; i < pProcess.Length; ++i)
                {
                    pProcess[i].Kill();
                    pProcess[i].WaitForExit();
                }
            }

            pProcess = Process.GetProcessesByName("HealthCheck");

            if (pProcess.Length > 0)
            {
                for (int i = 0; i < pProcess.Length; ++i)
                {
                    pProcess[i].Kill();
                    pProcess[i].WaitForExit();
                }
            }

            pProcess = Process.GetProcessesByName("TriggerRules");

            if (pProcess.Length > 0)
            {
                for (int i = 0; i < pProcess.Length; ++i)
                {
                    pProcess[i].Kill();
                    pProcess[i].WaitForExit();
                }
            }

            pProcess = Process.GetProcessesByName("LayoutSetupWindow");

            if (pProcess.Length > 0)
            {
                for (int i = 0; i < pProcess.Length; ++i)
                {
                    pProcess[i].Kill();
                    pProcess[i].WaitForExit();
                }
            }

            pProcess = Process.GetProcessesByName("DeviceWebPage");

            if (pProcess.Length > 0)
            {
                for (int i = 0; i < pProcess.Length; ++i)
                {
                    pProcess[i].Kill();
                    pProcess[i].WaitForExit();
                }
            }

            // Only when killNonSetup is true are recording, playback, live, data and event
            // processes, and the third-party processes held by Controller, stopped as well; the
            // five names above are stopped on every call.
            if (killNonSetup)
            {
                pProcess = Process.GetProcessesByName("CMSRecordT");
                if (pProcess.Length > 0)
                {
                    for (int i = 0; i < pProcess.Length; ++i)
                    {
                        pProcess[i].Kill();
                        pProcess[i].WaitForExit();
                    }
                }

                pProcess = Process.GetProcessesByName("AdvAllinOnePlayback");

                if (pProcess.Length > 0)
                {
                    for (int i = 0; i < pProcess.Length; ++i)
                    {
                        pProcess[i].Kill();
                        pProcess[i].WaitForExit();
                    }
                }

                pProcess = Process.GetProcessesByName("AdvFullPlayback");

                if (pProcess.Length > 0)
                {
                    for (int i = 0; i < pProcess.Length; ++i)
                    {
                        pProcess[i].Kill();
                        pProcess[i].WaitForExit();
                    }
                }

                pProcess = Process.GetProcessesByName("AdvLocalPlayback");

                if (pProcess.Length > 0)
                {
                    for (int i = 0; i < pProcess.Length; ++i)
                    {
                        pProcess[i].Kill();
                        pProcess[i].WaitForExit();
                    }
                }

                pProcess = Process.GetProcessesByName("EEPlayback");

                if (pProcess.Length > 0)
                {
                    for (int i = 0; i < pProcess.Length; ++i)
                    {
                        pProcess[i].Kill();
                        pProcess[i].WaitForExit();
                    }
                }

                pProcess = Process.GetProcessesByName("QEZ_Connect");

                if (pProcess.Length > 0)
                {
                    for (int i = 0; i < pProcess.Length; ++i)
                    {
                        pProcess[i].Kill();
                        pProcess[i].WaitForExit();
                    }
                }

                pProcess = Process.GetProcessesByName("PushDataProcessor");

                if (pProcess.Length > 0)
                {
                    for (int i = 0; i < pProcess.Length; ++i)
                    {
                        pProcess[i].Kill();
                        pProcess[i].WaitForExit();
                    }
                }

                pProcess = Process.GetProcessesByName("CMSDataServer");

                if (pProcess.Length > 0)
                {
                    for (int i = 0; i < pProcess.Length; ++i)
                    {
                        pProcess[i].Kill();
                        pProcess[i].WaitForExit();
                    }
                }

                pProcess = Process.GetProcessesByName("AdvEventMonitor");

                if (pProcess.Length > 0)
                {
                    for (int i = 0; i < pProcess.Length; ++i)
                    {
                        pProcess[i].Kill();
                        pProcess[i].WaitForExit();
                    }
                }

                pProcess = Process.GetProcessesByName("AdvEventPlayback");
                if (pProcess.Length > 0)
                {
                    for (int i = 0; i < pProcess.Length; ++i)
                    {
                        pProcess[i].Kill();
                        pProcess[i].WaitForExit();
                    }
                }

                pProcess = Process.GetProcessesByName("TriggerRulesProcess");
                if (pProcess.Length > 0)
                {
                    for (int i = 0; i < pProcess.Length; ++i)
                    {
                        pProcess[i].Kill();
                        pProcess[i].WaitForExit();
                    }
                }

                pProcess = Process.GetProcessesByName("FixedMonitor");
                if (pProcess.Length > 0)
                {
                    for (int i = 0; i < pProcess.Length; ++i)
                    {
                        pProcess[i].Kill();
                        pProcess[i].WaitForExit();
                    }
                }

                pProcess = Process.GetProcessesByName("AdvOneBlockLive");
                if (pProcess.Length > 0)
                {
                    for (int i = 0; i < pProcess.Length; ++i)
                    {
                        pProcess[i].Kill();
                        pProcess[i].WaitForExit();
                    }
                }

                pProcess = Process.GetProcessesByName("BlockLive");
                if (pProcess.Length > 0)
                {
                    for (int i = 0; i < pProcess.Length; ++i)
                    {
                        pProcess[i].Kill();
                        pProcess[i].WaitForExit();
                    }
                }

                pProcess = Process.GetProcessesByName("WPF_QDCCST");
                if (pProcess.Length > 0)
                {
                    for (int i = 0; i < pProcess.Length; ++i)
                    {
                        pProcess[i].Kill();
                        pProcess[i].WaitForExit();
                    }
                }

                // Skipped when no controller exists.
                if (Controller != null) Controller.Kill3rdParty();
            }

            // Ends the whole process with exit code 0, so no code after a default call to KillAll
            // runs.
            if (killSelf)
                Environment.Exit(0);
        }

    }
}
