// Stand-in for the maker's video decoder ActiveX (AxVideoDecoderLib, not served): a plain Windows Forms control
// that Live hosts in its WindowsFormsHost. It connects to no device and draws nothing; it only passes the
// mouse on the control to the decoder's events, as the ActiveX does.
using System.ComponentModel;
using System.Windows.Forms;

namespace AxVideoDecoderLib
{
    public class _IVideoDecoderObjEvents_OnLiveInfoEvent
    {
        public string theInfo;
    }

    public class _IVideoDecoderObjEvents_OnLButtonDblClkEvent
    {
    }

    public class _IVideoDecoderObjEvents_OnLButtonDownEvent
    {
    }

    public class _IVideoDecoderObjEvents_OnLButtonUpEvent
    {
    }

    public class _IVideoDecoderObjEvents_OnRButtonUpEvent
    {
    }

    public class _IVideoDecoderObjEvents_OnMouseMoveEvent
    {
        // theButton: 0 none, 1 left, 2 other
        public int theButton;
        public int theXPos;
        public int theYPos;

        public _IVideoDecoderObjEvents_OnMouseMoveEvent(int button, int x, int y)
        {
            theButton = button;
            theXPos = x;
            theYPos = y;
        }
    }

    public delegate void _IVideoDecoderObjEvents_OnLiveInfoEventHandler(object sender, _IVideoDecoderObjEvents_OnLiveInfoEvent e);
    public delegate void _IVideoDecoderObjEvents_OnLButtonDblClkEventHandler(object sender, _IVideoDecoderObjEvents_OnLButtonDblClkEvent e);
    public delegate void _IVideoDecoderObjEvents_OnLButtonDownEventHandler(object sender, _IVideoDecoderObjEvents_OnLButtonDownEvent e);
    public delegate void _IVideoDecoderObjEvents_OnLButtonUpEventHandler(object sender, _IVideoDecoderObjEvents_OnLButtonUpEvent e);
    public delegate void _IVideoDecoderObjEvents_OnRButtonUpEventHandler(object sender, _IVideoDecoderObjEvents_OnRButtonUpEvent e);
    public delegate void _IVideoDecoderObjEvents_OnMouseMoveEventHandler(object sender, _IVideoDecoderObjEvents_OnMouseMoveEvent e);

    public class AxVideoDecoderObj : Control, ISupportInitialize
    {
        public event _IVideoDecoderObjEvents_OnLiveInfoEventHandler OnLiveInfo;
        public event _IVideoDecoderObjEvents_OnLButtonDblClkEventHandler OnLButtonDblClk;
        public event _IVideoDecoderObjEvents_OnLButtonDownEventHandler OnLButtonDown;
        public event _IVideoDecoderObjEvents_OnLButtonUpEventHandler OnLButtonUp;
        public event _IVideoDecoderObjEvents_OnRButtonUpEventHandler OnRButtonUp;
        public new event _IVideoDecoderObjEvents_OnMouseMoveEventHandler OnMouseMove;

        public void BeginInit() { }
        public void EndInit() { }

        #region Connection and stream settings (no device is reached)

        public void SetTransferMethod(int index, string method) { }
        public void SetReceiveBufferSize(int index, int kind, int size) { }
        public void SetTimeout(int index, int kind, int ms) { }
        public void SetStreamFormat(int index, string format) { }
        public void SetMobilePath(int index, int path) { }
        public void SetCacheTime(int index, int time) { }
        public void SetChannelTitle(int channel, string title) { }
        public void SetAutoRelogin(int index, int count, int ms) { }
        public void ShowErrorMsg(int index, int kind, int flag) { }
        public void SetResolution(int index, string resolution) { }
        public void SetRtspPath(int index, string path) { }
        public void SetLiveConfig(int index, int item, int value, int param1, int param2) { }
        public void SetSingleChannel(int index, int channel) { }
        public void SetParameter(int index, string user, string password, string param) { }
        public void LiveOpen(int index, string ip, int port, string user, string password) { }
        public void LiveClose(int index) { }
        public void Release(int index) { }
        public void AudioOn(int index) { }
        public void AudioOff(int index) { }
        public void AudioOutOn(int index) { }
        public void AudioOutOff(int index) { }

        // No picture to save: returns -1
        public int SaveCurrentImage(int index, string path, int format)
        {
            return -1;
        }

        #endregion

        #region The mouse on the control, passed to the decoder's events

        public AxVideoDecoderObj()
        {
            MouseDown += (s, e) =>
            {
                if (e.Button == MouseButtons.Left && OnLButtonDown != null)
                    OnLButtonDown(this, new _IVideoDecoderObjEvents_OnLButtonDownEvent());
            };
            MouseUp += (s, e) =>
            {
                if (e.Button == MouseButtons.Left && OnLButtonUp != null)
                    OnLButtonUp(this, new _IVideoDecoderObjEvents_OnLButtonUpEvent());
                else if (e.Button == MouseButtons.Right && OnRButtonUp != null)
                    OnRButtonUp(this, new _IVideoDecoderObjEvents_OnRButtonUpEvent());
            };
            MouseDoubleClick += (s, e) =>
            {
                if (e.Button == MouseButtons.Left && OnLButtonDblClk != null)
                    OnLButtonDblClk(this, new _IVideoDecoderObjEvents_OnLButtonDblClkEvent());
            };
            MouseMove += (s, e) =>
            {
                int iButton = e.Button == MouseButtons.None ? 0 : e.Button == MouseButtons.Left ? 1 : 2;
                if (OnMouseMove != null)
                    OnMouseMove(this, new _IVideoDecoderObjEvents_OnMouseMoveEvent(iButton, e.X, e.Y));
            };
        }

        #endregion
    }
}
