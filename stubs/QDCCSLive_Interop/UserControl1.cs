// Stand-in for the maker's live player control QDCCSLive_Interop (not served): a plain WPF control
// that the MainWindow shows for digital PTZ, and closes when it stops. It connects to no stream and draws nothing.
using System.Windows.Controls;
using System.Windows.Media;

namespace QDCCSLive_Interop
{
    public class UserControl1 : UserControl
    {
        public bool IsEnableDPTZ { get; set; }

        public void OpenLive(string strRtsp, Stretch stretch)
        {
        }

        public void CloseLive()
        {
        }
    }
}
