using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows;

namespace VMS
{
    /// <summary>
    /// Downloads the installer of the new CMS version that the upgrade check found, with its progress.
    /// </summary>
    public partial class CMSLiteDownloader : Window
    {
        private string StrUrl;
        private string StrFileName;
        private WebClient Client;
        private bool IsDone;

        public CMSLiteDownloader(string url, string fileName, string edition, string version)
        {
            InitializeComponent();
            StrUrl = url;
            StrFileName = fileName;
            txtBlockTitle.Text = string.Format("CMS {0} {1}", edition, version);
            txtBlockFile.Text = fileName;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Client = new WebClient();
            Client.DownloadProgressChanged += Client_DownloadProgressChanged;
            Client.DownloadFileCompleted += Client_DownloadFileCompleted;
            Client.DownloadFileAsync(new Uri(StrUrl), StrFileName);
        }

        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            pbDownload.Value = e.ProgressPercentage;
            txtBlockProgress.Text = string.Format("{0:N0} KB / {1:N0} KB", e.BytesReceived / 1024, e.TotalBytesToReceive / 1024);
        }

        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            IsDone = true;
            Client.Dispose();
            if (e.Cancelled || e.Error != null)
            {
                if (File.Exists(StrFileName)) File.Delete(StrFileName);
                if (e.Error != null) txtBlockProgress.Text = "Download failed: " + e.Error.Message;
            }
            else
            {
                pbDownload.Value = 100;
                txtBlockProgress.Text = "Download complete.";
            }
            btnCancel.Content = "Close";
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!IsDone && Client != null) Client.CancelAsync();
        }
    }
}
