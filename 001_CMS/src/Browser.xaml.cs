using System.Windows;

namespace VMS
{
    /// <summary>
    /// A web page (the "tpl" file: a display and the pages to show on it) in its own window.
    /// </summary>
    public partial class Browser : Window
    {
        private string StrUrl;

        public Browser(string url)
        {
            InitializeComponent();
            StrUrl = url;
            Title = url;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Maximized;
            wbBrowser.Navigate(StrUrl);
        }
    }
}
