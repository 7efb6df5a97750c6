/*
 * Declares the shared state of the partial MainWindow class. It imports Win32 functions for
 * bringing windows to the front, changing their style and moving them into another window, and
 * holds the processes and WinForms panels those functions work on. It also holds WCF service
 * hosts, dialogs, background workers, dispatcher timers, and many flags, counters, strings and
 * collections for the session, devices and layout. Apart from DraggedDeviceId and _panelLoading,
 * no field gets a value here, so each reference starts as null, each number as zero and each bool
 * as false until other code of the class assigns it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using VMS.Helpers;
using System.Management;
using System.Windows.Threading;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Resources;
using Microsoft.Win32;
using WpfWin = System.Windows.Window;
using WinFormsPanel = System.Windows.Forms.Panel;
using System.Globalization;
using System.ServiceModel;
using System.Threading;
using System.ServiceModel.Description;
using System.Runtime.InteropServices;
using DataAccessLibrary;
using AdvOCXPlayer;
using QDCCSLive_Interop;
using VMS.Popups;

namespace VMS
{
    /// <summary>
    /// Wpf MainWindow.xaml
    /// </summary>
    public partial class MainWindow : INotifyPropertyChanged
    {



        #region Declare variables

        #region Referenced imports

        #region Window Title Bar DLLs

        /// <summary>
        /// Returns false when Windows refuses to bring the window to the foreground. SetLastError =
        /// true lets Marshal.GetLastWin32Error read the reason afterwards.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// ExactSpelling makes the runtime bind to this exact export name, with no A or W suffix
        /// search. The function returns nothing, so a failed switch cannot be detected here.
        /// fAltTab true treats the switch like an Alt+Tab.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

        /// <summary>
        /// With GWL_STYLE as nIndex, this replaces the window's style bits and returns the previous
        /// style, or 0 on failure. Values pass as 32-bit ints.
        /// </summary>
        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Reads the current style so bits can be cleared with a mask instead of overwriting the
        /// whole style. SetLastError = true lets a caller tell a real style of 0 from a failed
        /// call.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// Windows sends WM_SYSCOMMAND for window-menu actions and puts an SC_ code in wParam. The
        /// low four bits of that code are used by the system, so wParam is normally masked with
        /// 0xFFF0 before it is compared with SC_MOVE or SC_RESTORE.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_MOVE = 0xF010;
        private const int SC_RESTORE = 0xF120;
        #endregion

        #region Embed PTZ and Events Panel DLLs
        
        /// <summary>
        /// Makes hWndParent the new parent of hWnd, so the window then draws inside the parent's
        /// client area. It returns the previous parent, or IntPtr.Zero on failure. A WinForms Panel
        /// exposes such a parent through its Handle property.
        /// </summary>
        [DllImport("user32")]
        private static extern IntPtr SetParent(IntPtr hWnd, IntPtr hWndParent);
        /// <summary>
        /// These flags are OR-ed into SetWindowPos's uFlags: 4 | 16 = 20 keeps the current Z order
        /// and does not activate the window that is moved.
        /// </summary>
        private const int SWP_NOZORDER = 4;
        private const int SWP_NOACTIVATE = 16;
        /// <summary>
        /// GWL_STYLE selects the style slot for GetWindowLong and SetWindowLong.
        /// </summary>
        const int GWL_STYLE = -16;
        const int WS_CAPTION = 0xC00000;
        /// <summary>
        /// WS_CAPTION | WS_THICKFRAME = 0xC40000. Clearing it with style &amp; ~0xC40000 removes
        /// both the title bar and the sizing border, which leaves a bare window that can fill a
        /// host panel.
        /// </summary>
        const int WS_THICKFRAME = 0x40000;

        /// <summary>
        /// For a child window, X and Y are measured from the parent's client area, and cx and cy
        /// set the new size. hWndInsertAfter is ignored when SWP_NOZORDER is in uFlags.
        /// </summary>
        [DllImport("user32")]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

        /// <summary>
        /// Constant wait values for embedding and resizing. They cannot be changed at run time, so
        /// any tuning needs a rebuild.
        /// </summary>
        private const int EMBED_PROCESS_SHORT_WAIT_TIME = 2000;
        private const int EMBED_PROCESS_LONG_WAIT_TIME = 3000;
        private const int RESIZE_PROCESS_WAIT_TIME = 10;


        #endregion

        #region Client DLLs

        /// <summary>
        /// nIndex selects which capability of the device context to return, such as its logical
        /// pixels per inch. The result is a plain int.
        /// </summary>
        [DllImport("gdi32.dll")]
        static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        /// <summary>
        /// The usual call pattern is two calls. The first call passes a zero-length buffer, fails
        /// and writes the needed size to returnLength; the second call passes an unmanaged buffer
        /// of that size. SetLastError = true exposes the insufficient-buffer error from the first
        /// call.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr tokenHandle, TokenInformationClass tokenInformationClass, IntPtr tokenInformation, int tokenInformationLength, out int returnLength);

        #endregion

        #endregion

        #region Windows Panels

        /// <summary>
        /// A WinForms Panel can be a parent for SetParent because it owns a native window handle. A
        /// Process object stays usable after its process exits, but HasExited throws if no process
        /// was ever started through it.
        /// </summary>
        private System.Windows.Forms.Panel PanelHost;
        private Process ProcessLive;

        /// <summary>
        /// These are two separate lists with nothing tying them together. Any code that matches
        /// panels to processes by index must add and remove entries in both lists in the same
        /// order.
        /// </summary>
        private List<System.Windows.Forms.Panel> ListPanel;
        private List<Process> ListProcess;

        #endregion

        #region Grid Layout

        /// <summary>
        /// Keeping the grid and its definitions in fields lets code change column widths and row
        /// heights later without searching the visual tree.
        /// </summary>
        private Grid GridBigLayout;
        private ColumnDefinition Col1;
        private ColumnDefinition Col2;
        private RowDefinition Row1;
        private RowDefinition Row2;

        #endregion

        /// <summary>
        /// Static and public, so every MainWindow instance shares one DataAccess and outside code
        /// can reach it as MainWindow.DataAccess. The field has the same name as its type, which C#
        /// allows: the name resolves to either the field or the type, depending on use.
        /// </summary>
        public static DataAccess DataAccess;
        

 
        #region Service

        /// <summary>
        /// A ServiceHost receives calls only after Open, and it holds its endpoint until it is
        /// closed or aborted. Each host is declared beside the service instance it goes with.
        /// </summary>
        private Helpers.MessageService MsgService;
        private ServiceHost SvcHost;

        private Helpers.MessageService MsgServiceEvent;
        private ServiceHost SvcHostEvent;


        /// <summary>
        /// Both dictionaries use int keys, so a service and its host can be looked up under the
        /// same key. Entries should be added and removed in pairs.
        /// </summary>
        private Dictionary<int, Helpers.MessageService> DictMsgService;
        private Dictionary<int, ServiceHost> DictSvcHost;
        
        
        #endregion


        #region Struct variables

        /// <summary>
        /// Compile-time limits and defaults. They are const, so they are copied into every place
        /// that uses them.
        /// </summary>
        private const int MAX_DEVICE_NAME = 32;
        private const int MAX_DEVICES = 256;
        private const int INT_PAGE_LIMIT = 100;
        private const string DEFAULT_USERNAME = "admin";
        private const string DEFAULT_PASSWORD = "admin";
        #endregion

        #region Windows



        /// <summary>
        /// A WPF Window that has been closed cannot be shown again: Show throws. A field reused
        /// after Close must be given a new instance first.
        /// </summary>
        private Controller Controller;
        private Splash SplashBox;
        private Init InitDialog;
        private Config DialogConfig;
        private ActivateVMS DialogActivateVMS;
        private ActivatePlugin DialogActivatePlugin;
        private AddChannels DialogAddChannels;
        private AddDevice DialogManuallyAddDevice;
        private AddEditUser DialogAddEditUser;
        private AddEditUserGroup DialogAddEditUserGroup;
        private PickDateTime DialogPickDateTime;
        private EZDevices DialogEZDevices;
        private FullScreenControl DialogFullScreen;
        private Sync SyncWindow;

        private MapSetup UCMapSetup;

        private Border BorderSetAsMap;
        private Border BorderMap;
        private Border BorderSetAsMapLive;

        /// <summary>
        /// These converters turn strings such as "#FF0000" or "1,2,1,2" into a Brush or a
        /// Thickness. ConvertFromString throws on text it cannot parse.
        /// </summary>
        private BrushConverter BrushConvert;
        private ThicknessConverter ThickConvert;

        private Image ImgMapSetup;
        private Image ImgMapLiveSetup;

        private Map UCMap;
        private PopupMap WindowMap;
        #endregion

        #region BackgroundWorker

        /// <summary>
        /// Each worker runs DoWork on a thread-pool thread. When RunWorkerAsync is called from the
        /// UI thread, RunWorkerCompleted and ProgressChanged come back on that thread. Calling
        /// RunWorkerAsync again while IsBusy is true throws InvalidOperationException.
        /// </summary>
        private BackgroundWorker WorkerActivate;
        private BackgroundWorker WorkerLimit;
        private BackgroundWorker WorkerOnline;
        private BackgroundWorker WorkerAdder;
        private BackgroundWorker WorkerAdderManual;
        private BackgroundWorker WorkerAdderEZ;
        private BackgroundWorker WorkerBackup;
        private BackgroundWorker WorkerBackupConfig;
        private BackgroundWorker WorkerChannels;
        private BackgroundWorker WorkerPreset;
        private BackgroundWorker WorkerScanner;
        private BackgroundWorker WorkerStatus;
        private BackgroundWorker WorkerStartRecord;
        private BackgroundWorker WorkerStopRecord;
        private BackgroundWorker WorkerUpdate;
        private BackgroundWorker WorkerSilentUpdate;
        private BackgroundWorker Worker80X;
        private BackgroundWorker WorkerCheckNewVersion;
        private BackgroundWorker WorkerRefreshStatus;
        private BackgroundWorker WorkerEditDevice;
        private BackgroundWorker WorkerRecData;
        private BackgroundWorker WorkerAlarm;
        private BackgroundWorker WorkerInit;
        #endregion

        #region DispatcherTimer

        /// <summary>
        /// DispatcherTimer raises Tick on the dispatcher thread that created it, so handlers may
        /// change controls directly. It keeps ticking until Stop is called or IsEnabled is set to
        /// false.
        /// </summary>
        private DispatcherTimer TimerLiveDrag;
        private DispatcherTimer TimerLiveDrop;
        private DispatcherTimer TimerHighRes;
        private DispatcherTimer TimerPlayback;
        private DispatcherTimer TimerLiveOpen;
        private DispatcherTimer TimerRestartRecord;
        private DispatcherTimer TimerEditIP;
        private DispatcherTimer TimerRecordSetting;
        private DispatcherTimer TimerRecordStatus;
        private DispatcherTimer TimerKeepDBAlive;
        private DispatcherTimer TimerNewVersion;
        private DispatcherTimer TimerDataSync;
        // Embed process panel
        private DispatcherTimer TimerProcessResize;
        private DispatcherTimer TimerEventResize;
        private DispatcherTimer TimerEventList;
        private DispatcherTimer TimerEventLive;
        private DispatcherTimer TimerDrag;
        private DispatcherTimer TimerSelectClickedLive;
        private DispatcherTimer TimerRecData;
        private DispatcherTimer TimerRecStream;
        /// <summary>
        /// Unlike the timers above, System.Timers.Timer raises Elapsed on thread-pool threads
        /// unless SynchronizingObject is set. Any UI work from it must go through the Dispatcher.
        /// </summary>
        private System.Timers.Timer OnlineTimer;
        #endregion

        private CultureInfo CurrentCulture;

        /// <summary>
        /// One Process reference per external tool. Calling Kill or HasExited on an instance with
        /// no started process throws, and disposing the object releases its handle without ending
        /// the process.
        /// </summary>
        private Process RecordProcess;
        private Process RecordSettingProcess;
        private Process EEPlaybackProcess;
        private Process EERecordPlaybackProcess;
        private Process AudioGroupProcess;
        private Process EmapLiveProcess;
        private Process CustomLiveProcess;

        private ToolTip TooltipIp;

        private Storyboard SBSlideDevices;

        #endregion




        #region Main variables

        /// <summary>
        /// TaskbarManager gives access to the window's taskbar button, such as its progress state
        /// and overlay icon.
        /// </summary>
        private Microsoft.WindowsAPICodePack.Taskbar.TaskbarManager Taskbar;

        
        /// <summary>
        /// MediaPlayer plays media without a visual element. It is a DispatcherObject, so it must
        /// be used from the thread that created it.
        /// </summary>
        private MediaPlayer MPlayerEvent;

        /// <summary>
        /// All these flags start false, so each one reads as "not yet" until code sets it.
        /// </summary>
        private bool IsUserLogin;
        private bool IsLeftPanelVisible;
        private bool IsRightPanelVisible;
        private bool IsDeviceScanned;
        private bool IsPtzDirectionPressed;
        private bool IsPreparePTZConsole;
        private bool IsMDTimerTicked;
        private bool IsAddNewChannel;
        private bool IsSuccessAddDevice;
        private bool IsRestartRecord;
        private bool IsMediumRes;
        private bool IsTiltDragStarted;
        private bool IsPanDragStarted;
        private bool IsStreamMediaServer;
        private bool IsSoftwareDecoding;
        private bool IsPlus;
        private bool IsAct;
        private bool IsAdmin;
        private bool IsCustomColor;
        private int ILicenseType;
        private bool IsParentDev;

        /// <summary>
        /// Integer levels, ids and counters start at 0. A real value of 0 cannot be told apart from
        /// one that was never set.
        /// </summary>
        private int ICurrentUserLvl;
        
        private int IActiveLayoutId;
        private int IActiveLayoutCh;
        private int ICurrentLayoutPage;
        private int IRecOk;
        private int IRecNo;
        private int IRecRe;
        private int IRecordingChannels;
        private int IHDTimerCount;
        private int ITabItemIndex;
        private int IActivateSuccess;
        private int IWaitNewAddress;
        private int IWaitRecordStatus;
        private int IEventMonitor;
        private int IACTiID;
        /// <summary>
        /// Width values start at 0.0. A ratio that is read before it is set gives 0, or Infinity or
        /// NaN if used as a divisor.
        /// </summary>
        private double DFullWindowWidth;
        private double DWidthRatio;
        private double DLeftColumnWidth;
        private double DMiddleColumnWidth;
        private double DSpaceColumnWidth;
        private double DRightColumnWidth;

        /// <summary>
        /// Permissions and account flags are stored as strings, not bools. Every test of them is a
        /// string comparison, and each one is null until assigned.
        /// </summary>
        private string StrCurrentUserId;
        private string StrCurrentUserNickName;
        private string StrCurrentEzUsername;
        private string StrCurrentEzPassword;
        private string StrAllowAddDevice;
        private string StrAllowDeviceWeb;
        private string StrAllowAddMember;
        private string StrAllowChangePassword;
        private string StrAllowLive;
        private string StrAllowPlayback;
        private string StrAllowBackup;
        private string StrAllowRecord;
        private string StrIsWindowsAccount;
        private string StrAccountType;
        private string StrMainMessage;
        private string StrSubMessage;

        private string StrEditIp;
        private string StrEditPort;
        private string StrNewIp;
        private string StrNewPort;
        private string StrNewUsername;
        private string StrNewPassword;
        private string StrCurrentLiveType;
        private string StrCurrentPB;
        private string StrPBDeviceId;
        
        private string StrBeginTime;
        private string StrEndTime;
        private string StrBackupPath;
        private string StrBackupResponse;
        private string StrBackupConfigResponse;
        private string StrLang;
        private string StrRecSettingStat;

        private string StrLoginPrompt;

        private string StrAddedNvrIp;
        private string StrDBClass;
        private string StrSyncTime;
        private string StrCurrentEmapPopupLiveId;
        private string StrLayoutPos;
        private string StrMaxMapID;

        private string StrRTSP;

        private string StrCurrentHDD;

        /// <summary>
        /// Holds one bool per expander. An index only stays valid while the expanders keep the same
        /// order.
        /// </summary>
        private List<bool> ListExpanderState;

        private List<int> ListAddChannels;
        private List<int> ListVloss;
        private List<int> ListNotAddedVloss;
        private List<string> ListExceededRec;
        private List<string> ListOpenedMapId;

        private List<Border> ListBorder;

        /// <summary>
        /// Non-generic IList, the same type WPF's ListBox.SelectedItems returns. Its items are
        /// object and must be cast to Device.
        /// </summary>
        private IList ListSelectedDevices;

        private List<Device> ListCannotLive;
        private List<Device> ListNotAllowLive;

        private List<Device> ListCannotGroup;
        private List<Device> ListNotAllowGroup;

        private List<Map> ListUCMap;
        private List<Live> ListUCLive;

        /// <summary>
        /// Hashtable keys and values are object. Reading a missing key returns null instead of
        /// throwing, unlike the Dictionary fields below.
        /// </summary>
        private Hashtable HTMap;
        private Hashtable HTLive;

        /// <summary>
        /// A Dictionary indexer throws KeyNotFoundException for a missing key, so lookups that may
        /// miss need TryGetValue or ContainsKey.
        /// </summary>
        private Dictionary<int, ToggleButton> DictLayoutButton;
        private Dictionary<int, ToggleButton> DictFullScreenLayoutButton;
        private Dictionary<string, Border> DictMapLive;
        private Dictionary<string, Device> DictStartedRec;
        private Dictionary<string, Process> DictEZProcess;
        private Dictionary<string, int> DictMultiDisplay;

        /// <summary>
        /// Starts as DateTime.MinValue until a recording start time is stored.
        /// </summary>
        private DateTime DTRecordStarted;

        private Device CurrentLiveDevice;
        private Device CurrentPTZDevice;
        private Device AddChannelDevice;
        private Device ScaledDevice;
        private Device SelectedDevice;
        private Device SelectedDevicePB;
        private Device ContextDevice;

        private Device ClickedLiveDevice;
        private Device orlSelectDev;

        private Group CurrentLiveGroup;

        private Map ScaledMap;
        #endregion

        #region Init variables

        /// <summary>
        /// State for adding devices: options, counts, naming prefix, and the name, address, port
        /// and credentials for scanned and manually entered devices.
        /// </summary>
        private bool IsInit;
        private bool IsResetFramerate;
        private bool IsResetBitrate;
        private bool IsLocal;
        private bool IsManualDeviceCustom;
        private bool IsEZAdded;

        private int INewDeviceStatus;
        private int INewDeviceChannels;
        private int IAddDeviceCount;

        private string StrDevicePrefix;
        private string StrDeviceUsername;
        private string StrDevicePassword;
        private string StrCustomModel;

        private string StrNewDeviceName;
        private string StrNewDeviceIp;
        private string StrNewDevicePort;

        private string StrManualDeviceName;
        private string StrManualDeviceIp;
        private string StrManualDevicePort;
        private string StrManualDeviceUser;
        private string StrManualDevicePass;

        /// <summary>
        /// Like ListSelectedDevices, a non-generic IList whose items need casting.
        /// </summary>
        private IList ListSelectedScannedDevices;

        /// <summary>
        /// Three separate lists of names and addresses. They only match by index if code adds to
        /// them together.
        /// </summary>
        private List<string> ListCurrentlyAddedName;
        private List<string> ListCurrentlyAddedAddr;
        private List<string> ListCurrentlyAddedNvrAddr;
        /// <summary>
        /// Nested list: each inner List&lt;NVR&gt; must be created before NVR objects can be added
        /// to it.
        /// </summary>
        private List<List<NVR>> ListCurrentlyAddedNvrInfo;
        /// <summary>
        /// The outer key is a string and maps to a per-channel table of int to bool. An inner
        /// dictionary must exist before channels can be set in it.
        /// </summary>
        private Dictionary<string, Dictionary<int, bool>> DictChannelsToAdd;

        #endregion

        #region External Modules

        /// <summary>
        /// The OCX player and the DPTZ UserControl are WinForms or ActiveX controls. WPF can only
        /// show them through a WindowsFormsHost, whose Child holds one control at a time.
        /// </summary>
        private AdvOCXPlayer.OCXPlayer OCXPlayer;
        private QDCCSLive_Interop.UserControl1 DPTZPlayer;
        public System.Windows.Forms.Integration.WindowsFormsHost WinFormHost;
        private Live LiveSingle;
        private Live LiveEvent;
        private LiveGroup LiveGroup;
        
        #endregion

        #region Left Column Dependencies

        /// <summary>
        /// Parallel UI element lists for the left column. Code that matches them by position must
        /// keep their lengths and order the same.
        /// </summary>
        private List<StackPanel> ListClosePanel;

        private List<Image> ListMaximImage;
        private List<Image> ListCloseImage;

        /// <summary>
        /// Set to null on purpose, the same as the default, so "no drag in progress" is null.
        /// </summary>
        private string DraggedDeviceId = null;

        #endregion

        /// <summary>
        /// Starts at 0, the same value a real first block would have if ids start at 0.
        /// </summary>
        private int DragSourceBlockId;

        private List<TextBlock> ListTextBlock;
        private TextBlock TextBlockHovered;

        /// <summary>
        /// GridLength is a struct. Changing one of these fields does not resize a column until the
        /// value is assigned back to a ColumnDefinition.Width or RowDefinition.Height.
        /// </summary>
        private GridLength glTitle;
        private GridLength glLeft;
        private GridLength glSpace1;
        private GridLength glMiddle;
        /// <summary>
        /// Plain double kept next to glMiddle. It is not linked to it, so the two can differ unless
        /// both are updated together.
        /// </summary>
        private double dGrMiddle;
        private GridLength glSpace2;
        private GridLength glRight;

        /// <summary>
        /// ToggleButton.IsChecked is a nullable bool, so a test must handle true, false and null.
        /// </summary>
        private ToggleButton BtnEventLive;
        private ToggleButton BtnEventPB;
        private StackPanel PanelEventControls;
        #region Language variables

        /// <summary>
        /// Text for tooltips and labels, grouped by the control or dialog it belongs to. Each one
        /// is null until it is loaded.
        /// </summary>
        private string _tooltipBtnShowHideLeft;
        private string _tooltipBtnShowHideRight;

        private string _contentBtnActivate;

        private string _tooltipBtnConfig;
        private string _tooltipBtnFullScreen;

        private string _upgradeAd;

        private string _layoutText;
        private string _tooltipBtnRestore;

        private string _tooltipBtnLayout;
        private string _tooltipBtnChannel;
        private string _tooltipBtnClose;

        private string _tooltipBtnLayout1;
        private string _tooltipBtnLayout4;
        private string _tooltipBtnLayout6;
        private string _tooltipBtnLayout8;
        private string _tooltipBtnLayout9;
        private string _tooltipBtnLayout13;
        private string _tooltipBtnLayout12;
        private string _tooltipBtnLayout16;
        private string _tooltipBtnLayout20;
        private string _tooltipBtnLayout24;
        private string _tooltipBtnLayout25;
        private string _tooltipBtnLayout32;

        private string _tooltipCbRes;
        private string _tooltipCbResHigh;
        private string _tooltipCbResMed;
        private string _tooltipCbResLow;

        private string _tooltipBtnHotPoint;
        private string _tooltipBtnSnapshot;
        private string _tooltipBtnAudio;
        private string _tooltipBtnAudioOut;
        private string _tooltipBtnHighRes;
        private string _tooltipBtnRemoveLive;
        private string _tooltipBtnRemoveAllLive;

        private string _tooltipBtnPTZ1;
        private string _tooltipBtnPTZ2;
        private string _tooltipBtnPTZ3;
        private string _tooltipBtnPTZ4;
        private string _tooltipBtnPTZ5;
        private string _tooltipBtnPTZ6;
        private string _tooltipBtnPTZ7;
        private string _tooltipBtnPTZ8;
        private string _tooltipBtnPTZ9;

        private string _tooltipBtnFocusNear;
        private string _tooltipBtnZoomIn;
        private string _tooltipBtnZoomMax;
        private string _tooltipBtnFocusFar;
        private string _tooltipBtnZoomOut;
        private string _tooltipBtnZoomMin;
        private string _tooltipBtnAutoFocus;
        private string _tooltipBtnSmartZoom;
        private string _tooltipBtnAutoTracking;

        private string _tooltipJoystick;

        private string _textBlockLanguage;
        private string _tooltipBtnAddLanguage;

        private string _tabDeviceLabel;
        private string _tooltipTabDeviceLabel;
        private string _tooltipTabScanDeviceLabel;
        private string _tooltipTabUsersLabel;
        private string _searchDeviceWatermark;
        private string _tooltipBtnSearch;
        private string _tooltipBtnClearSearch;
        private string _tooltipRefreshDeviceStatus;

        private string _tooltipChkSelectAllDevice;
        private string _tooltipChkSelectAllScan;

        private string _tooltipBtnRecordSetting;
        private string _tooltipBtnRecord;
        private string _tooltipBtnStopRecord;
        private string _tooltipBtnLocalPlayback;
        private string _tooltipBtnBackup;
        private string _tooltipBtnAddToGroup;
        private string _tooltipBtnAddToLive;
        private string _tooltipBtnEEPlayback;
        private string _tooltipBtnAddNewDevice;

        private string _tooltipBtnGroupBack;

        private string _tabScanDeviceLabel;
        private string _textBlockNetworkScan;
        private string _tooltipBtnExpand;
        private string _tooltipBtnCollapse;
        private string _tooltipBtnRescan;
        private string _tooltipBtnEZ;

        private string _devicePrefixLabel;
        private string _devicePrefixText;
        private string _tooltipBtnAddScanned;

        private string _textBlockManuallyAddDevice;

        private string _deviceNameLabel;
        private string _groupNameLabel;
        private string _ipAddressLabel;
        private string _portLabel;
        private string _subnetMaskLabel;
        private string _gatewayLabel;
        private string _accountLabel;
        private string _passwordLabel;
        private string _customLabel;

        private string _tooltipBtnEditIp;
        private string _tooltipBtnAddManually;

        private string _tabUsersLabel;

        private string _tooltipBtnUserGroupBack;
        private string _tooltipBtnAddUserGroup;
        private string _tooltipBtnAddUser;

        private string _textBlockRecDirSetting;
        private string _textBlockRecParSetting;

        private string _textBlockSelectDevGroup;
        private string _textBlockNewDevGroup;
        private string _textBlockVideoGroup;
        private string _textBlockAudioGroup;

        private string _tooltipBtnOkSelectGroup;
        private string _tooltipBtnCancelSelectGroup;

        private string _txtBlockInitPB;
        private string _txtBlockLoginPrompt;

        private string _btnNow;
        private string _btnLater;
        private string _btnNever;

        #region Setup Config
        /// <summary>
        /// Text for the configuration dialog's startup options, export and import controls, path
        /// tabs and save button.
        /// </summary>
        private string _SCchkAutostart;
        private string _SCchkAutologin;
        private string _SCchkTutorial;
        private string _SCchkCleanTemp;
        private string _SCchkAutoUpdate;

        private string _SCtxtBlockExport;
        private string _SCtxtBlockImport;

        private string _SCbtnExportDir;
        private string _SCbtnImportDir;

        private string _SCbtnExport;
        private string _SCbtnImport;

        private string _SCtxtBlockExporting;
        private string _SCtxtBlockImporting;

        private string _SCTabPath;
        private string _SCTabStartup;

        private string _SCSnapshotPath;
        private string _SCRecordPath;

        private string _SCBtnSave;

        private string _SCExportTarget;
        #endregion

        #region Playback Datetime
        /// <summary>
        /// Text for the playback time dialog: begin time, end time, directory and its two buttons.
        /// </summary>
        private string _PDTtextBlockBeginTime;
        private string _PDTtextBlockEndTime;
        private string _PDTtextBlockDirectory;

        private string _PDTtooltipBtnContinue;
        private string _PDTtooltipBtnCancel;
        #endregion

        #region Add Edit User Group
        /// <summary>
        /// Text for the user group dialog: group name, allowed settings, default device permissions
        /// and its buttons.
        /// </summary>
        private string _AEUGuserGroupNameLabel;

        private string _AEUGtextBlockAllowedSetting;

        private string _AEUGcheckBoxAddDevice;
        private string _AEUGcheckBoxDevicePage;
        private string _AEUGcheckBoxUserAccount;
        private string _AEUGcheckBoxPasswordChange;

        private string _AEUGtextBlockDefaultDevPermissions;

        private string _AEUGcheckBoxLive;
        private string _AEUGcheckBoxPlayback;
        private string _AEUGcheckBoxBackup;
        private string _AEUGcheckBoxRecord;
        private string _AEUGcheckBoxOverwrite;

        private string _AEUGtooltipBtnContinue;
        private string _AEUGtooltipBtnCancel;
        #endregion

        #region Add Edit User
        /// <summary>
        /// Text for the user dialog: login name, full name, password, password confirmation and its
        /// buttons.
        /// </summary>
        private string _AEUloginNameLabel;
        private string _AEUfullNameLabel;
        private string _AEUpasswordLabel;
        private string _AEUconfirmPasswordLabel;

        private string _AEUtooltipBtnContinue;
        private string _AEUtooltipBtnCancel;
        #endregion

        #region Add Device
        /// <summary>
        /// Text for the add-device dialog: init, frame-rate and bitrate options, local and remote
        /// choice, the supported devices label and its buttons.
        /// </summary>
        private string _ADcheckBoxInit;
        private string _ADcheckBoxFramrate;
        private string _ADcheckBoxBitrate;
        private string _ADradioButtonLocal;
        private string _ADradioButtonRemote;
        private string _ADsupportedDevicesLabel;

        private string _ADtooltipBtnContinue;
        private string _ADtooltipBtnCancel;
        #endregion

        #region Activate CMS
        /// <summary>
        /// Text for the activation dialog: a note and its two buttons.
        /// </summary>
        private string _ACstextBlockNote;

        private string _ACstooltipBtnContinue;
        private string _ACstooltipBtnCancel;
        #endregion
        #endregion


        #region Event

        /// <summary>
        /// A WinForms panel, an external process and a WindowsFormsHost for the event view. The
        /// panel can only show in WPF once it is the host's Child.
        /// </summary>
        private WinFormsPanel PanelEvent;
        private Process ProcessEvent;
        private System.Windows.Forms.Integration.WindowsFormsHost HostEvent;

        /// <summary>
        /// Starts false on purpose, meaning no event panel load is in progress.
        /// </summary>
        private bool _panelLoading = false;

        #endregion


        #region XAML Elements
        #endregion
    }
}
