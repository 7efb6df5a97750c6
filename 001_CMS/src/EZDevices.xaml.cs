using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using VMS.CustomMessageBox.WPFControls;

namespace VMS
{
    /// <summary>
    /// The cloud (EZ) devices dialog: logs in to an EZ account and lists its devices (EZConnect); the MainWindow keeps the
    /// account (OnEZLoggedIn, OnEZLoggedOut) and adds the selected device (btnEZAdd). It hides instead of closing.
    /// </summary>
    public partial class EZDevices : Window
    {
        public delegate void EZEventHandler();
        public event EZEventHandler OnEZLoggedIn;
        public event EZEventHandler OnEZLoggedOut;

        public Hashtable HtLanguage { get; set; }
        public string StrEZUsername { get; private set; }
        public string StrEZPassword { get; private set; }

        // Listing the devices or adding one
        public bool IsBusy
        {
            // True from a scan click until the worker completes, because only those two steps show
            // or hide the mask.
            get { return panelLoadingMask.Visibility == Visibility.Visible; }
        }

        private BackgroundWorker WorkerEZ;

        public EZDevices()
        {
            InitializeComponent();
            DwmDropShadow.DropShadowToWindow(this);
            HtLanguage = new Hashtable();
            WorkerEZ = new BackgroundWorker();
            WorkerEZ.DoWork += WorkerEZ_DoWork;
            WorkerEZ.RunWorkerCompleted += WorkerEZ_RunWorkerCompleted;
        }

        private string Lang(string key, string text)
        {
            // A missing or empty translation falls back to the given English text.
            return HtLanguage[key] != null && HtLanguage[key].ToString() != "" ? HtLanguage[key].ToString() : text;
        }

        private void btnEZScan_Click(object sender, RoutedEventArgs e)
        {
            // The user name is trimmed and the password is not, both here and where the account is
            // stored.
            if (txtEZUsername.Text.Trim() == "" || txtEZPassword.Password == "")
            {
                WPFMessageBox.Show("Message", "Please enter the EZ account and its password.", WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
                txtEZUsername.Focus();
                return;
            }
            txtBlockLoading.Text = Lang("MW:msgWait", "Please wait") + "...";
            panelLoadingMask.Visibility = Visibility.Visible;
            // The account is read here on the UI thread; DoWork runs on a pool thread and must not
            // touch the text boxes.
            WorkerEZ.RunWorkerAsync(new string[] { txtEZUsername.Text.Trim(), txtEZPassword.Password });
        }

        private void WorkerEZ_DoWork(object sender, DoWorkEventArgs e)
        {
            string[] arrAccount = (string[])e.Argument;
            // Runs off the UI thread. An exception here arrives as e.Error in RunWorkerCompleted.
            e.Result = new EZConnect().GetAllEZDevices(arrAccount[0], arrAccount[1]);
        }

        private void WorkerEZ_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            txtBlockLoading.Text = "";
            panelLoadingMask.Visibility = Visibility.Hidden;
            // A null list also counts as a failed login. The grid and the stored account keep
            // their earlier values.
            if (e.Error != null || e.Result == null)
            {
                WPFMessageBox.Show("Message", "EZ login failed." + (e.Error != null ? "\n" + e.Error.Message : ""), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
                return;
            }
            dgEZDevice.ItemsSource = (List<EZDevice>)e.Result;

            // A new login: the MainWindow keeps the account
            if (btnEZLogout.Visibility != Visibility.Visible || txtEZUsername.Text.Trim() != StrEZUsername || txtEZPassword.Password != StrEZPassword)
            {
                StrEZUsername = txtEZUsername.Text.Trim();
                StrEZPassword = txtEZPassword.Password;
                btnEZLogout.Visibility = Visibility.Visible;
                txtEZScan.Text = Lang("MW:btnRescan", "Rescan");
                btnEZScan.ToolTip = txtEZScan.Text;
                if (OnEZLoggedIn != null) OnEZLoggedIn();
            }
        }

        // The MainWindow deletes the account's devices
        private void btnEZLogout_Click(object sender, RoutedEventArgs e)
        {
            if (WPFMessageBox.Show("Message", "Log out of the EZ account? Its devices leave the CMS.", WPFMessageBoxButtons.YesNo, WPFMessageBoxImage.Question) != WPFMessageBoxResult.Yes)
                return;
            // Raised before the account is cleared, so handlers can still read StrEZUsername and
            // StrEZPassword.
            if (OnEZLoggedOut != null) OnEZLoggedOut();

            StrEZUsername = "";
            StrEZPassword = "";
            txtEZPassword.Password = "";
            dgEZDevice.ItemsSource = null;
            btnEZLogout.Visibility = Visibility.Hidden;
            txtEZScan.Text = "EZ " + Lang("MW:LoginNameColumn", "Login");
            btnEZScan.ToolTip = txtEZScan.Text;
        }
    }
}
