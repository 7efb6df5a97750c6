using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using QAvtechFWUpdate;
using VMS.CustomMessageBox.WPFControls;

namespace VMS
{
    /// <summary>
    /// A device's firmware upgrade through the maker's firmware library: the device's version, the firmware files to send
    /// (one after the other) and the progress. It can't close while an upgrade runs.
    /// </summary>
    public partial class Firmware : Window
    {
        public delegate void FirmwareEventHandler();
        public event FirmwareEventHandler OnWindowClosing;

        private FWUpdate FWUpdate;
        // Title, version, files, progress, add file, update, close, file filter, file dialog's title, add a file,
        // update complete, update failed, initializing
        private string[] ArrLanguage;
        private BackgroundWorker WorkerFirmware;
        private string[] ArrFiles;

        /// <summary>
        /// arrLanguage needs at least 13 entries, because the highest index used is 12.
        /// </summary>
        public Firmware(string ip, string port, string user, string password, string[] arrLanguage)
        {
            InitializeComponent();
            DwmDropShadow.DropShadowToWindow(this);
            FWUpdate = new FWUpdate(ip, port, user, password);
            ArrLanguage = arrLanguage;
            txtBlockTitle.Text = string.Format("{0} ({1}:{2})", ArrLanguage[0], ip, port);
            txtBlockFiles.Text = ArrLanguage[2];
            txtBlockProgress.Text = ArrLanguage[3];
            btnAddFile.Content = ArrLanguage[4];
            btnUpdate.Content = ArrLanguage[5];
            btnClose.Content = ArrLanguage[6];

            WorkerFirmware = new BackgroundWorker { WorkerReportsProgress = true };
            WorkerFirmware.DoWork += WorkerFirmware_DoWork;
            WorkerFirmware.ProgressChanged += WorkerFirmware_ProgressChanged;
            WorkerFirmware.RunWorkerCompleted += WorkerFirmware_RunWorkerCompleted;
        }

        // Reads the device's version first (no files: nothing to send)
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With no files the send loop runs zero times, so this pass only reads the device's
            // version.
            RunWorker(new string[0], ArrLanguage[12]);
        }

        private void RunWorker(string[] arrFiles, string text)
        {
            ArrFiles = arrFiles;
            txtBlockVersion.Text = text;
            // The buttons stay disabled until RunWorkerCompleted. RunWorkerAsync would throw if it
            // were started again while busy.
            btnAddFile.IsEnabled = btnUpdate.IsEnabled = btnClose.IsEnabled = false;
            WorkerFirmware.RunWorkerAsync();
        }

        // Sends the files until one fails; e.Result: all sent
        private void WorkerFirmware_DoWork(object sender, DoWorkEventArgs e)
        {
            bool isSuccess = true;
            for (int i = 0; i < ArrFiles.Length && isSuccess; i++)
            {
                // The loop variable is copied so that the progress callback uses this file's own
                // index.
                int index = i;
                // Each file gets an equal share of the bar. For example, with 3 files and the
                // second one (index 1) at 50%, (100 + 50) / 3 = 50 with integer division.
                isSuccess = FWUpdate.Upgrade(ArrFiles[i], percent => WorkerFirmware.ReportProgress((index * 100 + percent) / ArrFiles.Length));
            }
            // The version is read even after a failure, so the window shows what the device
            // reports now.
            e.Result = new object[] { isSuccess, FWUpdate.GetVersion() };
        }

        private void WorkerFirmware_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            pbUpdate.Value = e.ProgressPercentage;
            txtBlockProgress.Text = string.Format("{0} {1}%", ArrLanguage[3], e.ProgressPercentage);
        }

        private void WorkerFirmware_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            btnAddFile.IsEnabled = btnUpdate.IsEnabled = btnClose.IsEnabled = true;
            // If DoWork threw, the pass counts as failed and the version shows empty.
            object[] result = e.Error == null ? (object[])e.Result : new object[] { false, "" };
            txtBlockVersion.Text = string.Format("{0}: {1}", ArrLanguage[1], result[1]);
            // A version-only pass shows no message.
            if (ArrFiles.Length == 0)
                return;
            if ((bool)result[0])
            {
                // The list is cleared only on success, so a failed batch can be sent again as it
                // is.
                lbFiles.Items.Clear();
                WPFMessageBox.Show("Message", ArrLanguage[10], WPFMessageBoxButtons.OK, WPFMessageBoxImage.Information);
            }
            else
            {
                WPFMessageBox.Show("Message", ArrLanguage[11], WPFMessageBoxButtons.OK, WPFMessageBoxImage.Error);
            }
        }

        private void btnAddFile_Click(object sender, RoutedEventArgs e)
        {
            // The text may hold the filter's pattern already ("Firmware (*.bin)|*.bin")
            string strFilter = ArrLanguage[7].Contains("|") ? ArrLanguage[7] : ArrLanguage[7] + " (*.*)|*.*";
            OpenFileDialog dlg = new OpenFileDialog { Filter = strFilter, Title = ArrLanguage[8], Multiselect = true };
            if (dlg.ShowDialog(this) != true)
                return;
            foreach (string fileName in dlg.FileNames)
            {
                // A file already in the list is skipped.
                if (!lbFiles.Items.Contains(fileName))
                    lbFiles.Items.Add(fileName);
            }
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (lbFiles.Items.Count == 0)
            {
                WPFMessageBox.Show("Message", ArrLanguage[9], WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
                return;
            }
            pbUpdate.Value = 0;
            // The current version text stays shown while the files are sent.
            RunWorker(lbFiles.Items.Cast<string>().ToArray(), txtBlockVersion.Text);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing is refused while the worker runs. OnWindowClosing fires only when the window
            // really closes.
            e.Cancel = WorkerFirmware.IsBusy;
            if (!e.Cancel && OnWindowClosing != null)
                OnWindowClosing();
        }
    }
}
