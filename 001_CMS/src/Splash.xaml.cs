using System.Windows;

namespace VMS
{
    /// <summary>
    /// The splash shown while the CMS starts; the MainWindow writes its progress into txtSplash.
    /// The MainWindow opens it only as that splash (isAbout false).
    /// </summary>
    public partial class Splash : Window
    {
        public Splash(bool isAbout, bool isPlus)
        {
            InitializeComponent();
            if (isPlus) txtBlockVMS.Text = "CMS Plus";
        }
    }
}
