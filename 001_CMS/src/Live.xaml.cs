/*
 * Hosts one live video tile backed by a decoder control and drives it from a Device record and an
 * optional Proxy. Live_Loaded or a caller builds the main decoder VD through InitVideoDecoder.
 * That method configures transport, titles, RTSP path and channel layout, then opens the session
 * either to the proxy or straight to the device. Mouse events from whichever decoder is hosted are
 * filtered by the mode flags (map, event monitor, hot point, maximized) and raised again as
 * VDEventHandler events that carry Dev. Resolution changes either swap the extra decoders VDHigh
 * and VDLow into the host (proxy mode, plain cameras) or send a SET_PARAMETER request through VD.
 * Login failures replace the video with a status image, and Close releases every decoder; with
 * DEBUG defined here, the Debug trace calls stay compiled in.
 */
#define DEBUG

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using AxVideoDecoderLib;
using System.IO;

namespace VMS
{
    public partial class Live : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Used twice: as the retry count handed to each decoder's auto relogin, and as the value
        /// IReloginAttempts must reach before VD_OnLiveInfo shows the login-fail image.
        /// </summary>
        private const int AUTO_RELOGIN_COUNT = 3;
        private const int AUTO_RELOGIN_MS = 3000;
        private const int CACHE_TIME = 0;
        private const int MESSAGE_KIND = 0;
        private const int MESSAGE_FLAG = 0;
        private const int MOBILE_PATH = 0;
        /// <summary>
        /// 819200 bytes is 800 × 1024, passed to SetReceiveBufferSize for every decoder.
        /// </summary>
        private const int RECEIVE_BUFFER_SIZE = 819200;
        private const int TIMEOUT = 5000;
        /// <summary>
        /// Applied through SetResolution in every initializer unless the device model id is "78".
        /// </summary>
        private const string RESOLUTION = "D1";
        /// <summary>
        /// Forced onto a decoder only when Dev.Format differs from this value.
        /// </summary>
        private const string STREAM_FORMAT = "H264";
        private const string TCP = "TCP";
        private const string UDP = "UDP";
        private const string MULTICAST = "MULTICAST";
        private const string TRANSFER_METHOD = "TCP";
        private const int SNAPSHOT_FORMAT = 0;

        /// <summary>
        /// Every event below passes this Live as sender and Dev as data.
        /// </summary>
        public delegate void VDEventHandler(object sender, object data);

        /// <summary>
        /// Raised when a double click maximizes the tile and by SetHighRes; OnChannelMedRes is
        /// raised when a double click restores it. These events are invoked directly, so a handler
        /// must be attached before the matching input or call arrives.
        /// </summary>
        public event VDEventHandler OnChannelHighRes;
        public event VDEventHandler OnChannelMedRes;
        public event VDEventHandler OnLMouseButtonDown;
        public event VDEventHandler OnLMouseButtonUp;
        public event VDEventHandler OnMouseMove;
        /// <summary>
        /// Raised on a buttonless move inside the 32 by 16 pixel zone at the top-right corner of
        /// VD.
        /// </summary>
        public event VDEventHandler OnCloseHover;
        public event VDEventHandler OnRMouseButtonUp;

        /// <summary>
        /// IsMapLive, IsEventMonitor and IsHotPoint each suppress the double-click, press, release
        /// and drag events. IsMapLive also selects the record, profile1 or HD1080P variants in
        /// DeviceRTSP.
        /// </summary>
        private bool IsMapLive = false;
        private bool IsEventMonitor = false;
        /// <summary>
        /// Set by the first OnLiveInfo message of any kind, including a login failure, and cleared
        /// by Close. Double clicks do nothing until it is true.
        /// </summary>
        public bool IsAlive = false;
        /// <summary>
        /// True while the tile is shown at high resolution. SetHighMedRes toggles it, SetHighRes
        /// and SetMedRes set it, and SetLowRes leaves it unchanged.
        /// </summary>
        public bool IsMax = false;
        private bool IsHotPoint = false;
        /// <summary>
        /// Proxy mode needs this flag, a non-null Pxy, and a tile that is not a parent NVR/DVR on
        /// channel "0"; the same three-part test recurs throughout the class.
        /// </summary>
        private bool IsStreamMediaServer = false;
        private bool IsSoftwareDecoding = false;
        private bool IsCustomColor = false;
        public bool IsChgRes = false;

        /// <summary>
        /// A value of 0 adds the "CH: &lt;MappingId&gt;, " title prefix when a mapping exists. A
        /// value of 1 disables the close-hover zone and the right-click event.
        /// </summary>
        public int IType;
        /// <summary>
        /// Set from the second constructor's x and y; the first constructor resets both to 0.
        /// </summary>
        public int X = 0;
        public int Y = 0;

        /// <summary>
        /// Counts login failures reported through OnLiveInfo. The first constructor and the refresh
        /// click start it at -1, so failures take it to 0, 1, 2, 3 and the fourth one shows the
        /// image. The second constructor leaves it at the default 0, so there the third failure
        /// reaches the limit.
        /// </summary>
        private int IReloginAttempts;

        /// <summary>
        /// Shared Device record whose string flags ("0"/"1") choose every branch. InitVideoDecoder,
        /// ReInitVideoDecoderForDVR and RenameDevice write values back into it.
        /// </summary>
        public Device Dev;
        /// <summary>
        /// Null when the tile is built with the second constructor, which keeps every proxy branch
        /// off.
        /// </summary>
        private Proxy Pxy;

        /// <summary>
        /// VD is the main decoder and the only one used for SetParameter, audio, snapshots, hot
        /// points and titles after setup. VDHigh and VDLow are created lazily in proxy mode and
        /// swapped into the host in place of VD.
        /// </summary>
        public AxVideoDecoderObj VD = null;
        public AxVideoDecoderObj VDHigh = null;
        public AxVideoDecoderObj VDLow = null;

        /// <summary>
        /// Stores the settings without touching the decoder; the decoder is built later by
        /// Live_Loaded or by a direct InitVideoDecoder call.
        /// </summary>
        public Live(Device device, Proxy proxy, int type, bool isMapLive, bool isEventMonitor, bool isMediaServer, bool isSoftwareDecoding, bool isCustomColor = false)
        {
            InitializeComponent();
            Dev = device;
            Pxy = proxy;
            IType = type;
            X = 0;
            Y = 0;
            IReloginAttempts = -1;
            IsMapLive = isMapLive;
            IsEventMonitor = isEventMonitor;
            IsStreamMediaServer = isMediaServer;
            IsSoftwareDecoding = isSoftwareDecoding;
            IsAlive = false;
            IsHotPoint = false;
            IsCustomColor = isCustomColor;
        }

        /// <summary>
        /// Lighter constructor for a tile at position x, y. It sets no proxy, media-server,
        /// software-decoding or custom-color options, so those stay false or null.
        /// </summary>
        public Live(Device device, int type, int x, int y, bool isMapLive, bool isEventMonitor)
        {
            InitializeComponent();
            Dev = device;
            IType = type;
            X = x;
            Y = y;
            IsMapLive = isMapLive;
            IsEventMonitor = isEventMonitor;
            IsAlive = false;
            IsHotPoint = false;            
        }

        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree; the null check keeps
        /// an existing decoder and its session from being rebuilt.
        /// </summary>
        private void Live_Loaded(object sender, RoutedEventArgs e)
        {
            if (VD == null)
                InitVideoDecoder(Dev.IsAllInOne == "1");
        }


        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="isAllInOne"></param>
        public void InitVideoDecoder(bool isAllInOne)
        {
            // Writes the flag back into Dev as "1" or "0", because the checks below and in
            // DeviceRTSP read Dev.IsAllInOne rather than the argument.
            String sAio = "0";
            if (isAllInOne)
                sAio = "1";
            Dev.IsAllInOne = sAio;

            // Rebuilding first tears down the previous decoder in the order release, close live
            // session, dispose, then clears the field.
            if (VD != null)
            {
                VD.Release(0);
                VD.LiveClose(0);
                VD.Dispose();
                VD = null;
            }

            // Properties are set between BeginInit and EndInit, and CreateControl is called next,
            // so every Set call below goes to an already created control.
            VD = new AxVideoDecoderObj();
            ((System.ComponentModel.ISupportInitialize)(VD)).BeginInit();
            VD.Dock = System.Windows.Forms.DockStyle.Fill;
            // Assigning the host child replaces whatever decoder was shown before.
            host.Child = VD;
            host.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            host.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            ((System.ComponentModel.ISupportInitialize)(VD)).EndInit();
            VD.CreateControl();


            // A custom path (Path not "0") always uses UDP; otherwise the device's own
            // StreamProtocol is used.
            VD.SetTransferMethod(0, Dev.Path == "0" ? Dev.StreamProtocol : UDP);
            Debug.WriteLine("TransferMethod: " + (Dev.Path == "0" ? Dev.StreamProtocol : UDP));
            
            VD.SetReceiveBufferSize(0, 0, RECEIVE_BUFFER_SIZE);
            VD.SetTimeout(0, 1, TIMEOUT);

            Debug.WriteLine("Format: " + Dev.Format);
            if (Dev.Format != STREAM_FORMAT)
            {
                VD.SetStreamFormat(0, STREAM_FORMAT);
                Debug.WriteLine("LiveFormat: H264");
            }
            VD.SetMobilePath(0, MOBILE_PATH);
            // PTZ cameras get a cache time of CACHE_TIME (0).
            if (Dev.IsPTZ == "1")
                VD.SetCacheTime(0, CACHE_TIME);

            // The same five handlers are attached to VDHigh and VDLow, so input behaves the same
            // whichever decoder is hosted. The old VD is disposed above before a new one is wired,
            // so handlers are not attached twice to one control.
            VD.OnLButtonDblClk += new _IVideoDecoderObjEvents_OnLButtonDblClkEventHandler(VD_OnLButtonDblClk);
            VD.OnLButtonDown += new _IVideoDecoderObjEvents_OnLButtonDownEventHandler(VD_OnLButtonDown);
            VD.OnLButtonUp += new _IVideoDecoderObjEvents_OnLButtonUpEventHandler(VD_OnLButtonUp);
            VD.OnMouseMove += new _IVideoDecoderObjEvents_OnMouseMoveEventHandler(VD_OnMouseMove);
            VD.OnRButtonUp += new _IVideoDecoderObjEvents_OnRButtonUpEventHandler(VD_OnRButtonUp);


            String sMapping = "";

            // With MappingId "5" and IType 0 the title becomes "CH: 5, <DeviceName>". MappingId
            // "-1" or any other IType leaves just the name.
            if (Dev.MappingId != "-1" && IType == 0)
            {
                sMapping = String.Format("CH: {0}, ", Dev.MappingId);
            }

            int deviceChannel = 0;

            // DeviceChannel is one-based here: "3" gives title slot 2, and "0" gives -1, which is
            // clamped to 0. int.Parse throws on a non-numeric channel.
            deviceChannel = Int32.Parse(Dev.DeviceChannel) - 1;
            if (deviceChannel < 0)
                deviceChannel = 0;
            VD.SetChannelTitle(deviceChannel, String.Format("{0}{1}", sMapping, Dev.DeviceName));


            // A parent NVR or DVR shown as a grid (not all-in-one) gets "<name>_<i+1>" in each
            // slot. For example, slots 0 to 3 of a 4-channel DVR become _1 to _4, overwriting the
            // slot-0 title set just above.
            if (Dev.DeviceChannel == "0")
            {
                if ((Dev.IsNVR == "1" || Dev.IsDVR == "1") && Dev.IsAllInOne == "0")
                {

                    for (int i = 0; i < Int32.Parse(Dev.DeviceTotalChannels); i++)
                    {
                        VD.SetChannelTitle(i,Dev.DeviceName + "_" + (i + 1));
                    }
                }
            }


            // The decoder retries login AUTO_RELOGIN_COUNT times, AUTO_RELOGIN_MS apart.
            VD.SetAutoRelogin(0, AUTO_RELOGIN_COUNT, AUTO_RELOGIN_MS);
            VD.ShowErrorMsg(0, MESSAGE_KIND, MESSAGE_FLAG);



            // Model id "78" skips both the resolution and the RTSP path.
            if (Dev.DeviceModelId != "78")
            {
                VD.SetResolution(0, RESOLUTION);
                // In proxy mode the main decoder asks the proxy for its PC stream
                // (DeviceRTSPProxy(1)); otherwise it uses the device URL from DeviceRTSP.
                if (IsStreamMediaServer && Pxy != null && !(Dev.DeviceChannel == "0" && (Dev.IsNVR == "1" || Dev.IsDVR == "1")))
                {
                    VD.SetRtspPath(0, DeviceRTSPProxy(1));
                }
                else
                {
                    VD.SetRtspPath(0, DeviceRTSP());
                }
            }
            // Logs the direct device URL even when the proxy URL was set.
            Debug.WriteLine("RTSP: " + DeviceRTSP());



            // OnLiveInfo is attached after configuration and before LiveOpen, so status messages
            // from the session opened below reach VD_OnLiveInfo.
            VD.OnLiveInfo += new _IVideoDecoderObjEvents_OnLiveInfoEventHandler(VD_OnLiveInfo);





            // A parent NVR on channel "0" shows a grid sized by SetNormalVideoCut, and
            // ParentLivePerms is passed as option 10. A parent DVR does the same unless it is
            // all-in-one, which uses single channel 0 instead. Any other device shows only its own
            // DeviceChannel.
            if (Dev.IsNVR == "1" && Dev.DeviceChannel == "0")
            {
                SetNormalVideoCut();
                VD.SetLiveConfig(0, 10, Dev.ParentLivePerms, 0, 0);
            }
            else if (Dev.IsDVR == "1" && Dev.DeviceChannel == "0")
            {
                if (Dev.IsAllInOne == "1")
                    VD.SetSingleChannel(0, 0);
                else
                    SetNormalVideoCut();
                VD.SetLiveConfig(0, 10, Dev.ParentLivePerms, 0, 0);
            }
            else
            {
                VD.SetSingleChannel(0, int.Parse(Dev.DeviceChannel));
            }

            // Options 0, 2 and 12 are switched on for every tile, and option 11 only with software
            // decoding. The same four calls recur in every initializer.
            VD.SetLiveConfig(0, 0, 1, 0, 0);
            VD.SetLiveConfig(0, 2, 1, 0, 0);
            if (IsSoftwareDecoding)
                VD.SetLiveConfig(0, 11, 1, 0, 0);
            VD.SetLiveConfig(0, 12, 1, 0, 0);

            // The session opens either to the proxy with the proxy account or to the device with
            // its own credentials. Options 8 and 9 are set before LiveOpen on the proxy route and
            // on a custom device path.
            if (IsStreamMediaServer && Pxy != null && !(Dev.DeviceChannel == "0" && (Dev.IsNVR == "1" || Dev.IsDVR == "1")))
            {
                VD.SetLiveConfig(0, 8, 0, 1, 1);
                VD.SetLiveConfig(0, 9, 1, 0, 0);
                VD.LiveOpen(0, Pxy.Ip, int.Parse(Pxy.Port), Pxy.Account, Pxy.Password);
            }
            else
            {
                // For an NVR channel the port is lowered by the channel number. For example,
                // DevicePort "8010" with channel "3" opens on 8007, while channel "0" keeps the
                // port.
                int devicePort = int.Parse(Dev.DevicePort);

                if (Dev.IsNVR == "1")
                    devicePort -= int.Parse(Dev.DeviceChannel);

                if (Dev.Path != "0")
                {
                    VD.SetLiveConfig(0, 8, 0, 1, 1);
                    VD.SetLiveConfig(0, 9, 1, 0, 0);
                }

                VD.LiveOpen(0, Dev.DeviceIp, devicePort, Dev.DeviceUsername, Dev.DevicePassword);
            }
        }


        /// <summary>
        /// Reconfigures the existing VD in place for a DVR after the all-in-one flag changes: it
        /// closes the live session, resets titles, RTSP path and layout, then reopens the device.
        /// It needs VD already built, attaches no handlers, and always connects straight to the
        /// device, never through the proxy.
        /// </summary>
        public void ReInitVideoDecoderForDVR(bool isAllInOne)
        {
            VD.LiveClose(0);

            String sAio = "0";
            if (isAllInOne)
                sAio = "1";
            Dev.IsAllInOne = sAio;

            String sMapping = "";

            if (Dev.MappingId != "-1" && IType == 0)
            {
                sMapping = String.Format("CH: {0}, ", Dev.MappingId);
            }

            int deviceChannel = 0;

            deviceChannel = Int32.Parse(Dev.DeviceChannel) - 1;
            if (deviceChannel < 0)
                deviceChannel = 0;
            VD.SetChannelTitle(deviceChannel, String.Format("{0}{1}", sMapping, Dev.DeviceName));


            if (Dev.DeviceChannel == "0" )
            {
                if ((Dev.IsNVR == "1" || Dev.IsDVR == "1") && Dev.IsAllInOne == "0")
                {

                    for (int i = 0; i < Int32.Parse(Dev.DeviceTotalChannels); i++)
                    {
                        VD.SetChannelTitle(i, Dev.DeviceName + "_" + (i + 1));
                    }
                }
            }


            if (Dev.DeviceModelId != "78")
            {
                VD.SetRtspPath(0, DeviceRTSP());
            }

            // All-in-one DVRs show single channel 0; otherwise the channel count picks the layout
            // value from this table, which differs from SetNormalVideoCut (16 gives -7 here, -23
            // there). Counts not listed fall back to 0.
            if (Dev.IsAllInOne == "1")
                VD.SetSingleChannel(0, 0);
            else if(Dev.DeviceTotalChannels == "16")
                VD.SetSingleChannel(0, -7);
            else if (Dev.DeviceTotalChannels == "8" || Dev.DeviceTotalChannels == "9")
                VD.SetSingleChannel(0, -5);
            else if (Dev.DeviceTotalChannels == "4")
                VD.SetSingleChannel(0, -1);
            else
                VD.SetSingleChannel(0, 0);


            // Option 10 is set here for every DVR, all-in-one or not.
            VD.SetLiveConfig(0, 10, Dev.ParentLivePerms, 0, 0);



            VD.SetLiveConfig(0, 0, 1, 0, 0);
            VD.SetLiveConfig(0, 2, 1, 0, 0);
            if (IsSoftwareDecoding)
                VD.SetLiveConfig(0, 11, 1, 0, 0);
            VD.SetLiveConfig(0, 12, 1, 0, 0);

            // Only the port arithmetic is repeated here; options 8 and 9 are not set before this
            // LiveOpen, even when Dev.Path is custom.
            int devicePort = int.Parse(Dev.DevicePort);

            if (Dev.IsNVR == "1")
                devicePort -= int.Parse(Dev.DeviceChannel);

            VD.LiveOpen(0, Dev.DeviceIp, devicePort, Dev.DeviceUsername, Dev.DevicePassword);
            
        }



        /// <summary>
        /// Maps the parent's channel count to the grid layout value passed to SetSingleChannel on
        /// VD. The count is compared as text, so only "36", "16", "8", "9" and "4" are recognized;
        /// any other count, such as "32", gets 0.
        /// </summary>
        private void SetNormalVideoCut()
        {
            if (Dev.DeviceTotalChannels == "36")
                VD.SetSingleChannel(0, -29);
            else if (Dev.DeviceTotalChannels == "16")
                VD.SetSingleChannel(0, -23);
            else if (Dev.DeviceTotalChannels == "8" || Dev.DeviceTotalChannels == "9")
                VD.SetSingleChannel(0, -16);
            else if (Dev.DeviceTotalChannels == "4")
                VD.SetSingleChannel(0, -1);
            else
                VD.SetSingleChannel(0, 0);
        }


        /// <summary>
        /// Initializes high resolution stream
        /// </summary>
        private void InitVideoDecoderHigh()
        {
            // VD stays open and is only detached from the host here. SetMedRes or a second
            // SetHighMedRes toggle puts VD back later.
            VDHigh = new AxVideoDecoderObj();
            ((System.ComponentModel.ISupportInitialize)(VDHigh)).BeginInit();
            VDHigh.Dock = System.Windows.Forms.DockStyle.Fill;
            host.Child = VDHigh;
            host.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            host.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            ((System.ComponentModel.ISupportInitialize)(VDHigh)).EndInit();
            VDHigh.CreateControl();

            // Transport, buffer, timeout, format and cache settings mirror InitVideoDecoder.
            VDHigh.SetTransferMethod(0, Dev.Path == "0" ? Dev.StreamProtocol : UDP);
            VDHigh.SetReceiveBufferSize(0, 0, RECEIVE_BUFFER_SIZE);
            VDHigh.SetTimeout(0, 1, TIMEOUT);
            if (Dev.Format != STREAM_FORMAT)
                VDHigh.SetStreamFormat(0, STREAM_FORMAT);
            VDHigh.SetMobilePath(0, MOBILE_PATH);
            if (Dev.IsPTZ == "1")
                VDHigh.SetCacheTime(0, CACHE_TIME);


            VDHigh.OnLButtonDblClk += new _IVideoDecoderObjEvents_OnLButtonDblClkEventHandler(VD_OnLButtonDblClk);
            VDHigh.OnLButtonDown += new _IVideoDecoderObjEvents_OnLButtonDownEventHandler(VD_OnLButtonDown);
            VDHigh.OnLButtonUp += new _IVideoDecoderObjEvents_OnLButtonUpEventHandler(VD_OnLButtonUp);
            VDHigh.OnMouseMove += new _IVideoDecoderObjEvents_OnMouseMoveEventHandler(VD_OnMouseMove);
            VDHigh.OnRButtonUp += new _IVideoDecoderObjEvents_OnRButtonUpEventHandler(VD_OnRButtonUp);


            String sMapping = "";

            if (Dev.MappingId != "-1" && IType == 0)
            {
                sMapping = String.Format("CH: {0}, ", Dev.MappingId);
            }

            // Slot 0 always receives the main title here, whatever DeviceChannel is, unlike the
            // one-based slot rule in InitVideoDecoder.
            int deviceChannel = 0;

            VDHigh.SetChannelTitle(deviceChannel, String.Format("{0}{1}", sMapping, Dev.DeviceName));

            // Parent NVR/DVR grids on channel "0" get per-slot titles here regardless of the
            // all-in-one flag.
            if (Dev.DeviceChannel == "0" && (Dev.IsDVR == "1" || Dev.IsNVR == "1"))
            {
                for (int i = 0; i < Int32.Parse(Dev.DeviceTotalChannels); i++)
                {
                    VDHigh.SetChannelTitle(i, Dev.DeviceName + "_" + (i + 1));
                }
            }


            VDHigh.SetAutoRelogin(0, AUTO_RELOGIN_COUNT, AUTO_RELOGIN_MS);
            VDHigh.ShowErrorMsg(0, MESSAGE_KIND, MESSAGE_FLAG);


            if (Dev.DeviceModelId != "78")
            {
                VDHigh.SetResolution(0, RESOLUTION);
                // In proxy mode this decoder asks the proxy for the record stream
                // (DeviceRTSPProxy(0)).
                if (IsStreamMediaServer && Pxy != null && !(Dev.DeviceChannel == "0" && (Dev.IsNVR == "1" || Dev.IsDVR == "1")))
                {
                    VDHigh.SetRtspPath(0, DeviceRTSPProxy(0));
                }
                else
                {
                    VDHigh.SetRtspPath(0, DeviceRTSP());
                }
            }

            if (Dev.IsNVR == "1" && Dev.DeviceChannel == "0")
            {
                SetNormalVideoCut();

                VD.SetLiveConfig(0, 10, Dev.ParentLivePerms, 0, 0);
            }
            else if (Dev.IsDVR == "1" && Dev.DeviceChannel == "0")
            {
                SetNormalVideoCut();
                VD.SetLiveConfig(0, 10, Dev.ParentLivePerms, 0, 0);
            }
            else
            {
                VDHigh.SetSingleChannel(0, int.Parse(Dev.DeviceChannel));
            }

            VDHigh.SetLiveConfig(0, 0, 1, 0, 0);
            VDHigh.SetLiveConfig(0, 2, 1, 0, 0);
            if (IsSoftwareDecoding)
                VDHigh.SetLiveConfig(0, 11, 1, 0, 0);
            VDHigh.SetLiveConfig(0, 12, 1, 0, 0);



            // Opening follows the same proxy-or-device rule and port arithmetic as
            // InitVideoDecoder.
            if (IsStreamMediaServer && Pxy != null && !(Dev.DeviceChannel == "0" && (Dev.IsNVR == "1" || Dev.IsDVR == "1")))
            {
                VDHigh.SetLiveConfig(0, 8, 0, 1, 1);
                VDHigh.SetLiveConfig(0, 9, 1, 0, 0);
                VDHigh.LiveOpen(0, Pxy.Ip, int.Parse(Pxy.Port), Pxy.Account, Pxy.Password);
            }
            else
            {
                int devicePort = int.Parse(Dev.DevicePort);


                if (Dev.IsNVR == "1")
                    devicePort -= int.Parse(Dev.DeviceChannel);


                if (Dev.Path != "0")
                {
                    VDHigh.SetLiveConfig(0, 8, 0, 1, 1);
                    VDHigh.SetLiveConfig(0, 9, 1, 0, 0);
                }

                VDHigh.LiveOpen(0, Dev.DeviceIp, devicePort, Dev.DeviceUsername, Dev.DevicePassword);
            }

        }

        /// <summary>
        /// Initializes low resolution stream
        /// </summary>
        private void InitVideoDecoderLow()
        {
            // Built on the first proxy-mode SetLowRes call. Like VDHigh, it takes VD's place in
            // the host without closing VD.
            VDLow = new AxVideoDecoderObj();
            ((System.ComponentModel.ISupportInitialize)(VDLow)).BeginInit();
            VDLow.Dock = System.Windows.Forms.DockStyle.Fill;
            host.Child = VDLow;
            host.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            host.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            ((System.ComponentModel.ISupportInitialize)(VDLow)).EndInit();
            VDLow.CreateControl();

            VDLow.SetTransferMethod(0, Dev.Path == "0" ? Dev.StreamProtocol : UDP);
            VDLow.SetReceiveBufferSize(0, 0, RECEIVE_BUFFER_SIZE);
            VDLow.SetTimeout(0, 1, TIMEOUT);
            if (Dev.Format != STREAM_FORMAT)
                VDLow.SetStreamFormat(0, STREAM_FORMAT);
            VDLow.SetMobilePath(0, MOBILE_PATH);
            if (Dev.IsPTZ == "1")
                VDLow.SetCacheTime(0, CACHE_TIME);


            VDLow.OnLButtonDblClk += new _IVideoDecoderObjEvents_OnLButtonDblClkEventHandler(VD_OnLButtonDblClk);
            VDLow.OnLButtonDown += new _IVideoDecoderObjEvents_OnLButtonDownEventHandler(VD_OnLButtonDown);
            VDLow.OnLButtonUp += new _IVideoDecoderObjEvents_OnLButtonUpEventHandler(VD_OnLButtonUp);
            VDLow.OnMouseMove += new _IVideoDecoderObjEvents_OnMouseMoveEventHandler(VD_OnMouseMove);
            VDLow.OnRButtonUp += new _IVideoDecoderObjEvents_OnRButtonUpEventHandler(VD_OnRButtonUp);


            String sMapping = "";

            if (Dev.MappingId != "-1" && IType == 0)
            {
                sMapping = String.Format("CH: {0}, ", Dev.MappingId);
            }

            int deviceChannel = 0;

            VDLow.SetChannelTitle(deviceChannel, String.Format("{0}{1}", sMapping, Dev.DeviceName));

            if (Dev.DeviceChannel == "0" && (Dev.IsDVR == "1" || Dev.IsNVR == "1"))
            {
                for (int i = 0; i < Int32.Parse(Dev.DeviceTotalChannels); i++)
                {
                    VDLow.SetChannelTitle(i, Dev.DeviceName + "_" + (i + 1));
                }
            }


            VDLow.SetAutoRelogin(0, AUTO_RELOGIN_COUNT, AUTO_RELOGIN_MS);
            VDLow.ShowErrorMsg(0, MESSAGE_KIND, MESSAGE_FLAG);


            if (Dev.DeviceModelId != "78")
            {
                VDLow.SetResolution(0, RESOLUTION);
                if (IsStreamMediaServer && Pxy != null && !(Dev.DeviceChannel == "0" && (Dev.IsNVR == "1" || Dev.IsDVR == "1")))
               {
                    // The low tile asks the proxy for the mobile stream (DeviceRTSPProxy(2)).
                    VDLow.SetRtspPath(0, DeviceRTSPProxy(2));
                }
                else
                {
                    VDLow.SetRtspPath(0, DeviceRTSP());
                }
            }




            if (Dev.IsNVR == "1" && Dev.DeviceChannel == "0")
            {
                SetNormalVideoCut();
                VD.SetLiveConfig(0, 10, Dev.ParentLivePerms, 0, 0);
            }
            else if (Dev.IsDVR == "1" && Dev.DeviceChannel == "0")
            {
                SetNormalVideoCut();
                VD.SetLiveConfig(0, 10, Dev.ParentLivePerms, 0, 0);
            }
            else
            {
                VDLow.SetSingleChannel(0, int.Parse(Dev.DeviceChannel));
            }


            VDLow.SetLiveConfig(0, 0, 1, 0, 0);
            VDLow.SetLiveConfig(0, 2, 1, 0, 0);
            if (IsSoftwareDecoding)
                VDLow.SetLiveConfig(0, 11, 1, 0, 0);
            VDLow.SetLiveConfig(0, 12, 1, 0, 0);


            if (IsStreamMediaServer && Pxy != null && !(Dev.DeviceChannel == "0" && (Dev.IsNVR == "1" || Dev.IsDVR == "1")))
            {
                VDLow.SetLiveConfig(0, 8, 0, 1, 1);
                VDLow.SetLiveConfig(0, 9, 1, 0, 0);
                VDLow.LiveOpen(0, Pxy.Ip, int.Parse(Pxy.Port), Pxy.Account, Pxy.Password);
            }
            else
            {
                // Same NVR port arithmetic as the other initializers: port 8010 with channel "3"
                // opens on 8007.
                int devicePort = int.Parse(Dev.DevicePort);

                if (Dev.IsNVR == "1")
                    devicePort -= int.Parse(Dev.DeviceChannel);


                if (Dev.Path != "0")
                {
                    VDLow.SetLiveConfig(0, 8, 0, 1, 1);
                    VDLow.SetLiveConfig(0, 9, 1, 0, 0);
                }

                VDLow.LiveOpen(0, Dev.DeviceIp, devicePort, Dev.DeviceUsername, Dev.DevicePassword);
            }

        }


        /// <summary>
        /// Determines rtsp url based on DVR or NVR
        /// </summary>
        /// <returns>Proper rtsp url for VD.SetRtspPath</returns>
        private string DeviceRTSP()
        {
            // A custom Path is returned as the whole URL. Otherwise the route depends on the
            // device type. A parent DVR on channel "0" uses the all-in-one or ch0 PC stream, and a
            // DVR channel uses the record or pc stream named ch<n>_ch<n>. An NVR channel uses the
            // lowered port, and a plain camera picks by model or profile.
            if (Dev.Path != "0")
                return Dev.Path;
            {
                if (Dev.IsDVR == "1")
                {
                    if (Dev.DeviceChannel == "0")
                    {
                        if (Dev.IsAllInOne == "1")
                            return String.Format("rtsp://{0}:{1}/live/video/h264", Dev.DeviceIp, Dev.DevicePort);
                        else
                            return String.Format("rtsp://{0}:{1}/live/h264/pc/ch0", Dev.DeviceIp, Dev.DevicePort);
                    }
                    else
                    {
                        // For DVR channel "2" on port 554 outside a map, the result ends in
                        // /live/video/h264_ulaw/pc/ch2_ch2; on a map, record replaces pc.
                        if (IsMapLive)
                            return String.Format("rtsp://{0}:{1}/live/video/h264_ulaw/record/ch{2}_ch{2}", Dev.DeviceIp, Dev.DevicePort, Dev.DeviceChannel);
                        else
                            return String.Format("rtsp://{0}:{1}/live/video/h264_ulaw/pc/ch{2}_ch{2}", Dev.DeviceIp, Dev.DevicePort, Dev.DeviceChannel);
                    }
                }
                else if (Dev.IsNVR == "1")
                {
                    if (Dev.DeviceChannel == "0")
                    {
                        // A parent NVR on channel "0" always gets the fixed ch1 route on its own
                        // port.
                        return String.Format("rtsp://{0}:{1}/live/video/ch1", Dev.DeviceIp, Dev.DevicePort, Dev.DeviceChannel);
                    }
                    else
                    {
                        // Uses the same port arithmetic as LiveOpen, so the RTSP URL and the
                        // session use one port: port 8010 with channel "3" gives 8007.
                        int devicePort = int.Parse(Dev.DevicePort) - int.Parse(Dev.DeviceChannel);

                        if (IsMapLive)
                            return String.Format("rtsp://{0}:{1}/live/video_audio/h264/record/ch{2}_ch{2}",
                                Dev.DeviceIp, devicePort, Dev.DeviceChannel);
                        else
                            return String.Format("rtsp://{0}:{1}/live/video_audio/ch{2}_ch{2}",
                                Dev.DeviceIp, devicePort, Dev.DeviceChannel);
                    }
                }
                else if (Dev.IsDVR == "0" && Dev.IsNVR == "0")
                {
                    // The model-name substrings tested here and model id "14" get one fixed
                    // stream, with no map/normal split.
                    if (Dev.DeviceModelName.Contains("80X") || Dev.DeviceModelName.Contains("AVN362") ||
                        Dev.DeviceModelId == "14")
                    {
                        return String.Format("rtsp://{0}:{1}/live/h264_ulaw", Dev.DeviceIp, Dev.DevicePort);
                    }
                    else if (Dev.Profile.Contains("Profile"))
                    {
                        // Cameras whose Profile text contains "Profile" use profile1 on a map and
                        // profile2 elsewhere. Other cameras use the HD1080P or VGA stream the same
                        // way.
                        if (IsMapLive)
                            return String.Format("rtsp://{0}:{1}/live/video_audio/profile1", Dev.DeviceIp, Dev.DevicePort);
                        else
                            return String.Format("rtsp://{0}:{1}/live/video_audio/profile2", Dev.DeviceIp, Dev.DevicePort);
                    }
                    else
                    {
                        if (IsMapLive)
                            return String.Format("rtsp://{0}:{1}/live/h264_ulaw/HD1080P", Dev.DeviceIp, Dev.DevicePort);
                        else
                            return String.Format("rtsp://{0}:{1}/live/h264_ulaw/VGA", Dev.DeviceIp, Dev.DevicePort);
                    }
                }
                else
                {
                    // Reached when IsDVR and IsNVR are neither "1" nor both "0", for example when
                    // one of them is empty.
                    if (IsMapLive)
                        return String.Format("rtsp://{0}:{1}/live/video_audio/h264/record/ch{2}_ch{2}",
                            Dev.DeviceIp, Dev.DevicePort, Dev.DeviceChannel);
                    else
                        return String.Format("rtsp://{0}:{1}/live/video_audio/h264/pc/ch{2}_ch{2}",
                            Dev.DeviceIp, Dev.DevicePort, Dev.DeviceChannel);
                }
            }
        }

        /// <summary>
        /// Selects the proxy suffix: 0 gives SuffixRecord (used by VDHigh), 2 gives SuffixMobile
        /// (VDLow), and any other value gives SuffixPc (VD passes 1). The suffix is appended
        /// straight after the port with no separator added.
        /// </summary>
        private String DeviceRTSPProxy(int resolution)
        {
            String streamPath = Pxy.SuffixPc;

            if (resolution == 0)
                streamPath = Pxy.SuffixRecord;
            else if (resolution == 2)
                streamPath = Pxy.SuffixMobile;

            return String.Format("rtsp://{0}:{1}{2}", Pxy.Ip, Pxy.Port, streamPath);
        }


        /// <summary>
        /// Any message marks the tile alive. A "Status=Login fail" message mentioning too many
        /// users shows that image at once. Other failures are counted, and the image appears only
        /// when the counter equals AUTO_RELOGIN_COUNT. Later failures do not show it again until a
        /// click resets the counter.
        /// </summary>
        private void VD_OnLiveInfo(object sender, _IVideoDecoderObjEvents_OnLiveInfoEvent e)
        {
            IsAlive = true;

            System.Diagnostics.Debug.Write("Live " + e.theInfo);
            if (e.theInfo.StartsWith("Status=Login fail"))
            {
                if(e.theInfo.Contains("Too many user login"))
                    ShowLoginFail(e.theInfo);
                else
                {
                    IReloginAttempts++;
                    System.Diagnostics.Debug.WriteLine("Relogin attempts=" + IReloginAttempts);

                    // Show login fail once relogin attempts reach the limit
                    if (IReloginAttempts == AUTO_RELOGIN_COUNT)
                        ShowLoginFail(e.theInfo);
                }
                return;
            }

        }

        /// <summary>
        /// A double click toggles maximize only in a plain live view and only after the session has
        /// reported in. The event is raised before SetHighMedRes flips IsMax, so subscribers still
        /// see the old value.
        /// </summary>
        private void VD_OnLButtonDblClk(object sender, _IVideoDecoderObjEvents_OnLButtonDblClkEvent e)
        {
            if (!IsMapLive && !IsHotPoint && !IsEventMonitor)
            {
                if (IsAlive)
                {
                    if (!IsMax)
                    {
                        OnChannelHighRes(this, Dev);
                    }
                    else
                    {
                        OnChannelMedRes(this, Dev);
                    }

                    SetHighMedRes();
                }
            }
        }

        /// <summary>
        /// Public counterpart of the double-click handler with identical checks, for callers that
        /// trigger the toggle themselves.
        /// </summary>
        public void VD_LeftButtonDblClk()
        {
            if (!IsMapLive && !IsHotPoint && !IsEventMonitor)
            {
                if (IsAlive)
                {
                    if (!IsMax)
                    {
                        OnChannelHighRes(this, Dev);
                    }
                    else
                    {
                        OnChannelMedRes(this, Dev);
                    }

                    SetHighMedRes();
                }
            }
        }

        /// <summary>
        /// Press and drag events are forwarded only when the tile is not maximized and no special
        /// mode is active.
        /// </summary>
        private void VD_OnLButtonDown(object sender, _IVideoDecoderObjEvents_OnLButtonDownEvent e)
        {
            if (!IsMapLive && !IsHotPoint && !IsMax && !IsEventMonitor)
            {
                OnLMouseButtonDown(this, Dev);
            }
        }

        private void VD_OnLButtonUp(object sender, _IVideoDecoderObjEvents_OnLButtonUpEvent e)
        {
            if (!IsMapLive && !IsHotPoint && !IsMax && !IsEventMonitor)
            {
                // A parent NVR/DVR grid tile raises nothing on release. Any other tile raises
                // OnLMouseButtonUp and then mutes both audio directions on VD.
                if (!(Dev.DeviceChannel == "0" && (Dev.IsNVR == "1" || Dev.IsDVR == "1")))
                {
                    OnLMouseButtonUp(this, Dev);

                    // mute audio onlbuttonup
                    SetAudio(false);
                    SetAudioOut(false);
                }
            }
        }

        private void VD_OnMouseMove(object sender, _IVideoDecoderObjEvents_OnMouseMoveEvent e)
        {
            // theButton 1 during a move is forwarded as a drag, and a buttonless move (0) checks
            // the close zone instead. Example: VD width 320 with x 300 and y 10 gives 320 - 300 =
            // 20 ≤ 32 and 10 ≤ 16, so OnCloseHover fires. The zone check also runs for map,
            // maximized or event-monitor tiles and is skipped only for hot point and IType 1.
            if (!IsMapLive && !IsMax && !IsHotPoint && !IsEventMonitor && e.theButton == 1)
            {
                OnMouseMove(this, Dev);
            }
            else
            {
                if (!IsHotPoint && IType != 1 && e.theButton == 0)
                {
                    int iWidth = this.VD.Width;
                    if (((iWidth - e.theXPos) <= 32) && e.theYPos <= 16)
                    {
                        OnCloseHover(this, Dev);
                    }
                }
            }            
        }

        private void VD_OnRButtonUp(object sender, _IVideoDecoderObjEvents_OnRButtonUpEvent e)
        {
            // Map, event-monitor and IType 1 tiles ignore right clicks. A maximized tile forwards
            // them only when Dev is a parent DVR.
            if (IsMapLive || IsEventMonitor || IType == 1)
                return;

            if (!IsMax || (Dev.IsParent && Dev.IsDVR == "1"))
                OnRMouseButtonUp(this, Dev);
        }


        /// <summary>
        /// Replaces everything in bg, including the border that holds the video host, with a status
        /// image on black. Only the generic failure image gets a click handler and a hand cursor
        /// for retrying; the too-many-users image has neither.
        /// </summary>
        private void ShowLoginFail(string strStatus)
        {
            bg.Children.Clear();

            Image imgVideoLoss = new Image();

            if (strStatus.Contains("Too many user login"))
            {
                imgVideoLoss.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/too-many-users.png"));
                imgVideoLoss.ToolTip = "Too many users.";
            }
            else
            {
                imgVideoLoss.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/vloss.png"));
                imgVideoLoss.MouseLeftButtonUp += Image_MouseLeftButtonUp;
                imgVideoLoss.Cursor = System.Windows.Input.Cursors.Hand;
                imgVideoLoss.ToolTip = "Login failed. Click to refresh.";
            }
            

            bg.Background = Brushes.Black;
            bg.Children.Add(imgVideoLoss);
        }

        // Login fail image left click
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Resetting to -1 lets the next run again show the image on its fourth failure. The
            // border goes back into bg before reopening, so the video area returns while the
            // decoder reconnects.
            IReloginAttempts = -1;

            bg.Children.Clear();
            bg.Children.Add(border);

            // Reopens only VD, with the same proxy-or-device choice and port arithmetic as
            // InitVideoDecoder; the rest of the decoder configuration is kept.
            if (IsStreamMediaServer && Pxy != null && !(Dev.DeviceChannel == "0" && (Dev.IsNVR == "1" || Dev.IsDVR == "1")))
            {
                VD.SetLiveConfig(0, 8, 0, 1, 1);
                VD.SetLiveConfig(0, 9, 1, 0, 0);
                VD.LiveOpen(0, Pxy.Ip, int.Parse(Pxy.Port), Pxy.Account, Pxy.Password);
            }
            else
            {
                int devicePort = int.Parse(Dev.DevicePort);


                if (Dev.IsNVR == "1")
                    devicePort -= int.Parse(Dev.DeviceChannel);


                if (Dev.Path != "0")
                {
                    VD.SetLiveConfig(0, 8, 0, 1, 1);
                    VD.SetLiveConfig(0, 9, 1, 0, 0);
                }

                VD.LiveOpen(0, Dev.DeviceIp, devicePort, Dev.DeviceUsername, Dev.DevicePassword);
            }

        }


        /// <summary>
        /// Toggles between high and medium resolution. In proxy mode, a plain camera swaps decoders
        /// in the host, building VDHigh on first use, while NVR/DVR tiles only flip IsMax.
        /// Otherwise a query is built from the device type and sent to the device through
        /// VD.SetParameter.
        /// </summary>
        private void SetHighMedRes()
        {
            if (IsStreamMediaServer && Pxy != null && !(Dev.DeviceChannel == "0" && (Dev.IsNVR == "1" || Dev.IsDVR == "1")))
            {
                if (!IsMax)
                {
                    IsMax = true;
                    if (Dev.IsNVR == "0" && Dev.IsDVR == "0")
                    {
                        if (VDHigh == null)
                        {
                            // Dispatcher.Invoke runs the build synchronously on the control's UI
                            // thread, where the WinForms control is created and assigned to the
                            // host.
                            this.Dispatcher.Invoke((Action)delegate
                            {
                                InitVideoDecoderHigh();
                            });
                        }
                        else
                        {
                            host.Child = VDHigh;
                        }
                    }
                }
                else
                {
                    IsMax = false;
                    if (Dev.IsNVR == "0" && Dev.IsDVR == "0")
                    {
                        host.Child = VD;
                    }
                }
                return;
            }

            // main tags the query form: NVR, DVR, "pro" when Profile contains "Profile", "res"
            // when it contains "ResolutionIndependent", or "old" for anything else.
            String main = "";
            String user = Dev.DeviceUsername;
            String password = Dev.DevicePassword;
            String query = "";

            if (Dev.IsNVR == "1" || Dev.IsDVR == "1")
            {
                main = Dev.IsNVR == "1" ? "NVR" : "DVR";
                query += "video_source: ";
            }
            else
            {
                if (Dev.Profile.Contains("Profile"))
                {
                    main = "pro";
                    query += "profile=";
                }
                else if (Dev.Profile.Contains("ResolutionIndependent"))
                {
                    main = "res";
                    query += "resolution=";
                }
                else
                {
                    main = "old";
                    query += "resolution=";
                }
            }

            if (!IsMax)
            {
                IsMax = true;

                // Maximizing NVR channel "2" sends "video_source: RECORD&CH=2". A DVR sends
                // "video_source: RECORD", a CRLF, then "video_ch: 2", and a profile camera sends
                // "profile=1".
                if (main == "NVR")
                {
                    query += "RECORD&CH=" + Dev.DeviceChannel;
                }
                else if (main == "DVR")
                {
                    query += "RECORD\r\nvideo_ch: " + Dev.DeviceChannel;
                }
                else if (main == "pro")
                {
                    query += "1";
                }
                else if (main == "res")
                {
                    query += "HD1080P";
                }
                else if (main == "old")
                {
                    query += "SXGA";
                }

                {
                    String param = String.Format(@"http://{0}:{1}/OPTION:SET_PARAMETER&{2}", Dev.DeviceIp, Dev.DevicePort, query);

                    System.Diagnostics.Debug.WriteLine(param);

                    // When maximizing, the request is skipped for a parent DVR on channel "0" and
                    // for any custom Path.
                    if (!(Dev.DeviceChannel == "0" && Dev.IsDVR == "1") &&
                        Dev.Path == "0")
                    {
                        VD.SetParameter(0, user, password, param);
                    }
                }
            }
            else
            {
                // Restoring asks for PC, profile 2 or VGA. This request is skipped only for a
                // parent DVR on channel "0", whatever the Path.
                IsMax = false;
                if (main == "NVR")
                {
                    query += "PC&CH=" + Dev.DeviceChannel;
                }
                else if (main == "DVR")
                {
                    query += "PC\r\nvideo_ch: " + Dev.DeviceChannel;
                }
                else if (main == "pro")
                {
                    query += "2";
                }
                else if (main == "res")
                {
                    query += "VGA";
                }
                else if (main == "old")
                {
                    query += "VGA";
                }

                {
                    String param = String.Format(@"http://{0}:{1}/OPTION:SET_PARAMETER&{2}", Dev.DeviceIp, Dev.DevicePort, query);

                    if (!(Dev.DeviceChannel == "0" && Dev.IsDVR == "1"))
                    {
                        VD.SetParameter(0, user, password, param);
                    }
                }
            }
        }
        /// <summary>
        /// Sets high resolution outright rather than toggling, then raises OnChannelHighRes on both
        /// the proxy and direct routes. Its NVR query has no space after the colon: channel "2"
        /// gives "video_source:RECORD&amp;CH=2". A DVR gets "video_source: RECORD", a CRLF, then
        /// "video_ch: 2".
        /// </summary>
        public void SetHighRes()
        {
            if (IsStreamMediaServer && Pxy != null && !(Dev.DeviceChannel == "0" && (Dev.IsNVR == "1" || Dev.IsDVR == "1")))
            {
                IsMax = true;
                if (Dev.IsNVR == "0" && Dev.IsDVR == "0")
                {
                    if (VDHigh == null)
                    {
                        this.Dispatcher.Invoke((Action)delegate
                        {
                            InitVideoDecoderHigh();
                        });
                    }
                    else
                    {
                        host.Child = VDHigh;
                    }
                }
                OnChannelHighRes(this, Dev);
                return;
            }

            String main = "";
            String user = Dev.DeviceUsername;
            String password = Dev.DevicePassword;
            String query = "";

            if (Dev.IsNVR == "1" || Dev.IsDVR == "1")
            {
                main = "VR";
                query += "video_source:";
            }
            else
            {
                if (Dev.Profile.Contains("Profile"))
                {
                    main = "pro";
                    query += "profile=";
                }
                else if (Dev.Profile.Contains("ResolutionIndependent"))
                {
                    main = "res";
                    query += "resolution=";
                }
                else
                {
                    main = "old";
                    query += "resolution=";
                }
            }

            IsMax = true;

            if (main == "VR")
            {
                query += Dev.IsDVR == "1" ? " RECORD\r\nvideo_ch: " + Dev.DeviceChannel : "RECORD&CH=" + Dev.DeviceChannel;
            }
            else if (main == "pro")
            {
                query += "1";
            }
            else if (main == "res")
            {
                query += "HD1080P";
            }
            else if (main == "old")
            {
                query += "SXGA";
            }


            {
                String param = String.Format(@"http://{0}:{1}/OPTION:SET_PARAMETER&{2}", Dev.DeviceIp, Dev.DevicePort, query);

                // This request is sent even for a custom Path; only a parent DVR on channel "0" is
                // skipped.
                if (!(Dev.DeviceChannel == "0" && Dev.IsDVR == "1"))
                {
                    VD.SetParameter(0, user, password, param);
                }
            }

            OnChannelHighRes(this, Dev);
        }

        /// <summary>
        /// Sets medium resolution: in proxy mode a plain camera gets VD back in the host, otherwise
        /// PC, profile 2 or VGA is requested through VD. No event is raised.
        /// </summary>
        public void SetMedRes()
        {
            if (IsStreamMediaServer && Pxy != null && !(Dev.DeviceChannel == "0" && (Dev.IsNVR == "1" || Dev.IsDVR == "1")))
            {
                IsMax = false;
                if (Dev.IsNVR == "0" && Dev.IsDVR == "0")
                {
                    host.Child = VD;
                }
                return;
            }

            String main = "";
            String user = Dev.DeviceUsername;
            String password = Dev.DevicePassword;
            String query = "";

            if (Dev.IsNVR == "1" || Dev.IsDVR == "1")
            {
                main = "VR";
                query += "video_source:";
            }
            else
            {
                if (Dev.Profile.Contains("Profile"))
                {
                    main = "pro";
                    query += "profile=";
                }
                else if (Dev.Profile.Contains("ResolutionIndependent"))
                {
                    main = "res";
                    query += "resolution=";
                }
                else
                {
                    main = "old";
                    query += "resolution=";
                }
            }
            IsMax = false;

            if (main == "VR")
            {
                query += Dev.IsDVR == "1" ? " PC\r\nvideo_ch: " + Dev.DeviceChannel : "PC&CH=" + Dev.DeviceChannel;
            }
            else if (main == "pro")
            {
                query += "2";
            }
            else if (main == "res")
            {
                query += "VGA";
            }
            else if (main == "old")
            {
                query += "VGA";
            }


            {
                String param = String.Format(@"http://{0}:{1}/OPTION:SET_PARAMETER&{2}", Dev.DeviceIp, Dev.DevicePort, query);

                if (!(Dev.DeviceChannel == "0" && Dev.IsDVR == "1"))
                {
                    VD.SetParameter(0, user, password, param);
                }
            }
        }

        /// <summary>
        /// Requests the low stream: in proxy mode a plain camera hosts VDLow, built on first use,
        /// and otherwise MOBILE, profile 3 or QVGA is sent through VD. IsMax is not changed, so a
        /// later double click still toggles from its previous state.
        /// </summary>
        public void SetLowRes()
        {

            if (IsStreamMediaServer && Pxy != null && !(Dev.DeviceChannel == "0" && (Dev.IsNVR == "1" || Dev.IsDVR == "1")))
            {
                if (Dev.IsNVR == "0" && Dev.IsDVR == "0")
                {
                    if(VDLow == null)
                    {
                        this.Dispatcher.Invoke((Action)delegate
                        {
                            InitVideoDecoderLow();
                        });
                    }
                    else
                    {
                        host.Child = VDLow;
                    }
                }
                return;
            }

            String main = "";
            String user = Dev.DeviceUsername;
            String password = Dev.DevicePassword;
            String query = "";

            if (Dev.IsNVR == "1" || Dev.IsDVR == "1")
            {
                main = "VR";
                query += "video_source:";
            }
            else
            {
                if (Dev.Profile.Contains("Profile"))
                {
                    main = "pro";
                    query += "profile=";
                }
                else if (Dev.Profile.Contains("ResolutionIndependent"))
                {
                    main = "res";
                    query += "resolution=";
                }
                else
                {
                    main = "old";
                    query += "resolution=";
                }
            }



            if (main == "VR")
            {
                // DVR channel "4" gives "video_source: MOBILE", a CRLF, then "video_ch: 4"; an NVR
                // gives "video_source:MOBILE&CH=4".
                query += Dev.IsDVR == "1" ? " MOBILE\r\nvideo_ch: " + Dev.DeviceChannel : "MOBILE&CH=" + Dev.DeviceChannel;
            }
            else if (main == "pro")
            {
                query += "3";
            }
            else if (main == "res")
            {
                query += "QVGA";
            }
            else if (main == "old")
            {
                query += "QVGA";
            }


            {
                String param = String.Format(@"http://{0}:{1}/OPTION:SET_PARAMETER&{2}", Dev.DeviceIp, Dev.DevicePort, query);

                if (!(Dev.DeviceChannel == "0" && Dev.IsDVR == "1"))
                {
                    VD.SetParameter(0, user, password, param);
                }
            }
        }

        /// <summary>
        /// An empty path does nothing. Otherwise a folder named after the current second is created
        /// under &lt;path&gt;\CMS. VD then saves the current frame as
        /// &lt;DeviceId&gt;_&lt;DeviceName&gt;_&lt;ffff&gt;.jpg, where ffff is the ten-thousandths
        /// of a second. Exceptions while creating the folder or saving are logged and swallowed,
        /// and the save call's return code is only logged.
        /// </summary>
        public void SaveSnapshot(string strSnapshotPath)
        {
            if (strSnapshotPath != "")
            {
                // Hyphens stand in for colons in the time because colons are not allowed in
                // Windows folder names.
                string strSnapshotFolder = string.Format("{0}\\CMS\\{1}\\", strSnapshotPath, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"));
                try
                {
                    if (!Directory.Exists(strSnapshotFolder))
                        Directory.CreateDirectory(strSnapshotFolder);
                    Debug.WriteLine(string.Format("{0}\\{1}_{2}_{3}.jpg", strSnapshotFolder, Dev.DeviceId, Dev.DeviceName, DateTime.Now.ToString("ffff")));
                    int iRet = VD.SaveCurrentImage(0, string.Format("{0}\\{1}_{2}_{3}.jpg",
                        strSnapshotFolder, Dev.DeviceId, Dev.DeviceName, DateTime.Now.ToString("ffff")), SNAPSHOT_FORMAT);
                    Debug.WriteLine("RETURN: " + iRet);
                }
                catch (Exception e)
                {
                    Debug.WriteLine("EXCEPTION IN SaveSnapshot: " + e.Message);
                }
            }
        }  
 
        /// <summary>
        /// Hot-point mode is on only when iHotPointOn is 1; option 5 then gets machine type 2 for a
        /// DVR, 3 for an NVR, or 0 otherwise. The channel is DeviceChannel for a DVR or NVR and 1
        /// for other devices. Any other value clears IsHotPoint, which suppresses the mouse events
        /// above. The flag is updated even when VD is null.
        /// </summary>
        public void SetHotPoint(int iHotPointOn)
        {
            int machineType = 0;
            int machineChannel = 1;

            if (Dev.IsDVR == "1")
            {
                machineType = 2;
                machineChannel = int.Parse(Dev.DeviceChannel);
            }
            else if (Dev.IsNVR == "1")
            {
                machineType = 3;
                machineChannel = int.Parse(Dev.DeviceChannel);
            }

            if (VD != null)
                VD.SetLiveConfig(0, 5, iHotPointOn, machineType, machineChannel);

            if (iHotPointOn == 1)
            {
                IsHotPoint = true;
            }
            else
            {
                IsHotPoint = false;
            }
        }

        /// <summary>
        /// Same as the overload above with caller-chosen type and channel; this overload requires
        /// VD to exist.
        /// </summary>
        public void SetHotPoint(int iHotPointOn, int iMachineType, int iChannel)
        {
            VD.SetLiveConfig(0, 5, iHotPointOn, iMachineType, iChannel);

            if (iHotPointOn == 1)
            {
                IsHotPoint = true;
            }
            else
            {
                IsHotPoint = false;
            }
        }

        /// <summary>
        /// Calls only VD, and writes the log line even when VD is null.
        /// </summary>
        public void SetAudio(bool isAudioOn)
        {
            if (isAudioOn)
            {
                if (VD != null)
                    VD.AudioOn(0);
                System.Diagnostics.Debug.WriteLine(Dev.DeviceName + " set AudioOn");
            }
            else
            {
                if (VD != null)
                    VD.AudioOff(0);
                System.Diagnostics.Debug.WriteLine(Dev.DeviceName + " set AudioOff");
            }
        }

        /// <summary>
        /// Same pattern for the outgoing audio direction, again only on VD.
        /// </summary>
        public void SetAudioOut(bool isAudioOutOn)
        {
            if (isAudioOutOn)
            {
                if (VD != null)
                    VD.AudioOutOn(0);
                System.Diagnostics.Debug.WriteLine(Dev.DeviceName + " set AudioOutOn");
            }
            else
            {
                if (VD != null)
                    VD.AudioOutOff(0);
                System.Diagnostics.Debug.WriteLine(Dev.DeviceName + " set AudioOutOff");
            }
        }

        /// <summary>
        /// Writes the new name into the shared Device record, then retitles one slot of VD using
        /// the same mapping prefix and one-based slot rule as InitVideoDecoder. Per-slot grid
        /// titles and the titles on VDHigh and VDLow are left as they were.
        /// </summary>
        public void RenameDevice(String name)
        {
            Dev.DeviceName = name;
            int deviceChannel = 0;

            deviceChannel = Int32.Parse(Dev.DeviceChannel) - 1;
            if (deviceChannel < 0)
                deviceChannel = 0;

            String sMapping = "";
            
            if (Dev.MappingId != "-1" && IType == 0)
                sMapping = String.Format("CH: {0}, ", Dev.MappingId);

            Debug.WriteLine(this.IsVisible);
            Debug.WriteLine(deviceChannel + "_" + String.Format("{0}{1}", sMapping, Dev.DeviceName));
            VD.SetChannelTitle(deviceChannel, String.Format("{0}{1}", sMapping, Dev.DeviceName));
        }

        /// <summary>
        /// Releases, closes and disposes each decoder that exists, in that order, and nulls its
        /// field, so a second call does nothing more. Clearing IsAlive makes double clicks ignored
        /// until a new session reports in.
        /// </summary>
        public void Close()
        {
            if (VD != null)
            {
                VD.Release(0);
                VD.LiveClose(0);
                VD.Dispose();
                VD = null;
            }

            if (VDHigh != null)
            {
                VDHigh.Release(0);
                VDHigh.LiveClose(0);
                VDHigh.Dispose();
                VDHigh = null;
            }

            if (VDLow != null)
            {
                VDLow.Release(0);
                VDLow.LiveClose(0);
                VDLow.Dispose();
                VDLow = null;
            }

            IsAlive = false;
        }

    }
}
