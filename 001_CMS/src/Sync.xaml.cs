using System;
using System.ComponentModel;
using System.Windows;

namespace VMS
{
    /// <summary>
    /// The scheduled synchronisation with Windows: each Windows account of this machine gets its CMS account
    /// (Controller.SyncWindowsUsers) each time the window shows. It hides instead of closing, to show again at the next sync.
    /// </summary>
    public partial class Sync : Window
    {
        public bool IsSuccess { get; private set; }

        // The main window's
        public Controller Controller { get; set; }

        private BackgroundWorker WorkerSync;

        public Sync()
        {
            InitializeComponent();
            DwmDropShadow.DropShadowToWindow(this);
            WorkerSync = new BackgroundWorker();
            WorkerSync.DoWork += WorkerSync_DoWork;
            WorkerSync.RunWorkerCompleted += WorkerSync_RunWorkerCompleted;
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible || WorkerSync.IsBusy)
                return;
            IsSuccess = false;
            btnOK.IsEnabled = false;
            pbSync.IsIndeterminate = true;
            txtBlockSync.Text = "Syncing with Windows...";
            WorkerSync.RunWorkerAsync();
        }

        private void WorkerSync_DoWork(object sender, DoWorkEventArgs e)
        {
            Controller.SyncWindowsUsers();
        }

        private void WorkerSync_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsSuccess = e.Error == null;
            pbSync.IsIndeterminate = false;
            pbSync.Value = IsSuccess ? pbSync.Maximum : 0;
            txtBlockSync.Text = IsSuccess ? "Sync complete. The CMS closes: please start it again." : "Sync failed: " + e.Error.Message;
            btnOK.IsEnabled = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
