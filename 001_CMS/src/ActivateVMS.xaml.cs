using System.Windows;

namespace VMS
{
    /// <summary>
    /// The licence activation dialog: the customer's email, the request code that the MainWindow generates from it,
    /// and the licence code typed in (manual) or asked for over the Internet. The MainWindow does the activation.
    /// </summary>
    public partial class ActivateVMS : Window
    {
        public ActivateVMS()
        {
            InitializeComponent();
            DwmDropShadow.DropShadowToWindow(this);
        }

        /// <summary>
        /// Lets the user change the inputs and buttons, or not.
        /// </summary>
        public void SetupElement(bool isEnabled)
        {
            txtCustEmail.IsEnabled = isEnabled;
            txtLicenseCode.IsEnabled = isEnabled;
            panelPlus.IsEnabled = isEnabled;
            rbManual.IsEnabled = isEnabled;
            rbInternet.IsEnabled = isEnabled;
            btnGenerateRequestCode.IsEnabled = isEnabled;
            btnActivate.IsEnabled = isEnabled;
            btnCancelActivate.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Covers the dialog, with tbActivating, while the activation runs.
        /// </summary>
        public void setMask(bool isMasked)
        {
            grMask.Visibility = isMasked ? Visibility.Visible : Visibility.Collapsed;
            SetupElement(!isMasked);
        }

        private void btnCancelActivate_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
