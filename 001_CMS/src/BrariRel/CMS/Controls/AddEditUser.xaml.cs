using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace VMS
{
    /// <summary>
    /// Adds or edits a user of the user accounts tab (isUserAccount: it slides in beside the MainWindow's right
    /// panel, as the user group dialog does), or changes the logged-in user's own password (centred on the MainWindow).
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
            if (!isUserAccount)
            {
                Title = "Change Password";
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsUserAccount)
            {
                txtPassword1.Focus();
                return;
            }

            this.Left = Application.Current.MainWindow.Left + Application.Current.MainWindow.ActualWidth;
            this.Top = Application.Current.MainWindow.Top + Application.Current.MainWindow.ActualHeight * 0.1;
            Storyboard storyboard = new Storyboard();
            DoubleAnimation animation = new DoubleAnimation();
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            animation.To = Application.Current.MainWindow.Left + Application.Current.MainWindow.ActualWidth - this.Width - 40;
            Storyboard.SetTarget(animation, this);
            Storyboard.SetTargetProperty(animation, new PropertyPath(Window.LeftProperty));
            storyboard.Children.Add(animation);
            storyboard.Begin();
            txtUserName.Focus();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
