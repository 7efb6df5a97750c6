/*
 * Shows a modal dialog with a title, a message, optional details and a system icon, and returns
 * the button that closed it. Every public Show overload fills in defaults and calls ShowBox.
 * ShowBox moves the call onto the application's UI thread when needed, builds the window, centres
 * it on a visible main window and blocks in ShowDialog. The constructor presets Result for a close
 * without a button, the button handlers overwrite it before closing, and ShowBox reads it once the
 * dialog returns.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace VMS.CustomMessageBox.WPFControls
{
    public enum WPFMessageBoxButtons
    {
        OK,
        /// <summary>
        /// An alias with the same value as OK, so either spelling compares equal.
        /// </summary>
        Ok = OK,
        YesNo
    }

    public enum WPFMessageBoxImage
    {
        None,
        Information,
        Question,
        Warning,
        Exclamation,
        Error,
        Stop
    }

    public enum WPFMessageBoxResult
    {
        OK,
        /// <summary>
        /// An alias with the same value as OK, so either spelling compares equal.
        /// </summary>
        Ok = OK,
        Yes,
        No
    }

    /// <summary>
    /// The CMS's message box: a title, a message, an icon and its buttons; Show returns the button pressed
    /// </summary>
    public partial class WPFMessageBox : Window
    {
        /// <summary>
        /// Read by ShowBox after ShowDialog returns. It is first set by the constructor, then by
        /// whichever button is clicked.
        /// </summary>
        private WPFMessageBoxResult Result;

        private WPFMessageBox(string title, string message, string details, WPFMessageBoxButtons buttons, WPFMessageBoxImage image)
        {
            InitializeComponent();
            DwmDropShadow.DropShadowToWindow(this);

            Title = title;
            txtBlockTitle.Text = title;
            txtBlockMessage.Text = message;
            txtBlockDetails.Text = details;
            // The overloads without a details argument pass null, so the details block collapses
            // for them.
            txtBlockDetails.Visibility = string.IsNullOrEmpty(details) ? Visibility.Collapsed : Visibility.Visible;

            // A box shows either OK alone or Yes and No. IsDefault makes Enter press OK in an OK
            // box and Yes in a Yes/No box.
            bool isYesNo = buttons == WPFMessageBoxButtons.YesNo;
            btnOk.Visibility = isYesNo ? Visibility.Collapsed : Visibility.Visible;
            btnYes.Visibility = isYesNo ? Visibility.Visible : Visibility.Collapsed;
            btnNo.Visibility = btnYes.Visibility;
            btnOk.IsDefault = !isYesNo;
            btnYes.IsDefault = isYesNo;

            // Closing the box without a button (Esc): OK, or No when it asks
            Result = isYesNo ? WPFMessageBoxResult.No : WPFMessageBoxResult.OK;

            // GetIcon returns null for None, so the image collapses instead of leaving an empty
            // gap.
            imgIcon.Source = GetIcon(image);
            imgIcon.Visibility = imgIcon.Source == null ? Visibility.Collapsed : Visibility.Visible;
        }

        #region Show

        public static WPFMessageBoxResult Show(string message)
        {
            // Uses "Message" as the title, with an OK button and no icon.
            return ShowBox("Message", message, null, WPFMessageBoxButtons.OK, WPFMessageBoxImage.None);
        }

        public static WPFMessageBoxResult Show(string title, string message, WPFMessageBoxButtons buttons)
        {
            return ShowBox(title, message, null, buttons, WPFMessageBoxImage.None);
        }

        public static WPFMessageBoxResult Show(string title, string message, WPFMessageBoxImage image)
        {
            return ShowBox(title, message, null, WPFMessageBoxButtons.OK, image);
        }

        public static WPFMessageBoxResult Show(string title, string message, WPFMessageBoxButtons buttons, WPFMessageBoxImage image)
        {
            return ShowBox(title, message, null, buttons, image);
        }

        public static WPFMessageBoxResult Show(string title, string message, string details, WPFMessageBoxButtons buttons)
        {
            return ShowBox(title, message, details, buttons, WPFMessageBoxImage.None);
        }

        private static WPFMessageBoxResult ShowBox(string title, string message, string details, WPFMessageBoxButtons buttons, WPFMessageBoxImage image)
        {
            // A window opens on the UI thread only
            Application app = Application.Current;
            // Invoke blocks the calling thread until the dialog on the UI thread closes, then
            // passes its result back. When there is no Application (app is null), the box is shown
            // on the calling thread.
            if (app != null && !app.Dispatcher.CheckAccess())
                return app.Dispatcher.Invoke(() => ShowBox(title, message, details, buttons, image));

            WPFMessageBox box = new WPFMessageBox(title, message, details, buttons, image);
            // An owner is set only while the main window is visible; otherwise the box opens
            // unowned and is not centred on anything.
            if (app != null && app.MainWindow != null && app.MainWindow.IsVisible)
            {
                box.Owner = app.MainWindow;
                box.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            // Blocks until a button handler, Escape or any other close ends the dialog.
            box.ShowDialog();
            return box.Result;
        }

        #endregion

        /// <summary>
        /// Warning and Exclamation map to one system icon, and Error and Stop to another. None and
        /// any other value return null. Int32Rect.Empty converts the whole icon.
        /// </summary>
        private static BitmapSource GetIcon(WPFMessageBoxImage image)
        {
            System.Drawing.Icon icon;
            switch (image)
            {
                case WPFMessageBoxImage.Information: icon = SystemIcons.Information; break;
                case WPFMessageBoxImage.Question: icon = SystemIcons.Question; break;
                case WPFMessageBoxImage.Warning:
                case WPFMessageBoxImage.Exclamation: icon = SystemIcons.Exclamation; break;
                case WPFMessageBoxImage.Error:
                case WPFMessageBoxImage.Stop: icon = SystemIcons.Error; break;
                default: return null;
            }
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        /// <summary>
        /// Dragging the title text moves the window.
        /// </summary>
        private void txtBlockTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Escape closes without setting Result, so ShowBox returns the value the constructor
        /// preset.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Result = WPFMessageBoxResult.OK;
            Close();
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            Result = WPFMessageBoxResult.Yes;
            Close();
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            Result = WPFMessageBoxResult.No;
            Close();
        }
    }
}
