using System.Windows;

namespace VMS
{
    /// <summary>
    /// Adds or edits a user of the user accounts tab (isUserAccount), or changes the logged-in user's own password.
    /// The MainWindow checks and saves the texts when btnContinue is clicked.
    /// </summary>
    public partial class AddEditUser : Window
    {
        private bool IsUserAccount;

        public AddEditUser(bool isUserAccount)
        {
            InitializeComponent();
            DwmDropShadow.DropShadowToWindow(this);
            IsUserAccount = isUserAccount;
            if (!isUserAccount) Title = "Change Password";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsUserAccount)
                txtUserName.Focus();
            else
                txtPassword1.Focus();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
