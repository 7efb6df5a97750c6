/*
 * Handles the main window's toolbar and dialog buttons: adding a device by hand after a chain of
 * validation checks, listing and adding devices from an EZ account, plugin and activation dialogs,
 * the settings dialog, device search and a device status refresh. Slow work goes to background
 * workers (WorkerAdderEZ, WorkerLimit, WorkerRefreshStatus) after the handler raises the busy
 * panel through the message and panel commands and sets taskbar progress to indeterminate.
 * StrCurrentEzUsername and StrCurrentEzPassword hold the EZ login; they are read when the EZ
 * dialog opens and cleared on logout. AddDevice, Config and ActivateVMS dialogs are built anew on
 * each click, while DialogEZDevices is reused and hidden rather than closed.
 */
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using System.Timers;
using System.Media;
using System.Drawing;
using System.Net.Sockets;
using System.Reflection;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using System.ServiceModel;
using DataAccessLibrary;
using System.Windows;
using Microsoft.WindowsAPICodePack.Taskbar;
using VMS.CustomMessageBox.WPFControls;

namespace VMS
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Adds one device from the manual entry fields, stopping at the first failed check with a
        /// warning and focus on the offending box. With the custom box ticked, a trimmed AddDevice
        /// dialog collects more detail and its Continue button calls InitAddDeviceManual(true).
        /// Otherwise InitAddDeviceManual(false) runs at once.
        /// </summary>
        void btnAddManually_Click(object sender, RoutedEventArgs e)
        {
            // In single-selection mode the scanned-device add path handles the click instead, and
            // none of the manual fields are read.
            if (IsSingleSelection())
            {
                btnAddScanned.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                return;
            }

            // Check numbers of devices
            if (Controller.GetTotalDeviceCount() + 1 > MAX_DEVICES)
            {
                WPFMessageBox.Show("Message", (string)HtLang["MW:msgMaxCh"], WPFMessageBoxButtons.OK);
                return;
            }

            string strName = txtDeviceName.Text;
            string strIPAddress = txtIPAddress.Text;  // IP address
            string strPort = txtPort.Text;  // Port
            string strUsername = txtAccount.Text;  // User
            string strPassword = txtPassword.Password;  // Password

            #region check validity of device name & device IP address

            // A name must be free both among stored devices and among the names in
            // ListCurrentlyAddedName.
            if (!Controller.IsDeviceNameUnique(strName) || ListCurrentlyAddedName.Contains(strName))
            {
                WPFMessageBox.Show("Message", (string)HtLang["MW:msgNameExist"], WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
                txtDeviceName.Focus();
                return;
            }
            if (!Controller.ValidateTextInput(strName))
            {
                WPFMessageBox.Show("Message", (string)HtLang["MW:msgInvalidName"], WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
                txtDeviceName.Focus();
                return;
            }
            // The length limit is tested only after the name has passed ValidateTextInput.
            if (strName.Length > MAX_DEVICE_NAME)
            {
                WPFMessageBox.Show("Message", (string)HtLang["MW:msgNameTooLong"], WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
                txtDeviceName.Focus();
                return;
            }
            // The local address key is the lowercased address, a colon and the port as typed, so
            // "Cam.Local" with port "554" is checked as "cam.local:554".
            if (!Controller.IsIPAddressUnique(strIPAddress, strPort) || ListCurrentlyAddedAddr.Contains(strIPAddress.ToLower() + ":" + strPort))
            {
                WPFMessageBox.Show("Message", (string)HtLang["MW:msgAddrUsed"], WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
                txtIPAddress.Focus();
                return;
            }
            if (strIPAddress == "")
            {
                WPFMessageBox.Show("Message", (string)HtLang["MW:msgInvalidIp"], WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
                txtIPAddress.Focus();
                return;
            }
            if (!Controller.IsValidPort(strPort))
            {
                WPFMessageBox.Show("Message", (string)HtLang["MW:msgInvalidPort"], WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
                txtPort.Focus();
                return;
            }

            #endregion

            // The custom dialog hides its init, frame rate, bitrate and local/remote controls, so
            // only the model and RTSP fields stay usable on this path.
            if (chkCustom.IsChecked == true)
            {
                DialogManuallyAddDevice = new AddDevice
                {
                    DataContext = this,
                    Owner = this
                };

                DialogManuallyAddDevice.chkInit.IsEnabled = false;
                DialogManuallyAddDevice.chkFramrate.IsEnabled = false;
                DialogManuallyAddDevice.chkBitrate.IsEnabled = false;
                DialogManuallyAddDevice.rdoLocal.IsEnabled = false;
                DialogManuallyAddDevice.rdoRemote.IsEnabled = false;

                DialogManuallyAddDevice.separator1.Visibility = Visibility.Collapsed;
                DialogManuallyAddDevice.chkInit.Visibility = Visibility.Collapsed;
                DialogManuallyAddDevice.chkFramrate.Visibility = Visibility.Collapsed;
                DialogManuallyAddDevice.chkBitrate.Visibility = Visibility.Collapsed;
                DialogManuallyAddDevice.rdoLocal.Visibility = Visibility.Collapsed;
                DialogManuallyAddDevice.rdoRemote.Visibility = Visibility.Collapsed;

                // The handler is attached to a dialog created on this click, so handlers do not
                // pile up across clicks.
                DialogManuallyAddDevice.btnContinue.Click += delegate
                {
                    InitAddDeviceManual(true);
                };

                IACTiID = this.Controller.GetACTiID();

                // The model list gets a single entry tagged with the ID from the controller, and
                // index 0 selects it so a model is always chosen.
                ComboBoxItem newItem = new ComboBoxItem { Tag = IACTiID, Content = "ACTi" };

                DialogManuallyAddDevice.cbCustomModel.Items.Add(newItem);
                DialogManuallyAddDevice.cbCustomModel.SelectedIndex = 0;
                DialogManuallyAddDevice.txtRTSP.Text = String.Format("rtsp://{0}:{1}/", txtIPAddress.Text, txtPort.Text);

                DialogManuallyAddDevice.ShowDialog();
            }
            else
            {
                InitAddDeviceManual(false);
            }

        }

        void btnEZ_Click(object sender, RoutedEventArgs e)
        {
            // The adorner over acAdd stays up while the EZ dialog is open. EZDevices_Closing
            // removes it when the dialog is hidden.
            acAdd.IsAdornerVisible = true;

            DialogEZDevices.txtEZUsername.Text = StrCurrentEzUsername;
            DialogEZDevices.txtEZPassword.Password = StrCurrentEzPassword;

            // An empty stored username means no EZ login, so logout is hidden and the scan button
            // is labelled for login; otherwise it reads as a rescan.
            if (StrCurrentEzUsername == "")
            {
                DialogEZDevices.btnEZLogout.Visibility = Visibility.Hidden;
                DialogEZDevices.txtEZScan.Text = "EZ " + HtLang["MW:LoginNameColumn"];
                DialogEZDevices.btnEZScan.ToolTip = "EZ " + HtLang["MW:LoginNameColumn"];
            }
            else
            {
                DialogEZDevices.btnEZLogout.Visibility = Visibility.Visible;
                DialogEZDevices.txtEZScan.Text = (String)HtLang["MW:btnRescan"];
                DialogEZDevices.btnEZScan.ToolTip = (String)HtLang["MW:btnRescan"];
            }

            // Title and column headers are set from HtLang on every open, so a language change
            // shows up the next time the dialog appears.
            DialogEZDevices.Title = (String)HtLang["MW:btnEZ"];

            DialogEZDevices.EZDeviceNameColumn.Header = (String)HtLang["MW:DeviceNameColumn"];
            DialogEZDevices.EZDeviceTypeColumn.Header = (String)HtLang["EZ:uiDeviceType"];
            DialogEZDevices.EZDeviceGlobalAddressColumn.Header = (String)HtLang["EZ:uiGlobalAddress"];
            DialogEZDevices.EZDevicePortColumn.Header = (String)HtLang["MW:PortColumnDev"];
            DialogEZDevices.EZDeviceOnlineColumn.Header = (String)HtLang["EZ:uiOnline"];

            DialogEZDevices.txtEZLogout.Text = "EZ " + HtLang["EZ:btnLogout"];
            DialogEZDevices.btnEZLogout.ToolTip = "EZ " + HtLang["EZ:btnLogout"];

            // Show rather than ShowDialog keeps the main window responsive while the EZ list is
            // open.
            DialogEZDevices.Show();
        }

        /// <summary>
        /// Adds the EZ device selected in the grid through WorkerAdderEZ. Devices with no
        /// selection, or whose UUID is already registered, are rejected with a warning.
        /// </summary>
        void btnEZAdd_Click(object sender, RoutedEventArgs e)
        {
            if (DialogEZDevices.dgEZDevice.SelectedItem == null)
            {
                WPFMessageBox.Show("Message", (String)HtLang["MW:msgNoSel"], WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
                return;
            }

            EZDevice DevEZ = (EZDevice)DialogEZDevices.dgEZDevice.SelectedItem;

            // Matching on UUID stops the same EZ device being added twice, even under a different
            // name.
            if (Controller.IsEZDeviceExist(DevEZ.UUID))
            {
                WPFMessageBox.Show("Message", DevEZ.DeviceName + " " + HtLang["MW:msgInUse"], WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
                return;
            }

            StrMainMessage = (String)HtLang["MW:msgAddDevice"];
            StrSubMessage = "";

            ChangeMainMessageCommand.Execute(null);
            ChangeSubMessageCommand.Execute(null);
            ShowPanelCommand.Execute(null);

            // Two loading indicators are raised at once: a mask over the EZ dialog and the busy
            // panel on the main window. The selected device is handed to the worker as its
            // argument.
            DialogEZDevices.txtBlockLoading.Text = (String)HtLang["MW:msgAdding"] + "...";
            DialogEZDevices.panelLoadingMask.Visibility = Visibility.Visible;
            Taskbar.SetProgressState(TaskbarProgressBarState.Indeterminate);
            WorkerAdderEZ.RunWorkerAsync(DevEZ);
        }

        /// <summary>
        /// Copies the credentials the EZ dialog logged in with, appends the EZ account to the user
        /// info line and stores the account against the current user ID.
        /// </summary>
        void DialogEZDevices_OnEZLoggedIn()
        {
            StrCurrentEzUsername = DialogEZDevices.StrEZUsername;
            StrCurrentEzPassword = DialogEZDevices.StrEZPassword;

            txtBlockUserInfo.Text = StrAccountType + (String)HtLang["MW:uiAccount"] + ": " + StrCurrentUserNickName + " | EaZy " + (String)HtLang["MW:uiAccount"] + ": " + StrCurrentEzUsername;

            Controller.SetEZAccount(StrCurrentEzUsername, StrCurrentEzPassword, StrCurrentUserId);
        }

        /// <summary>
        /// On EZ logout, every device in the table whose username and password equal the stored EZ
        /// credentials is selected and deleted. The match needs those credentials, so it must run
        /// before they are cleared below.
        /// </summary>
        void DialogEZDevices_OnEZLoggedOut()
        {
            dgDeviceTable.UnselectAll();
            foreach (Device d in dgDeviceTable.Items) if (d.DeviceUsername == StrCurrentEzUsername && d.DevicePassword == StrCurrentEzPassword) dgDeviceTable.SelectedItems.Add(d);
            DeleteSelectedDevice();

            txtBlockUserInfo.Text = StrAccountType + (String)HtLang["MW:uiAccount"] + ": " + StrCurrentUserNickName;

            StrCurrentEzUsername = "";
            StrCurrentEzPassword = "";

            // Empty strings record that the current user no longer has an EZ account.
            Controller.SetEZAccount("", "", StrCurrentUserId);
        }

        /// <summary>
        /// Cancels every close, so the EZ dialog is never destroyed and can be shown again. While
        /// it is busy it only shows a wait message and stays open; otherwise it is hidden and the
        /// main window adorner is removed.
        /// </summary>
        void EZDevices_Closing(Object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (DialogEZDevices.IsBusy)
            {
                WPFMessageBox.Show("Message", (String)HtLang["MW:msgWait"] + "...", WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
            }
            else
            {
                DialogEZDevices.Hide();
                acAdd.IsAdornerVisible = false;
                e.Cancel = true;
            }
            e.Cancel = true;
        }

        void plus_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            popupPlus.IsOpen = true;
        }

        // PlusLive
        void plusLive_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            popupPlusLive.IsOpen = true;
        }

        void plugin_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Without the plus license the plugin popup stays shut and the activation dialog opens
            // in activate mode.
            if (HasPlusLicense)
                popupPlugin.IsOpen = true;
            else
            {
                string caption = "Please activate CMS.";
                WPFMessageBox.Show("Message", caption, WPFMessageBoxButtons.OK);
                ShowActivationDialog(true);
            }
        }

        /// <summary>
        /// The clicked button's Tag holds the product code. It is mapped to a display name and a
        /// plus flag, which is true for FD, FR, LPR, OV and POS. An unknown code gets an empty
        /// name, and the activation request is prepared before the modal dialog opens.
        /// </summary>
        void btnPlugin_Click(object sender, RoutedEventArgs e)
        {
            bool isPlus = false;
            String product = (sender as Button).Tag.ToString();

            String productFullName;
            switch (product)
            {
                case "AC": productFullName = "Access Control"; break;
                case "BA": productFullName = "Building Automation"; break;
                case "FD": isPlus = true; productFullName = "Face Detection"; break;
                case "FR": isPlus = true; productFullName = "Face Recognition"; break;
                case "IVS": productFullName = "Intelligent Video Surveillance Statistics"; break;
                case "LPR": isPlus = true; productFullName = "License Plate Recognition"; break;
                case "M": productFullName = "Matrix"; break;
                case "MS": productFullName = "Media Server"; break;
                case "OV": isPlus = true; productFullName = "ObjectVideo® Intelligent Video Software"; break;
                case "POS": isPlus = true; productFullName = "Point of Sale"; break;
                case "TL": productFullName = "Time-lapse"; break;
                case "VF": productFullName = "Virtual Fence"; break;
                default: productFullName = ""; break;

            }

            DialogActivatePlugin.PrepareRequest(product, productFullName, isPlus);

            DialogActivatePlugin.ShowDialog();
            DialogActivatePlugin.txtRequestCode.SelectAll();
            DialogActivatePlugin.txtRequestCode.Focus();
        }

        /// <summary>
        /// Once a plugin reports it is installed, KillAll(true, true) is called.
        /// </summary>
        void DialogActivatePluginInstalled(object sender, object data)
        {
            KillAll(true, true);
        }

        /// <summary>
        /// Only the MS and TL codes start an executable from StrRootPath; the other listed codes
        /// show a message box and unlisted codes do nothing. A failure to start, such as a missing
        /// file, is caught and shown as an error.
        /// </summary>
        void btnPluginOpen_Click(object sender, RoutedEventArgs e)
        {
            String product = (sender as Button).Tag.ToString();

            //test open file
            try
            {
                Process p = new Process();
                switch (product)
                {
                    case "AC": WPFMessageBox.Show("Message", "[TEST] Open Access Control application", WPFMessageBoxButtons.OK); break;
                    case "FD": WPFMessageBox.Show("Message", "[TEST] Open Face Detection program", WPFMessageBoxButtons.OK); break;
                    case "FR": WPFMessageBox.Show("Message", "[TEST] Open Face Recognition program", WPFMessageBoxButtons.OK); break;
                    case "IVS": WPFMessageBox.Show("Message", "[TEST] Open Intelligent Video Surveillance Statistics page", WPFMessageBoxButtons.OK); break;
                    case "LPR": WPFMessageBox.Show("Message", "[TEST] Open License Plate Recognition page", WPFMessageBoxButtons.OK); break;
                    case "M": WPFMessageBox.Show("Message", "[TEST] Open Matrix application", WPFMessageBoxButtons.OK); break;
                    case "MS":
                        WPFMessageBox.Show("Message", "[TEST] Open Media Server test version", WPFMessageBoxButtons.OK);

                        p.StartInfo.FileName = StrRootPath + @"\QRTSPServerProxy.exe";
                        p.StartInfo.Arguments = String.Format(@"");
                        p.Start();

                        break;
                    case "POS": WPFMessageBox.Show("Message", "[TEST] Open Point of Sale page", WPFMessageBoxButtons.OK); break;
                    case "TL":
                        p.StartInfo.FileName = StrRootPath + @"\TimeLapse.exe";
                        p.StartInfo.Arguments = String.Format(@"1 ""For the first time in forever.""");
                        p.Start();
                        break;

                }
            }
            catch (Exception ex)
            {
                WPFMessageBox.Show("Error", ex.Message, WPFMessageBoxButtons.OK, WPFMessageBoxImage.Error);
            }


        }

        /// <summary>
        /// Shows a setup message for the listed codes; any other Tag does nothing.
        /// </summary>
        void btnPluginSetup_Click(object sender, RoutedEventArgs e)
        {
            //test setup file
            String product = (sender as Button).Tag.ToString();

            switch (product)
            {
                case "BA": WPFMessageBox.Show("Message", "[TEST] Open Building Automation setup", WPFMessageBoxButtons.OK); break;
                case "FD": WPFMessageBox.Show("Message", "[TEST] Open Face Detection setup", WPFMessageBoxButtons.OK); break;
                case "FR": WPFMessageBox.Show("Message", "[TEST] Open Face Recognition setup", WPFMessageBoxButtons.OK); break;
                case "M": WPFMessageBox.Show("Message", "[TEST] Open Matrix setup", WPFMessageBoxButtons.OK); break;
                case "OV": WPFMessageBox.Show("Message", "[TEST] Open ObjectVideo® Intelligent Video Software setup page", WPFMessageBoxButtons.OK); break;
                case "VF": WPFMessageBox.Show("Message", "[TEST] Open Virtual Fence setup", WPFMessageBoxButtons.OK); break;
            }
        }

        /// <summary>
        /// Shows a live-view message for OV and VF only.
        /// </summary>
        void btnPluginLive_Click(object sender, RoutedEventArgs e)
        {
            String product = (sender as Button).Tag.ToString();

            switch (product)
            {
                case "OV": WPFMessageBox.Show("Message", "[TEST] Open ObjectVideo® Intelligent Video Software live", WPFMessageBoxButtons.OK); break;
                case "VF": WPFMessageBox.Show("Message", "[TEST] Open Virtual Fence live", WPFMessageBoxButtons.OK); break;
            }
        }

        /// <summary>
        /// Shows a statistics message for OV only.
        /// </summary>
        void btnPluginStat_Click(object sender, RoutedEventArgs e)
        {
            String product = (sender as Button).Tag.ToString();
            String productFullName = product;

            switch (product)
            {
                case "OV": WPFMessageBox.Show("Message", "[TEST] Open ObjectVideo® Intelligent Video Software statistics page", WPFMessageBoxButtons.OK); break;
            }
        }

        /// <summary>
        /// Opens the settings dialog modally. Before that it works out whether the app starts with
        /// Windows, which is true only when a CMS.lnk in the user's Startup folder resolves to a
        /// non-empty target, and whether the current user is a tutor.
        /// </summary>
        void config_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            popupCloseLive.IsOpen = false;

            bool isStartUp = false;
            bool userIsTutor = false;

            //Check StartUp
            var loc = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            var directory = new DirectoryInfo(loc);
            var files = directory.GetFiles("CMS.lnk");
            if (files.Length > 0)
            {
                var targetFile = GetShortcutTargetFile(files[0].FullName);
                if (targetFile != "")
                {
                    isStartUp = true;
                }
            }

            if (Controller.GetTutorStatus(StrCurrentUserId))
            {
                userIsTutor = true;
            }

            // Config receives its eleven localized strings by position, so their order here must
            // match the order Config reads them. The trailing flags are the stored auto-login
            // value, StrIsWindowsAccount equal to "1", IsPlus, and IsPlus combined with not
            // CanRunPlus and IsAct.
            DialogConfig = new Config(Controller, isStartUp, userIsTutor, StrCurrentUserId, new string[] { 
                HtLang["SC:txtBlockExporting"].ToString(),
                HtLang["SC:txtBlockImporting"].ToString(),
                
                HtLang["SC:msgExportComplete"].ToString(),
                HtLang["SC:msgImportComplete"].ToString(),

                HtLang["SC:msgSelectExportDir"].ToString(),
                HtLang["SC:msgSelectImportFile"].ToString(),
                
                HtLang["SC:msgExportFailed"].ToString(),
                HtLang["SC:msgImportFailed"].ToString(),

                HtLang["SC:msgClearLiveForTutor"].ToString(),
                HtLang["SC:msgSelectFolder"].ToString(),
                HtLang["SC:msgZipFiles"].ToString()
            }, HtLang, Controller.GetAutoLogin(StrCurrentUserId), StrIsWindowsAccount == "1", IsPlus, IsPlus && !CanRunPlus && IsAct);

            // Events are wired before ShowDialog, because ShowDialog blocks until the dialog
            // closes. A sound update reloads the event sounds, and a close request closes the main
            // window.
            DialogConfig.btnPlus.Click += BtnPlus_Click;
            DialogConfig.DataContext = this;
            DialogConfig.Owner = this;
            DialogConfig.OnSoundUpdate += DialogConfig_OnSoundUpdate;
            DialogConfig.OnCloseRequest += DialogConfig_OnCloseRequest;

            DialogConfig.ShowDialog();
        }

        private void DialogConfig_OnSoundUpdate(object sender, object data)
        {
            LoadEventSound();
        }

        private void DialogConfig_OnCloseRequest(object sender, object data)
        {
            Close();
        }

        /// <summary>
        /// The three activation entry points differ only in flags: plus uses (false, false),
        /// plus-activate uses (true, true) and full uses the defaults (true, false).
        /// </summary>
        void BtnPlus_Click(object sender, RoutedEventArgs e)
        {
            ShowActivationDialog(false);
        }

        void BtnPlusAct_Click(object sender, RoutedEventArgs e)
        {
            ShowActivationDialog(true, true);
        }

        void BtnFull_Click(object sender, RoutedEventArgs e)
        {
            ShowActivationDialog();
        }

        /// <summary>
        /// Builds a fresh ActivateVMS each call, so the anonymous handlers below never stack up.
        /// The dialog is initialized with the mode flags before its controls are wired.
        /// </summary>
        void ShowActivationDialog(bool isActivate = true, bool isExpired = false)
        {
            // Activation
            DialogActivateVMS = new ActivateVMS
            {
                DataContext = this,
                Owner = this
            };

            InitDialogActivateVMS(isActivate, isExpired);

            DialogActivateVMS.rbManual.Checked += delegate
            {
                ManualActivation();
            };

            DialogActivateVMS.rbInternet.Checked += delegate
            {
                InternetActivation();
            };

            DialogActivateVMS.btnGenerateRequestCode.Click += delegate
            {
                GenerateRequestCode();
            };

            // The full option sends the request code directly. Any other option masks the dialog
            // and runs WorkerLimit in the background.
            DialogActivateVMS.btnActivate.Click += delegate
            {
                if (DialogActivateVMS.rdoFull.IsChecked == true)
                {
                    SendRequestCode();
                }
                else
                {
                    DialogActivateVMS.setMask(true);
                    Taskbar.SetProgressState(TaskbarProgressBarState.Indeterminate);
                    WorkerLimit.RunWorkerAsync();
                }
            };

            try
            {
                // Prefills the customer email from a file named "ea" in the application base
                // directory when it exists. A read failure is only logged, leaving the field as
                // the dialog set it.
                string strPath = AppDomain.CurrentDomain.BaseDirectory + "ea";
                string email = "";
                if (File.Exists(strPath)) email = File.ReadAllText(strPath);
                DialogActivateVMS.txtCustEmail.Text = email;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }


            // The email text is selected and focused so typing replaces it. This happens before
            // ShowDialog, which blocks until the dialog closes.
            DialogActivateVMS.txtCustEmail.SelectAll();
            DialogActivateVMS.txtCustEmail.Focus();
            DialogActivateVMS.ShowDialog();

        }

        void fullscreen_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GoFullScreen();
        }

        void btnExpand_Click(object sender, RoutedEventArgs e)
        {
            // Walks the scanned-device grid's visual tree and opens every group expander. Only
            // expanders that are currently realized are found.
            var expanders = global::VMS.Helpers.VisualTreeHelper.GetVisualChildren<Expander>(dgScannedDevice);
            foreach (var expander in expanders) expander.IsExpanded = true;
        }

        void btnCollapse_Click(object sender, RoutedEventArgs e)
        {
            var expanders = global::VMS.Helpers.VisualTreeHelper.GetVisualChildren<Expander>(dgScannedDevice);
            foreach (var expander in expanders) expander.IsExpanded = false;
        }

        /// <summary>
        /// Creates the Shell.Application COM object by ProgID and calls its NameSpace method by
        /// late binding, returning the shell folder for the given path.
        /// </summary>
        public Shell32.Folder GetShell32NameSpace(object folder)
        {
            Type shellAppType = Type.GetTypeFromProgID("Shell.Application");
            // Declare $shell = New-Object -COM Shell.Application
            object shell = Activator.CreateInstance(shellAppType);
            return (Shell32.Folder)shellAppType.InvokeMember("NameSpace", System.Reflection.BindingFlags.InvokeMethod, null, shell, new object[] { folder });
        }

        /// <summary>
        /// Resolves a .lnk file to its target path through the shell folder of its directory. It
        /// returns an empty string when the file is not found or any step throws, and config_Click
        /// reads that empty string as "not a startup item".
        /// </summary>
        public string GetShortcutTargetFile(string shortcutFilename)
        {
            try
            {
                string pathOnly = System.IO.Path.GetDirectoryName(shortcutFilename);
                string filenameOnly = System.IO.Path.GetFileName(shortcutFilename);

                Shell32.Folder folder = GetShell32NameSpace(pathOnly);
                Shell32.FolderItem folderItem = folder.ParseName(filenameOnly);
                if (folderItem != null)
                {
                    var link = (Shell32.ShellLinkObject)folderItem.GetLink;

                    return link.Path;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                Debug.WriteLine(ex.StackTrace);
                Debug.WriteLine(ex.Source);
            }
            return "";
        }

        void btnHDD_Click(object sender, RoutedEventArgs e)
        {
            popupHDD.IsOpen = true;
        }

        /// <summary>
        /// Enter raises the search button's click and Escape raises the clear button's click, so
        /// the keyboard follows the same path as the mouse.
        /// </summary>
        void OnSearchBoxKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                btnSearchDevice.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                btnClearSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        void btnSearchDevice_Click(object sender, RoutedEventArgs e)
        {
            // An empty keyword is refused with a warning, so the search path never reloads the
            // table with an empty keyword.
            if (txtSearchDevice.Text == "")
            {
                WPFMessageBox.Show("Message", (String)HtLang["MW:msgInsertKey"], WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
                txtSearchDevice.Focus();
                return;
            }

            LoadDeviceTable(txtSearchDevice.Text);

            // Only one of the search and clear buttons is visible at a time; clear restores
            // search.
            btnSearchDevice.Visibility = Visibility.Hidden;
            btnClearSearch.Visibility = Visibility.Visible;
        }

        void btnClearSearch_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the table with an empty keyword and swaps the buttons back.
            LoadDeviceTable("");

            btnClearSearch.Visibility = Visibility.Hidden;
            btnSearchDevice.Visibility = Visibility.Visible;
        }

        void btnRefreshStatus_Click(object sender, RoutedEventArgs e)
        {
            // A BackgroundWorker throws if RunWorkerAsync is called while it is still running, so
            // a second refresh request only gets a wait message.
            if (WorkerRefreshStatus.IsBusy)
            {
                WPFMessageBox.Show("Message", "Status refresh is on progress. Please wait.", WPFMessageBoxButtons.OK);
                return;
            }

            acAdd.IsAdornerVisible = true;

            StrMainMessage = "Refreshing device status...";
            StrSubMessage = "";

            ChangeMainMessageCommand.Execute(null);
            ChangeSubMessageCommand.Execute(null);
            ShowPanelCommand.Execute(null);

            Taskbar.SetProgressState(TaskbarProgressBarState.Indeterminate);
            WorkerRefreshStatus.RunWorkerAsync();
        }

        void dgDeviceTable_Loaded(object sender, RoutedEventArgs e)
        {
            // Styles the grid's select-all corner button once the device table has loaded.
            StyleSelectAllButton(dgDeviceTable, true, true);
        }
    }
}
