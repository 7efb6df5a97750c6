using System.Windows;
using System.Windows.Input;

namespace VMS
{
    /// <summary>
    /// The splash shown while the CMS starts; the MainWindow writes its progress into txtSplash.
    /// As an about box (isAbout) a click closes it.
    /// </summary>
    public partial class Splash : Window
    {
        private bool IsAbout;

        public Splash(bool isAbout, bool isPlus)
        {
            InitializeComponent();
            IsAbout = isAbout;
            if (isPlus) txtBlockVMS.Text = "CMS Plus";
            if (isAbout)
            {
                txtSplash.Text = "";
                pbSplash.Visibility = Visibility.Collapsed;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsAbout) Close();
        }
    }
}
