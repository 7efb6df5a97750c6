/*
 * Starts and embeds the external viewer programs behind the custom layout feature, and handles
 * event snapshots, event playback and event sounds. The custom layout button reads the user's
 * layout record. It then either starts FixedMonitor or a set of AdvOneBlockLive windows as
 * separate top-level windows, or starts FixedMonitor and re-parents its main window into a
 * WinForms panel hosted in liveBorder. Event playback uses the same steps when it is shown inside
 * a live monitor cell: start, wait, SetParent, strip the caption and frame, then start a one-shot
 * resize timer. Fields such as ProcessLive, CustomLiveProcess, ProcessEvent, PanelHost, PanelEvent
 * and ListProcess carry these processes and their host panels between the handlers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using UI = System.Windows.Forms;
using DA = DataAccessLibrary;
using VMS.Helpers;
using VMS.CustomMessageBox.WPFControls;
using VisualTreeHelper = System.Windows.Media.VisualTreeHelper;
using Ionic.Zip;
using System.ServiceModel.Syndication;
using Microsoft.Win32;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Input;


namespace VMS
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Launches the layout setup program with screen index, user id and language as
        /// space-separated arguments. The screen index stays 0 unless IsPlus is set and the
        /// multi-display map has an entry for this feature. The started process is not kept.
        /// </summary>
        private void StartCustomLayoutSetup()
        {
            int iScreenID = 0;
            if (IsPlus && DictMultiDisplay.ContainsKey("Custom Layout Setup"))
                iScreenID = DictMultiDisplay["Custom Layout Setup"];

            string exePath = AppDomain.CurrentDomain.BaseDirectory + @"LayoutSetupWindow.exe";
            ProcessStartInfo processStartInfo = new ProcessStartInfo()
            {
                FileName = System.IO.Path.GetFileName(exePath),
                WorkingDirectory = System.IO.Path.GetDirectoryName(exePath),
                Arguments =
                    $"{iScreenID} {StrCurrentUserId} {StrLang}"
            };
            Process.Start(processStartInfo);
        }

        /// <summary>
        /// Reads the user's layout record: index 0 is compared with "0" as the channel count, index
        /// 3 chooses a separate window ("0") or embedding, and indexes 1 and 2 are passed to the
        /// embedded FixedMonitor.
        /// </summary>
        private void btnCustomLayout_Click(object sender, RoutedEventArgs e)
        {
            string[] layoutDetails = Controller.GetUserLayout(StrCurrentUserId);
            // AdvOneBlockLive windows from StartCustomLiveBlock are not stored anywhere, so they
            // are found by process name; any running instance blocks opening the layout again.
            Process[] p = Process.GetProcessesByName("AdvOneBlockLive");

            if (p.Length != 0)
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgLayoutOpened"].ToString(), WPFMessageBoxButtons.OK);
                return;
            }

            // CustomLiveProcess is the separate FixedMonitor window started by
            // StartCustomLiveLayout, so a still-running one also blocks a second launch.
            if (CustomLiveProcess != null && !CustomLiveProcess.HasExited)
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgLayoutOpened"].ToString(), WPFMessageBoxButtons.OK);
                return;
            }

            if (layoutDetails[0] == "0")
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgLayoutEmpty"].ToString(), WPFMessageBoxButtons.OK);
                return;
            }
            else
            {
                // Any value other than "0" takes the embedded path, where FixedMonitor is drawn
                // inside the main window's live area.
                if (layoutDetails[3] == "0")
                {
                    StartCustomLiveLayout(layoutDetails);
                }
                else
                {
                    try
                    {
                        // The loading overlay and the dimmed full-screen button stay in place
                        // until HideLoadingInNewThread runs at the end of the try block with
                        // InitDialog as its callback.
                        OpenLoadingInNewThread();
                        imgFullScreen.IsEnabled = false;
                        imgFullScreen.Opacity = 0.5;

                        // Empties the live channel list and its status, then rebinds both the main
                        // list and the full-screen dialog list. While the custom layout fills the
                        // live area, neither list shows channels.
                        Controller.ListLive.Clear();
                        Controller.ResetLiveStatus();
                        Controller.ListLiveId.Clear();
                        lbLive.ItemsSource = Controller.ListLive;
                        lbLive.Items.Refresh();
                        DialogFullScreen.lbLiveChannel.ItemsSource = Controller.ListLive;
                        DialogFullScreen.lbLiveChannel.Items.Refresh();

                        if (DPTZPlayer != null)
                        {
                            btnDPTZ.IsChecked = false;
                        }

                        if (LiveSingle != null)
                        {
                            LiveSingle.Close();
                            LiveSingle = null;
                        }

                        if (LiveGroup != null)
                        {
                            LiveGroup.Close();
                            LiveGroup = null;
                        }
                        // All other live views are closed before liveBorder is replaced, so the
                        // embedded window is the only content of the live area.
                        CloseLayoutLive();
                        EnableDisablePTZControls(false, null, false, false, false);

                        txtBlockCurrentLive.Text = "Custom Live Layout";
                        txtBlockCurrentLive.Foreground = Brushes.DeepSkyBlue;
                        ToggleLayoutButtons(0);
                        ToggleFullScreenLayoutButtons(0);

                        // A new panel and host are built on every call; the panel's Handle becomes
                        // the parent window of the external process. Setting Child to null first
                        // detaches the previous host before the new one is assigned.
                        PanelHost = new System.Windows.Forms.Panel();
                        System.Windows.Forms.Integration.WindowsFormsHost host
                        = new System.Windows.Forms.Integration.WindowsFormsHost();
                        host.Child = PanelHost;
                        liveBorder.Child = null;
                        liveBorder.Child = host;

                        // Arguments are the two layout fields, the user id, three literal flags,
                        // StrLayoutPos, a literal false and StrDBClass, space-separated. The
                        // window starts minimized, and the style is only changed after it has been
                        // re-parented.
                        ProcessStartInfo processStartInfo = new ProcessStartInfo(AppDomain.CurrentDomain.BaseDirectory + @"FixedMonitor.exe")
                        {
                            Arguments =
                                $"{layoutDetails[1]} {layoutDetails[2]} {StrCurrentUserId} false false {StrLayoutPos} false {StrDBClass}",
                            WindowStyle = ProcessWindowStyle.Minimized
                        };

                        ProcessLive = Process.Start(processStartInfo);
                        ProcessLive.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                        // Blocks the UI thread for EMBED_PROCESS_LONG_WAIT_TIME so the new process
                        // has time to create the main window whose handle SetParent and the style
                        // calls use.
                        System.Threading.Thread.Sleep(EMBED_PROCESS_LONG_WAIT_TIME);
                        SetParent(ProcessLive.MainWindowHandle, PanelHost.Handle);
                        ProcessLive.StartInfo.WindowStyle = ProcessWindowStyle.Normal;

                        // remove caption (0x00C00000) and sizing border (0x00040000)
                        int style = GetWindowLong(ProcessLive.MainWindowHandle, GWL_STYLE);
                        // With the caption and sizing frame cleared, the child window shows no
                        // title bar or resize border inside the panel.
                        style = style & ~WS_CAPTION & ~WS_THICKFRAME;
                        SetWindowLong(ProcessLive.MainWindowHandle, GWL_STYLE, style);

                        // The timer's tick sees the "Custom Live Layout" caption set above and
                        // calls ResizeEmbeddedApp once to fit the window to PanelHost.
                        TimerProcessResize.Start();
                        HideLoadingInNewThread(InitDialog);
                    }
                    catch (Exception ex)
                    {
                        // A failure at any step of the embedding sequence lands here; the user
                        // sees a generic message, and the exception text and stack go only to
                        // debug output.
                        WPFMessageBox.Show("Message", "Failed to attach Custom Live Layout.", WPFMessageBoxButtons.OK, WPFMessageBoxImage.Error);
                        Debug.WriteLine("[CUSTOM]");
                        Debug.WriteLine(ex.Message);
                        Debug.WriteLine(ex.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// layoutInfo[0] is the channel count and layoutInfo[2] the layout id. A screen mapped for
        /// this feature sets iScreenID and showInPrimary "true". Example: 48 channels with no
        /// mapping shows the warning; 48 with a mapping opens per-block windows; 30 opens a single
        /// FixedMonitor.
        /// </summary>
        private void StartCustomLiveLayout(string[] layoutInfo)
        {
            int iScreenID = 0;
            string showInPrimary = "false";
            if (IsPlus && DictMultiDisplay.ContainsKey("Custom Live Layout"))
            {
                iScreenID = DictMultiDisplay["Custom Live Layout"];
                showInPrimary = "true";
            }

            // int.Parse throws FormatException if the count field is not a number; nothing here
            // catches it.
            if (int.Parse(layoutInfo[0]) > 40 && showInPrimary == "false")
            {
                WPFMessageBox.Show("Message", "The layout contains more than 40 channels, please open in multi-display mode.", WPFMessageBoxButtons.OK);
            }
            else
            {
                if (int.Parse(layoutInfo[0]) > 40)
                    StartCustomLiveBlock(iScreenID, int.Parse(layoutInfo[2]));
                else
                {
                    string exePath = AppDomain.CurrentDomain.BaseDirectory + @"FixedMonitor.exe";
                    // Argument order: screen index, layout id, user id, literal false, the
                    // primary-screen flag, StrLayoutPos, literal true, StrDBClass.
                    string args = string.Format(
                    "{0} {1} {2} false {3} {4} true {5}", iScreenID, layoutInfo[2], StrCurrentUserId, showInPrimary, StrLayoutPos, StrDBClass);
                    Debug.WriteLine(args);
                    CustomLiveProcess = new Process();
                    ProcessStartInfo processStartInfo = new ProcessStartInfo()
                    {
                        FileName = System.IO.Path.GetFileName(exePath),
                        WorkingDirectory = System.IO.Path.GetDirectoryName(exePath),
                        Arguments = args
                    };
                    // Keeping the process in CustomLiveProcess lets btnCustomLayout_Click refuse a
                    // second launch while this one is still running.
                    CustomLiveProcess.StartInfo = processStartInfo;
                    CustomLiveProcess.Start();
                }
            }
        }

        /// <summary>
        /// Starts one AdvOneBlockLive process per entry returned by GetLayoutBlock. The loop index
        /// is passed as the block id and also picks that block's rectangle from GetLayoutPos. None
        /// of these processes are stored.
        /// </summary>
        private void StartCustomLiveBlock(int iScreenID, int iLayoutID)
        {
            string[] blockInfoList = Controller.GetLayoutBlock(iLayoutID);
            for (int blockID = 0; blockID < blockInfoList.Length; blockID++)
            {
                string exePath = AppDomain.CurrentDomain.BaseDirectory + @"AdvOneBlockLive.exe";
                string args = string.Format(
                "{0} {1} {2} {3} {4} {5}", iScreenID, StrCurrentUserId, iLayoutID, blockID, GetLayoutPos(iScreenID, blockID, blockInfoList.Length), StrDBClass);
                Process p = new Process();
                ProcessStartInfo processStartInfo = new ProcessStartInfo()
                {
                    FileName = System.IO.Path.GetFileName(exePath),
                    WorkingDirectory = System.IO.Path.GetDirectoryName(exePath),
                    Arguments = args
                };
                p.StartInfo = processStartInfo;
                p.Start();
            }
        }

        /// <summary>
        /// Returns "x,y,width,height" for one block of a grid on the chosen screen's working area.
        /// The height is always half the area: 6 blocks form 3 columns by 2 rows, 4 blocks form 2
        /// by 2, and index 0 keeps the origin. Any other total gives width 0 at the origin.
        /// Example: a 1920x1040 area at (0,0), 6 blocks, index 4 gives "640,520,640,520".
        /// </summary>
        private string GetLayoutPos(int iScreenID, int iBlockIndex, int iTotalCount)
        {
            string layoutPos = "";
            int dw = 0, dh = 0;
            // Screen.AllScreens is indexed directly, so a screen index at or past the number of
            // attached screens throws IndexOutOfRangeException.
            int iScreenHeight = System.Windows.Forms.Screen.AllScreens[iScreenID].WorkingArea.Height;
            int iScreenWidth = System.Windows.Forms.Screen.AllScreens[iScreenID].WorkingArea.Width;
            int iOriginX = System.Windows.Forms.Screen.AllScreens[iScreenID].WorkingArea.X;
            int iOriginY = System.Windows.Forms.Screen.AllScreens[iScreenID].WorkingArea.Y;

            dh = iScreenHeight / 2;

            if (iTotalCount == 6)
            {
                // Integer division drops the remainder; a 1366-pixel width gives 455-pixel columns
                // and one unused pixel.
                dw = iScreenWidth / 3;
                if (iBlockIndex == 1)
                {
                    iOriginX = iOriginX + dw;
                }
                else if (iBlockIndex == 2)
                {
                    iOriginX = iOriginX + dw + dw;
                }
                else if (iBlockIndex == 3)
                {
                    iOriginY = iOriginY + dh;
                }
                else if (iBlockIndex == 4)
                {
                    iOriginX = iOriginX + dw;
                    iOriginY = iOriginY + dh;
                }
                else if (iBlockIndex == 5)
                {
                    iOriginX = iOriginX + dw + dw;
                    iOriginY = iOriginY + dh;
                }
            }
            else if (iTotalCount == 4)
            {
                dw = iScreenWidth / 2;
                if (iBlockIndex == 1)
                {
                    iOriginX = iOriginX + dw;
                }
                else if (iBlockIndex == 2)
                {
                    iOriginY = iOriginY + dh;
                }
                else if (iBlockIndex == 3)
                {
                    iOriginX = iOriginX + dw;
                    iOriginY = iOriginY + dh;
                }
            }

            layoutPos = string.Format("{0},{1},{2},{3}", iOriginX.ToString(), iOriginY.ToString(), dw.ToString(), dh.ToString());

            return layoutPos;
        }

        /// <summary>
        /// Kills the embedded FixedMonitor only when a process of that name is running and
        /// ProcessLive is set, then clears the field. The multi-view processes are not killed here;
        /// they are told to close through their message services.
        /// </summary>
        private void KillEmbeddedApps()
        {
            Process[] pname = Process.GetProcessesByName("FixedMonitor");
            if (pname.Length != 0)
            {
                if (ProcessLive != null)
                {
                    ProcessLive.Kill();
                    ProcessLive = null;
                }
            }

            if (ListProcess != null && ListProcess.Count > 0)
            {
                // Message service slots 1 to 4 are sent the close message; DictMsgService must
                // hold all four keys or the lookup throws.
                for (int i = 1; i < 5; i++)
                {
                    if (DictMsgService[i].Callback != null)
                        DictMsgService[i].Callback.SendCallbackMessage(string.Format("Close=0,0", 0, 0));
                }
                ListProcess.Clear();
            }
        }

        /// <summary>
        /// A one-shot resize: the caption text set by the custom layout path picks the single
        /// embedded window, otherwise every multi-view window is resized and the scaled device is
        /// selected again. The timer stops itself after one tick.
        /// </summary>
        private void TimerProcessResize_Tick(object sender, EventArgs e)
        {
            if (txtBlockCurrentLive.Text.Contains("Custom"))
                ResizeEmbeddedApp();
            else
            {
                ResizeEmbeddedApps();
                if (ScaledDevice != null)
                    lbLive.SelectedItem = ScaledDevice;
            }
            TimerProcessResize.Stop();
        }

        private void ResizeEmbeddedApp()
        {
            if (ProcessLive != null)
            {
                // Places the child at the panel's top-left corner and sizes it to the panel's
                // client area, without changing its z-order or activating it.
                SetWindowPos(ProcessLive.MainWindowHandle, IntPtr.Zero, 0, 0, PanelHost.ClientSize.Width, PanelHost.ClientSize.Height, SWP_NOZORDER | SWP_NOACTIVATE);
            }
        }

        private void ResizeEmbeddedApps()
        {
            if (ListProcess != null)
            {
                // ListPanel is paired with ListProcess by index, so both lists must have the same
                // order and length; null or exited processes are skipped.
                for (int i = 0; i < ListProcess.Count; i++)
                {
                    if (ListProcess[i] != null && !ListProcess[i].HasExited)
                        SetWindowPos(ListProcess[i].MainWindowHandle, IntPtr.Zero, 0, 0, ListPanel[i].ClientSize.Width, ListPanel[i].ClientSize.Height, SWP_NOZORDER | SWP_NOACTIVATE);
                }
            }
        }

        private void TimerEventResize_Tick(object sender, EventArgs e)
        {
            // ProcessEvent and PanelEvent are only set by the embedded path of
            // imgEventPlayback_MouseLeftButtonUp, which is what starts this timer.
            SetWindowPos(ProcessEvent.MainWindowHandle, IntPtr.Zero, 0, 0, PanelEvent.ClientSize.Width, PanelEvent.ClientSize.Height, SWP_NOZORDER | SWP_NOACTIVATE);
            TimerEventResize.Stop();
        }

        private void imageEventSnapshot_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            popupEvent.IsOpen = false;
        }

        /// <summary>
        /// A single click walks up the visual tree to the clicked DataGridRow and toggles its
        /// selection; marking the event handled stops the DataGrid from applying its own selection.
        /// </summary>
        private void dgEvent_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            popupCloseLive.IsOpen = false;
            popupEvent.IsOpen = false;

            if (e.ClickCount == 1)
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                while ((dep != null) && !(dep is DataGridRow))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }
                if (dep == null)
                    return;

                if (dep is DataGridRow)
                {
                    DataGridRow row = dep as DataGridRow;
                    row.IsSelected = !row.IsSelected;
                    e.Handled = true;
                }
            }
            // Dragging an event is armed only in non-custom mode, when live type is "0", the
            // active layout is not 48 or 64, no device is scaled and no event monitor cell is set;
            // in custom mode the click does nothing more.
            var row1 = UIHelpers.TryFindFromPoint<DataGridRow>((System.Windows.UIElement)sender, e.GetPosition(dgEvent));
            if (row1 == null) return;

            var item1 = (Event)row1.Item;
            if (txtBlockCurrentLive.Text.Contains("Custom"))
            {
            }
            else
            {
                if (StrCurrentLiveType != "0")
                {
                    return;
                }
                if (StrCurrentLiveType == "0" && (IActiveLayoutId == 48 || IActiveLayoutId == 64))
                {
                    return;
                }
                if (ScaledDevice != null)
                {
                    return;
                }
                if (IEventMonitor > -1)
                {
                    return;
                }

                IsDraggingEvent = true;
            }
        }

        private void dgEvent_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void dgEvent_DoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// bRecord is true only when an event monitor cell is set, the event's device is in the
        /// device list, the playback toggle is checked and AllowEventPlayback agrees; only then is
        /// the player embedded in that cell.
        /// </summary>
        private void imgEventPlayback_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Event selectedEvent = ((FrameworkElement)sender).DataContext as Event;
            var device = Controller.ListDevice.Find(dev => dev.DeviceId == selectedEvent.DeviceId);

            bool bRecord = false;
            if (IEventMonitor > -1 && device != null && BtnEventPB != null && BtnEventPB.IsChecked == true)
            {
                bRecord = AllowEventPlayback();
            }

            Process[] p = Process.GetProcessesByName("AdvEventPlayback");
            if (p.Length != 0)
            {
                // Every running AdvEventPlayback is killed and waited for, so at most one playback
                // process stays open after this point.
                for (int i = 0; i < p.Length; i++)
                {
                    p[i].Kill();
                    p[i].WaitForExit();
                }
            }

            txtInitPB.Text = TxtBlockInitPB;
            popupInitPB.IsOpen = true;
            acVMS.IsAdornerVisible = true;
            TimerPlayback.Start();

            ProcessStartInfo pInfo = new ProcessStartInfo()
            {
                FileName = System.IO.Path.GetFileName(AppDomain.CurrentDomain.BaseDirectory + @"AdvEventPlayback.exe"),
                WorkingDirectory = System.IO.Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory + @"AdvEventPlayback.exe"),
                Arguments = string.Format("{0} {1}", selectedEvent.Id, StrDBClass)
            };
            if (bRecord)
                pInfo.WindowStyle = ProcessWindowStyle.Minimized;

            ProcessEvent = new Process();
            ProcessEvent.StartInfo = pInfo;
            ProcessEvent.Start();

            if (bRecord)
            {
                // The new host takes the same grid row, column and spans as the event monitor's
                // border, so the player covers exactly that cell.
                int row = Grid.GetRow(ListBorder[IEventMonitor]);
                int col = Grid.GetColumn(ListBorder[IEventMonitor]);
                int rowSpan = Grid.GetRowSpan(ListBorder[IEventMonitor]);
                int colSpan = Grid.GetColumnSpan(ListBorder[IEventMonitor]);

                PanelEvent = new System.Windows.Forms.Panel();
                HostEvent = new System.Windows.Forms.Integration.WindowsFormsHost();
                HostEvent.Child = PanelEvent;
                Grid.SetRow(HostEvent, row);
                Grid.SetColumn(HostEvent, col);
                Grid.SetRowSpan(HostEvent, rowSpan);
                Grid.SetColumnSpan(HostEvent, colSpan);
                if (!grLive.Children.Contains(HostEvent))
                    grLive.Children.Add(HostEvent);

                // Same wait and re-parent order as the custom layout path; TimerEventResize then
                // fits the window to PanelEvent once.
                System.Threading.Thread.Sleep(EMBED_PROCESS_LONG_WAIT_TIME);
                SetParent(ProcessEvent.MainWindowHandle, PanelEvent.Handle);
                ProcessEvent.StartInfo.WindowStyle = ProcessWindowStyle.Normal;

                // remove caption (0x00C00000) and sizing border (0x00040000)
                int style = GetWindowLong(ProcessEvent.MainWindowHandle, GWL_STYLE);
                style = style & ~WS_CAPTION & ~WS_THICKFRAME;
                SetWindowLong(ProcessEvent.MainWindowHandle, GWL_STYLE, style);

                TimerEventResize.Start();
            }
        }

        private void imgEventSnapshot_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Event selectedEvent = ((FrameworkElement)sender).DataContext as Event;
            if (selectedEvent != null && selectedEvent.SnapshotPath != "")
            {
                // The snapshot path is passed to Uri as an absolute path; a relative path makes
                // the Uri constructor throw UriFormatException.
                System.Windows.Media.ImageSource myimage = new BitmapImage(new Uri(selectedEvent.SnapshotPath));
                imgEventSnapshot.Source = myimage;
                popupEvent.IsOpen = true;
            }
        }

        /// <summary>
        /// Positions are relative to grLayoutPlus, so Y above 0 means the pointer left toward or
        /// into that grid; leaving upward keeps the popup open.
        /// </summary>
        private void borderPlusLive_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Point p = e.GetPosition(grLayoutPlus);
            Debug.WriteLine(p.X + "," + p.Y);
            if (p.Y > 0)
                popupPlusLive.IsOpen = false;
        }

        /// <summary>
        /// Falls back to the English sound when no file exists for the current language.
        /// MPlayerEvent is created only here, so this must run before the device overload, which
        /// reuses it.
        /// </summary>
        private void LoadEventSound()
        {
            string f = AppDomain.CurrentDomain.BaseDirectory + @"audio\eventTrigger_" + StrLang + ".mp3";
            if (!File.Exists(f))
                f = AppDomain.CurrentDomain.BaseDirectory + @"audio\eventTrigger_English.mp3";

            MPlayerEvent = new MediaPlayer();
            MPlayerEvent.Open(new Uri(f));
        }

        /// <summary>
        /// Tries the device's custom sound name first, then the language sound, then the English
        /// sound; the English file is opened without an existence check.
        /// </summary>
        private void LoadEventSound(Device device)
        {
            string f = string.Format(@"{0}audio\{1}.mp3", AppDomain.CurrentDomain.BaseDirectory, Controller.GetCustomSound(device, StrLang));
            if (!File.Exists(f))
                f = AppDomain.CurrentDomain.BaseDirectory + @"audio\eventTrigger_" + StrLang + ".mp3";
            if (!File.Exists(f))
                f = AppDomain.CurrentDomain.BaseDirectory + @"audio\eventTrigger_English.mp3";

            MPlayerEvent.Open(new Uri(f));
        }

        /// <summary>
        /// Writing an empty "evmon" file next to the executable leaves a marker that the tip was
        /// closed; an existing file is left untouched.
        /// </summary>
        private void btnCloseEventTip_Click(object sender, RoutedEventArgs e)
        {
            borderEventTip.Visibility = System.Windows.Visibility.Hidden;

            if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + "evmon"))
                File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "evmon", "");
        }

        private void SetBrowserEmulation()
        {
            try
            {
                // OpenSubKey returns null when the key does not exist, so SetValue then throws;
                // that exception and any access error are caught and only written to debug output.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION", true))
                {
                    key.SetValue("DeviceWebPage.exe", 0x2AF9, RegistryValueKind.DWord);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Exception while trying to set browser emulation: " + ex.Message);
            }
        }

        /// <summary>
        /// Wheel up moves the selection one item back and wheel down one item forward, with nothing
        /// happening at either end. Example: in a 5-item list at index 0, wheel up changes nothing.
        /// </summary>
        private void lbLive_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (CurrentLiveDevice == null) return;

            int index = Controller.ListLive.IndexOf(CurrentLiveDevice);

            if (e.Delta > 0)
            {
                if (index > 0)
                {
                    lbLive.SelectedIndex = index - 1;
                    // A scaled map is re-requested before SetLiveViewSelection runs for the newly
                    // selected device.
                    if (ScaledMap != null)
                        Map_OnResMapRequest(ScaledMap, null);
                    SetLiveViewSelection(CurrentLiveDevice);
                }
            }
            else
            {
                if (index < Controller.ListLive.Count - 1)
                {
                    lbLive.SelectedIndex = index + 1;
                    if (ScaledMap != null)
                        Map_OnResMapRequest(ScaledMap, null);
                    SetLiveViewSelection(CurrentLiveDevice);
                }
            }
        }
    }
}
