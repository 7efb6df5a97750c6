using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using VMS.CustomMessageBox.WPFControls;

namespace VMS
{
    /// <summary>
    /// A plug-in's activation: the request code names the plug-in, this machine and the customer's email, and goes to the
    /// vendor's server (Controller.SendRequestCode), which decides. Only when the server activates it is the plug-in installed.
    /// The MainWindow shows this one dialog again for each plug-in (PrepareRequest): it hides instead of closing.
    /// </summary>
    public partial class ActivatePlugin : Window
    {
        public delegate void PluginEventHandler(object sender, object data);
        public event PluginEventHandler OnPluginInstalled;

        private Controller Controller;
        private string StrProduct;
        private BackgroundWorker WorkerActivate;

        public ActivatePlugin(Controller controller)
        {
            InitializeComponent();
            DwmDropShadow.DropShadowToWindow(this);
            Controller = controller;
            WorkerActivate = new BackgroundWorker();
            WorkerActivate.DoWork += WorkerActivate_DoWork;
            WorkerActivate.RunWorkerCompleted += WorkerActivate_RunWorkerCompleted;
        }

        public void PrepareRequest(string product, string productFullName, bool isPlus)
        {
            StrProduct = product;
            lblTitle.Content = productFullName;
            txtBlockPlus.Visibility = isPlus ? Visibility.Visible : Visibility.Collapsed;
            txtRequestCode.Text = "";
            // The email of the CMS's activation
            try
            {
                string strPath = AppDomain.CurrentDomain.BaseDirectory + "ea";
                if (File.Exists(strPath) && txtEmail.Text == "") txtEmail.Text = File.ReadAllText(strPath);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }
        }

        // The request code of this plug-in, or "" (and a warning) without a valid email
        private string GenerateRequestCode()
        {
            if (!Controller.IsValidEmail(txtEmail.Text))
            {
                WPFMessageBox.Show("Message", "Please enter a valid email.", WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
                txtEmail.Focus();
                return "";
            }
            txtRequestCode.Text = string.Format("{0}-{1}", StrProduct, Controller.GenerateRequestCode(txtEmail.Text.ToLower()));
            return txtRequestCode.Text;
        }

        private void btnGenerate_Click(object sender, RoutedEventArgs e)
        {
            if (GenerateRequestCode() == "")
                return;
            txtRequestCode.SelectAll();
            txtRequestCode.Focus();
            Clipboard.SetText(txtRequestCode.Text);
        }

        private void btnActivate_Click(object sender, RoutedEventArgs e)
        {
            string strRequestCode = GenerateRequestCode();
            if (strRequestCode == "")
                return;
            grMask.Visibility = Visibility.Visible;
            WorkerActivate.RunWorkerAsync(new string[] { strRequestCode, txtEmail.Text.ToLower() });
        }

        private void WorkerActivate_DoWork(object sender, DoWorkEventArgs e)
        {
            string[] arr = (string[])e.Argument;
            e.Result = Controller.SendRequestCode(arr[0], arr[1]);
        }

        // 1: activated, -1: refused, -2: email not registered, 0: no answer
        private void WorkerActivate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            grMask.Visibility = Visibility.Collapsed;
            int result = e.Error == null ? (int)e.Result : 0;
            switch (result)
            {
                case 1:
                    Controller.InstallPlugin(StrProduct);
                    WPFMessageBox.Show("Message", lblTitle.Content + " is activated. Please restart CMS.", WPFMessageBoxButtons.OK, WPFMessageBoxImage.Information);
                    Hide();
                    if (OnPluginInstalled != null) OnPluginInstalled(this, StrProduct);
                    break;
                case -2:
                    WPFMessageBox.Show("Message", "This email is not registered.", WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
                    break;
                case 0:
                    WPFMessageBox.Show("Message", "Cannot connect to the activation server.", WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
                    break;
                default:
                    WPFMessageBox.Show("Message", "The activation was refused.", WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
                    break;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            if (!WorkerActivate.IsBusy) Hide();
        }
    }
}
