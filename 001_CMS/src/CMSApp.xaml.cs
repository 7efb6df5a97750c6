using System.Windows;

namespace VMS
{
    /// <summary>
    /// The CMS's start (VMS.App is the third-party program class)
    /// </summary>
    public partial class CMSApp : Application
    {
        // The installed licence type: 0 Lite, 1 licensed Plus, else Plus in its 30-day preview.
        // This build installs none: the CMS starts Lite, and activation goes through the vendor's server.
        private const int LICENSE_TYPE = 0;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            new MainWindow(LICENSE_TYPE).Show();
        }
    }
}
