/*
 * Drives the PTZ side of the main window. When a camera or recorder is picked, it works out which
 * pan, tilt, zoom, focus, preset and DPTZ controls the device allows and enables only those. It
 * also starts background workers for LED and alarm status and for preset lists, whose completion
 * handlers update the controls later. PTZ buttons go through StartPtzCommand and StopPtzCommand,
 * which both act on CurrentPTZDevice, so EnableDisablePTZControls must set that field before any
 * command or preset worker runs. Two other live views can replace the normal grid in liveBorder: a
 * hosted OCX console built from database rows, and an embedded DPTZ player fed by a built RTSP
 * address; each Start method tags the live title and locks layout controls, and its Stop method
 * undoes both. The last part fills the device-permission grid and pages it when the list is long,
 * with page buttons that move IPage and reload.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Xml;

namespace VMS {
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        #region PTZ

        /// <summary>
        /// Sets the enabled state of every PTZ-panel control for one device. Each flag starts from
        /// enableDisable and is narrowed by the branches; the flags are written to the controls in
        /// one block at the end, so a branch only changes flags. When enableDisable is false and
        /// device is non-null, no branch changes a flag, so everything stays disabled.
        /// </summary>
        void EnableDisablePTZControls(bool enableDisable, Device device, bool loadPreset, bool isOccupy = false, bool isPopup = false)
        {
            ptzCameraName.Text = "";
            // digitalZoom and ezum start false whatever the argument and are turned on only by
            // capability checks below; preset is forced false again before those checks.
            bool all = enableDisable, dptz = enableDisable, ptz = enableDisable, preset = enableDisable, zoom = enableDisable, focus = enableDisable, digitalZoom = false, res = enableDisable, devicePage = enableDisable, remote = enableDisable, support = enableDisable;
            bool ezum = false;
            // Resets the controller's selection to "0". A real id is set back only on paths that
            // accept the device, so a disabled or null device leaves "0" selected.
            this.Controller.SetSelectedDevice("0");

            // A popup view never gets snapshot, DPTZ, resolution or audio controls, whatever the
            // device supports.
            if (isPopup)
            {
                all = false;
                dptz = false;
                res = false;
                support = false;
            }

            // Alarm and LED start disabled; only Worker80X_RunWorkerCompleted turns them on, after
            // a successful status read. That handler can therefore enable btnAlarm even after the
            // ptz assignment below has disabled it.
            btnAlarm.IsEnabled = false;
            btnLed.IsEnabled = false;

            // The fifth PTZ button and the OSD button share one slot. The fifth button is shown by
            // default, and some DVR cases below swap in OSD.
            btnPTZ_5.Visibility = Visibility.Visible;
            btnPTZ_OSD.Visibility = Visibility.Collapsed;

            if (enableDisable && device != null)
            {
                // Status for matching models is fetched in the background; nothing here waits for
                // the result.
                if (device.DeviceModelName.Contains("80X") || (device.IsDVR == "0" && !(device.IsNVR == "1" && device.IsParent) && global::VMS.Controller.CleanLetters(device.DeviceModelName).StartsWith("5")))
                {
                    Get80XStatus(device);
                }

                // Old presets are cleared before a new device's list is loaded, so the combo never
                // shows another device's entries.
                if (this.Controller.ListPresets != null)
                    this.Controller.ListPresets.Clear();

                // Presets are enabled here only in the PTZ-capable DVR branch. In the other paths
                // the combo is enabled later by the preset worker's completion handler, if at all.
                preset = false;
                // A device that is its own parent, or any DVR, is judged by the DVR feature code;
                // every other device is judged by its per-device XML PTZ info.
                if (device.DeviceId == device.DeviceParentId || device.IsDVR == "1")
                {
                    // The code is compared with "0" to "3" below. "2" and "3" enable the EZUM
                    // button, and in the non-PTZ DVR branch "1" and "3" show OSD in place of the
                    // fifth PTZ button.
                    string dvrFeatures = this.Controller.GetDVRFeatures(device.DeviceId);

                    // Full PTZ DVR: every motion, zoom, focus and preset control is enabled.
                    if (device.IsDVR == "1" && this.Controller.IsPtzDvr(device.DeviceId))
                    {
                        if (device.DeviceModelName.Contains("AVT Series"))
                        {
                            btnPTZ_5.Visibility = Visibility.Collapsed;
                            btnPTZ_OSD.Visibility = Visibility.Visible;
                        }
                        preset = true;
                        // CurrentPTZDevice must be set before LoadPresets, because the preset
                        // worker reads this field instead of taking an argument.
                        CurrentPTZDevice = device;
                        if (loadPreset)
                            LoadPresets(device);
                        all = true;
                        dptz = true;
                        ptz = true;
                        zoom = true;
                        focus = true;
                        ptzCameraName.Text = device.DeviceName;
                        this.Controller.SetSelectedDevice(device.DeviceId);
                        if (dvrFeatures == "2" || dvrFeatures == "3")
                            ezum = true;
                    }
                    else if (device.IsDVR == "1" && dvrFeatures != "0")
                    {
                        // DVR without full PTZ but with a non-zero feature code: the pan and tilt
                        // buttons work, while zoom and focus stay off.
                        if (dvrFeatures == "1" || dvrFeatures == "3")
                        {
                            btnPTZ_5.Visibility = Visibility.Collapsed;
                            btnPTZ_OSD.Visibility = Visibility.Visible;
                        }
                        CurrentPTZDevice = device;
                        all = true;
                        dptz = true;
                        ptz = true;
                        zoom = false;
                        focus = false;
                        if (dvrFeatures == "2" || dvrFeatures == "3")
                            ezum = true;
                        ptzCameraName.Text = device.DeviceName;
                        this.Controller.SetSelectedDevice(device.DeviceId);
                    }
                    else
                    {
                        // Reached by an own-parent device that is not a DVR, or by a DVR with
                        // feature code "0". It keeps snapshot and DPTZ but loses motion, zoom and
                        // focus.
                        cbPresetText.Text = HtLang["MW:uiPtzNotSupported"].ToString();
                        cbPresetText.Foreground = System.Windows.Media.Brushes.Gray;
                        all = true;
                        dptz = true;
                        ptz = false;
                        zoom = false;
                        focus = false;
                        ptzCameraName.Text = HtLang["MW:uiPtzInactive"].ToString();
                    }
                }
                else
                {
                    // The second argument is true when the device sits under a parent.
                    XmlDocument xml = this.Controller.GetPtzInfoByDeviceId(device.DeviceId, device.DeviceParentId != "0");
                    // The isPTZ, isZoom and isSmartZoom tags are each read through their first
                    // match without a count check, so each must be present when it is reached.
                    // isZoom is read only when isPTZ is not "1".
                    if (xml.GetElementsByTagName("isPTZ")[0].InnerText == "1")
                    {
                        CurrentPTZDevice = device;
                        if (loadPreset)
                            LoadPresets(device);
                        all = true;
                        dptz = true;
                        ptz = true;
                        zoom = true;
                        focus = true;
                        ptzCameraName.Text = device.DeviceName;
                        this.Controller.SetSelectedDevice(device.DeviceId);
                    }
                    else if (xml.GetElementsByTagName("isZoom")[0].InnerText == "1")
                    {
                        // Zoom-only camera: the zoom buttons stay on and the name gets a zoom-only
                        // suffix, but pan, tilt, focus and presets are off.
                        CurrentPTZDevice = device;
                        cbPresetText.Text = HtLang["MW:uiPtzNotSupported"].ToString();
                        cbPresetText.Foreground = System.Windows.Media.Brushes.Gray;
                        all = true;
                        dptz = true;
                        ptz = false;
                        zoom = true;
                        focus = false;
                        ptzCameraName.Text = device.DeviceName + " (" + HtLang["MW:uiZoomOnly"].ToString() + ")";
                    }
                    else
                    {
                        cbPresetText.Text = HtLang["MW:uiPtzNotSupported"].ToString();
                        cbPresetText.Foreground = System.Windows.Media.Brushes.Gray;
                        all = true;
                        dptz = true;
                        ptz = false;
                        zoom = false;
                        focus = false;
                        ptzCameraName.Text = HtLang["MW:uiPtzInactive"].ToString();
                    }

                    // Smart zoom is decided apart from the branch above, so even a camera with no
                    // PTZ can get the smart-zoom button.
                    if (xml.GetElementsByTagName("isSmartZoom")[0].InnerText == "1")
                    {
                        digitalZoom = true;
                    }
                    else
                    {
                        digitalZoom = false;
                    }
                }

                // Every accepted device becomes the current PTZ device and the controller's
                // selection, including devices marked as not supported.
                CurrentPTZDevice = device;                
                this.Controller.SetSelectedDevice(device.DeviceId);

                // Devices with IsDVR "0" lose remote desktop.
                if (device.IsDVR == "0")
                    remote = false;

            }
            else if (device == null)
            {
                // Null device: every control is turned off, even when enableDisable is true.
                all = false;
                dptz = false;
                ptz = false;
                preset = false;
                zoom = false;
                focus = false;
                digitalZoom = false;
                res = false;
                devicePage = false;
                remote = false;
                support = false;
            }
            else
            {
                // enableDisable false with a device: the flags are already all false from their
                // initial values, so only the preset text is reset.
                cbPresetText.Text = "";
                cbPresetText.Foreground = System.Windows.Media.Brushes.Gray;
            }

            if (device != null)
            {
                // Parent devices never get audio or microphone; NVR parents also lose snapshot and
                // DPTZ.
                if (device.IsParent)
                {
                    support = false;
                    if (device.IsNVR == "1")
                    {
                        all = false;
                        dptz = false;
                    }
                }
            }

            // Flags become control states here, and popup mode then overrides DPTZ and hot point.
            btnDPTZ.IsEnabled = dptz;
            if (isPopup)
            {
                btnDPTZ.IsEnabled = false;
                btnHotPoint.IsEnabled = false;
            }
            else
            {
                // Hot point follows the focus flag, as do autofocus and auto tracking below.
                btnHotPoint.IsEnabled = focus;
            }
            cbRes.IsEnabled = res;
            btnAudio.IsEnabled = support;
            btnMic.IsEnabled = support;
            btnSnapshot.IsEnabled = all;
            btnAlarm.IsEnabled = ptz;
            btnPTZ_1.IsEnabled = ptz;
            btnPTZ_2.IsEnabled = ptz;
            btnPTZ_3.IsEnabled = ptz;
            btnPTZ_4.IsEnabled = ptz;
            btnPTZ_5.IsEnabled = ptz;
            btnPTZ_OSD.IsEnabled = ptz;
            btnPTZ_6.IsEnabled = ptz;
            btnPTZ_7.IsEnabled = ptz;
            btnPTZ_8.IsEnabled = ptz;
            btnPTZ_9.IsEnabled = ptz;
            // The preset text colour tracks whether the combo is usable and overrides colours set
            // by the branches above.
            cbPreset.IsEnabled = preset;
            if (preset)
                cbPresetText.Foreground = System.Windows.Media.Brushes.White;
            else
                cbPresetText.Foreground = System.Windows.Media.Brushes.Gray;

            btnFocusNear.IsEnabled = focus;
            btnZoomIn.IsEnabled = zoom;
            btnZoomMax.IsEnabled = zoom;
            btnFocusFar.IsEnabled = focus;
            btnZoomOut.IsEnabled = zoom;
            btnZoomMin.IsEnabled = zoom;
            btnAutoFocus.IsEnabled = focus;
            btnSmartZoom.IsEnabled = digitalZoom;
            btnAutoTracking.IsEnabled = focus;
            btnDevicePage.IsEnabled = devicePage;
            btnRemoteDesktop.IsEnabled = remote;
            btnEZUM.IsEnabled = ezum;
        }

        /// <summary>
        /// Starts the LED and alarm query unless one is already running. A request made while the
        /// worker is busy is dropped, so a second device picked quickly gets no status read.
        /// </summary>
        private void Get80XStatus(Device device)
        {
            if (!Worker80X.IsBusy)
            {
                Worker80X.RunWorkerAsync(device);
            }
        }

        private void Worker80X_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The device comes in as the worker argument, so the query uses the device chosen when
            // the worker started.
            Device d = (Device)e.Argument;
            string username = d.DeviceUsername;
            string pw = d.DevicePassword;

            // NVR child channels are queried with fixed credentials rather than the stored ones;
            // the preset worker and PreparePTZConsole do the same.
            if (d.IsNVR == "1" && !d.IsParent)
            {
                username = "admin";
                pw = "admin";
            }

            string action = "cgi-bin/nobody/Status.cgi";
            string type = "get";
            string ptzCommand = "";
            string result = "";

            // Each returned entry is expected as key=value. A first entry of "false" marks a
            // failed call and leaves the result empty.
            string[] strResult = this.Controller.Get80XStatus(d.DeviceIp, d.DevicePort, username, pw, action, type, ptzCommand);
            if (strResult[0] != "false")
            {
                // Builds "LED|Alarm": the LEDLevel value, then "|" and the AlarmOut value. Entries
                // LEDLevel=40 and AlarmOut=ON give "40|ON". The order of entries in the reply sets
                // the order in the string, so LEDLevel must come first for the completion handler
                // to split it correctly.
                for (int i = 0; i < strResult.Length; i++)
                {
                    if (strResult[i].Split('=')[0].Contains("LEDLevel"))
                    {
                        result += strResult[i].Split('=')[1];
                    }
                    else if (strResult[i].Split('=')[0].Contains("AlarmOut"))
                    {
                        result += "|" + strResult[i].Split('=')[1];
                    }
                }
            }

            e.Result = result;
        }

        private void Worker80X_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // An empty result, from a failed call or no matching keys, leaves alarm and LED
            // disabled as EnableDisablePTZControls left them.
            string result = e.Result.ToString();
            if (result != "")
            {
                // The alarm counts as on when the part after the first '|' contains "ON": "40|ON"
                // checks the button, while "40|OFF" or "40" clears it.
                if (result.Split('|').Length > 1 && result.Split('|')[1].Contains("ON"))
                {
                    btnAlarm.IsChecked = true;
                    alarmimage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/alarmon.png"));
                }
                else
                {
                    btnAlarm.IsChecked = false;
                    alarmimage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/alarmoff.png"));
                }
                btnAlarm.IsEnabled = true;

                // The LED slider is set and enabled only when a level was read, and that level
                // must parse as a double. For "|ON" the first part is empty, so LED stays
                // disabled.
                if (result.Split('|')[0] != "")
                {
                    sliderLed.Value = Double.Parse(result.Split('|')[0]);
                    btnLed.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Fills the preset combo either at once with a fixed list or through WorkerPreset. The
        /// text first shows a loading message, which the fixed-list branch or the worker's
        /// completion handler replaces.
        /// </summary>
        private void LoadPresets(Device device)
        {
            cbPresetText.Text = HtLang["MW:uiLoadingPreset"].ToString() + "...";
            cbPresetText.Foreground = System.Windows.Media.Brushes.Gray;

            // DVR channels get presets 1 to 16 without asking the device, since the loop stops
            // before 17. SelectedItem is cleared and ItemsSource is reassigned and refreshed
            // because the same ListPresets instance is reused.
            if (device.IsDVR == "1" && device.DeviceChannel != "0")
            {
                this.Controller.ListPresets.Clear();
                for (int i = 1; i < 17; i++)
                {
                    this.Controller.ListPresets.Add(i.ToString());
                }

                cbPresetText.Text = HtLang["MW:uiSelPreset"].ToString();
                cbPresetText.Foreground = System.Windows.Media.Brushes.White;
                cbPreset.SelectedItem = null;
                cbPreset.ItemsSource = this.Controller.ListPresets;
                cbPreset.Items.Refresh();
                cbPreset.IsEnabled = true;
            }
            else
            {
                // If a preset load is already running, this request is dropped and no list is
                // loaded for it.
                if (!WorkerPreset.IsBusy)
                {
                    WorkerPreset.RunWorkerAsync();
                }
            }    
        }

        /// <summary>
        /// Reads CurrentPTZDevice on the background thread and calls the controller's preset load;
        /// the completion handler then reads the outcome from Controller.ListPresets.
        /// </summary>
        private void WorkerPreset_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            string action = "cgi-bin/supervisor/Preset.cgi";
            string type = "list";
            string ptzCommand = "";
            string username = CurrentPTZDevice.DeviceUsername;
            string pw = CurrentPTZDevice.DevicePassword;

            // For NVR child channels the request is redirected through the NVR with the channel
            // number; channel 3 puts nvr_channel=3 into the command.
            if (CurrentPTZDevice.IsNVR == "1" && !CurrentPTZDevice.IsParent)
            {
                username = "admin";
                pw = "admin";
                ptzCommand = string.Format("group=1&operate=redirect&nvr_channel={0}", CurrentPTZDevice.DeviceChannel);
            }

            this.Controller.LoadPresets(CurrentPTZDevice.DeviceIp, CurrentPTZDevice.DevicePort, username, pw, action, type, 
                                ptzCommand, CurrentPTZDevice.IsNVR);

            // Cancellation is checked only after the load call returns, so a cancel request cannot
            // cut the request short.
            if (WorkerPreset.CancellationPending)
            {
                e.Cancel = true;
            }
        }

        private void WorkerPreset_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // A cancelled run changes nothing in the UI.
            if (e.Cancelled)
            {
            }
            else
            {
                // An empty list and a single "false" entry both mean no presets; only a real list
                // enables the combo.
                if (this.Controller.ListPresets.Count == 0)
                {
                    cbPresetText.Text = HtLang["MW:uiPresetNotExist"].ToString();
                    cbPresetText.Foreground = System.Windows.Media.Brushes.Gray;
                }
                else if (this.Controller.ListPresets.Count == 1 && this.Controller.ListPresets[0] == "false")
                {
                    cbPresetText.Text = HtLang["MW:uiPresetNotExist"].ToString();
                    cbPresetText.Foreground = System.Windows.Media.Brushes.Gray;
                }
                else
                {
                    cbPresetText.Text = HtLang["MW:uiSelPreset"].ToString();
                    cbPresetText.Foreground = System.Windows.Media.Brushes.White;
                    cbPreset.ItemsSource = this.Controller.ListPresets;
                    cbPreset.Items.Refresh();
                    cbPreset.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Sends a motion or zoom command to CurrentPTZDevice, which must be non-null. Pan and tilt
        /// speeds come from the sliders, truncated to int.
        /// </summary>
        private void StartPtzCommand(string command)
        {
            string username = CurrentPTZDevice.DeviceUsername;
            string pw = CurrentPTZDevice.DevicePassword;
            bool isPanTilt = false;
            // For DVRs, feature codes "1" and "3" mark the command as pan-tilt; every other device
            // sends false.
            if (CurrentPTZDevice.IsDVR == "1")
            {
                string dvrFeatures = this.Controller.GetDVRFeatures(CurrentPTZDevice.DeviceId);
                isPanTilt = dvrFeatures == "1" || dvrFeatures == "3";
            }
            this.Controller.ExecPtzCommand(CurrentPTZDevice.DeviceId, CurrentPTZDevice.DeviceIp, CurrentPTZDevice.DevicePort, 
                                    CurrentPTZDevice.DeviceChannel, username, pw, command, CurrentPTZDevice.DeviceModelName, CurrentPTZDevice.ParentModel, 
                                    (int)sliderPan.Value, (int)sliderTilt.Value, CurrentPTZDevice.IsDVR == "1", isPanTilt);

            // Marks a command as running, so StopPtzCommand knows a STOP must be sent on release.
            IsPtzDirectionPressed = true;

            // For the one model named here, zoom is stopped right after it starts instead of on
            // release. StopPtzCommand sends STOP for that model even when no command is marked
            // running.
            if (CurrentPTZDevice.DeviceModelName == "AVZ308" && (command == "ZOOM_IN" || command == "ZOOM_OUT"))
                StopPtzCommand();
            if (CurrentPTZDevice.DeviceModelName == "AVZ308" && (command == "ZOOM_IN" || command == "ZOOM_OUT"))
                StopPtzCommand();
        }

        /// <summary>
        /// Sends STOP only if a command was started since the last stop, or for the model named
        /// below, then clears the flag so repeated releases send nothing more.
        /// </summary>
        private void StopPtzCommand()
        {
            string username = CurrentPTZDevice.DeviceUsername;
            string pw = CurrentPTZDevice.DevicePassword;
            string command = "STOP";

            if (IsPtzDirectionPressed || CurrentPTZDevice.DeviceModelName == "AVZ308")
            {
                this.Controller.ExecPtzCommand(CurrentPTZDevice.DeviceId, CurrentPTZDevice.DeviceIp, CurrentPTZDevice.DevicePort,
                                        CurrentPTZDevice.DeviceChannel, username, pw, command, CurrentPTZDevice.DeviceModelName, CurrentPTZDevice.ParentModel, 
                                        (int)sliderPan.Value, (int)sliderTilt.Value, CurrentPTZDevice.IsDVR == "1", false);
            
                IsPtzDirectionPressed = false;
            }
        }

        private void GoToPreset()
        {
            // Nothing happens without a selection.
            if (cbPreset.SelectedValue != null)
            {
                // DVR channels of the named series recall by the selected value, the preset number
                // text. Other devices recall by SelectedIndex, which is zero-based, so picking the
                // first item sends 0.
                if(CurrentPTZDevice.IsDVR == "1" && CurrentPTZDevice.DeviceChannel != "0" && CurrentPTZDevice.DeviceModelName.Contains("AVT Series"))
                    this.Controller.ExecNumPreset(CurrentPTZDevice, cbPreset.SelectedValue.ToString());
                else
                {
                    string ptzCommand = "";
                    this.Controller.ExecPtzPreset(CurrentPTZDevice.DeviceIp, CurrentPTZDevice.DevicePort, CurrentPTZDevice.DeviceUsername,
                    CurrentPTZDevice.DevicePassword, cbPreset.SelectedIndex, CurrentPTZDevice.DeviceChannel,
                    CurrentPTZDevice.IsNVR, CurrentPTZDevice.IsDVR, ptzCommand);
                }
            }
        }
        #endregion

        #region OCXPlayer-PTZConsole

        /// <summary>
        /// Looks up one device row joined with its privilege, group and extra data. From it, it
        /// derives port, channel, resolution, credentials and an optional RTSP address, then opens
        /// the OCX console. IsPreparePTZConsole is set while this runs.
        /// </summary>
        public void PreparePTZConsole(string strDeviceId)
        {
            IsPreparePTZConsole = true;

            // A null id becomes empty, and single quotes are doubled so an id containing one stays
            // inside the SQL string literal.
            string strSQL = string.Format("SELECT * FROM avmediaserver AS A LEFT JOIN privilege_device AS B ON A.DeviceId = B.device_id LEFT JOIN privilege_device_group AS C ON B.device_group_id = C.device_group_id LEFT JOIN privilege_device_Additional AS D ON A.DeviceId = D.device_id WHERE A.DeviceId = '{0}'", (strDeviceId ?? "").Replace("'", "''"));
            DataTable dataTable = DataAccess.GetInfoData(strSQL).Tables[0];

            // Without a row no console is started; if the joins yield several rows, only the first
            // is used.
            if (dataTable.Rows.Count > 0)
            {
                DataRow row = dataTable.Rows[0];
                // SourcePort must be numeric, or Convert.ToInt32 throws.
                int iPort = Convert.ToInt32(row["SourcePort"].ToString());
                string iRes = row["best_quality"].ToString();
                string strRtsp = "";
                bool bIsDPTZ = true;
                int iCh = 0;

                // When the device info contains the matched model string, the resolution is left
                // empty.
                if (row["device_info"].ToString().Contains("80X"))
                {
                    iRes = "";
                }

                // NVR: a SourceCh of "/ch3" gives channel 3.
                if (row["is_NVR"].ToString() == "1")
                {
                    iCh = Convert.ToInt32(row["SourceCh"].ToString().Replace("/ch", ""));
                    // With a MAC set, the channel is folded into the port and then zeroed:
                    // SourcePort 8000 and "/ch3" give port 8003 and channel 0. The directly mapped
                    // group, if any, can override the resolution and turns DPTZ off when it is
                    // marked PTZ.
                    if (row["device_mac"].ToString() != "")
                    {
                        iPort += iCh;

                        strSQL = string.Format("SELECT A.device_group_id, B.best_quality, B.is_PTZ FROM privilege_device_camera_direct AS A LEFT JOIN privilege_device_group AS B ON A.device_group_id = B.device_group_id WHERE A.DeviceId='{0}'", row["DeviceId"].ToString().Replace("'", "''"));
                        DataTable dt = DataAccess.GetInfoData(strSQL).Tables[0];
                        if (dt.Rows.Count > 0)
                        {
                            DataRow row2 = dt.Rows[0];
                            if (row2["device_group_id"].ToString() != "")
                            {
                                if (row2["is_PTZ"].ToString() == "1")
                                    bIsDPTZ = false;
                                iRes = row2["best_quality"].ToString();
                            }
                        }

                        iCh = 0;
                    }
                }
                else if (row["is_DVR"].ToString() == "1")
                {
                    // DVR channels use a fixed HD1080P resolution and an explicit RTSP address
                    // that repeats the channel number; channel 2 ends the path with ch2_ch2.
                    iCh = Convert.ToInt32(row["SourceCh"].ToString().Replace("/ch", ""));
                    iRes = "HD1080P";
                    strRtsp = string.Format("rtsp://{0}:{1}/live/h264_ulaw/record/ch{2}_ch{2}", row["SourceIp"], iPort, iCh);
                }
                string strUserId = row["SourceUserId"].ToString();
                string strUserPw = row["SourceUserPw"].ToString();

                // NVR channels other than 0 use fixed credentials, as the status and preset
                // workers do.
                if (row["is_NVR"].ToString() == "1" && row["SourceCh"].ToString().Replace("/ch", "") != "0")
                {
                    strUserId = "admin";
                    strUserPw = "admin";
                }

                // H264_ULAW is passed as the stream format in every case.
                StartOCXPlayer("OCXPlayer", row["SourceIp"].ToString(), iPort, strUserId, strUserPw, row["device_name"].ToString(), iRes, "H264_ULAW", bIsDPTZ, iCh, strRtsp);
            }

            IsPreparePTZConsole = false;
        }

        /// <summary>
        /// Hosts the OCX player form inside liveBorder in place of the live grid, and locks out
        /// live-view changes until StopOCXPlayer runs.
        /// </summary>
        void StartOCXPlayer(string strMappName, string strIp, int iPort, string strUserId, string strUserPw, string strDeviceName,
                string strRes, string strStreamFormat, bool bIsDPTZ, int iCh, string strRtsp)
        {
            // Screen position of the live area: window left plus the left column width, and window
            // top plus the title row height plus a fixed 12.
            int iGridLeft = (int)(Left + LeftColumn.ActualWidth);
            int iGridTop = (int)(Top + rowTitle.ActualHeight) + 12;

            // The trace output leaves out the password.
            System.Diagnostics.Debug.WriteLine(strIp + " , " + iPort.ToString() + " , " + strUserId + " , " + strDeviceName + " , " + strRes + " , " + strStreamFormat + " , " + bIsDPTZ.ToString() + " , " + iCh.ToString());

            // The twelve strings are positional: their order is what the player constructor
            // receives, so moving any argument changes its meaning.
            OCXPlayer = new AdvOCXPlayer.OCXPlayer(new string[] { strIp, iPort.ToString(), strUserId, strUserPw, strDeviceName, strRes, strStreamFormat, bIsDPTZ.ToString(), iCh.ToString(), strRtsp, iGridLeft.ToString(), iGridTop.ToString() })
            {
                // A Windows Forms form must be non-top-level to be hosted as a child control; no
                // border and fill docking make it cover the host.
                TopLevel = false,
                FormBorderStyle = System.Windows.Forms.FormBorderStyle.None,
                Dock = System.Windows.Forms.DockStyle.Fill
            };

            // The player's live event re-enables the DPTZ button through HandleOCXLive.
            OCXPlayer.OnOCXLive += new AdvOCXPlayer.OCXPlayer.OCXEventHandler(HandleOCXLive);

            WinFormHost.Child = OCXPlayer;
            liveBorder.Child = WinFormHost;

            OCXPlayer.Show();

            // Appends the seven-character " [DPTZ]" tag, which both Stop methods remove by length,
            // so a Stop must only follow its Start.
            txtBlockCurrentLive.Text += " [DPTZ]";

            lbLive.IsEnabled = false;
            cbRes.IsEnabled = false;
            btnSnapshot.IsEnabled = false;

            EnableLayoutButttons(false);

            imgPlusLive.Visibility = Visibility.Hidden;
            btnRemoveAllFromLive.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Disposes the console, puts the live grid back and re-enables what StartOCXPlayer locked.
        /// </summary>
        void StopOCXPlayer()
        {
            if (OCXPlayer != null)
            {
                OCXPlayer.Dispose();
                OCXPlayer = null;

            }

            // In live type "0" with a scaled device, that device's resolution is reset through
            // SetMedResByDeviceId.
            if (StrCurrentLiveType == "0" && ScaledDevice != null)
            {
                SetMedResByDeviceId(ScaledDevice.DeviceId);
            }

            // Always restores grLive. StopDPTZPlayer instead picks the big-layout grid for layouts
            // 48 and 64.
            liveBorder.Child = grLive;
            // Removes the start tag by cutting the last seven characters.
            txtBlockCurrentLive.Text = txtBlockCurrentLive.Text.Substring(0, txtBlockCurrentLive.Text.Length - 7);
            lbLive.IsEnabled = true;
            cbRes.IsEnabled = true;
            EnableLayoutButttons(true);

            // The plus image and the remove-all button return only when their own conditions hold,
            // not just because Start hid them.
            if (IsPlus)
                imgPlusLive.Visibility = Visibility.Visible;

            if (StrCurrentLiveType == "0")
            {
                btnRemoveAllFromLive.Visibility = Visibility.Visible;
            }

            btnDPTZ.IsEnabled = true;
        }

        private void HandleOCXLive()
        {
            btnDPTZ.IsEnabled = true;
        }
        #endregion

        #region DPTZ

        /// <summary>
        /// Opens the DPTZ player on CurrentLiveDevice, not CurrentPTZDevice, with an address from
        /// DPTZRTSP. It swaps the player into liveBorder with the same lockouts as the OCX console.
        /// </summary>
        void StartDPTZPlayer()
        {
            DPTZPlayer = new QDCCSLive_Interop.UserControl1();

            DPTZPlayer.IsEnableDPTZ = true;
            DPTZPlayer.Visibility = Visibility.Visible;

            DPTZPlayer.OpenLive(DPTZRTSP(CurrentLiveDevice), System.Windows.Media.Stretch.Uniform);

            liveBorder.Child = DPTZPlayer;

            txtBlockCurrentLive.Text += " [DPTZ]";

            lbLive.IsEnabled = false;
            cbRes.IsEnabled = false;
            btnSnapshot.IsEnabled = false;

            EnableLayoutButttons(false);

            imgPlusLive.Visibility = Visibility.Hidden;

            btnRemoveAllFromLive.Visibility = Visibility.Hidden;

            btnDPTZ.IsEnabled = true;
        }

        /// <summary>
        /// Closes and drops the DPTZ player, then restores whichever live container the active
        /// layout uses.
        /// </summary>
        private void StopDPTZPlayer()
        {
            if (DPTZPlayer != null)
            {
                DPTZPlayer.CloseLive();
                DPTZPlayer = null;
            }

            if (StrCurrentLiveType == "0" && ScaledDevice != null)
            {
                SetMedResByDeviceId(ScaledDevice.DeviceId);
            }

            // Layouts 48 and 64 show GridBigLayout; every other layout shows grLive.
            if (IActiveLayoutId == 48 || IActiveLayoutId == 64)
                liveBorder.Child = GridBigLayout;
            else
                liveBorder.Child = grLive;

            txtBlockCurrentLive.Text = txtBlockCurrentLive.Text.Substring(0, txtBlockCurrentLive.Text.Length - 7);
            lbLive.IsEnabled = true;
            cbRes.IsEnabled = true;
            EnableLayoutButttons(true);

            if (IsPlus)
                imgPlusLive.Visibility = Visibility.Visible;

            if (StrCurrentLiveType == "0")
            {
                btnRemoveAllFromLive.Visibility = Visibility.Visible;
            }

            btnDPTZ.IsEnabled = true;
        }

        /// <summary>
        /// Builds the DPTZ RTSP address with user and password placed in the address, and picks the
        /// path by device kind and channel. DVR is tested first, so a device flagged as both DVR
        /// and NVR takes the DVR form.
        /// </summary>
        string DPTZRTSP(Device device)
        {
            if (device.IsDVR == "1")
            {
                if (device.DeviceChannel == "0")
                {
                    // Channel 0 of a DVR is the recorder itself, and all-in-one units use a
                    // different path.
                    if (device.IsAllInOne == "1")
                        return string.Format("rtsp://{0}:{1}@{2}:{3}/live/video/h264",
                            device.DeviceUsername, device.DevicePassword, device.DeviceIp, device.DevicePort);
                    else
                        return string.Format("rtsp://{0}:{1}@{2}:{3}/live/h264/pc/ch0",
                            device.DeviceUsername, device.DevicePassword, device.DeviceIp, device.DevicePort);
                }
                else
                {
                    return string.Format("rtsp://{0}:{1}@{2}:{3}/live/h264/record/ch{4}",
                        device.DeviceUsername, device.DevicePassword, device.DeviceIp, device.DevicePort, device.DeviceChannel);
                }
            }
            else if (device.IsNVR == "1")
            {
                if (device.DeviceChannel == "0")
                {
                    // The NVR's own stream always names ch1 in the path.
                    return string.Format("rtsp://{0}:{1}@{2}:{3}/live/video/ch1",
                        device.DeviceUsername, device.DevicePassword, device.DeviceIp, device.DevicePort, device.DeviceChannel);
                }
                else
                {
                    // The stored port is treated as NVR port plus channel, so the channel is
                    // subtracted: port 8003 and channel 3 give 8000. Both values must be integers,
                    // or int.Parse throws.
                    int DeviceRealPort = int.Parse(device.DevicePort) - int.Parse(device.DeviceChannel);
                    return string.Format("rtsp://{0}:{1}@{2}:{3}/live/video/h264/record/ch{4}",
                        device.DeviceUsername, device.DevicePassword, device.DeviceIp, DeviceRealPort, device.DeviceChannel);
                }
            }
            else if (device.IsDVR == "0" && device.IsNVR == "0")
            {
                // Plain cameras: the matched model string is checked first, then a profile name
                // containing "Profile", else the HD1080P path is used. Profile must be non-null to
                // reach the second test.
                if (device.DeviceModelName.Contains("80X"))
                {
                    return string.Format("rtsp://{0}:{1}@{2}:{3}/live/h264", device.DeviceUsername, device.DevicePassword, device.DeviceIp, device.DevicePort);
                }
                else if (device.Profile.Contains("Profile"))
                {
                    return string.Format("rtsp://{0}:{1}@{2}:{3}/live/video/profile1", device.DeviceUsername, device.DevicePassword, device.DeviceIp, device.DevicePort);
                }
                else
                {
                    return string.Format("rtsp://{0}:{1}@{2}:{3}/live/h264/HD1080P", device.DeviceUsername, device.DevicePassword, device.DeviceIp, device.DevicePort);
                }
            }
            else
            {
                return string.Format("rtsp://{0}:{1}/live/video/h264/record/ch{2}", device.DeviceUsername, device.DevicePassword, device.DeviceIp, device.DevicePort, device.DeviceChannel);
            }
        }
        #endregion

        #region PermissionManager
        /// <summary>
        /// Loads the user's device permissions into the grid and localises each row's permission
        /// texts. Rows are grouped by parent id and paged only when there are more than 200
        /// devices. While paging, IPage must lie between 1 and the page count, since GetRange
        /// throws otherwise.
        /// </summary>
        void LoadDevicePermsTable(string userId, string parentId)
        {
            this.Controller.LoadDevicePermsList(userId);
            foreach (Device device in this.Controller.ListDevicePerms)
            {
                // The labels are written onto the device objects so the grid rows can show them in
                // the current language.
                device.LivePermissionText = HtLang["MW:livePerm"].ToString();
                device.PlaybackPermissionText = HtLang["MW:playbackPerm"].ToString();
                device.BackupPermissionText = HtLang["MW:backupPerm"].ToString();
                device.RecordPermissionText = HtLang["MW:recordPerm"].ToString();
            }

            System.Windows.Data.ListCollectionView lcv = null;
            if (this.Controller.ListDevicePerms.Count > 200)
            {
                // Page slice: with a limit of 100 and 250 devices, page 3 starts at index 200 and
                // holds 50 rows, the shortened last page.
                int iStartIndex = (IPage - 1) * INT_PAGE_LIMIT;
                int iCount = this.Controller.ListDevicePerms.Count - ((IPage - 1) * INT_PAGE_LIMIT);
                if (iCount > INT_PAGE_LIMIT)
                    iCount = INT_PAGE_LIMIT;
                List<Device> subList = this.Controller.ListDevicePerms.GetRange(iStartIndex, iCount);
                lcv = new System.Windows.Data.ListCollectionView(subList);

                txtPage.Text = IPage.ToString();
                txtPagePerm.Text = IPage.ToString();
                // The page count rounds up, so 250 devices at 100 per page give 3 pages.
                int iTotalPages = (int)Math.Ceiling((double)this.Controller.ListDevicePerms.Count / INT_PAGE_LIMIT);
                txtTotalPagesPerm.Text = iTotalPages.ToString();

                // First and previous are on only past page 1, and next and last only before the
                // final page. This keeps the page buttons from moving IPage out of range.
                if (iTotalPages > 1)
                {
                    if (IPage > 1)
                    {
                        btnFirstPagePerm.IsEnabled = true;
                        btnPrevPagePerm.IsEnabled = true;
                    }
                    else
                    {
                        btnFirstPagePerm.IsEnabled = false;
                        btnPrevPagePerm.IsEnabled = false;
                    }
                    txtPagePerm.IsEnabled = true;
                    if (IPage < iTotalPages)
                    {
                        btnNextPagePerm.IsEnabled = true;
                        btnLastPagePerm.IsEnabled = true;
                    }
                    else
                    {
                        btnNextPagePerm.IsEnabled = false;
                        btnLastPagePerm.IsEnabled = false;
                    }
                }
                else
                {
                    btnFirstPagePerm.IsEnabled = false;
                    btnPrevPagePerm.IsEnabled = false;
                    txtPagePerm.IsEnabled = false;
                    btnNextPagePerm.IsEnabled = false;
                    btnLastPagePerm.IsEnabled = false;
                }
                panelPaging.Visibility = Visibility.Visible;
            }
            else
            {
                lcv = new System.Windows.Data.ListCollectionView(this.Controller.ListDevicePerms);
                panelPaging.Visibility = Visibility.Collapsed;

            }

            // Grouping by DeviceParentId puts each device under its parent's heading, within the
            // current page only.
            lcv.GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription("DeviceParentId"));

            dgDevicePerms.ItemsSource = lcv;

            // Column 0 and columns 7 to 10 are hidden on every load, as the loop stops before 11.
            dgDevicePerms.Columns[0].Visibility = Visibility.Hidden;
            for (int i = 7; i < 11; i++)
            {
                dgDevicePerms.Columns[i].Visibility = Visibility.Hidden;
            }
            dgDevicePerms.Items.Refresh();

        }

        // The user whose permissions the table shows: the one selected in the users table, else the one logged in
        string PermsUserId
        {
            get { return (dgUser.SelectedItem as User)?.UserId ?? StrCurrentUserId; }
        }

        private void btnFirstPagePerm_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            IPage = 1;
            LoadDevicePermsTable(PermsUserId, "0");
        }

        private void btnPrevPagePerm_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The button is enabled only when IPage is above 1, so this stays within range.
            IPage--;
            LoadDevicePermsTable(PermsUserId, "0");
        }

        private void btnNextPagePerm_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            IPage++;
            LoadDevicePermsTable(PermsUserId, "0");
        }

        private void btnLastPagePerm_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Uses the same rounding up as the loader, so the last page holds the remainder.
            IPage = (int)Math.Ceiling((double)this.Controller.ListDevicePerms.Count / INT_PAGE_LIMIT);
            LoadDevicePermsTable(PermsUserId, "0");
        }

        private void txtPagePerm_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // A typed page is accepted only on Return. A non-number, or a page outside 1 to the
            // page count, puts the current page back in the box without reloading.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                int result;
                if (int.TryParse(txtPagePerm.Text, out result))
                {
                    if (result > 0 && result <= (int)Math.Ceiling((double)this.Controller.ListDevicePerms.Count / INT_PAGE_LIMIT))
                    {
                        IPage = result;
                        LoadDevicePermsTable(PermsUserId, "0");
                    }
                    else
                        txtPagePerm.Text = IPage.ToString();

                }
                else
                {
                    txtPagePerm.Text = IPage.ToString();
                }
            }
        }
        #endregion
    }
}
