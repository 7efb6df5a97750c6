/*
 * Shows a legend window whose text labels come from a language Hashtable and which hides rather
 * than closes.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace HealthCheck
{
    /// <summary>
    /// Interaction logic for Legend.xaml
    /// </summary>
    public partial class Legend : Window
    {
        public Legend(Hashtable htLang) {
            InitializeComponent();

            // Each key must be present: a missing key gives null and ToString throws
            // NullReferenceException; motion and alarm labels read RS: keys, the rest HC:.
            txtMain.Text = htLang["HC:uiMainDevice"].ToString();
            txtChannel.Text = htLang["HC:uiSubChannel"].ToString();
            txtAllNormal.Text = htLang["HC:uiAllNormal"].ToString();
            txtBackup.Text = htLang["HC:uiBackupMode"].ToString();
            txtSysError.Text = htLang["HC:uiSystemError"].ToString();
            txtOffline.Text = htLang["HC:uiOffline"].ToString();
            txtNormal.Text = htLang["HC:uiNormal"].ToString();
            txtRecover.Text = htLang["HC:uiRecovering"].ToString();
            txtError.Text = htLang["HC:uiError"].ToString();
            txtVloss.Text = htLang["HC:uiVloss"].ToString();
            txtMotion.Text = htLang["RS:uiMotion"].ToString();
            txtPir.Text = htLang["HC:uiPir"].ToString();
            txtAlarm.Text = htLang["RS:uiAlarm"].ToString();
            txtOff.Text = htLang["HC:uiStatusCheckOff"].ToString();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            // Cancelling the close keeps the window reusable, since a closed WPF window cannot be
            // shown again.
            e.Cancel = true;
        }
    }
}
