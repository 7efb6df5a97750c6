// Stand-in for the maker's player AdvOCXPlayer (not served): a plain Windows Forms form that the MainWindow
// hosts for the PTZ console. It connects to no device and draws nothing, so it never reports a live stream.
using System.Windows.Forms;

namespace AdvOCXPlayer
{
    public class OCXPlayer : Form
    {
        public delegate void OCXEventHandler();

        public event OCXEventHandler OnOCXLive;

        // args: ip, port, user, password, device name, resolution, stream format, DPTZ, channel, RTSP path, left, top
        public OCXPlayer(string[] args)
        {
        }
    }
}
