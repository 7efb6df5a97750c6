/*
 * Handles the main window's camera toolbar, PTZ panel and device tabs: it toggles digital PTZ, hot
 * point, audio, microphone, alarm output and LED light, changes stream resolution, takes
 * snapshots, sends pan/tilt/zoom commands, stores PTZ speeds and adds scanned devices. Most camera
 * actions find their target view through GetLiveByDeviceId and do nothing on the device when no
 * view matches. The device being acted on comes from shared fields such as CurrentLiveDevice and
 * CurrentPTZDevice, and device-side work goes through this.Controller. The Reset methods put the
 * toolbar toggles and device outputs back to off, for either the current device or a given device.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.Windows.Input;
using System.Windows.Shapes;
using System.ComponentModel;
using System.IO;
using System.Windows.Interop;
using System.Windows.Forms;
using Microsoft.Win32;
using Xceed.Wpf.Toolkit;
using System.Management;
using System.Linq;
using Ionic.Zip;
using System.ServiceModel;
using VMS.CustomMessageBox.WPFControls;
using System.Diagnostics;

using System.Web;
using System.Security.Policy;
using Newtonsoft.Json;
using VMS.Helpers;

namespace VMS
{
    public partial class MainWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        private void btnUpgradeCMS_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from launching the browser is swallowed, so a failed launch shows
            // nothing to the user.
            try
            {
                // The company string is lower-cased and matched as a substring. A value that
                // matches neither branch opens nothing.
                if (this.Controller.StrCompany.ToLower().Contains("avtech"))
                    System.Diagnostics.Process.Start("https://www.youtube.com/playlist?list=PLAYLIST_ID");
                else if (this.Controller.StrCompany.ToLower().Contains("honeywell"))
                    System.Diagnostics.Process.Start("https://www.honeywell.com");
            }
            catch { }
        }
           
        private void btnShowHideLeft_Click(object sender, RoutedEventArgs e)
        {
            // The close-live popup is dismissed before the pane toggles. ShowHidePane receives the
            // pane's current visibility flag and the side name.
            popupCloseLive.IsOpen = false;
            ShowHidePane(IsLeftPanelVisible, "left");
        }

        private void btnShowHideRight_Click(object sender, RoutedEventArgs e)
        {
            popupCloseLive.IsOpen = false;
            ShowHidePane(IsRightPanelVisible, "right");
        }

        /// <summary>
        /// Lookup order: the single-view player wins if its device id matches. Otherwise a non-null
        /// group view does the whole search, and ListUCLive is not consulted even when the group
        /// returns null. Only when there is no group view is ListUCLive searched. The result is
        /// null when nothing matches, and every caller checks for that.
        /// </summary>
        private Live GetLiveByDeviceId(string deviceId)
        {
            if (LiveSingle != null && LiveSingle.Dev.DeviceId == deviceId)
            {
                return LiveSingle;
            }
            else if (this.LiveGroup != null)
            {
                return this.LiveGroup.GetLiveByDeviceId(deviceId);
            }
            else
            {
                return ListUCLive.Find(delegate (Live lv) { return lv.Dev.DeviceId == deviceId; });
            }
        }

        private void btnDPTZ_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so comparing it with true treats an indeterminate
            // state as unchecked.
            if (btnDPTZ.IsChecked == true)
            {
                // Both buttons are disabled while digital PTZ starts, and this handler does not
                // re-enable either of them.
                btnDPTZ.IsEnabled = false;
                btnHotPoint.IsEnabled = false;

                // The player starts, and the live overlay popup hides, only when the PTZ console
                // is not already being prepared.
                if (!IsPreparePTZConsole)
                {
                    StartDPTZPlayer();
                    popupLiveOverlay.IsOpen = false;
                }
            }
            else
            {
                btnDPTZ.IsEnabled = false;
                // Hot point becomes usable again only if the auto-focus button is enabled, so its
                // availability follows that button.
                if (btnAutoFocus.IsEnabled)
                {
                    btnHotPoint.IsEnabled = true;
                }

                StopDPTZPlayer();
                // The overlay popup reopens only when the current live type string is "-1".
                if (StrCurrentLiveType == "-1")
                {
                    popupLiveOverlay.IsOpen = true;
                }
            }
        }

        private void btnHotPoint_Click(object sender, RoutedEventArgs e)
        {
            int iChannel = 1;
            // For DVR and NVR devices, DeviceChannel goes through int.Parse, which throws if it is
            // not a plain integer.
            if (CurrentLiveDevice.IsDVR == "1")
            {
                iChannel = int.Parse(CurrentLiveDevice.DeviceChannel);
            }
            else if (CurrentLiveDevice.IsNVR == "1")
            {
                iChannel = int.Parse(CurrentLiveDevice.DeviceChannel);
            }
            // CurrentLiveDevice must be non-null here. If no view is found, the toggle still
            // changes state but the device gets no command.
            Live lv = GetLiveByDeviceId(CurrentLiveDevice.DeviceId);
            // Hot point on is sent as 1 and off as 0.
            if (btnHotPoint.IsChecked == true)
            {
                if (lv != null) lv.SetHotPoint(1);
            }
            else
            {
                if (lv != null) lv.SetHotPoint(0);
            }
        }

        private void ResetHotPoint()
        {
            int iChannel = 1;
            // Unlike the click handler, this checks for a current device, and the button is
            // unchecked even when there is none.
            if (CurrentLiveDevice != null)
            {
                if (CurrentLiveDevice.IsDVR == "1")
                {
                    iChannel = int.Parse(CurrentLiveDevice.DeviceChannel);
                }
                else if (CurrentLiveDevice.IsNVR == "1")
                {
                    iChannel = int.Parse(CurrentLiveDevice.DeviceChannel);
                }
                Live lv = GetLiveByDeviceId(CurrentLiveDevice.DeviceId);
                if (lv != null) lv.SetHotPoint(0);
            }
            btnHotPoint.IsChecked = false;
        }

        private void ResetHotPointByDevice(Device device)
        {
            int iChannel = 1;
            if (device.IsDVR == "1")
            {
                iChannel = int.Parse(device.DeviceChannel);
            }
            else if (device.IsNVR == "1")
            {
                iChannel = int.Parse(device.DeviceChannel);
            }
            // The button is unchecked before the device command is sent. The device argument must
            // not be null.
            btnHotPoint.IsChecked = false;
            Live lv = GetLiveByDeviceId(device.DeviceId);
            if (lv != null) lv.SetHotPoint(0);
        }

        private void btnDevicePage_Click(object sender, RoutedEventArgs e)
        {
            OpenDevicePage(CurrentPTZDevice, "config");
        }

        private void btnRemoteDesktop_Click(object sender, RoutedEventArgs e)
        {
            OpenDevicePage(CurrentPTZDevice, "remote");
        }

        private void btnEZUM_Click(object sender, RoutedEventArgs e)
        {
            // Both paths are built by concatenating onto BaseDirectory, which ends with a
            // directory separator.
            string strDBPath = AppDomain.CurrentDomain.BaseDirectory + "avm600system.db3";
            string targetExe = AppDomain.CurrentDomain.BaseDirectory + "WPF_QDCCST.exe";
            // With the default shell execute, the working directory is where the bare file name is
            // looked for, so the helper must sit in the application folder.
            ProcessStartInfo ps = new ProcessStartInfo()
            {
                FileName = System.IO.Path.GetFileName(targetExe),
                WorkingDirectory = System.IO.Path.GetDirectoryName(targetExe)
            };
            // For SQLite setups, the database path follows the device id in quotes, so a path with
            // spaces stays one argument. For example, id 12 gives 12 followed by the quoted path.
            // Other setups pass only the id.
            if (StrDBClass.Contains("SQLite"))
                ps.Arguments = string.Format("{0} \"{1}\"", CurrentPTZDevice.DeviceId, strDBPath);
            else
                ps.Arguments = CurrentPTZDevice.DeviceId;

            System.Diagnostics.Process.Start(ps);
        }

        private void cbRes_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // The handler acts only while the drop-down is open, so selection changes made in code
            // while it is closed send no resolution change.
            if (cbRes.IsDropDownOpen == true && cbRes.SelectedValue != null)
            {
                Live lv = GetLiveByDeviceId(CurrentLiveDevice.DeviceId);
                if (lv == null) return;
                if (cbRes.SelectedValue.ToString() == "H")
                {
                    lv.SetHighRes();
                }
                else if (cbRes.SelectedValue.ToString() == "M")
                {
                    // Medium sets IsMediumRes, and choosing high or low here does not clear that
                    // flag.
                    IsMediumRes = true;
                    lv.SetMedRes();
                }
                else if (cbRes.SelectedValue.ToString() == "L")
                {
                    lv.SetLowRes();
                }
            }
        }

        /// <summary>
        /// Snapshot scope depends on the view mode. A single view saves its one stream. A group
        /// view saves the selected device, or every view if nothing is selected. Otherwise the
        /// active layout decides. The confirmation message appears in every case, even if nothing
        /// was saved.
        /// </summary>
        private void btnSnapshot_Click(object sender, RoutedEventArgs e)
        {
            if (LiveSingle != null)
                LiveSingle.SaveSnapshot(this.Controller.StrSnapshotDir);
            else if (this.LiveGroup != null)
            {
                if (lbLive.SelectedItem != null)
                {
                    Live lv = this.LiveGroup.GetLiveByDeviceId((lbLive.SelectedItem as Device).DeviceId);
                    if (lv != null) lv.SaveSnapshot(this.Controller.StrSnapshotDir);
                }
                else
                {
                    this.LiveGroup.SaveSnapshots(this.Controller.StrSnapshotDir);
                }
            }
            else
            {
                // Layouts 48 and 64 act only when a device is selected. They send the snapshot
                // request as a callback message of the form Snapshot=<deviceId>,<dir> instead of
                // saving locally.
                if (IActiveLayoutId == 48 || IActiveLayoutId == 64)
                {
                    if (lbLive.SelectedItem != null)
                    {
                        // The loop runs for keys 1 to 4, so DictMsgService must hold all four keys
                        // or the indexer throws.
                        for(int i=1;i<5;i++)
                        {
                            DictMsgService[i].Callback.SendCallbackMessage(string.Format("Snapshot={0},{1}", (lbLive.SelectedItem as Device).DeviceId, this.Controller.StrSnapshotDir));
                        }
                            
                    }
                }
                else
                {
                    if (lbLive.SelectedItem != null)
                    {
                        Live lv = GetLiveByDeviceId((lbLive.SelectedItem as Device).DeviceId);
                        if (lv != null) lv.SaveSnapshot(this.Controller.StrSnapshotDir);
                    }
                    else
                    {
                        // With no selection, every live control in ListUCLive saves to the same
                        // snapshot directory.
                        foreach (Live lv in ListUCLive)
                        {
                            lv.SaveSnapshot(this.Controller.StrSnapshotDir);
                        }
                    }
                }
            }

            WPFMessageBox.Show("Message", HtLang["MW:msgSnapshot"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Information);
        }

        private void btnAlarm_Click(object sender, RoutedEventArgs e)
        {
            if (btnAlarm.IsChecked == true)
            {
                // Alarm output is set to 1 or 0 on the PTZ device, and the icon is swapped to
                // match, using the pack URI into the assembly resources.
                this.Controller.SetAlarmOut(CurrentPTZDevice, 1);
                alarmimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/alarmon.png"));
            }
            else
            {
                this.Controller.SetAlarmOut(CurrentPTZDevice, 0);
                alarmimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/alarmoff.png"));
            }
        }

        private void contextAlarmOut_Click(object sender, RoutedEventArgs e)
        {
            // Only one alarm toggle runs at a time. While the worker is busy, a wait message
            // replaces the request.
            if (WorkerAlarm.IsBusy)
                WPFMessageBox.Show("Message", HtLang["MW:msgWait"].ToString() + "...", WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
            else
            {
                // The selected grid row is cast directly to Device and passed as the worker
                // argument, because the worker cannot read the grid.
                Device dev = (Device)dgDeviceTable.SelectedItem;
                WorkerAlarm.RunWorkerAsync(dev);
            }
        }

        private void WorkerAlarm_DoWork(object sender, DoWorkEventArgs e)
        {
            // This runs on a background thread, so it uses only the argument and the controller,
            // never UI controls.
            Device dev = (Device)e.Argument;
            this.Controller.ToggleAlarm(dev);
        }

        private void WorkerAlarm_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            
        }
        
        private void ResetAlarm()
        {
            // The device output is cleared only if there is a current device. The icon and toggle
            // are reset either way.
            if (CurrentLiveDevice != null)
            {
                this.Controller.SetAlarmOut(CurrentLiveDevice, 0);
            }
            alarmimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/alarmoff.png"));
            btnAlarm.IsChecked = false;
        }

        private void ResetAlarmByDevice(Device device)
        {
            // The same reset as ResetAlarm but for a given device, which must not be null.
            this.Controller.SetAlarmOut(device, 0);
            alarmimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/alarmoff.png"));
            btnAlarm.IsChecked = false;
        }

        private void btnAudio_Click(object sender, RoutedEventArgs e)
        {
            // CurrentLiveDevice must be non-null here. The speaker icon changes even when no view
            // is found.
            Live lv = GetLiveByDeviceId(CurrentLiveDevice.DeviceId);
            if (btnAudio.IsChecked == true)
            {
                if (lv != null) lv.SetAudio(true);
                audioimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/speaker.png"));
            }
            else
            {
                if (lv != null) lv.SetAudio(false);
                audioimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/mute.png"));
            }
        }

        private void btnMic_Click(object sender, RoutedEventArgs e)
        {
            Live lv = GetLiveByDeviceId(CurrentLiveDevice.DeviceId);
            // The microphone toggle drives the view's audio output (talk-back), separately from
            // listening.
            if (btnMic.IsChecked == true)
            {
                if (lv != null) lv.SetAudioOut(true);
            }
            else
            {
                if (lv != null) lv.SetAudioOut(false);
            }
        }

        private void ResetAudio()
        {
            // Both listening and talk-back are turned off. Only the speaker has an icon, so only
            // it is reset to mute.
            if (CurrentLiveDevice != null)
            {
                Live lv = GetLiveByDeviceId(CurrentLiveDevice.DeviceId);
                if (lv != null)
                {
                    lv.SetAudio(false);
                    lv.SetAudioOut(false);
                }
            }

            audioimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/mute.png"));
            btnAudio.IsChecked = false;
            btnMic.IsChecked = false;
        }

        private void ResetAudioByDevice(Device device)
        {
            Live lv = GetLiveByDeviceId(device.DeviceId);
            if (lv != null)
            {
                lv.SetAudio(false);
                lv.SetAudioOut(false);
            }

            audioimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/mute.png"));
            btnAudio.IsChecked = false;
            btnMic.IsChecked = false;
        }

        private void btnLed_Click(object sender, RoutedEventArgs e)
        {
            // The popup only opens here. Commands are sent from the slider's ValueChanged handler.
            popupLedSlider.IsOpen = true;  
        }

        private void sliderLed_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider value is truncated to int and formatted as uppercase hex without padding.
            // For example, 100 becomes 64 and 10 becomes A.
            string strLightIntensity = ((int)sliderLed.Value).ToString("X");
            // This byte is constant, so a slider value of 100 yields the command 07 D0 01 55 4C CF
            // 64 47 00 23.
            string strTravelDistance = 0x47.ToString("X");
            string cmd = "07 D0 01 55 4C CF " + strLightIntensity + " " + strTravelDistance + " 00 23";
            // A command is sent on every value change, including each one-step change from the min
            // and max buttons.
            this.Controller.SetLedLight(CurrentPTZDevice, cmd);
        }

        private void btnLedMin_Click(object sender, RoutedEventArgs e)
        {
            // The 0 to 100 bounds are enforced here, one step per click, and each step triggers
            // ValueChanged and a new command.
            if (sliderLed.Value > 0) { sliderLed.Value--; }
        }

        private void btnLedMax_Click(object sender, RoutedEventArgs e)
        {
            if (sliderLed.Value < 100) { sliderLed.Value++; }
        }

        private void contextSnapshotPath_Click(object sender, RoutedEventArgs e)
        {
            txtSnapshotDir.Text = this.Controller.StrSnapshotDir;
            popupSnapshotDir.IsOpen = true;
        }

        private void txtSnapshotDir_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.Description = HtLang["MW:uiSnapshotFolder"].ToString();
            dlg.ShowDialog();
            // SelectedPath stays empty when the dialog is cancelled, so the text box keeps its
            // previous value.
            if (dlg.SelectedPath != "") txtSnapshotDir.Text = dlg.SelectedPath;
        }

        private void btnOkSnapshotDir_Click(object sender, RoutedEventArgs e)
        {
            // On an empty path, the popup stays open so the user can pick again. Only a non-empty
            // path is stored through the controller.
            if (txtSnapshotDir.Text == "")
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgSelDir"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Error);
            }
            else
            {
                this.Controller.SetSnapshotDir(txtSnapshotDir.Text);
                popupSnapshotDir.IsOpen = false;
            }
        }

        private void btnCancelSnapshotDir_Click(object sender, RoutedEventArgs e)
        {
            popupSnapshotDir.IsOpen = false;
        }

        #region PTZ

        /// <summary>
        /// Each PTZ button sends one named command string through StartPtzCommand. Direction
        /// handlers take mouse button events, and ptzStop ends motion with StopPtzCommand.
        /// </summary>
        private void btnFocusNear_Click(object sender, RoutedEventArgs e)
        {
            StartPtzCommand("FOCUS_IN");
        }

        private void btnZoomIn_Click(object sender, RoutedEventArgs e)
        {
            StartPtzCommand("ZOOM_IN");
        }

        private void btnZoomMax_Click(object sender, RoutedEventArgs e)
        {
            StartPtzCommand("ZOOM_IN_MAX");
        }

        private void btnFocusFar_Click(object sender, RoutedEventArgs e)
        {
            StartPtzCommand("FOCUS_OUT");
        }

        private void btnZoomOut_Click(object sender, RoutedEventArgs e)
        {
            StartPtzCommand("ZOOM_OUT");
        }

        private void btnZoomMin_Click(object sender, RoutedEventArgs e)
        {
            StartPtzCommand("ZOOM_OUT_MAX");
        }

        private void btnAutoFocus_Click(object sender, RoutedEventArgs e)
        {
            StartPtzCommand("AUTOFOCUS");
        }

        private void btnSmartZoom_Click(object sender, RoutedEventArgs e)
        {
            StartPtzCommand("SMART_ZOOM");
        }

        private void btnAutoTracking_Click(object sender, RoutedEventArgs e)
        {
            StartPtzCommand("AUTO_TRACK");
        }

        private void ptzUpLeft(object sender, MouseButtonEventArgs e)
        {
            StartPtzCommand("LEFT_TOP");
        }

        private void ptzUp(object sender, MouseButtonEventArgs e)
        {
            StartPtzCommand("UP");
        }

        private void ptzUpRight(object sender, MouseButtonEventArgs e)
        {
            StartPtzCommand("RIGHT_TOP");
        }

        private void ptzLeft(object sender, MouseButtonEventArgs e)
        {
            StartPtzCommand("LEFT");
        }

        private void ptzAutoPan(object sender, MouseButtonEventArgs e)
        {
            StartPtzCommand("AUTO");
        }

        private void ptzOsdMenu(object sender, MouseButtonEventArgs e)
        {
            StartPtzCommand("AUTO");
        }

        private void ptzRight(object sender, MouseButtonEventArgs e)
        {
            StartPtzCommand("RIGHT");
        }

        private void ptzDownLeft(object sender, MouseButtonEventArgs e)
        {
            StartPtzCommand("LEFT_BOTTOM");
        }

        private void ptzDown(object sender, MouseButtonEventArgs e)
        {
            StartPtzCommand("DOWN");
        }

        private void ptzDownRight(object sender, MouseButtonEventArgs e)
        {
            StartPtzCommand("RIGHT_BOTTOM");
        }

        private void ptzStop(object sender, MouseButtonEventArgs e)
        {
            StopPtzCommand();
        }

        /// <summary>
        /// In these handlers, speed type 1 means tilt and 0 means pan. The value is saved once when
        /// the drag ends instead of on every tick.
        /// </summary>
        private void sliderTilt_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            SetPTZSpeed(1, (int)((Slider)sender).Value);
            // The flag is cleared after saving, so later clicks or key changes on the slider save
            // at once through ValueChanged.
            IsTiltDragStarted = false;
        }

        private void sliderTilt_DragStarted(object sender, DragStartedEventArgs e)
        {
            IsTiltDragStarted = true;
        }

        private void sliderTilt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // While the thumb is being dragged, value changes are ignored. Track clicks and arrow
            // keys save immediately.
            if (!IsTiltDragStarted) SetPTZSpeed(1, (int)e.NewValue);
        }

        private void sliderPan_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            SetPTZSpeed(0, (int)((Slider)sender).Value);
            IsPanDragStarted = false;
        }

        private void sliderPan_DragStarted(object sender, DragStartedEventArgs e)
        {
            IsPanDragStarted = true;
        }

        private void sliderPan_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!IsPanDragStarted) SetPTZSpeed(0, (int)e.NewValue);
        }

        private void SetPTZSpeed(int iType, int iSpeed)
        {
            // Speeds are stored per user, and StrCurrentUserId must parse as an integer.
            this.Controller.SavePTZSpeed(iType, iSpeed, int.Parse(StrCurrentUserId));
        }

        private void GetPTZSpeed()
        {
            // Setting the sliders here raises ValueChanged, which saves the same values back
            // because no drag is in progress.
            sliderTilt.Value = this.Controller.ReadPTZSpeed(1, int.Parse(StrCurrentUserId));
            sliderPan.Value = this.Controller.ReadPTZSpeed(0, int.Parse(StrCurrentUserId));
        }
        
        private void cbPreset_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every selection change moves the camera to a preset, including changes made in code.
            GoToPreset();
        }

        #endregion

        private void tabDeviceTable_Clicked(object sender, MouseButtonEventArgs e)
        {
            // The chosen tab gets the lighter brush and the other the darker one. The device table
            // reloads on every click.
            tabDeviceTable.Background = (SolidColorBrush)BrushConvert.ConvertFrom("#FF2389C6");
            tabScannedDevice.Background = (SolidColorBrush)BrushConvert.ConvertFrom("#FF2A65AF");
            LoadDeviceTable("");
        }

        private void tabScannedDevice_Clicked(object sender, MouseButtonEventArgs e)
        {
            tabScannedDevice.Background = (SolidColorBrush)BrushConvert.ConvertFrom("#FF2389C6");
            tabDeviceTable.Background = (SolidColorBrush)BrushConvert.ConvertFrom("#FF2A65AF");
            
            // The scan runs only on the first visit. Later visits show the stored results and show
            // the busy adorner if a scan is still running.
            if (!IsDeviceScanned)
            {
                InitScanDevice();
            }

            if (WorkerScanner.IsBusy)
            {
                acScan.IsAdornerVisible = true;
            }
        }

        private void tabScannedDevice_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (acScan.IsAdornerVisible)
            {
                // Hiding and re-showing the adorner at Render priority makes it redraw over the
                // resized tab.
                tabScannedDevice.Dispatcher.Invoke(DispatcherPriority.Render,
                    new Action(() => 
                    {
                        acScan.IsAdornerVisible = false;
                        acScan.IsAdornerVisible = true;
                    })
                );
            }
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also bubbles up from combo boxes and grids inside the tabs, so only
            // events raised by tabsDevices itself are handled.
            if(e.OriginalSource == tabsDevices)
            {
                // When StrAllowAddMember is "0", selecting tab 2 is cancelled. The last other tab
                // index, kept in ITabItemIndex, is restored, and a password-change dialog for the
                // logged-in user opens instead.
                if( StrAllowAddMember == "0")
                {
                    if (tabsDevices.SelectedIndex != 2)
                    {
                        ITabItemIndex = tabsDevices.SelectedIndex;
                    }
                    else
                    {
                        e.Handled = true;
                        tabsDevices.SelectedIndex = ITabItemIndex;

                        // The user name and nickname are filled in and locked, and both password
                        // boxes start blank.
                        AddEditUser dialogEditUser = new AddEditUser(false);
                        dialogEditUser.DataContext = this;
                        dialogEditUser.Owner = this;
                        dialogEditUser.txtUserName.Text = txtLoginUsername.Text;
                        dialogEditUser.txtUserName.IsEnabled = false;
                        dialogEditUser.txtUserNickName.Text = StrCurrentUserNickName;
                        dialogEditUser.txtUserNickName.IsEnabled = false;
                        dialogEditUser.txtPassword1.Password = "";
                        dialogEditUser.txtPassword2.Password = "";

                        // The dialog stays open on an empty or mismatched password. On success,
                        // the password is updated, the login prompt flag is set to 1, and the
                        // dialog closes.
                        dialogEditUser.btnContinue.Click += (s, args) =>
                        {
                            if (dialogEditUser.txtPassword1.Password == "")
                            {
                                WPFMessageBox.Show("Message", HtLang["MW:msgPasswordEmpty"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Error);
                                dialogEditUser.txtPassword1.Focus();
                            }
                            else if (dialogEditUser.txtPassword1.Password != dialogEditUser.txtPassword2.Password)
                            {
                                WPFMessageBox.Show("Message", HtLang["MW:msgPasswordNotMatch"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Error);
                                dialogEditUser.txtPassword2.Focus();
                            }
                            else
                            {
                                this.Controller.UpdateUserPassword(StrCurrentUserId, dialogEditUser.txtPassword2.Password);
                                this.Controller.SetLoginPrompt(StrCurrentUserId, 1);
                                dialogEditUser.Close();
                            }
                        };

                        dialogEditUser.ShowDialog();
                    }
                }
            }
            
            // On tab 3, the event tip is hidden when a file named evmon exists in the application
            // folder.
            if(tabsDevices.SelectedIndex == 3)
            {
                if (System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "evmon"))
                    borderEventTip.Visibility = Visibility.Hidden;
                else
                    borderEventTip.Visibility = Visibility.Visible;
            }
        }

        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            // The first column of the selected scanned row is put into edit mode. This assumes a
            // row is selected.
            dgScannedDevice.CurrentCell = new DataGridCellInfo(dgScannedDevice.SelectedItem, dgScannedDevice.Columns[0]);
            dgScannedDevice.BeginEdit();
        }

        private void btnRescan_Click(object sender, RoutedEventArgs e)
        {
            InitScanDevice();
        }

        private void btnAddScanned_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in order, and the first one that fails shows its message and stops. For
            // example, 60 stored devices plus 8 selected channels against a limit of 64 gives 68
            // and is refused.
            ListSelectedScannedDevices = dgScannedDevice.SelectedItems;
            if (ListSelectedScannedDevices.Count == 0)
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgNoSel"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Error);
            }
            else if (this.Controller.GetTotalDeviceCount() + CountSelectedChannels() > MAX_DEVICES)
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgMaxCh"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
            }
            else if (txtDevicePrefix.Text.Length > MAX_DEVICE_NAME)
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgNameTooLong"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Error);
                txtDevicePrefix.Focus();
            }
            else if (IsSingleSelection() && !this.Controller.IsDeviceInSameSubnets((dgScannedDevice.SelectedItem as ScannedDevice).DeviceIp))
            {
                WPFMessageBoxResult result = WPFMessageBox.Show("Message", HtLang["MW:msgEditIpPort"].ToString(), WPFMessageBoxButtons.YesNo, WPFMessageBoxImage.Question);
                // Yes sends the user to the IP field to edit before adding. No adds the device as
                // it is.
                if (result == WPFMessageBoxResult.Yes)
                {
                    txtIPAddress.Focus();
                }
                else
                {
                    InitAddDevice();
                }
            }
            else
            {
                InitAddDevice();
            }
        }
    }
}
