/*
 * Handles the main window's language menu, the license activation dialog, paging through the
 * tutorial images, checking for and downloading new versions, and starting companion executables.
 * For activation, InitDialogActivateVMS resets the dialog, and ManualActivation and
 * InternetActivation switch its layout. SendRequestCode checks the input and starts WorkerActivate
 * with a three-string array whose first element picks the "send" or "local" path. The worker
 * stores an integer outcome in the shared field IActivateSuccess, which the completed handler
 * reads on the UI thread to choose a message and possibly close every window. Version checking
 * works the same way: WorkerCheckNewVersion fills checkNewVersionResult, TimerNewVersion_Tick
 * polls it, and DownloadNewestVersion parses it as semicolon-separated fields. Visible text comes
 * from HtLang, with English fallbacks when that table is empty or a key is blank.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Taskbar;
using System.Xml.Serialization;
using System.Xml;
using System.Windows.Interop;
using System.Net;
using System.Xml.Linq;

namespace VMS
{
    public partial class MainWindow : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        #region "Menu"
        /// <summary>
        /// Applies the chosen language to this window, saves it for the current user through
        /// Controller, and copies it into both StrLang fields before SetCultureInfo runs. A null
        /// selection, such as when nothing matches after a language import, changes nothing.
        /// </summary>
        void cbLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            var selectedItem = (string)comboBox.SelectedItem;
            if (selectedItem != null)
            {
                SetLanguage(selectedItem);                 // Apply selected language
                Controller.SetLanguage(selectedItem, this.StrCurrentUserId);
                this.StrLang = selectedItem;
                Controller.StrLang = selectedItem;
                SetCultureInfo();
            }
        }

        /// <summary>
        /// Imports a language CSV picked by the user. The file is copied beside the entry assembly
        /// as Language_&lt;name&gt;.csv and registered with Controller.SaveLanguage. It is added to
        /// vmsLang only when that save returns true, and it is then selected in the combo box
        /// either way.
        /// </summary>
        void btnAddLanguage_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Filter = "CSV files (*.csv) | *.csv";
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    string filePath = ofd.FileName;
                    string fileName = ofd.SafeFileName;

                    // Check if file name meets " Language_X.csv" format
                    if (fileName.Split('.')[0].StartsWith("Language_") && fileName.Split('.')[0].Split('_').Length == 2 && fileName.Split('.')[0].Split('_')[1] != "")
                    {
                        string newLanguage = fileName.Split('.')[0].Split('_')[1];
                        // The target folder is the entry assembly's folder, so the copy lands next
                        // to the executable wherever the source file came from.
                        string rootPath = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                        string outputFilePath = string.Format("{0}\\Language_{1}.csv", rootPath, newLanguage);
                        //Copy to csv ouput
                        File.WriteAllBytes(outputFilePath, File.ReadAllBytes(filePath));
                        // When SaveLanguage returns false, the language list is left as it is, but
                        // the selection step below still runs.
                        bool saveLanguage = Controller.SaveLanguage(newLanguage);
                        if (saveLanguage)
                        {
                            Controller.vmsLang.ItemToAdd = newLanguage;
                            Controller.vmsLang.AddItem();
                        }
                        // FirstOrDefault yields null when the new name is not among the combo
                        // items, which leaves nothing selected; cbLanguage_SelectionChanged
                        // ignores a null item.
                        cbLanguage.SelectedItem = cbLanguage.Items.OfType<string>().FirstOrDefault(item => item == newLanguage);
                    }
                    else
                    {
                        // The English text is used when the localized entry is missing or empty.
                        if (HtLang["MW:msgInvalidFileName"] == null || HtLang["MW:msgInvalidFileName"].ToString() == "")
                        {
                            MessageBox.Show("The language file name must follow this format: 'Language_X.csv', where 'X' is the language name (e.g. 'Language_Français.csv')", "Message", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            MessageBox.Show(HtLang["MW:msgInvalidFileName"].ToString(), "Message", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception from reading the source, writing the copy or saving the
                    // language ends up here. It is reported as a file-in-use warning whatever its
                    // real cause.
                    if (HtLang["MW:msgFileInUse"] == null || HtLang["MW:msgFileInUse"].ToString() == "")
                    {
                        global::VMS.CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", "The file is in use. Please close the file and try again", CustomMessageBox.WPFControls.WPFMessageBoxButtons.OK, CustomMessageBox.WPFControls.WPFMessageBoxImage.Warning);
                    }
                    else
                    {
                        global::VMS.CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", HtLang["MW:msgFileInUse"].ToString(), CustomMessageBox.WPFControls.WPFMessageBoxButtons.OK, CustomMessageBox.WPFControls.WPFMessageBoxImage.Warning);
                    }
                }
            }
        }
        #endregion

        #region "Activate VMS"
        // Initiate Activate VMS dialog
        void InitDialogActivateVMS(bool isActivate, bool isExpired = false)
        {
            // isActivate picks activation wording over upgrade wording, and isExpired decides
            // whether panelPlus is shown. With translations loaded, every label is read from
            // HtLang. Without them, only the title and the activate button get English text, and
            // only in activation mode; every other label keeps whatever content it already had.
            if (HtLang.Count > 0)
            {
                if (isActivate)
                    DialogActivateVMS.lblTitle.Content = HtLang["AV:title"].ToString();
                else
                    DialogActivateVMS.lblTitle.Content = HtLang["SC:ttUpgradePlus"].ToString();

                DialogActivateVMS.lblCustEmail.Content = HtLang["AV:email"].ToString() + ":";
                DialogActivateVMS.rbManual.Content = HtLang["AV:manual"].ToString();
                DialogActivateVMS.rbInternet.Content = HtLang["AV:internet"].ToString();
                DialogActivateVMS.lblCustRequestCode.Content = HtLang["AV:request"].ToString() + ":";
                DialogActivateVMS.btnGenerateRequestCode.Content = HtLang["AV:generate"].ToString();
                DialogActivateVMS.lblLicenseCode.Content = HtLang["AV:license"].ToString() + ":";
                if (isActivate)
                    DialogActivateVMS.btnActivate.Content = HtLang["AV:activate"].ToString();
                else
                    DialogActivateVMS.btnActivate.Content = HtLang["AV:uiUpgrade"].ToString();

                DialogActivateVMS.btnCancelActivate.Content = HtLang["MW:btnCancelSelectGroup"].ToString();
                DialogActivateVMS.tbActivating.Text = HtLang["AV:activating"].ToString() + "...";
            }
            else
            {
                if (isActivate)
                    DialogActivateVMS.lblTitle.Content = "CMS Activation";
                if (isActivate)
                    DialogActivateVMS.btnActivate.Content = "Activate";
            }
            // Each call returns the dialog to manual mode. It clears the email and request code,
            // checks rbManual, and applies the same 400 height and 45:5 row split that
            // ManualActivation uses.
            DialogActivateVMS.txtCustEmail.Text = "";
            DialogActivateVMS.txtCustRequestCode.Text = "";
            DialogActivateVMS.rbInternet.IsChecked = false;
            DialogActivateVMS.rbManual.IsChecked = true;
            DialogActivateVMS.Height = 400;
            DialogActivateVMS.grManualActivation.Visibility = System.Windows.Visibility.Visible;
            DialogActivateVMS.ManualActivationRow.Height = new GridLength(45, GridUnitType.Star);
            DialogActivateVMS.BlankSpaceRow.Height = new GridLength(5, GridUnitType.Star);
            DialogActivateVMS.rdoFull.IsChecked = true;
            DialogActivateVMS.rdoLive.IsChecked = false;
            DialogActivateVMS.SetupElement(true);
            // Hidden keeps panelPlus's layout space reserved, so the dialog does not reflow when
            // the panel toggles.
            DialogActivateVMS.panelPlus.Visibility = isExpired ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Shows the manual-entry grid and gives its row 45 star units against 5 for the blank row,
        /// so it takes 90% of the star-sized space in a 400-high dialog.
        /// </summary>
        void ManualActivation()
        {
            DialogActivateVMS.Height = 400;
            DialogActivateVMS.grManualActivation.Visibility = System.Windows.Visibility.Visible;

            DialogActivateVMS.ManualActivationRow.Height = new GridLength(45, GridUnitType.Star);
            DialogActivateVMS.BlankSpaceRow.Height = new GridLength(5, GridUnitType.Star);
        }

        /// <summary>
        /// Collapses the manual row to 0 stars so the blank row takes all the star space, and
        /// shrinks the dialog to 225. Hiding the grid as well keeps its controls from showing in
        /// the empty row.
        /// </summary>
        void InternetActivation()
        {
            DialogActivateVMS.Height = 225;
            DialogActivateVMS.grManualActivation.Visibility = System.Windows.Visibility.Hidden;

            DialogActivateVMS.ManualActivationRow.Height = new GridLength(0, GridUnitType.Star);
            DialogActivateVMS.BlankSpaceRow.Height = new GridLength(5, GridUnitType.Star);
        }

        /// <summary>
        /// Returns an empty string after a warning and refocusing the email box when the email has
        /// no '@'. Otherwise it returns the code Controller builds from the lowercased email. In
        /// manual mode the code is also shown, selected and copied to the clipboard so the user can
        /// paste it elsewhere; in internet mode it is only returned, for SendRequestCode to send.
        /// </summary>
        string GenerateRequestCode()
        {
            string strRequestCode = "";
            if (!DialogActivateVMS.txtCustEmail.Text.Contains('@') || DialogActivateVMS.txtCustEmail.Text == "")
            {
                if (HtLang.Count > 0)
                {
                    global::VMS.CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", HtLang["MW:msgInvalidEmail"].ToString(), CustomMessageBox.WPFControls.WPFMessageBoxButtons.OK, CustomMessageBox.WPFControls.WPFMessageBoxImage.Warning);
                }
                else
                {
                    global::VMS.CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", "Please enter a valid email.", CustomMessageBox.WPFControls.WPFMessageBoxButtons.OK, CustomMessageBox.WPFControls.WPFMessageBoxImage.Warning);
                }
                DialogActivateVMS.txtCustEmail.Focus();
                return strRequestCode;
            }
            else
            {
                strRequestCode = Controller.GenerateRequestCode(DialogActivateVMS.txtCustEmail.Text.ToLower());
                if (DialogActivateVMS.rbManual.IsChecked == true)
                {
                    DialogActivateVMS.txtCustRequestCode.Text = strRequestCode;
                    DialogActivateVMS.txtCustRequestCode.SelectAll();
                    DialogActivateVMS.txtCustRequestCode.Focus();
                    Clipboard.SetText(strRequestCode);
                }
                return strRequestCode;
            }
        }

        /// <summary>
        /// Validates the email with Controller.IsValidEmail, then starts WorkerActivate for
        /// whichever radio button is checked; if neither is checked, nothing happens. Both paths
        /// raise the dialog mask and set the taskbar to indeterminate before starting.
        /// WorkerActivate_RunWorkerCompleted later clears the mask and resets the taskbar.
        /// </summary>
        void SendRequestCode()
        {
            if (!Controller.IsValidEmail(DialogActivateVMS.txtCustEmail.Text))
            {
                if (HtLang.Count > 0)
                {
                    global::VMS.CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", HtLang["MW:msgInvalidEmail"].ToString(), CustomMessageBox.WPFControls.WPFMessageBoxButtons.OK, CustomMessageBox.WPFControls.WPFMessageBoxImage.Warning);
                }
                else
                {
                    global::VMS.CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", "Please enter a valid email.", CustomMessageBox.WPFControls.WPFMessageBoxButtons.OK, CustomMessageBox.WPFControls.WPFMessageBoxImage.Warning);
                }
                DialogActivateVMS.txtCustEmail.Focus();
                return;
            }
            else
            {
                if (DialogActivateVMS.rbInternet.IsChecked == true)
                {
                    DialogActivateVMS.setMask(true);
                    // The internet path builds the array {"send", request code, email as typed}.
                    // Here the email is not lowercased, unlike the manual path below.
                    string reqCode = GenerateRequestCode();
                    string[] argument = new string[3] { "send", reqCode, DialogActivateVMS.txtCustEmail.Text };
                    Taskbar.SetProgressState(TaskbarProgressBarState.Indeterminate);
                    // BackgroundWorker.RunWorkerAsync throws if the worker is still busy, so a new
                    // start must wait until the completed handler has run.
                    WorkerActivate.RunWorkerAsync(argument);
                }
                else if (DialogActivateVMS.rbManual.IsChecked == true)
                {
                    // Only an empty license box is rejected here; whitespace-only text still
                    // reaches the worker.
                    if (DialogActivateVMS.txtLicenseCode.Text == "")
                    {
                        if (HtLang.Count > 0)
                        {
                            global::VMS.CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", HtLang["MW:msgNoLicenseCode"].ToString(), CustomMessageBox.WPFControls.WPFMessageBoxButtons.OK, CustomMessageBox.WPFControls.WPFMessageBoxImage.Warning);
                        }
                        else
                        {
                            global::VMS.CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", "Please enter a valid license code.", CustomMessageBox.WPFControls.WPFMessageBoxButtons.OK, CustomMessageBox.WPFControls.WPFMessageBoxImage.Warning);
                        }
                        DialogActivateVMS.txtLicenseCode.Focus();
                    }
                    else
                    {
                        DialogActivateVMS.setMask(true);
                        // The manual path builds the array {"local", license code, lowercased
                        // email}, matching the lowercasing GenerateRequestCode uses.
                        string[] argument = new string[3] { "local", DialogActivateVMS.txtLicenseCode.Text, DialogActivateVMS.txtCustEmail.Text.ToLower() };
                        Taskbar.SetProgressState(TaskbarProgressBarState.Indeterminate);
                        WorkerActivate.RunWorkerAsync(argument);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the last validation date from Controller is at most 30 whole days
        /// ago and the reported offline day count is at most 30. For example, a validation 31 days
        /// ago gives Days = 31 and fails, while one 30 days and 23 hours ago gives Days = 30 and
        /// passes. The initial 31 is always overwritten by the out argument.
        /// </summary>
        bool CheckValidateTime()
        {
            bool isValid = false;
            int offlineDate = 31;
            DateTime validDateTime = Controller.GetValidateDateTime(out offlineDate);

            if ((DateTime.Now.Subtract(validDateTime).Days > 30) || (offlineDate > 30))
            {
                isValid = false;
            }
            else
            {
                isValid = true;
            }
            return isValid;
        }

        /// <summary>
        /// Runs SendOnlineStatus off the UI thread and passes its bool result through e.Result to
        /// the completed handler.
        /// </summary>
        void WorkerOnline_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = Controller.SendOnlineStatus(IsPlus);
        }

        /// <summary>
        /// On success, it overwrites the file "act" in the base directory with the current local
        /// time as yyyy-MM-dd HH:mm:ss, then shows the activated text and disables the activate
        /// button. On failure, it shows a warning and the not-activated text.
        /// </summary>
        void WorkerOnline_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if ((bool)e.Result)
            {
                System.IO.File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "act", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                ContentBtnActivate = HtLang.Count > 0 ? HtLang["MW:activated"].ToString() : "Activated";
                btnActivateVMS.FontSize = 12;
                btnActivateVMS.IsEnabled = false;
            }
            else
            {
                global::VMS.CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", HtLang.Count > 0 ? HtLang["MW:msgFailToActivate"].ToString() : "Failed to activate CMS. Please check your internet connection.", CustomMessageBox.WPFControls.WPFMessageBoxButtons.OK, CustomMessageBox.WPFControls.WPFMessageBoxImage.Warning);
                ContentBtnActivate = HtLang.Count > 0 ? HtLang["MW:notActivated"].ToString() : "Not activated";
            }
        }

        /// <summary>
        /// Makes the same SendOnlineStatus call as WorkerOnline_DoWork; only the completed handlers
        /// differ.
        /// </summary>
        void WorkerLimit_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = Controller.SendOnlineStatus(IsPlus);
        }

        /// <summary>
        /// Clears the taskbar progress and dialog mask first for both outcomes. On success, it
        /// records the "act" timestamp, asks for a restart, and after OK closes the activation
        /// dialog, the config dialog if present, and this window. The failure text here is always
        /// English.
        /// </summary>
        void WorkerLimit_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Taskbar.SetProgressState(TaskbarProgressBarState.Normal);
            DialogActivateVMS.setMask(false);
            if ((bool)e.Result)
            {
                System.IO.File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "act", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                VMS.CustomMessageBox.WPFControls.WPFMessageBoxResult messageBoxResult;
                messageBoxResult = global::VMS.CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", " Please restart CMS.", CustomMessageBox.WPFControls.WPFMessageBoxButtons.OK, CustomMessageBox.WPFControls.WPFMessageBoxImage.Information);
                if (messageBoxResult == CustomMessageBox.WPFControls.WPFMessageBoxResult.OK)
                {
                    DialogActivateVMS.Close();
                    if (DialogConfig != null)
                        DialogConfig.Close();
                    this.Close();
                }
            }
            else
            {
                global::VMS.CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", "Failed to activate CMS. Please check your internet connection.", CustomMessageBox.WPFControls.WPFMessageBoxButtons.OK, CustomMessageBox.WPFControls.WPFMessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Element 0 chooses the Controller call: "send" goes to SendRequestCode and any other
        /// value to CheckLicenseCode. Elements 1 and 2 are passed in that order, so for "send" they
        /// are the request code and email, and for "local" the license code and lowercased email.
        /// The outcome goes to IActivateSuccess instead of e.Result.
        /// </summary>
        void WorkerActivate_DoWork(object sender, DoWorkEventArgs e)
        {
            string[] arr = (string[])e.Argument;
            string email = arr[1];
            string licenseOrRequest = arr[2];
            if (arr[0] == "send")
            {
                IActivateSuccess = Controller.SendRequestCode(email, licenseOrRequest);
            }
            else
            {
                IActivateSuccess = Controller.CheckLicenseCode(email, licenseOrRequest);
            }
        }

        /// <summary>
        /// Maps IActivateSuccess to what the user sees. 1 means success and leads to a restart by
        /// closing windows; -1 means a license/machine/email mismatch; -2 means an unregistered
        /// email and offers the website; any other value gets a generic failure.
        /// </summary>
        void WorkerActivate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            DialogActivateVMS.setMask(false);
            if (IActivateSuccess == 1)
            {
                if (HtLang.Count > 0)
                {
                    // The upgrade message is the default, and IsPlus switches it to the activation
                    // message. Either one is followed by the restart note.
                    string msg = HtLang["MW:msgUpgrade"].ToString();
                    if (IsPlus) msg = HtLang["MW:msgSuccessActivate"].ToString();
                    VMS.CustomMessageBox.WPFControls.WPFMessageBoxResult messageBoxResult;
                    messageBoxResult = global::VMS.CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", msg + " " + HtLang["MW:msgRestart"].ToString(), CustomMessageBox.WPFControls.WPFMessageBoxButtons.OK, CustomMessageBox.WPFControls.WPFMessageBoxImage.Information);
                    // Windows are closed only when the box returns OK.
                    if (messageBoxResult == CustomMessageBox.WPFControls.WPFMessageBoxResult.OK)
                    {
                        DialogActivateVMS.Close();
                        if (DialogConfig != null)
                            DialogConfig.Close();
                        this.Close();
                    }
                }
                else
                {
                    string msg = "Upgrade successful.";
                    if (IsPlus) msg = "CMS has been activated";
                    VMS.CustomMessageBox.WPFControls.WPFMessageBoxResult messageBoxResult;
                    messageBoxResult = global::VMS.CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", msg + " Please restart CMS.", CustomMessageBox.WPFControls.WPFMessageBoxButtons.OK, CustomMessageBox.WPFControls.WPFMessageBoxImage.Information);
                    if (messageBoxResult == CustomMessageBox.WPFControls.WPFMessageBoxResult.OK)
                    {
                        DialogActivateVMS.Close();
                        if (DialogConfig != null)
                            DialogConfig.Close();
                        this.Close();
                    }
                }
            }
            else if (IActivateSuccess == -1)
            {
                if (HtLang.Count > 0)
                {
                    global::VMS.CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", HtLang["MW:msgInvalidActivation"].ToString(), CustomMessageBox.WPFControls.WPFMessageBoxButtons.OK, CustomMessageBox.WPFControls.WPFMessageBoxImage.Warning);
                }
                else
                {
                    global::VMS.CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", "This license do not match with your current machine and/or email address.", CustomMessageBox.WPFControls.WPFMessageBoxButtons.OK, CustomMessageBox.WPFControls.WPFMessageBoxImage.Warning);
                }
            }
            else if (IActivateSuccess == -2)
            {
                if (HtLang.Count > 0)
                {
                    VMS.CustomMessageBox.WPFControls.WPFMessageBoxResult messageBoxResult;
                    messageBoxResult = global::VMS.CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", HtLang["MW:msgEmailNotFound"].ToString(), CustomMessageBox.WPFControls.WPFMessageBoxButtons.YesNo, CustomMessageBox.WPFControls.WPFMessageBoxImage.Warning);
                    if (messageBoxResult == CustomMessageBox.WPFControls.WPFMessageBoxResult.Yes)
                    {
                        // Any error from opening the link is discarded, so the warning flow still
                        // finishes when no browser can be started.
                        try
                        {
                            System.Diagnostics.Process.Start("http://www.vendor.example");
                        }
                        catch { }
                    }
                }
                else
                {
                    VMS.CustomMessageBox.WPFControls.WPFMessageBoxResult messageBoxResult;
                    messageBoxResult = global::VMS.CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", "Please register your email address on our website.", CustomMessageBox.WPFControls.WPFMessageBoxButtons.YesNo, CustomMessageBox.WPFControls.WPFMessageBoxImage.Warning);
                    if (messageBoxResult == CustomMessageBox.WPFControls.WPFMessageBoxResult.Yes)
                    {
                        try
                        {
                            System.Diagnostics.Process.Start("http://www.vendor.example");
                        }
                        catch { }
                    }
                }
            }
            else
            {
                if (HtLang.Count > 0)
                {
                    global::VMS.CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", HtLang["MW:msgUpgradeFail"].ToString(), CustomMessageBox.WPFControls.WPFMessageBoxButtons.OK, CustomMessageBox.WPFControls.WPFMessageBoxImage.Warning);
                }
                else
                {
                    global::VMS.CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", "Failed to upgrade CMS. License may be invalid.", CustomMessageBox.WPFControls.WPFMessageBoxButtons.OK, CustomMessageBox.WPFControls.WPFMessageBoxImage.Warning);
                }
            }
            // The taskbar goes back to NoProgress for every outcome, while
            // WorkerLimit_RunWorkerCompleted sets Normal instead.
            Taskbar.SetProgressState(TaskbarProgressBarState.NoProgress);
        }
        #endregion

        /// <summary>
        /// Each click moves the tutorial one image forward. The index is incremented before use,
        /// and Plus uses 16 as the count with tutorial_plus\N.jpg while other builds use 17 with
        /// tutorial\tutorN.jpg. For example, in Plus, going from 14 to 15 loads 15.jpg and hides
        /// the skip button, and the next click (16) hides the overlay and stores tutor status 0 for
        /// the user. IndexTutorImage is never reset here.
        /// </summary>
        void ChangeTutorImage(object sender, MouseButtonEventArgs e)
        {
            IndexTutorImage++;
            int tutorImageCount;
            string strPath;
            if (IsPlus)
            {
                tutorImageCount = 16;
                strPath = string.Format("{0}\\tutorial_plus\\{1}.jpg", StrRootPath, IndexTutorImage);
            }
            else
            {
                tutorImageCount = 17;
                strPath = string.Format("{0}\\tutorial\\tutor{1}.jpg", StrRootPath, IndexTutorImage);
            }
            if (IndexTutorImage < tutorImageCount)
            {
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                // With OnLoad, the file is read fully at EndInit and not held open.
                // IgnoreImageCache makes WPF read from disk rather than from its cache, so a
                // replaced image file is shown as it now is.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bmp.UriSource = new Uri(strPath);
                bmp.EndInit();
                tutorImage.Source = bmp;
                if (IndexTutorImage == tutorImageCount-1)
                {
                    btnSkipTutor.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            else
            {
                panelTutorMask.Visibility = System.Windows.Visibility.Hidden;
                Controller.UpdateTutorStatus(0, StrCurrentUserId);
            }
        }

        #region "CheckVersion"
        void ReadFTPSyncConfig()
        {
            System.IO.DirectoryInfo parentDir = new System.IO.DirectoryInfo(StrRootPath);
            string ftpConfigPath = parentDir + @"\ftpconfig.xml";
            XmlDocument XDoc = new XmlDocument();
            XDoc.XmlResolver = null;
            XDoc.Load(ftpConfigPath);
            XmlNodeList FTPAccounts = XDoc.GetElementsByTagName("FTPAccount");
            foreach (XmlNode node in FTPAccounts)
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (child.Name == "UpdateMode")
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Stores the comparison result in the shared field checkNewVersionResult instead of
        /// e.Result. TimerNewVersion_Tick and DownloadNewestVersion read that field on the UI
        /// thread.
        /// </summary>
        void WorkerCheckNewVersion_DoWork(object sender, DoWorkEventArgs e)
        {
            checkNewVersionResult = Controller.CompareCMSVersion();
        }

        /// <summary>
        /// The result is only written to the debug output; the timer acts on it.
        /// </summary>
        void WorkerCheckNewVersion_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("check new version result: " + checkNewVersionResult);
        }

        void txtBlockNewVersion_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DownloadNewestVersion();
        }

        /// <summary>
        /// Any result other than "updated", "cannot connect" or an empty string counts as a version
        /// description. The notice is then shown, and hasPopup limits the download prompt to once
        /// per cycle. After 2880 ticks, the counter and hasPopup reset and a new check starts, so
        /// the prompt can appear again if a newer version is still reported.
        /// </summary>
        void TimerNewVersion_Tick(object sender, EventArgs e)
        {
            NVTimerCount++;
            if (checkNewVersionResult != "updated" && checkNewVersionResult != "cannot connect" && checkNewVersionResult != "")
            {
                txtBlockNewVersion.Text = HtLang["MW:newVer"] != null ? HtLang["MW:newVer"].ToString() : "New Version Available";
                if (!hasPopup)
                {
                    hasPopup = true;
                    DownloadNewestVersion();
                }
            }
            else
            {
                txtBlockNewVersion.Text = "";
            }

            if (NVTimerCount >= 2880)
            {
                hasPopup = false;
                NVTimerCount = 0;
                // RunWorkerAsync throws if the previous check is still running when the count is
                // reached.
                WorkerCheckNewVersion.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Reads checkNewVersionResult as edition;version;platform. For example,
        /// "Lite;2.0.1;Windows10" gives edition Lite, version 2.0.1 and a non-Windows7 platform,
        /// which selects the DirectX installer name. After OK and a folder choice, the chosen URL
        /// and target file go to a non-modal CMSLiteDownloader window.
        /// </summary>
        public void DownloadNewestVersion()
        {
            string[] parseVersion = checkNewVersionResult.Split(';');
            var msgTitle = "New Version Available";
            var msgMsg = string.Format("MELBETRA Trident CMS {0} {1} is available. Do you wish to download?", parseVersion[0], parseVersion[1]);
            
            // When translations are loaded, the title and the message tail come from HtLang, while
            // the edition and version are still filled in from the parsed fields.
            if (this.HtLang.Count > 0)
            {
                msgTitle = this.HtLang["MW:newVer"].ToString();
                msgMsg = string.Format("MELBETRA Trident CMS {0} {1} " + this.HtLang["MW:msgNewVerAvailable"].ToString(), parseVersion[0], parseVersion[1]);
            }
            
            MessageBoxResult result = MessageBox.Show(msgMsg, msgTitle, MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
            {
                string downloadPath = "";
                var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                var dialogResult = folderBrowserDialog.ShowDialog();

                // Cancelling the folder dialog ends the method with nothing downloaded.
                if (dialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    downloadPath = folderBrowserDialog.SelectedPath;
                    string downloadUrl = "";
                    string fileName = "";

                    // The URL and file name are chosen from the edition and from whether the
                    // platform is exactly "Windows7". An edition not listed leaves both as empty
                    // strings, which are still passed to the downloader.
                    switch (parseVersion[0])
                    {
                        case "Professional":
                            if (parseVersion[2] == "Windows7")
                            {
                                downloadUrl = "https://www.vendor.example/DLCMSPRO.aspx";
                                fileName = string.Format("{0}\\MELBETRA Trident CMS {1} {2} Installer.exe", downloadPath, parseVersion[0], parseVersion[1]);
                            }
                            else
                            {
                                downloadUrl = "https://www.vendor.example/DLCMSPRO8.aspx";
                                fileName = string.Format("{0}\\MELBETRA Trident CMS {1} {2} for Windows 8 and above Installer.exe", downloadPath, parseVersion[0], parseVersion[1]);
                            }
                            break;
                        case "Standard":
                            if (parseVersion[2] == "Windows7")
                            {
                                // For Standard, the third dot-separated part of the version picks
                                // the page. For example, "1.4.3" gives 3 and the first URL, while
                                // "1.4.2" gives the second. Convert.ToInt32 throws on a
                                // non-numeric part, and indexing fails when there are fewer than
                                // three parts.
                                if (Convert.ToInt32(parseVersion[1].Split('.')[2]) == 3)
                                {
                                    downloadUrl = "https://www.vendor.example/DLCMSTRIAL.aspx";
                                }
                                else
                                {
                                    downloadUrl = "https://www.vendor.example/DLCMSSTAND.aspx";
                                }
                                fileName = string.Format("{0}\\MELBETRA Trident CMS {1} {2} Installer.exe", downloadPath, parseVersion[0], parseVersion[1]);
                            }
                            else
                            {
                                if (Convert.ToInt32(parseVersion[1].Split('.')[2]) == 3)
                                {
                                    downloadUrl = "https://www.vendor.example/DLCMSTRIAL8.aspx";
                                }
                                else
                                {
                                    downloadUrl = "https://www.vendor.example/DLCMSSTAND8.aspx";
                                }
                                fileName = string.Format("{0}\\MELBETRA Trident CMS {1} {2} for Windows 8 and above Installer.exe", downloadPath, parseVersion[0], parseVersion[1]);
                            }
                            break;
                        case "Lite":
                            if (parseVersion[2] == "Windows7")
                            {
                                downloadUrl = "https://www.vendor.example/DLCMSLITE.aspx";
                                fileName = string.Format("{0}\\MELBETRA Trident CMS {1} {2} Installer.exe", downloadPath, parseVersion[0], parseVersion[1]);
                            }
                            else
                            {
                                downloadUrl = "https://www.vendor.example/DLCMSLITEXP.aspx";
                                fileName = string.Format("{0}\\MELBETRA Trident CMS {1} {2} with DirectX Installer.exe", downloadPath, parseVersion[0], parseVersion[1]);
                            }
                            break;
                        default:
                            break;
                    }
                    // The downloader gets this window as owner and data context, and Show returns
                    // at once without blocking.
                    var cmsLiteDownloader = new CMSLiteDownloader(downloadUrl, fileName, parseVersion[0], parseVersion[1])
                    {
                        DataContext = this,
                        Owner = this
                    };
                    cmsLiteDownloader.Show();
                }
                
            }
        }

        /// <summary>
        /// Encodes with ASCII, so characters outside 7-bit become '?' before Base64. For example,
        /// "abc" becomes bytes 97, 98, 99 and then "YWJj".
        /// </summary>
        private static string EncodeTo64(string toEncode)
        {
            byte[] toEncodeAsBytes = System.Text.ASCIIEncoding.ASCII.GetBytes(toEncode);
            return System.Convert.ToBase64String(toEncodeAsBytes);
        }

        /// <summary>
        /// Reverses EncodeTo64. Convert.FromBase64String throws FormatException on malformed input,
        /// and bytes above 127 decode to '?'.
        /// </summary>
        private static string DecodeFrom64(string encodedData)
        {
            byte[] encodedDataAsBytes = System.Convert.FromBase64String(encodedData);
            return System.Text.ASCIIEncoding.ASCII.GetString(encodedDataAsBytes);
        }

        /// <summary>
        /// Returns true when the request made through MyClient with HeadOnly set finishes without
        /// throwing, and false on any exception. The empty WebProxy has no address, so the request
        /// goes out directly rather than through the system proxy.
        /// </summary>
        bool IsUrlExist(string url)
        {
            using (var webClient = new MyClient())
            {
                webClient.Proxy = new WebProxy();
                webClient.HeadOnly = true;
                // Ignore errors
                try
                {
                    string data = webClient.DownloadString(url);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }
        #endregion

        #region "CheckElementIsOnScreen"
        /// <summary>
        /// Takes the element's top-left in screen coordinates with its actual size, and returns
        /// true only if a single screen's working area (which leaves out the taskbar) holds the
        /// whole rectangle. An element spanning two monitors therefore returns false.
        /// </summary>
        private bool IsElementFullyOnScreen(FrameworkElement element)
        {
            System.Windows.Point RelativeLocation = element.PointToScreen(new System.Windows.Point(0, 0));
            var screens = System.Windows.Forms.Screen.AllScreens;
            foreach(System.Windows.Forms.Screen screen in screens)
            {
                System.Drawing.Rectangle elementBounds = new System.Drawing.Rectangle((int)Math.Round(RelativeLocation.X), (int)Math.Round(RelativeLocation.Y), (int)Math.Round(element.ActualWidth), (int)Math.Round(element.ActualHeight));
                if (screen.WorkingArea.Contains(elementBounds))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// A double-click opens the website only when Controller.StrCompany, compared in lowercase,
        /// contains the brand name. Any exception, including one from a null StrCompany, is
        /// swallowed.
        /// </summary>
        private void imgMELBETRALogo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount > 1 && Controller.StrCompany.ToLower().Contains("melbetra"))
                {
                    System.Diagnostics.Process.Start("http://www.vendor.example");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// A double-click on the clock opens an online calendar in the default browser; failures to
        /// start it are ignored.
        /// </summary>
        private void txtBlockTimeDate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount > 1)
                {
                    System.Diagnostics.Process.Start("http://www.timeanddate.com/calendar/");
                }
            }
            catch
            {
            }
        }

        #region "HMITab"
        private void popup_Opened(object sender, EventArgs e)
        {
            
        }

        private void popup_Closed(object sender, EventArgs e)
        {
            
        }

        private void btn_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        private void btn_MouseLeave(object sender, MouseEventArgs e)
        {

        }
        #endregion

        #region --- Process Corner Buttons ---
        private void btnEventMonitor_Click(object sender, RoutedEventArgs e)
        {
            StartEventMonitor();
        }
        #endregion

        #region --- Start Event Monitor ---
        /// <summary>
        /// Starts AdvEventMonitor.exe from the application base directory. The display id stays 0
        /// unless this is a Plus build with an "Event Monitor" entry in DictMultiDisplay. The
        /// arguments are joined with one space and no quotes; for example, display 2 with
        /// StrDBClass "X" gives "2 X".
        /// </summary>
        private void StartEventMonitor()
        {
            int displayId = 0;
            if (IsPlus && DictMultiDisplay.ContainsKey("Event Monitor"))
                displayId = DictMultiDisplay["Event Monitor"];
            string filePath = AppDomain.CurrentDomain.BaseDirectory + @"AdvEventMonitor.exe";
            var startInfo = new System.Diagnostics.ProcessStartInfo()
            {
                FileName = System.IO.Path.GetFileName(filePath), 
                WorkingDirectory = System.IO.Path.GetDirectoryName(filePath),
                Arguments = displayId + " " + StrDBClass
            };
            System.Diagnostics.Process.Start(startInfo);
        }
        #endregion

        private void btnHealthCheck_Click(object sender, RoutedEventArgs e)
        {
            StartHealthCheck();
        }
        #region --- Start Health Check ---
        /// <summary>
        /// Same launch pattern as StartEventMonitor, using the "Health Check" display mapping. It
        /// passes three space-separated arguments: the display id, the current user id and the
        /// current language.
        /// </summary>
        private void StartHealthCheck()
        {
            int displayId = 0;
            if (IsPlus && DictMultiDisplay.ContainsKey("Health Check"))
                displayId = DictMultiDisplay["Health Check"];
            string filePath = AppDomain.CurrentDomain.BaseDirectory + @"HealthCheck.exe";
            var startInfo = new System.Diagnostics.ProcessStartInfo()
            {
                FileName = System.IO.Path.GetFileName(filePath), 
                WorkingDirectory = System.IO.Path.GetDirectoryName(filePath),
                Arguments = string.Format("{0} {1} {2}", displayId, StrCurrentUserId, StrLang)
            };
            System.Diagnostics.Process.Start(startInfo);
        }
        #endregion

        /// <summary>
        /// TriggerRules.exe receives only the language as its argument and uses no display mapping,
        /// unlike the event monitor and health check.
        /// </summary>
        private void btnTriggerRules_Click(object sender, RoutedEventArgs e)
        {
            string filePath = AppDomain.CurrentDomain.BaseDirectory + @"TriggerRules.exe";
            var startInfo = new System.Diagnostics.ProcessStartInfo()
            {
                FileName = System.IO.Path.GetFileName(filePath),
                WorkingDirectory = System.IO.Path.GetDirectoryName(filePath),
                Arguments = StrLang
            };
            System.Diagnostics.Process.Start(startInfo);
        }

        /// <summary>
        /// The layout tool is started through StartCustomLayoutSetup, whereas the trigger-rules
        /// button builds its process inline.
        /// </summary>
        private void btnLayoutSetup_Click(object sender, RoutedEventArgs e)
        {
            StartCustomLayoutSetup();
        }
    }
}
