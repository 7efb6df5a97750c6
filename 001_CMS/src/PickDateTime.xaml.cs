using System;
using System.Windows;

namespace VMS
{
    /// <summary>
    /// Picks the begin and end time of the recordings to back up, and the folder they go to.
    /// The MainWindow checks the texts when btnContinue is clicked.
    /// </summary>
    public partial class PickDateTime : Window
    {
        private const string DATE_TIME_FORMAT = "yyyy/MM/dd HH:mm:ss";

        public PickDateTime()
        {
            InitializeComponent();
            DwmDropShadow.DropShadowToWindow(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DateTime now = DateTime.Now;
            txtBegin.Text = now.AddHours(-1).ToString(DATE_TIME_FORMAT);
            txtEnd.Text = now.AddMinutes(-1).ToString(DATE_TIME_FORMAT);
            txtBegin.Focus();
        }

        private void btnDir_Click(object sender, RoutedEventArgs e)
        {
            var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog.SelectedPath = txtDir.Text;
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                txtDir.Text = folderBrowserDialog.SelectedPath;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
