/*
 * Adds devices to the device list and pushes edited network settings to scanned devices from the
 * main window. UI handlers copy text-box input into shared fields, show the busy panel, popup and
 * taskbar progress, then start a BackgroundWorker whose DoWork handler reads those fields. The
 * workers report progress strings that the ProgressChanged handlers show as the sub message, and
 * the RunWorkerCompleted handlers reload the device tables, hide the panel and may open live view.
 * A scan-based add can hand off to a second worker that adds NVR or DVR channels collected from
 * the selection. Separate workers fill in missing NVR channel model names and refresh device
 * status.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.ServiceModel;
using System.Net.NetworkInformation;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using Shell32;
using Ionic.Zip;
using Microsoft.WindowsAPICodePack.Taskbar;
using QAvtechDeviceSearch;
using System.Security.Policy;
using System.Linq.Expressions;
using System.Security;
using QDCCSLive_Interop;
using AdornedControl;
using System.ServiceModel.Channels;
using System.Security.Principal;
using System.Dynamic;
using System.Xml.Serialization;
using VMS.CustomMessageBox.WPFControls;
using Newtonsoft.Json;
using System.Windows.Markup;
using QuickPlay;

namespace VMS
{
    public partial class MainWindow : Window, IComponentConnector, IStyleConnector, INotifyPropertyChanged
    {
        #region Device Edit
        /// <summary>
        /// When the change button is clicked,
        /// it will take the input from the text boxes and check whether or not
        /// it is a valid configuration.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEditIp_Click(object sender, RoutedEventArgs e)
        {
            // The new address is stored in the shared StrNewIp and StrNewPort fields, and the grid
            // rows below are filled from the same text boxes.
            StrNewIp = txtIPAddress.Text;
            StrNewPort = txtPort.Text;

            ScannedDevice curDev = dgScannedDevice.SelectedItem as ScannedDevice;

            // Port validation comes first so that the int.Parse calls below only see text that
            // IsValidPort accepted.
            if (!Controller.IsValidPort(StrNewPort))
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgInvalidPort"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Warning);
                txtPort.Focus();
                return;
            }

            //Port validity check, for an NVR the port range of its channels is checked
            int newPort = int.Parse(StrNewPort);
            // For an NVR the channels occupy a block of ports starting at the device port, so a
            // moved block must not overlap the old one.
            int oldPort = int.Parse(curDev.DevicePort);
            int devChannel = curDev.DeviceChannels;

            if (curDev.DeviceType == "NVR")
            {
                if (newPort != oldPort)
                {
                    // This rejects a new port whose block overlaps the old block. Example: old
                    // port 8000 with 16 channels; new port 8010 gives 8026 >= 8000 and 8010 <=
                    // 8016, so it is refused. New port 9000 fails the second test (9000 > 8016)
                    // and is accepted.
                    if ((newPort + devChannel >= oldPort) && (newPort <= (oldPort + devChannel)))
                    {
                        WPFMessageBox.Show("Message", HtLang["MW:msgPortInUse"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Warning);
                        txtPort.Focus();
                        return;
                    }
                }
            }

            // The flag is true when the model string contains "AVZ8136", and it is passed on as
            // the last argument of EditScannedDevice.
            bool isBoschCam = curDev.DeviceModel.Contains("AVZ8136");

            // The change is sent using the device's current IP and port as the target, before the
            // grid rows are changed, since those rows still hold the address the device answers
            // on.
            Controller.EditScannedDevice(curDev.DeviceIp, curDev.DevicePort, StrNewIp, StrNewPort, curDev.DeviceMac, 
                                         curDev.DeviceDns, txtSubnetMask.Text, txtGateway.Text, txtAccount.Text, 
                                         txtPassword.Password, isBoschCam);

            //Reflect on datagrid
            for (int i = 0; i < Controller.ListScannedDevice.Count; i++)
            {
                // The selected row gets the new IP, port, mask and gateway. When the device is an
                // NVR or DVR, every other row sharing its DeviceParentId is treated as one of its
                // channels.
                if (Controller.ListScannedDevice[i].Equals(curDev))    //device
                {
                    Controller.ListScannedDevice[i].DeviceIp = txtIPAddress.Text;
                    Controller.ListScannedDevice[i].DevicePort = txtPort.Text;
                    Controller.ListScannedDevice[i].DeviceMask = txtSubnetMask.Text;
                    Controller.ListScannedDevice[i].DeviceGateway = txtGateway.Text;
                }
                else if (curDev.DeviceType == "NVR" || curDev.DeviceType == "DVR")  //channels assigned to device
                {
                    if (Controller.ListScannedDevice[i].DeviceParentId == curDev.DeviceParentId)
                    {
                        // Channel rows keep their own DeviceChannelIp in step with the parent's
                        // new IP.
                        Controller.ListScannedDevice[i].DeviceChannelIp = txtIPAddress.Text;

                        if (curDev.DeviceType == "NVR")
                        {
                            // NVR channel ports are the parent port plus the channel number.
                            // Example: parent port 8000 and channel 3 give 8003.
                            Controller.ListScannedDevice[i].DevicePort = (int.Parse(txtPort.Text) + Controller.ListScannedDevice[i].DeviceChannel).ToString();
                            Controller.ListScannedDevice[i].DeviceParentPort = txtPort.Text;
                        }
                        else if (curDev.DeviceType == "DVR")
                        {
                            // DVR channels all use the parent's port unchanged.
                            Controller.ListScannedDevice[i].DevicePort = txtPort.Text;
                            Controller.ListScannedDevice[i].DeviceParentPort = txtPort.Text;
                        }
                    }
                }
            }

            // The grid refresh is queued at Background priority, so it runs after the current
            // handler returns rather than in the middle of the edits.
            dgScannedDevice.Dispatcher.BeginInvoke(new Action(() => dgScannedDevice.Items.Refresh()), DispatcherPriority.Background);

            // Unknown and unsupported devices skip the wait. Other devices show the busy panel and
            // reset IWaitNewAddress to 0 before TimerEditIP starts.
            if (curDev.DeviceType != "Unknown Device" && curDev.DeviceType != "Unsupported Device")
            {
                acAdd.IsAdornerVisible = true;
                StrMainMessage = HtLang["MW:btnSetting"].ToString();
                StrSubMessage = HtLang["MW:msgUpdateIpPort"].ToString();
                ChangeMainMessageCommand.Execute(null);
                ChangeSubMessageCommand.Execute(null);
                ShowPanelCommand.Execute(null);

                IWaitNewAddress = 0;
                TimerEditIP.Start();
            }
        }
        #endregion

        #region Add Devices

        /// <summary>
        /// Copies the prefix and credentials into shared fields, applies any pending network edit
        /// for a single selection, sets the add flags, asks about the DVR live mode, and then
        /// starts WorkerAdder. AddScannedDevice reads all of these fields from the worker thread.
        /// </summary>
        private void InitAddDevice()
        {
            StrDevicePrefix = txtDevicePrefix.Text;
            // These default credentials are replaced by the account and password boxes only when
            // exactly one device is selected.
            StrDeviceUsername = "admin";
            StrDevicePassword = "admin";

            // With a single selection the text boxes describe that device, so any difference from
            // its row is pushed to the device before it is added.
            if (IsSingleSelection())
            {
                StrDeviceUsername = txtAccount.Text;
                StrDevicePassword = txtPassword.Password;
                ScannedDevice curDev = dgScannedDevice.SelectedItem as ScannedDevice;

                //Config any changed data
                if (txtIPAddress.Text != curDev.DeviceIp || txtPort.Text != curDev.DevicePort ||
                    txtSubnetMask.Text != curDev.DeviceMask || txtGateway.Text != curDev.DeviceGateway)
                {
                    // Sends the edit using the row's current address as the target. The last
                    // argument is false here, unlike the edit button, which passes the model
                    // check.
                    Controller.EditScannedDevice(curDev.DeviceIp, curDev.DevicePort, txtIPAddress.Text, txtPort.Text, curDev.DeviceMac,
                                                 curDev.DeviceDns, txtSubnetMask.Text, txtGateway.Text, StrDeviceUsername, StrDevicePassword, false);

                    //Update grid elements as well
                    for (int i = 0; i < Controller.ListScannedDevice.Count; i++)
                    {
                        if (Controller.ListScannedDevice[i].Equals(curDev))    //device
                        {
                            Controller.ListScannedDevice[i].DeviceIp = txtIPAddress.Text;
                            Controller.ListScannedDevice[i].DevicePort = txtPort.Text;
                            Controller.ListScannedDevice[i].DeviceMask = txtSubnetMask.Text;
                            Controller.ListScannedDevice[i].DeviceGateway = txtGateway.Text;
                        }
                        else if (curDev.DeviceType == "NVR" || curDev.DeviceType == "DVR")  //channels assigned to device
                        {
                            if (Controller.ListScannedDevice[i].DeviceParentId == curDev.DeviceParentId)
                            {
                                Controller.ListScannedDevice[i].DeviceChannelIp = txtIPAddress.Text;

                                if (curDev.DeviceType == "NVR")
                                {
                                    int parentPort;
                                    // TryParse is used here so that a non-numeric port box leaves
                                    // the channel port as it was, while DeviceParentPort still
                                    // takes the raw text.
                                    if (int.TryParse(txtPort.Text, out parentPort))
                                        Controller.ListScannedDevice[i].DevicePort = (parentPort + Controller.ListScannedDevice[i].DeviceChannel).ToString();
                                    Controller.ListScannedDevice[i].DeviceParentPort = txtPort.Text;
                                }
                                else if (curDev.DeviceType == "DVR")
                                {
                                    Controller.ListScannedDevice[i].DevicePort = txtPort.Text;
                                    Controller.ListScannedDevice[i].DeviceParentPort = txtPort.Text;
                                }
                            }
                        }
                    }

                    // The refresh is queued at Background priority, the same way as in the edit
                    // handler.
                    dgScannedDevice.Dispatcher.BeginInvoke(new Action(() => dgScannedDevice.Items.Refresh()), DispatcherPriority.Background);
                }
            }

            // These flags are read by AddScannedDevice on the worker thread and are passed to
            // AddNewDeviceHelper.
            IsInit = false;
            IsResetFramerate = false;
            IsResetBitrate = false;
            IsLocal = true;

            // ----------------------------------       bool check for dvr mode       ----------------------------------
            bool IsPlus = false;
            foreach (ScannedDevice curDevice in this.ListSelectedScannedDevices)
            {
                // Each iteration overwrites the local IsPlus, which only decides whether the merge
                // or split question below is asked.
                IsPlus = (curDevice.DeviceType == "DVR");
            }

            if (IsPlus == true)
            {
                String message = "Do you want to open DVR Live in All-in-One mode (Merge Mode)?\nIf you click \"No\", each DVR channel will open separately (Split Mode).";
                // The dialog defaults to No. Yes sets Controller.IsAllInOne to true, and
                // WorkerAdder_RunWorkerCompleted sets it back to false when the add finishes.
                MessageBoxResult result = MessageBox.Show(message, "DVR Live Mode", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

                if (result == MessageBoxResult.Yes)
                    Controller.IsAllInOne = true;
                else
                    Controller.IsAllInOne = false;
            }

            // The adorner, panel messages and indeterminate taskbar state stay up until a
            // RunWorkerCompleted handler clears them.
            acAdd.IsAdornerVisible = true;
            StrMainMessage = HtLang["MW:msgAddDevice"].ToString();
            StrSubMessage = "";
            ChangeMainMessageCommand.Execute(null);
            ChangeSubMessageCommand.Execute(null);
            ShowPanelCommand.Execute(null);
            
            // The popup text is copied from StrMainMessage after it is set, so both show the same
            // localized add message.
            txtInitPB.Text = StrMainMessage;
            popupInitPB.IsOpen = true;
            Taskbar.SetProgressState(TaskbarProgressBarState.Indeterminate);
            WorkerAdder.RunWorkerAsync();
        }

        /// <summary>
        /// Manual counterpart of InitAddDevice. It copies the dialog's name, address and
        /// credentials into the StrManual fields read by AddDeviceManual, then starts
        /// WorkerAdderManual with the same busy UI.
        /// </summary>
        private void InitAddDeviceManual(bool isCustom)
        {
            StrManualDeviceName = txtDeviceName.Text;
            StrManualDeviceIp = txtIPAddress.Text;
            StrManualDevicePort = txtPort.Text;
            StrManualDeviceUser = txtAccount.Text;
            StrManualDevicePass = txtPassword.Password;
            // IsManualDeviceCustom follows the checkbox, while the isCustom argument decides
            // whether the custom-model dialog is read below.
            IsManualDeviceCustom = (chkCustom.IsChecked == true) ? true : false;

            IsInit = false;
            IsResetFramerate = false;
            IsResetBitrate = false;
            IsLocal = true;

            if (isCustom)
            {
                // The selected model is taken from the ComboBoxItem Tag rather than its displayed
                // text. The dialog is closed only after both values are read.
                StrCustomModel = (((ComboBoxItem)DialogManuallyAddDevice.cbCustomModel.SelectedItem).Tag).ToString();
                StrRTSP = DialogManuallyAddDevice.txtRTSP.Text;
                DialogManuallyAddDevice.Close();
            }

            acAdd.IsAdornerVisible = true;
            StrMainMessage = HtLang["MW:msgAddDevice"].ToString();
            StrSubMessage = "";
            ChangeMainMessageCommand.Execute(null);
            ChangeSubMessageCommand.Execute(null);
            ShowPanelCommand.Execute(null);

            txtInitPB.Text = StrMainMessage;
            popupInitPB.IsOpen = true;
            Taskbar.SetProgressState(TaskbarProgressBarState.Indeterminate);
            WorkerAdderManual.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the worker thread. Its result is reported through IsSuccessAddDevice, which
        /// WorkerAdder_RunWorkerCompleted reads.
        /// </summary>
        private void WorkerAdder_DoWork(object sender, DoWorkEventArgs e)
        {
            AddScannedDevice();
        }

        private void WorkerAdderManual_DoWork(object sender, DoWorkEventArgs e)
        {
            AddDeviceManual();
        }

        /// <summary>
        /// Adds one EZDevice passed as the worker argument. It prefers a scanned device on the
        /// local network with the same MAC, then the device URL, and falls back to the global
        /// address.
        /// </summary>
        private void WorkerAdderEZ_DoWork(object sender, DoWorkEventArgs e)
        {
            EZDevice curEZ = (EZDevice)e.Argument;

            string strIp = curEZ.GlobalAddress;
            string strPort = curEZ.Port;
            Controller.EZUsername = curEZ.RootUsername;
            Controller.EZPassword = curEZ.RootPassword;
            // EZInfo starts as UUID_DeviceType and is replaced by "0" once a direct login
            // succeeds, so only the fallback path carries the identifier to AddNewDeviceHelper.
            string EZInfo = curEZ.UUID + "_" + curEZ.DeviceType;
            bool IsTechiEEdevice = false;

            // The scanned list is only walked while no scan is running, since WorkerScanner would
            // otherwise still be filling it.
            if (!WorkerScanner.IsBusy)
            {
                foreach (ScannedDevice curDev in Controller.ListScannedDevice)
                {
                    if (curDev.DeviceMac == curEZ.MACAddress)
                    {
                        // Login.cgi is tried with the EZ root credentials. A first response line
                        // of "false" counts as failure, and any other first line counts as
                        // success.
                        string[] strLoginRes = Controller.GetResultFromConfigCGIET(curDev.DeviceIp, curDev.DevicePort, curEZ.RootUsername, curEZ.RootPassword, "Login.cgi", "", "").Split('\n');

                        if (strLoginRes[0] != "false") //success
                        {
                            strIp = curDev.DeviceIp;
                            strPort = curDev.DevicePort;
                            EZInfo = "0";
                            IsTechiEEdevice = true;
                            // The first scanned device with a matching MAC that accepts the login
                            // wins, and its local IP and port are used.
                            break;
                        }
                    }
                }
            }

            // When no local match logged in, the device URL and port are tried. If that also
            // fails, the global address and original EZInfo are kept.
            if (!IsTechiEEdevice)
            {
                Debug.WriteLine(curEZ.URL + "," + curEZ.Port);

                string[] strLoginRes = Controller.GetResultFromConfigCGIET(curEZ.URL, curEZ.Port, curEZ.RootUsername, curEZ.RootPassword, "Login.cgi", "", "").Split('\n');

                Debug.WriteLine(strLoginRes[0]);

                if (strLoginRes[0] != "false") //success
                {
                    strIp = curEZ.URL;
                    strPort = curEZ.Port;
                    EZInfo = "0";
                }
            }

            // The result is stored in IsEZAdded so that WorkerAdderEZ_RunWorkerCompleted can
            // decide whether to open live view.
            IsEZAdded = AddNewDeviceHelper(curEZ.DeviceName, strIp, strPort, curEZ.RootUsername, curEZ.RootPassword, "-1", "not_a_mag_device", false, false, false, true, false, EZInfo, "");

            if (IsEZAdded)
            {
                // After a successful add the device list is reloaded. When GetUnknownParentID
                // returns anything other than "0", that parent's status is refreshed.
                Controller.LoadDeviceList("", StrCurrentUserId);

                string parentId = Controller.GetUnknownParentID();
                if (parentId != "0")
                    Controller.RefreshDeviceStatus(parentId);
            }
        }

        /// <summary>
        /// The progress handlers expect a string in UserState. It becomes the sub message under the
        /// busy panel.
        /// </summary>
        private void WorkerAdder_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            StrSubMessage = e.UserState.ToString();
            ChangeSubMessageCommand.Execute(null);
        }

        private void WorkerAdderManual_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            StrSubMessage = e.UserState.ToString();
            ChangeSubMessageCommand.Execute(null);
        }

        /// <summary>
        /// Cleans up after a scan-based add and collects the selected channel rows that still need
        /// adding. When there are any, it starts the channel worker, which takes over the panel and
        /// popup; otherwise it finishes the UI here.
        /// </summary>
        private void WorkerAdder_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The per-run duplicate lists and channel collections are cleared so that nothing from
            // an earlier add carries over.
            ListCurrentlyAddedAddr.Clear();
            ListCurrentlyAddedName.Clear();
            ListCurrentlyAddedNvrAddr.Clear();
            ListCurrentlyAddedNvrInfo.Clear();
            bool bIsChannelExist = false;
            DictChannelsToAdd.Clear();
            ListVloss.Clear();

            if (IsSuccessAddDevice)
            {
                foreach (ScannedDevice curDev in dgScannedDevice.SelectedItems)
                {
                    // A channel is skipped when its ChannelIp:ParentPort is already in the
                    // database or was added in this run. The list entry uses the lower-cased IP.
                    if (Controller.IsIPAddressUnique(curDev.DeviceChannelIp, curDev.DeviceParentPort) == true &&
                        ListCurrentlyAddedAddr.Contains(curDev.DeviceChannelIp.ToLower() + ":" + curDev.DeviceParentPort) == false)
                    {
                        if (curDev.DeviceType == "Channel")
                        {
                            bIsChannelExist = true;

                            if (DictChannelsToAdd.ContainsKey(curDev.DeviceChannelIp + ":" + curDev.DeviceParentPort) == false)
                            {
                                DictChannelsToAdd.Add(curDev.DeviceChannelIp + ":" + curDev.DeviceParentPort, new Dictionary<int, bool>());
                            }

                            bool shouldOpen = true;
                            // Channels whose model contains "VLOSS" are added without opening live
                            // view, and their numbers are kept in ListVloss for the completion
                            // message.
                            if (curDev.DeviceModel.Contains("VLOSS"))
                                shouldOpen = false;

                            DictChannelsToAdd[curDev.DeviceChannelIp + ":" + curDev.DeviceParentPort][curDev.DeviceChannel] = shouldOpen;

                            if (curDev.DeviceModel.Contains("VLOSS"))
                                ListVloss.Add(curDev.DeviceChannel);
                        }
                    }
                }
            }

            // InitAddChannels(true) sends WorkerChannels to AddNewChannels, which reads
            // DictChannelsToAdd. Table reloads and auto live then happen in
            // WorkerChannels_RunWorkerCompleted instead.
            if (bIsChannelExist)
                InitAddChannels(true);
            else
            {
                LoadDeviceTable("");
                LoadDevicePermsTable(StrCurrentUserId, "0");
                dgScannedDevice.UnselectAll();
                acAdd.IsAdornerVisible = false;
                HidePanelCommand.Execute(null);
                popupInitPB.IsOpen = false;

                if (IsSuccessAddDevice)
                    AutoLive();

                // SilentUpdateModel is given StrAddedNvrIp, which the worker treats as the address
                // whose NVR channels are updated first.
                SilentUpdateModel(StrAddedNvrIp);

                // IsPlus here is the class member, not the local in InitAddDevice. When it is set,
                // the push process is restarted after the list changes.
                if (IsPlus)
                    RestartPush();
            }
               
            Taskbar.SetProgressState(TaskbarProgressBarState.NoProgress);

            Controller.IsAllInOne = false;
        }

        /// <summary>
        /// Finishes a manual add in the same way as the no-channel branch of
        /// WorkerAdder_RunWorkerCompleted, except that grid selection is left alone.
        /// </summary>
        private void WorkerAdderManual_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            LoadDeviceTable("");
            LoadDevicePermsTable(StrCurrentUserId, "0");
            acAdd.IsAdornerVisible = false;
            ListCurrentlyAddedAddr.Clear();
            ListCurrentlyAddedName.Clear();
            ListCurrentlyAddedNvrAddr.Clear();
            ListCurrentlyAddedNvrInfo.Clear();
            HidePanelCommand.Execute(null);
            popupInitPB.IsOpen = false;

            if (IsSuccessAddDevice)
                AutoLive();

            SilentUpdateModel(StrAddedNvrIp);
            Taskbar.SetProgressState(TaskbarProgressBarState.NoProgress);

            if (IsPlus)
                RestartPush();
        }

        /// <summary>
        /// Clears the EZ dialog's loading mask before reloading the tables. Live view opens only
        /// when IsEZAdded is set.
        /// </summary>
        private void WorkerAdderEZ_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            DialogEZDevices.txtBlockLoading.Text = "";
            DialogEZDevices.panelLoadingMask.Visibility = Visibility.Hidden;

            LoadDeviceTable("");
            LoadDevicePermsTable(StrCurrentUserId, "0");
            HidePanelCommand.Execute(null);

            if (IsEZAdded)
                AutoLive();

            Taskbar.SetProgressState(TaskbarProgressBarState.NoProgress);

            if (IsPlus)
                RestartPush();
        }

        /// <summary>
        /// Kills every process named PushDataProcessor, waits for each to exit, and starts
        /// PushDataProcessor.exe from the application base directory. Any exception is only written
        /// to debug output, so a failed restart leaves no process running.
        /// </summary>
        private void RestartPush()
        {
            try
            {
                Process[] pro = Process.GetProcessesByName("PushDataProcessor");//now the process is running
                if (pro.Length > 0)
                {
                    for (int i = 0; i < pro.Length; i++)
                    {
                        pro[i].Kill();                            //kill the process
                        pro[i].WaitForExit();
                    }
                }

                Process p = new Process();
                p.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + "PushDataProcessor.exe";
                p.Start();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("EXCEPTION IN RestartPush: " + ex.Message);
            }
        }

        /// <summary>
        /// Closes the add-channels dialog if it is open, shows the busy UI, and starts
        /// WorkerChannels. byScan decides whether AddNewChannels or AddChannels runs.
        /// </summary>
        private void InitAddChannels(bool byScan)
        {
            if (DialogAddChannels != null)
                DialogAddChannels.Close();

            acAdd.IsAdornerVisible = true;
            StrMainMessage = HtLang["MW:msgAddChannel"].ToString();
            StrSubMessage = "";
            ChangeMainMessageCommand.Execute(null);
            ChangeSubMessageCommand.Execute(null);
            ShowPanelCommand.Execute(null);

            txtInitPB.Text = StrMainMessage;
            popupInitPB.IsOpen = true;
            Taskbar.SetProgressState(TaskbarProgressBarState.Indeterminate);
            WorkerChannels.RunWorkerAsync(byScan);
        }

        /// <summary>
        /// The argument is the bool passed by InitAddChannels. Scan-based adds use AddNewChannels
        /// and DictChannelsToAdd, and dialog-based adds use AddChannels with AddChannelDevice and
        /// ListAddChannels.
        /// </summary>
        private void WorkerChannels_DoWork(object sender, DoWorkEventArgs e)
        {
            bool byScan = (bool)e.Argument;

            if (byScan)
                AddNewChannels();
            else
                AddChannels();
        }

        private void WorkerChannels_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            StrSubMessage = e.UserState.ToString();
            ChangeSubMessageCommand.Execute(null);
        }

        /// <summary>
        /// Reports which channels had video loss, then reloads the table and hides the busy UI.
        /// </summary>
        private void WorkerChannels_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            popupInitPB.IsOpen = false;

            string vlossch = "";

            if (ListVloss.Count > 0 || ListNotAddedVloss.Count > 0)
            {
                // AddNewChannels leaves its numbers in ListVloss, while AddChannels clears
                // ListVloss at the end and leaves its numbers in ListNotAddedVloss, so
                // IsAddNewChannel picks the list to report.
                if (IsAddNewChannel)
                {
                    foreach (int i in ListVloss)
                    {
                        vlossch += i + ", ";
                    }
                }
                else
                {
                    foreach (int i in ListNotAddedVloss)
                    {
                        vlossch += i + ", ";
                    }
                }

                // This drops the trailing ", ". For example, "1, 3, " becomes "1, 3", which is
                // then followed by a period in the message.
                if (vlossch != "")
                    vlossch = vlossch.Substring(0, vlossch.Length - 2);


                WPFMessageBox.Show("Message",
                            HtLang["MW:msgComplateAddChannel"].ToString() + " " + HtLang["MW:msgChVloss"].ToString() + ": " + vlossch + ".",
                            WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);

                ListVloss.Clear();
                ListNotAddedVloss.Clear();
            }
            else
                WPFMessageBox.Show("Message", HtLang["MW:msgComplateAddChannel"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);

            LoadDeviceTable("");
            dgScannedDevice.UnselectAll();
            acAdd.IsAdornerVisible = false;
            HidePanelCommand.Execute(null);

            // Only scan-based channel adds open live view automatically.
            if (IsAddNewChannel)
                AutoLive();

            Taskbar.SetProgressState(TaskbarProgressBarState.NoProgress);
        }

        /// <summary>
        /// Adds the channels listed in ListAddChannels to AddChannelDevice. It first reads the
        /// device's video-loss state so that lost channels are added without opening live view.
        /// </summary>
        private void AddChannels()
        {
            IsAddNewChannel = false;
       
            string vloss = "0";
            // Login.cgi is called with a 2000 timeout. Its response lines are scanned for a
            // "VLOSS=value" entry, and vloss stays "0" when the login fails or no such line
            // exists.
            string[] nvrRes = Controller.GetResultFromConfigCGI(AddChannelDevice.DeviceIp, AddChannelDevice.DevicePort, AddChannelDevice.DeviceUsername, AddChannelDevice.DevicePassword, "Login.cgi", "", "", 2000).Split('\n');

            if (nvrRes[0] != "false")
            {
                for (int i = 0; i < nvrRes.Length; i++)
                {
                    if (nvrRes[i].Split('=')[0] == "VLOSS")
                    {
                        vloss = nvrRes[i].Split('=')[1];
                        break;
                    }
                }
            }

            ListVloss.Clear();
            if (vloss != "0")
            {
                // The value is turned into a string of characters sized by the number of requested
                // channels. Each '1' (code 49) at index i marks channel i + 1, so "0101" marks
                // channels 2 and 4.
                char[] vlossHex = Controller.HexToBin(vloss, ListAddChannels.Count).ToCharArray();

                for (int i = 0; i < vlossHex.Length; i++)
                {
                    if (vlossHex[i] == 49)
                        ListVloss.Add(i + 1);
                }
            }

            ListNotAddedVloss.Clear();

            foreach (int ch in ListAddChannels)
            {
                string strChannelName = AddChannelDevice.DeviceName + "_" + ch.ToString();
                // strPort follows the NVR rule of parent port plus channel, but only the DVR
                // branch uses strChannelName, and neither branch passes strPort.
                string strPort = (int.Parse(AddChannelDevice.DevicePort) + ch).ToString();
                int multicastToggle = int.Parse(AddChannelDevice.IsMulticast);
                bool isNVRWithDDNS = false;
              
                // isNVRWithDDNS is true when the stored address is a valid IP address. The DVR
                // call receives its negation.
                if (Controller.IsValidIpAddress(AddChannelDevice.DeviceIp))
                    isNVRWithDDNS = true;

                bool willOpenLive = true;
                if (ListVloss.Contains(ch))
                {
                    ListNotAddedVloss.Add(ch);
                    willOpenLive = false;
                }

                // IsNVR and IsDVR are stored as the strings "1" or otherwise. A device with
                // neither set adds no channels.
                if (AddChannelDevice.IsNVR == "1")
                {
                    WorkerChannels.ReportProgress(0, HtLang["MW:msgAdding"].ToString() + " NVR CH" + ch + " " + HtLang["MW:msgAt"].ToString() + " " + AddChannelDevice.DeviceIp + ":" + AddChannelDevice.DevicePort + "...");
                    UpdateNVRChannel(AddChannelDevice.DeviceName, AddChannelDevice.DeviceIp, AddChannelDevice.DevicePort, ch, AddChannelDevice.DeviceModelId, 1,
                                     AddChannelDevice.DeviceUsername, AddChannelDevice.DevicePassword,
                                     multicastToggle, MAX_DEVICES, isNVRWithDDNS, willOpenLive);
                }
                else if (AddChannelDevice.IsDVR == "1")
                {
                    WorkerChannels.ReportProgress(0, HtLang["MW:msgAdding"].ToString() + " DVR CH" + ch + " " + HtLang["MW:msgAt"].ToString() + " " + AddChannelDevice.DeviceIp + ":" + AddChannelDevice.DevicePort + "...");
                    Controller.UpdateNewChannel(AddChannelDevice.DeviceModelId, strChannelName, AddChannelDevice.DeviceIp, AddChannelDevice.DevicePort, ch, 0, 1,
                                     AddChannelDevice.DeviceUsername, AddChannelDevice.DevicePassword, "",
                                     true, -1, MAX_DEVICES, IsResetFramerate, IsResetBitrate, false, IsLocal, !isNVRWithDDNS, 1, willOpenLive);
                }
            }

            ListVloss.Clear();

            // After all channels are added, Reload.cgi is sent to the remote record address.
            Controller.RecordCGI(Controller.StrRemoteRecordIp, Controller.StrRemoteRecordPort, "Reload.cgi");
        }

        /// <summary>
        /// Adds the channels collected in DictChannelsToAdd. For each "ip:port" key it looks up the
        /// device id and credentials in avmediaserver, then the name, group and flags in
        /// privilege_device, and adds every channel in the inner map.
        /// </summary>
        private void AddNewChannels()
        {
            IsAddNewChannel = true;

            foreach (var curDict in DictChannelsToAdd)
            {
                // The key is split on ':' into the IP and port that WorkerAdder_RunWorkerCompleted
                // joined.
                string devIp = curDict.Key.Split(':')[0];
                string devPort = curDict.Key.Split(':')[1];
                // Single quotes in the IP and port are doubled before they are placed in the SQL
                // text.
                string mediaQuery = String.Format("SELECT DeviceId, SourceUserId, SourceUserPw FROM avmediaserver WHERE SourceIp = '{0}' AND SourcePort = '{1}'", devIp.Replace("'", "''"), devPort.Replace("'", "''"));

                DataSet mediaSet = DataAccess.GetInfoData(mediaQuery);
                // When no avmediaserver row matches, the key is skipped and none of its channels
                // are added.
                if (mediaSet.Tables.Count > 0)
                {
                    DataTable mediaTable = mediaSet.Tables[0];
                    if (mediaTable.Rows.Count > 0)
                    {
                        DataRow mediaRow = mediaTable.Rows[0];
                        string deviceId = mediaRow["DeviceId"].ToString();
                        string devUsername = mediaRow["SourceUserId"].ToString();
                        string devPassword = mediaRow["SourceUserPw"].ToString();

                        string deviceQuery = String.Format("SELECT device_name, device_info, privilege_device.device_group_id, is_multicast, device_channels, is_NVR, is_DVR FROM privilege_device LEFT JOIN privilege_device_group ON privilege_device.device_group_id = privilege_device_group.device_group_id WHERE device_id = {0}", deviceId);

                        DataSet devSet = DataAccess.GetInfoData(deviceQuery);
                        // The first privilege_device row is used. The group id from the join is
                        // passed where AddChannels passes DeviceModelId.
                        DataRow info = devSet.Tables[0].Rows[0];
                        string devName = info["device_name"].ToString();
                        string modelId = info["device_info"].ToString();
                        string groupId = info["device_group_id"].ToString();
                        int multicastToggle = int.Parse(info["is_multicast"].ToString());
                        string isNVR = info["is_NVR"].ToString();
                        string isDVR = info["is_DVR"].ToString();

                        foreach (var curCh in curDict.Value)
                        {
                            int ch = curCh.Key;
                            // The bool stored for each channel is false for VLOSS channels, so
                            // they are added without opening live view.
                            bool willOpenLive = curCh.Value;
                            string strChannelName = devName + "_" + ch.ToString();

                            bool isNVRWithDDNS = false;
                            if (Controller.IsValidIpAddress(devIp)) 
                                isNVRWithDDNS = true;

                            if (isNVR == "1")
                            {
                                WorkerChannels.ReportProgress(0, HtLang["MW:msgAdding"].ToString() + " NVR CH" + ch + " " + HtLang["MW:msgAt"].ToString() + " " + devIp + ":" + devPort + "...");
                                UpdateNVRChannel(devName, devIp, devPort, ch, groupId, 1,
                                                 devUsername, devPassword,
                                                 multicastToggle, MAX_DEVICES, isNVRWithDDNS, willOpenLive);
                            }
                            else if (isDVR == "1")
                            {
                                WorkerChannels.ReportProgress(0, HtLang["MW:msgAdding"].ToString() + " DVR CH" + ch + " " + HtLang["MW:msgAt"].ToString() + " " + devIp + ":" + devPort + "...");
                                Controller.UpdateNewChannel(groupId, strChannelName, devIp, devPort, ch, 0, 1,
                                                 devUsername, devPassword, "",
                                                 true, -1, MAX_DEVICES, IsResetFramerate, IsResetBitrate, false, IsLocal, !isNVRWithDDNS, 1, willOpenLive);
                            }
                        }
                    }
                }
            }

            Controller.RecordCGI(Controller.StrRemoteRecordIp, Controller.StrRemoteRecordPort, "Reload.cgi");
        }

        /// <summary>
        /// Add the selected scanned devices to the database.
        /// </summary>
        private void AddScannedDevice()
        {
            // Reset first, so the flag holds the result of the latest AddNewDeviceHelper call made
            // in this loop.
            IsSuccessAddDevice = false;

            foreach (ScannedDevice curDevice in ListSelectedScannedDevices)
            {
                // Channel rows are skipped here. WorkerAdder_RunWorkerCompleted collects them and
                // adds them afterwards.
                if (curDevice.DeviceType != "Channel")
                {
                    string strDeviceName = StrDevicePrefix;

                    //Begin to Add Devices
                    if (Controller.IsIPAddressUnique(curDevice.DeviceIp, curDevice.DevicePort) == false ||
                        ListCurrentlyAddedAddr.Contains(curDevice.DeviceIp.ToLower() + ":" + curDevice.DevicePort) == true)
                    {
                        CloseInitPopupFromWorker();
                        Taskbar.SetProgressValue(99, 100);
                        Taskbar.SetProgressState(TaskbarProgressBarState.Paused);
                        MessageBox.Show(HtLang["MW:msgDeviceAt"].ToString() + " " + curDevice.DeviceIp + ":" + curDevice.DevicePort + " " + HtLang["MW:msgInUse"].ToString(), "Message"
                                        , MessageBoxButton.OK, MessageBoxImage.Warning);
                        continue;
                    }

                    string ipLabel = curDevice.DeviceIp.Split('.')[3];
                    strDeviceName += "-" + ipLabel;

                    IsSuccessAddDevice = AddNewDeviceHelper(strDeviceName, curDevice.DeviceIp, curDevice.DevicePort, StrDeviceUsername, StrDevicePassword, "-1", "not_a_mag_device",
                                             IsInit, IsResetFramerate, IsResetBitrate, IsLocal, false, "0", "");
                }
            }
        }
        #endregion

        #region Update and Rename
        /// <summary>
        /// UpdateDevice returns "-" when there is nothing to show. Otherwise it returns a
        /// comma-separated string whose first field is the model.
        /// </summary>
        private void WorkerUpdate_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = Controller.UpdateDevice(SelectedDevice, true);
        }

        private void WorkerUpdate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Only the part before the first comma is shown in txtReModel. The buttons are
                // re-enabled regardless of the result.
                if (e.Result.ToString() != "-")
                    txtReModel.Text = e.Result.ToString().Split(',')[0];
                
                btnUpdateDevice.IsEnabled = true;
                btnOkRename.IsEnabled = true;
                btnCancelRename.IsEnabled = true;

                LoadDeviceTable("");
                dgScannedDevice.UnselectAll();
                // After the reload, the row with the same DeviceId is selected again in the device
                // table.
                dgDeviceTable.SelectedItem = Controller.ListDevice.Find(dev => dev.DeviceId == SelectedDevice.DeviceId);
                acAdd.IsAdornerVisible = false;
                HidePanelCommand.Execute(null);
                Taskbar.SetProgressState(TaskbarProgressBarState.NoProgress);
            }
            catch(Exception ex)
            {
                Debug.WriteLine(ex.Message);
                Debug.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Fills in missing model names for NVR channels that are in Normal status. The list is
        /// copied first so that the worker does not iterate Controller.ListDevice while it changes.
        /// </summary>
        private void WorkerSilentUpdate_DoWork(object sender, DoWorkEventArgs e)
        {
            string ipAddr = (string)e.Argument;
            List<Device> silentScanList = new List<Device>(Controller.ListDevice);

            // The first pass handles channels at the given address, so a newly added NVR is
            // updated before the rest. An empty address skips this pass.
            if (ipAddr != "")
            {
                for (int i = 0; i < silentScanList.Count; i++)
                {
                    // Cancellation is checked before each device, and the worker stops with
                    // e.Cancel set.
                    if (WorkerSilentUpdate.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    Device curDev = silentScanList[i];
                    if (curDev.DeviceIp == ipAddr && curDev.IsNVR=="1" && curDev.DeviceChannel!="0" && curDev.DeviceModelName.Trim() == "" && curDev.DeviceStatus == "Normal")
                    {
                        string deviceInfo = Controller.UpdateDevice(curDev, false);
                        if (deviceInfo != "-")
                        {
                            // Progress carries "DeviceId|info" so that the UI-side handler can
                            // find the device and set its model name.
                            WorkerSilentUpdate.ReportProgress(0, curDev.DeviceId + "|" + deviceInfo);
                        }
                    }
                }
            }

            // The second pass walks the copy from the end and covers channels at any other
            // address.
            for (int i = silentScanList.Count - 1; i > 0; i--)
            {
                if (WorkerSilentUpdate.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                Device curDev = silentScanList[i];
                if (curDev.DeviceIp != ipAddr && curDev.IsNVR == "1" && curDev.DeviceChannel != "0" && curDev.DeviceModelName.Trim() == "" && curDev.DeviceStatus == "Normal")
                {
                    string deviceInfo = Controller.UpdateDevice(curDev, false);
                    if (deviceInfo != "-")
                    {
                        WorkerSilentUpdate.ReportProgress(0, curDev.DeviceId + "|" + deviceInfo);
                    }
                }
            }
        }

        private void WorkerSilentUpdate_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            string[] strData = (e.UserState as string).Split('|');
            // The string is split on '|', and the device with the matching id in
            // Controller.ListDevice gets the second part as its model name.
            Controller.ListDevice.Find(x => x.DeviceId == strData[0]).DeviceModelName = strData[1];

            Debug.WriteLine("Updated Device " + strData[0] + " to " + strData[1]);
        }

        private void WorkerSilentUpdate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Debug.WriteLine("Silent Update Completed.");
        }
        #endregion

        #region Status Refresh
        /// <summary>
        /// RefreshDeviceStatus is called with "0", the value the EZ worker treats as meaning no
        /// specific parent.
        /// </summary>
        private void WorkerRefreshStatus_DoWork(object sender, DoWorkEventArgs e)
        {
            Controller.RefreshDeviceStatus("0");
        }

        private void WorkerRefreshStatus_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            LoadDeviceTable("");
            dgScannedDevice.UnselectAll();

            // When IsPlus is set, the push process is restarted after a status refresh, as it is
            // after adds.
            if (IsPlus)
                RestartPush();

            acAdd.IsAdornerVisible = false;
            HidePanelCommand.Execute(null);
            Taskbar.SetProgressState(TaskbarProgressBarState.NoProgress);
        }
        #endregion

    }
}
