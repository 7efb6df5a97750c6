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
using VMS.Structs;
using VMS.Services;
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
using DataAccessLibrary.Models;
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

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, long dwNewLong);

        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_MOVE = 0xF010;
        private const int SC_RESTORE = 0xF120;
        #endregion

        #region Embed PTZ and Events Panel DLLs
        
        [DllImport("user32")]
        private static extern IntPtr SetParent(IntPtr hWnd, IntPtr hWndParent);
        private const int SWP_NOZORDER = 4;
        private const int SWP_NOACTIVATE = 16;
        const int GWL_STYLE = -16;
        const int WS_CAPTION = 0xC00000;
        const int WS_THICKFRAME = 0x40000;

        [DllImport("user32")]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

        private const int EMBED_PROCESS_SHORT_WAIT_TIME = 2000;
        private const int EMBED_PROCESS_LONG_WAIT_TIME = 3000;
        private const int RESIZE_PROCESS_WAIT_TIME = 10;


        #endregion

        #region Client DLLs

        [DllImport("gdi32.dll")]
        static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr tokenHandle, TokenInformationClass tokenInformationClass, IntPtr tokenInformation, int tokenInformationLength, out int returnLength);

        #endregion

        #endregion

        #region Windows Panels

        private System.Windows.Forms.Panel PanelHost;
        private Process ProcessLive;

        private List<System.Windows.Forms.Panel> ListPanel;
        private List<Process> ListProcess;

        #endregion

        #region Grid Layout

        private Grid GridBigLayout;
        private ColumnDefinition Col1;
        private ColumnDefinition Col2;
        private RowDefinition Row1;
        private RowDefinition Row2;

        #endregion

        public static DataAccess DataAccess;
        

 
        #region Service

        private Helpers.MessageService MsgService;
        private ServiceHost SvcHost;

        private Helpers.MessageService MsgServiceEvent;
        private ServiceHost SvcHostEvent;


        private Dictionary<int, Helpers.MessageService> DictMsgService;
        private Dictionary<int, ServiceHost> DictSvcHost;
        
        
        #endregion


        #region Struct variables

        private const int MAX_DEVICE_NAME = 32;
        private const int MAX_DEVICES = 256;
        private const int MAX_RECORD = 64;
        private const int INT_PAGE_LIMIT = 100;
        private const string DEFAULT_USERNAME = "admin";
        private const string DEFAULT_PASSWORD = "admin";
        #endregion

        #region Windows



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

        private BrushConverter BrushConvert;
        private ThicknessConverter ThickConvert;

        private Image ImgMapSetup;
        private Image ImgMapLiveSetup;

        private Map UCMap;
        private PopupMap WindowMap;
        #endregion

        #region BackgroundWorker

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
        private BackgroundWorker WorkerJones;
        private BackgroundWorker WorkerRecData;
        private BackgroundWorker WorkerAlarm;
        private BackgroundWorker WorkerInit;
        #endregion

        #region DispatcherTimer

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
        private DispatcherTimer Timer4864;
        private DispatcherTimer TimerRecData;
        private DispatcherTimer TimerRecStream;
        private System.Timers.Timer OnlineTimer;
        #endregion

        private CultureInfo CurrentCulture;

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

        private Microsoft.WindowsAPICodePack.Taskbar.TaskbarManager Taskbar;

        
        private MediaPlayer MPlayerEvent;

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
        private double DFullWindowWidth;
        private double DWidthRatio;
        private double DLeftColumnWidth;
        private double DMiddleColumnWidth;
        private double DSpaceColumnWidth;
        private double DRightColumnWidth;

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

        private List<bool> ListExpanderState;

        private List<int> ListAddChannels;
        private List<int> ListVloss;
        private List<int> ListNotAddedVloss;
        private List<string> ListExceededRec;
        private List<string> ListOpenedMapId;

        private List<Border> ListBorder;

        private IList ListSelectedDevices;

        private List<Device> ListCannotLive;
        private List<Device> ListNotAllowLive;

        private List<Device> ListCannotGroup;
        private List<Device> ListNotAllowGroup;

        private List<Map> ListUCMap;
        private List<Live> ListUCLive;

        private Hashtable HTMap;
        private Hashtable HTLive;

        private Dictionary<int, ToggleButton> DictLayoutButton;
        private Dictionary<int, ToggleButton> DictFullScreenLayoutButton;
        private Dictionary<string, Border> DictMapLive;
        private Dictionary<string, Device> DictStartedRec;
        private Dictionary<string, Process> DictEZProcess;
        private Dictionary<string, int> DictMultiDisplay;

        private DateTime DTRecordStarted;

        private Device CurrentLiveDevice;
        private Device CurrentPTZDevice;
        private Device AddChannelDevice;
        private Device ScaledDevice;
        private Device SelectedDevice;
        private Device SelectedDevicePB;
        private Device ContextDevice;

        private Device Device4864;
        private Device orlSelectDev;

        private Group CurrentLiveGroup;

        private Map ScaledMap;
        #endregion

        #region Init variables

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

        private IList ListSelectedScannedDevices;

        private List<string> ListCurrentlyAddedName;
        private List<string> ListCurrentlyAddedAddr;
        private List<string> ListCurrentlyAddedNvrAddr;
        private List<List<NVR>> ListCurrentlyAddedNvrInfo;
        private Dictionary<string, Dictionary<int, bool>> DictChannelsToAdd;

        #endregion

        #region External Modules

        private AdvOCXPlayer.OCXPlayer OCXPlayer;
        private QDCCSLive_Interop.UserControl1 DPTZPlayer;
        public System.Windows.Forms.Integration.WindowsFormsHost WinFormHost;
        private Live LiveSingle;
        private Live LiveEvent;
        private LiveGroup LiveGroup;
        
        #endregion

        #region Left Column Dependencies

        private List<StackPanel> ListClosePanel;

        private List<Image> ListMaximImage;
        private List<Image> ListCloseImage;

        private string DraggedDeviceId = null;

        #endregion

        private int DragSourceBlockId;

        private List<TextBlock> ListTextBlock;
        private TextBlock TextBlockHovered;

        private GridLength glTitle;
        private GridLength glLeft;
        private GridLength glSpace1;
        private GridLength glMiddle;
        private double dGrMiddle;
        private GridLength glSpace2;
        private GridLength glRight;

        private ToggleButton BtnEventLive;
        private ToggleButton BtnEventPB;
        private StackPanel PanelEventControls;
        #region Language variables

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
        private string _PDTtextBlockBeginTime;
        private string _PDTtextBlockEndTime;
        private string _PDTtextBlockDirectory;

        private string _PDTtooltipBtnContinue;
        private string _PDTtooltipBtnCancel;
        #endregion

        #region Add Edit User Group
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
        private string _AEUloginNameLabel;
        private string _AEUfullNameLabel;
        private string _AEUpasswordLabel;
        private string _AEUconfirmPasswordLabel;

        private string _AEUtooltipBtnContinue;
        private string _AEUtooltipBtnCancel;
        #endregion

        #region Add Device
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
        private string _ACstextBlockNote;

        private string _ACstooltipBtnContinue;
        private string _ACstooltipBtnCancel;
        #endregion
        #endregion


        #region Event

        private WinFormsPanel PanelEvent;
        private Process ProcessEvent;
        private System.Windows.Forms.Integration.WindowsFormsHost HostEvent;

        private bool _panelLoading = false;

        #endregion


        #region XAML Elements
        internal MainWindow VMS;
        internal System.Windows.Controls.Grid grVMS;
        internal AdornedControl.AdornedControl acVMS;
        internal System.Windows.Controls.Border panelTutorMask;
        internal System.Windows.Controls.Image tutorImage;
        internal System.Windows.Controls.Button btnSkipTutor;
        internal System.Windows.Controls.Border panelLoginMask;
        internal System.Windows.Controls.Image imgAVTECHLogoLogin;
        internal System.Windows.Controls.TextBlock txtBlockVMSLogin;
        internal System.Windows.Controls.Button btnActVMS;
        internal System.Windows.Controls.Button btnPlus;
        internal System.Windows.Controls.TextBlock tbPlus;
        internal System.Windows.Controls.Border borderLoginBox;
        internal System.Windows.Controls.Label lblLoginUsername;
        internal System.Windows.Controls.TextBox txtLoginUsername;
        internal System.Windows.Controls.Label lblLoginPassword;
        internal System.Windows.Controls.PasswordBox txtLoginPassword;
        internal System.Windows.Controls.CheckBox chkAutoLogin;
        internal System.Windows.Controls.TextBlock lblDefaultUser;
        internal System.Windows.Controls.Button btnLogin;
        internal System.Windows.Controls.Grid grBackground;
        internal System.Windows.Controls.RowDefinition rowTitle;
        internal System.Windows.Controls.RowDefinition rowContent;
        internal System.Windows.Controls.Grid grTitle;
        internal System.Windows.Controls.Grid grTitleButton;
        internal System.Windows.Controls.Primitives.ToggleButton btnShowHideLeft;
        internal System.Windows.Controls.Primitives.ToggleButton btnShowHideRight;
        internal System.Windows.Controls.Grid grTitleBar;
        internal System.Windows.Controls.ColumnDefinition colLogo;
        internal System.Windows.Controls.ColumnDefinition colPlugin;
        internal System.Windows.Controls.Image imgAVTECHLogo;
        internal System.Windows.Controls.TextBlock txtBlockVMS;
        internal System.Windows.Controls.Button btnActivateVMS;
        internal System.Windows.Controls.TextBlock txtBlockNewVersion;
        internal System.Windows.Controls.Button btnFull;
        internal System.Windows.Controls.TextBlock tbFull;
        internal System.Windows.Controls.TextBlock txtBlockCurrentLive;
        internal System.Windows.Controls.TextBlock txtBlockUserInfo;
        internal System.Windows.Controls.Image imgPlus;
        internal System.Windows.Controls.Image imgPlugin;
        internal System.Windows.Controls.Image imgConfig;
        internal System.Windows.Controls.Image imgFullScreen;
        internal System.Windows.Controls.Canvas crTitleLine;
        internal System.Windows.Controls.Grid grContent;
        internal System.Windows.Controls.ColumnDefinition Leftt;
        internal System.Windows.Controls.ColumnDefinition Space1;
        internal System.Windows.Controls.ColumnDefinition Middle;
        internal System.Windows.Controls.ColumnDefinition Space2;
        internal System.Windows.Controls.ColumnDefinition Right;
        internal System.Windows.Controls.Grid grLeft;
        internal System.Windows.Controls.Grid grUpgrade;
        internal System.Windows.Controls.Button btnUpgradeCMS;
        internal System.Windows.Controls.Image upgradeimage;
        internal System.Windows.Controls.Grid grLayout;
        internal System.Windows.Controls.Grid grLayoutTitle;
        internal System.Windows.Controls.Border borderLayoutTitle;
        internal System.Windows.Controls.Image imgPlusLive;
        internal System.Windows.Controls.TextBlock layoutTitle;
        internal System.Windows.Controls.Border borderLayoutButtons;
        internal System.Windows.Controls.Grid grLayoutButton;
        internal System.Windows.Controls.Primitives.ToggleButton btnLayout1;
        internal System.Windows.Controls.Image layout1image;
        internal System.Windows.Controls.Primitives.ToggleButton btnLayout4;
        internal System.Windows.Controls.Image layout4image;
        internal System.Windows.Controls.Primitives.ToggleButton btnLayout6;
        internal System.Windows.Controls.Image layout6image;
        internal System.Windows.Controls.Primitives.ToggleButton btnLayout9;
        internal System.Windows.Controls.Image layout9image;
        internal System.Windows.Controls.Primitives.ToggleButton btnLayout12;
        internal System.Windows.Controls.Image layout12image;
        internal System.Windows.Controls.Primitives.ToggleButton btnLayout16;
        internal System.Windows.Controls.Image layout16image;
        internal System.Windows.Controls.Primitives.ToggleButton btnLayout20;
        internal System.Windows.Controls.Image layout20image;
        internal System.Windows.Controls.Primitives.ToggleButton btnLayout24;
        internal System.Windows.Controls.Image layout24image;
        internal System.Windows.Controls.Primitives.ToggleButton btnLayout25;
        internal System.Windows.Controls.Image layout25image;
        internal System.Windows.Controls.Primitives.ToggleButton btnLayout32;
        internal System.Windows.Controls.Image layout32image;
        internal System.Windows.Controls.Primitives.ToggleButton btnLayout13;
        internal System.Windows.Controls.Image layout13image;
        internal System.Windows.Controls.Primitives.ToggleButton btnLayout8;
        internal System.Windows.Controls.Image layout8image;
        internal System.Windows.Controls.Grid grLayoutPlus;
        internal System.Windows.Controls.Grid grPTZ;
        internal System.Windows.Controls.Grid grPTZTitle;
        internal System.Windows.Controls.Border borderPTZTitle;
        internal System.Windows.Controls.TextBlock ptzCameraName;
        internal System.Windows.Controls.Border borderPTZButtons;
        internal System.Windows.Controls.Grid grPTZControl;
        internal System.Windows.Controls.Grid grPTZCtrl;
        internal System.Windows.Controls.Grid grDPTZOccupy;
        internal System.Windows.Controls.ComboBox cbRes;
        internal System.Windows.Controls.Primitives.ToggleButton btnAlarm;
        internal System.Windows.Controls.Image alarmimage;
        internal System.Windows.Controls.Primitives.ToggleButton btnAudio;
        internal System.Windows.Controls.Image audioimage;
        internal System.Windows.Controls.Primitives.ToggleButton btnMic;
        internal System.Windows.Controls.Image micimage;
        internal System.Windows.Controls.Button btnLed;
        internal System.Windows.Controls.Image ledimage;
        internal System.Windows.Controls.Button btnSnapshot;
        internal System.Windows.Controls.Image snapshotimage;
        internal System.Windows.Controls.Grid grPTZCircle;
        internal System.Windows.Controls.Button btnPTZ_1;
        internal System.Windows.Controls.Button btnPTZ_2;
        internal System.Windows.Controls.Button btnPTZ_3;
        internal System.Windows.Controls.Button btnPTZ_4;
        internal System.Windows.Controls.Button btnPTZ_5;
        internal System.Windows.Controls.Button btnPTZ_OSD;
        internal System.Windows.Controls.Button btnPTZ_6;
        internal System.Windows.Controls.Button btnPTZ_7;
        internal System.Windows.Controls.Button btnPTZ_8;
        internal System.Windows.Controls.Button btnPTZ_9;
        internal System.Windows.Controls.Slider sliderTilt;
        internal System.Windows.Controls.Slider sliderPan;
        internal System.Windows.Controls.Grid grPreset;
        internal System.Windows.Controls.ComboBox cbPreset;
        internal System.Windows.Controls.TextBlock cbPresetText;
        internal System.Windows.Controls.Grid grPTZcontrolbtn;
        internal System.Windows.Controls.Primitives.ToggleButton btnHotPoint;
        internal System.Windows.Controls.Image hotpointimage;
        internal System.Windows.Controls.Primitives.ToggleButton btnDPTZ;
        internal System.Windows.Controls.Image dptzimage;
        internal System.Windows.Controls.Button btnDevicePage;
        internal System.Windows.Controls.Image pageimage;
        internal System.Windows.Controls.Button btnRemoteDesktop;
        internal System.Windows.Controls.Image remotedesktop;
        internal System.Windows.Controls.Button btnFocusNear;
        internal System.Windows.Controls.Image focusnearimage;
        internal System.Windows.Controls.Button btnZoomIn;
        internal System.Windows.Controls.Image zoominimage;
        internal System.Windows.Controls.Button btnZoomMax;
        internal System.Windows.Controls.Image zoommaximage;
        internal System.Windows.Controls.Button btnFocusFar;
        internal System.Windows.Controls.Image focusfarimage;
        internal System.Windows.Controls.Button btnZoomOut;
        internal System.Windows.Controls.Image zoomoutimage;
        internal System.Windows.Controls.Button btnZoomMin;
        internal System.Windows.Controls.Image zoomminimage;
        internal System.Windows.Controls.Button btnAutoFocus;
        internal System.Windows.Controls.Image autofocusimage;
        internal System.Windows.Controls.Button btnSmartZoom;
        internal System.Windows.Controls.Image smartzoomimage;
        internal System.Windows.Controls.Button btnAutoTracking;
        internal System.Windows.Controls.Image autotrackingimage;
        internal System.Windows.Controls.Border borderJoystick;
        internal System.Windows.Controls.Button btnEZUM;
        internal System.Windows.Controls.Image ezum;
        internal System.Windows.Controls.Grid grLanguage;
        internal System.Windows.Controls.TextBlock txtBlockLanguage;
        internal System.Windows.Controls.ComboBox cbLanguage;
        internal System.Windows.Controls.Button btnAddLanguage;
        internal System.Windows.Controls.Grid grMiddle;
        internal System.Windows.Controls.RowDefinition MiddleTop;
        internal System.Windows.Controls.RowDefinition MiddleBottom;
        internal PopupNonTopmost popupLiveOverlay;
        internal System.Windows.Controls.Border liveOverlay;
        internal System.Windows.Controls.Border liveBorder;
        internal System.Windows.Controls.Grid grLive;
        internal System.Windows.Controls.Border borderLiveDevice;
        internal System.Windows.Controls.Grid grLiveDevice;
        internal System.Windows.Controls.Image btnRemoveAllFromLive;
        internal System.Windows.Controls.ListBox lbLive;
        internal AdornedControl.AdornedControl acAdd;
        internal System.Windows.Controls.Grid grRight;
        internal System.Windows.Controls.Grid grDeviceList;
        internal System.Windows.Controls.TabControl tabsDevices;
        internal System.Windows.Controls.TabItem tabDeviceTable;
        internal System.Windows.Controls.Label lblDevice;
        internal System.Windows.Controls.Grid grDeviceTable;
        internal System.Windows.Controls.RowDefinition rowDeviceTable;
        internal System.Windows.Controls.RowDefinition rowDevicePager;
        internal Microsoft.Windows.Controls.DataGrid dgDeviceTable;
        internal Microsoft.Windows.Controls.DataGridTextColumn DeviceNameColumn;
        internal Microsoft.Windows.Controls.DataGridTextColumn IPAddrColumnDev;
        internal Microsoft.Windows.Controls.DataGridTextColumn PortColumnDev;
        internal Microsoft.Windows.Controls.DataGridTextColumn DeviceModelColumn;
        internal Microsoft.Windows.Controls.DataGridTemplateColumn RecordColumnDev;
        internal Microsoft.Windows.Controls.DataGridTemplateColumn StatusColumnDev;
        internal System.Windows.Controls.Border borderPaging;
        internal System.Windows.Controls.StackPanel panelPaging;
        internal System.Windows.Controls.Button btnFirstPage;
        internal System.Windows.Controls.Button btnPrevPage;
        internal System.Windows.Controls.TextBlock txtBlockPageLabel;
        internal System.Windows.Controls.TextBox txtPage;
        internal System.Windows.Controls.TextBlock txtBlockOfLabel;
        internal System.Windows.Controls.TextBlock txtTotalPages;
        internal System.Windows.Controls.Button btnNextPage;
        internal System.Windows.Controls.Button btnLastPage;
        internal System.Windows.Controls.TextBlock txtBlockHDD;
        internal System.Windows.Controls.Button btnHDD;
        internal System.Windows.Controls.TextBox txtSearchDevice;
        internal System.Windows.Controls.TextBlock txtBlockSearchDeviceWatermark;
        internal System.Windows.Controls.Button btnSearchDevice;
        internal System.Windows.Controls.Image imgSearchDevice;
        internal System.Windows.Controls.Button btnClearSearch;
        internal System.Windows.Controls.Button btnRefreshStatus;
        internal System.Windows.Controls.Image imgRefreshStatus;
        internal System.Windows.Controls.Grid grDeviceListBtn;
        internal System.Windows.Controls.Button btnRecordSetting;
        internal System.Windows.Controls.Button btnRecord;
        internal System.Windows.Controls.Image recordimage;
        internal System.Windows.Controls.Button btnStopRecord;
        internal System.Windows.Controls.Image stoprecordimage;
        internal System.Windows.Controls.Button btnLocalPlayback;
        internal System.Windows.Controls.Image localplaybackimage;
        internal System.Windows.Controls.Button btnBackup;
        internal System.Windows.Controls.Image backupimage;
        internal System.Windows.Controls.Button btnAddToGroup;
        internal System.Windows.Controls.Image addtogroupimage;
        internal System.Windows.Controls.Button btnAddToLive;
        internal System.Windows.Controls.Image addtoliveimage;
        internal System.Windows.Controls.Button btnEEPlayback;
        internal System.Windows.Controls.Image playbackimage;
        internal System.Windows.Controls.Button btnAddNewDevice;
        internal System.Windows.Controls.Image addnewdeviceimage;
        internal System.Windows.Controls.Grid grDeviceGroup;
        internal System.Windows.Controls.Border borderDevGroupTitle;
        internal System.Windows.Controls.Grid grDevGroupTitle;
        internal System.Windows.Controls.Button btnGroupBack;
        internal System.Windows.Controls.TextBlock txtBlockGroupName;
        internal System.Windows.Controls.Grid grDevGroupList;
        internal System.Windows.Controls.ListBox lbGroup;
        internal System.Windows.Controls.ListBox lbGroupMember;
        internal System.Windows.Controls.TabItem tabScannedDevice;
        internal System.Windows.Controls.Label lblScanDevice;
        internal System.Windows.Controls.Grid grScannedDevice;
        internal System.Windows.Controls.TextBlock txtBlockManuallyAddDevice;
        internal System.Windows.Controls.TextBlock txtBlockNetworkScan;
        internal System.Windows.Controls.Image btnExpand;
        internal System.Windows.Controls.Image btnCollapse;
        internal AdornedControl.AdornedControl acScan;
        internal Microsoft.Windows.Controls.DataGrid dgScannedDevice;
        internal Microsoft.Windows.Controls.DataGridTextColumn IPAddrColumn;
        internal Microsoft.Windows.Controls.DataGridTextColumn PortColumn;
        internal Microsoft.Windows.Controls.DataGridTextColumn GatewayColumn;
        internal Microsoft.Windows.Controls.DataGridTextColumn ModelColumn;
        internal System.Windows.Controls.Grid grManuallyAddDevice;
        internal System.Windows.Controls.Label lblDeviceName;
        internal System.Windows.Controls.TextBox txtDeviceName;
        internal System.Windows.Controls.Label lblIPAddress;
        internal System.Windows.Controls.TextBox txtIPAddress;
        internal System.Windows.Controls.Label lblPort;
        internal System.Windows.Controls.TextBox txtPort;
        internal System.Windows.Controls.Label lblSubnetmask;
        internal System.Windows.Controls.TextBox txtSubnetMask;
        internal System.Windows.Controls.Label lblGateway;
        internal System.Windows.Controls.TextBox txtGateway;
        internal System.Windows.Controls.Label lblAccount;
        internal System.Windows.Controls.TextBox txtAccount;
        internal System.Windows.Controls.Label lblPassword;
        internal System.Windows.Controls.PasswordBox txtPassword;
        internal System.Windows.Controls.Label lblCustom;
        internal System.Windows.Controls.CheckBox chkCustom;
        internal System.Windows.Controls.Button btnEditIp;
        internal System.Windows.Controls.Button btnAddManually;
        internal System.Windows.Controls.Grid grScannedButton;
        internal System.Windows.Controls.Button btnRescan;
        internal System.Windows.Controls.Button btnEZ;
        internal System.Windows.Controls.Button btnAddScanned;
        internal System.Windows.Controls.TextBox txtDevicePrefix;
        internal System.Windows.Controls.Label lblDevicePrefix;
        internal System.Windows.Controls.TabItem tabUser;
        internal System.Windows.Controls.Label lblUser;
        internal System.Windows.Controls.RowDefinition rowDevicePermTable;
        internal System.Windows.Controls.RowDefinition rowDevicePermPager;
        internal System.Windows.Controls.Grid grUserGroup;
        internal System.Windows.Controls.Border borderUserGroupTitle;
        internal System.Windows.Controls.Grid grUserGroupTitle;
        internal System.Windows.Controls.Button btnUserGroupBack;
        internal System.Windows.Controls.TextBlock txtBlockUserGroupName;
        internal System.Windows.Controls.Button btnAddUserGroup;
        internal System.Windows.Controls.Button btnAddUser;
        internal System.Windows.Controls.Grid grUserGroupList;
        internal System.Windows.Controls.ListBox lbUserGroup;
        internal Microsoft.Windows.Controls.DataGrid dgUser;
        internal Microsoft.Windows.Controls.DataGridTextColumn LoginNameColumn;
        internal Microsoft.Windows.Controls.DataGridTextColumn UsernameColumn;
        internal Microsoft.Windows.Controls.DataGridTemplateColumn UserTypeColumn;
        internal Microsoft.Windows.Controls.DataGridTemplateColumn EditUserColumn;
        internal Microsoft.Windows.Controls.DataGridTemplateColumn DeleteUserColumn;
        internal Microsoft.Windows.Controls.DataGrid dgDevicePerms;
        internal Microsoft.Windows.Controls.DataGridTextColumn DeviceNameColumnUser;
        internal Microsoft.Windows.Controls.DataGridTextColumn IPAddressColumnUser;
        internal Microsoft.Windows.Controls.DataGridTemplateColumn LiveColumnUser;
        internal Microsoft.Windows.Controls.DataGridTemplateColumn PlaybackColumnUser;
        internal Microsoft.Windows.Controls.DataGridTemplateColumn RecordColumnUser;
        internal System.Windows.Controls.Border borderPagingPerm;
        internal System.Windows.Controls.StackPanel panelPagingPerm;
        internal System.Windows.Controls.Button btnFirstPagePerm;
        internal System.Windows.Controls.Button btnPrevPagePerm;
        internal System.Windows.Controls.TextBlock txtBlockPageLabelPerm;
        internal System.Windows.Controls.TextBox txtPagePerm;
        internal System.Windows.Controls.TextBlock txtBlockOfLabelPerm;
        internal System.Windows.Controls.TextBlock txtTotalPagesPerm;
        internal System.Windows.Controls.Button btnNextPagePerm;
        internal System.Windows.Controls.Button btnLastPagePerm;
        internal System.Windows.Controls.TabItem tabEvent;
        internal System.Windows.Controls.Label lblEvent;
        internal Microsoft.Windows.Controls.DataGrid dgEvent;
        internal Microsoft.Windows.Controls.DataGridTemplateColumn EventIconColumn;
        internal Microsoft.Windows.Controls.DataGridTemplateColumn EventDetailColumn;
        internal Microsoft.Windows.Controls.DataGridTemplateColumn EventDetailColumn2;
        internal Microsoft.Windows.Controls.DataGridTemplateColumn EventSnapshotColumn;
        internal Microsoft.Windows.Controls.DataGridTemplateColumn EventPlaybackColumn;
        internal System.Windows.Controls.Border borderEventTip;
        internal System.Windows.Controls.TextBlock lblEventTip;
        internal System.Windows.Controls.Button btnCloseEventTip;
        internal VMS.Helpers.LoadingPanel loadingPanel;
        internal System.Windows.Controls.Primitives.Popup popupSelectGroup;
        internal System.Windows.Controls.RadioButton rdoCurrentGroup;
        internal System.Windows.Controls.TextBlock txtBlockSelectDevGroup;
        internal System.Windows.Controls.ComboBox cbSelectGroup;
        internal System.Windows.Controls.RadioButton rdoNewGroup;
        internal System.Windows.Controls.TextBlock txtBlockNewDevGroup;
        internal System.Windows.Controls.TextBox txtGroupName;
        internal System.Windows.Controls.TextBlock txtGroupNameAdorner;
        internal System.Windows.Controls.RadioButton rdoVideoGroup;
        internal System.Windows.Controls.TextBlock txtBlockVideoGroup;
        internal System.Windows.Controls.RadioButton rdoAudioGroup;
        internal System.Windows.Controls.TextBlock txtBlockAudioGroup;
        internal System.Windows.Controls.Separator separatorGroup;
        internal System.Windows.Controls.Grid gridLayoutBtns;
        internal System.Windows.Controls.Primitives.ToggleButton btnGroupLayout1;
        internal System.Windows.Controls.Image grouplayout1image;
        internal System.Windows.Controls.Primitives.ToggleButton btnGroupLayout4;
        internal System.Windows.Controls.Image grouplayout4image;
        internal System.Windows.Controls.Primitives.ToggleButton btnGroupLayout6;
        internal System.Windows.Controls.Image grouplayout6image;
        internal System.Windows.Controls.Primitives.ToggleButton btnGroupLayout9;
        internal System.Windows.Controls.Image grouplayout9image;
        internal System.Windows.Controls.Primitives.ToggleButton btnGroupLayout12;
        internal System.Windows.Controls.Image grouplayout12image;
        internal System.Windows.Controls.Primitives.ToggleButton btnGroupLayout16;
        internal System.Windows.Controls.Image grouplayout16image;
        internal System.Windows.Controls.Primitives.ToggleButton btnGroupLayout20;
        internal System.Windows.Controls.Image grouplayout20image;
        internal System.Windows.Controls.Primitives.ToggleButton btnGroupLayout24;
        internal System.Windows.Controls.Image grouplayout24image;
        internal System.Windows.Controls.Primitives.ToggleButton btnGroupLayout25;
        internal System.Windows.Controls.Image grouplayout25image;
        internal System.Windows.Controls.Primitives.ToggleButton btnGroupLayout32;
        internal System.Windows.Controls.Image grouplayout32image;
        internal System.Windows.Controls.Primitives.ToggleButton btnGroupLayout13;
        internal System.Windows.Controls.Image grouplayout13image;
        internal System.Windows.Controls.Primitives.ToggleButton btnGroupLayout8;
        internal System.Windows.Controls.Image grouplayout8image;
        internal System.Windows.Controls.Primitives.ToggleButton btnGroupLayoutMax;
        internal System.Windows.Controls.Button btnOkSelectGroup;
        internal System.Windows.Controls.Button btnCancelSelectGroup;
        internal System.Windows.Controls.Primitives.Popup popupRecordDir;
        internal System.Windows.Controls.TextBlock txtBlockDirectorySetting;
        internal System.Windows.Controls.TextBlock txtBlockRecDir;
        internal System.Windows.Controls.TextBox txtRecDir;
        internal System.Windows.Controls.TextBlock txtBlockOverwriteSetting;
        internal System.Windows.Controls.StackPanel panelPartitionOverwrite;
        internal System.Windows.Controls.Button btnOkRecDir;
        internal System.Windows.Controls.Button btnCancelRecDir;
        internal System.Windows.Controls.Primitives.Popup popupSnapshotDir;
        internal System.Windows.Controls.TextBlock txtBlockSnapshotDir;
        internal System.Windows.Controls.TextBox txtSnapshotDir;
        internal System.Windows.Controls.Button btnOkSnapshotDir;
        internal System.Windows.Controls.Button btnCancelSnapshotDir;
        internal System.Windows.Controls.Primitives.Popup popupRenameDevice;
        internal System.Windows.Controls.TextBlock txtBlockRename;
        internal System.Windows.Controls.TextBox txtRename;
        internal System.Windows.Controls.TextBlock txtBlockReIp;
        internal System.Windows.Controls.TextBox txtReIp;
        internal System.Windows.Controls.TextBlock txtBlockRePort;
        internal System.Windows.Controls.TextBox txtRePort;
        internal System.Windows.Controls.TextBlock txtBlockReUser;
        internal System.Windows.Controls.TextBox txtReUser;
        internal System.Windows.Controls.TextBlock txtBlockRePass;
        internal System.Windows.Controls.PasswordBox txtRePass;
        internal System.Windows.Controls.TextBlock txtBlockReLogin;
        internal System.Windows.Controls.TextBlock txtReLogin;
        internal System.Windows.Controls.Button btnUpdateLogin;
        internal System.Windows.Controls.TextBlock txtBlockReModel;
        internal System.Windows.Controls.TextBlock txtReModel;
        internal System.Windows.Controls.Button btnUpdateDevice;
        internal System.Windows.Controls.TextBlock txtBlockReInit;
        internal System.Windows.Controls.CheckBox chkMulticast;
        internal System.Windows.Controls.TextBlock lblMulticast;
        internal System.Windows.Controls.Button btnReinitialize;
        internal System.Windows.Controls.TextBlock lblReinitialize;
        internal System.Windows.Controls.Button btnOkRename;
        internal System.Windows.Controls.Button btnCancelRename;
        internal System.Windows.Controls.Primitives.Popup popupUpdateLogin;
        internal System.Windows.Controls.TextBlock txtBlockUpdateUser;
        internal System.Windows.Controls.TextBox txtUpdateUser;
        internal System.Windows.Controls.TextBlock txtBlockUpdatePass;
        internal System.Windows.Controls.PasswordBox txtUpdatePass;
        internal System.Windows.Controls.Button btnOkUpdateLogin;
        internal System.Windows.Controls.Button btnCancelUpdateLogin;
        internal System.Windows.Controls.Primitives.Popup popupRenameGroup;
        internal System.Windows.Controls.TextBlock txtBlockRenameGroup;
        internal System.Windows.Controls.TextBox txtRenameGroup;
        internal System.Windows.Controls.Button btnOkRenameGroup;
        internal System.Windows.Controls.Button btnCancelRenameGroup;
        internal System.Windows.Controls.Primitives.Popup popupDragHelper;
        internal System.Windows.Controls.TextBlock txtDraggedDevice;
        internal System.Windows.Controls.Primitives.Popup popupDragEventHelper;
        internal System.Windows.Controls.TextBlock txtDraggedEvent;
        internal System.Windows.Controls.Primitives.Popup popupDropZone;
        internal System.Windows.Controls.Grid grDrop;
        internal System.Windows.Controls.Primitives.Popup popupCloseLive;
        internal System.Windows.Controls.Grid grClose;
        internal System.Windows.Controls.Primitives.Popup popupLiveContext;
        internal System.Windows.Controls.StackPanel panelContextDVR;
        internal System.Windows.Controls.Separator separatorContextDVR;
        internal System.Windows.Controls.Primitives.Popup popupInitPB;
        internal System.Windows.Controls.TextBlock txtInitPB;
        internal System.Windows.Controls.Primitives.Popup popupLoginPrompt;
        internal System.Windows.Controls.TextBlock txtLoginPrompt;
        internal System.Windows.Controls.Button btnPromptNow;
        internal System.Windows.Controls.Button btnPromptLater;
        internal System.Windows.Controls.Button btnPromptNever;
        internal System.Windows.Controls.Primitives.Popup popupLedSlider;
        internal System.Windows.Controls.Button btnLedMin;
        internal System.Windows.Controls.Slider sliderLed;
        internal System.Windows.Controls.Button btnLedPlus;
        internal System.Windows.Controls.TextBox txtLed;
        internal System.Windows.Controls.Primitives.Popup popupPlus;
        internal System.Windows.Controls.Button btnEventMonitor;
        internal System.Windows.Controls.Button btnHealthCheck;
        internal System.Windows.Controls.Button btnTriggerRules;
        internal System.Windows.Controls.Primitives.Popup popupPlusLive;
        internal System.Windows.Controls.Primitives.ToggleButton btnLayout40;
        internal System.Windows.Controls.Image layout40image;
        internal System.Windows.Controls.Primitives.ToggleButton btnLayout60;
        internal System.Windows.Controls.Image layout60image;
        internal System.Windows.Controls.Primitives.ToggleButton btnLayout90;
        internal System.Windows.Controls.Image layout90image;
        internal System.Windows.Controls.Primitives.ToggleButton btnLayout160;
        internal System.Windows.Controls.Image layout160image;
        internal System.Windows.Controls.Primitives.ToggleButton btnLayout240;
        internal System.Windows.Controls.Image layout240image;
        internal System.Windows.Controls.Primitives.ToggleButton btnLayout36;
        internal System.Windows.Controls.Image layout36image;
        internal System.Windows.Controls.Primitives.ToggleButton btnLayout48;
        internal System.Windows.Controls.Image layout48image;
        internal System.Windows.Controls.Primitives.ToggleButton btnLayout64;
        internal System.Windows.Controls.Image layout64image;
        internal System.Windows.Controls.Button btnLayoutSetup;
        internal System.Windows.Controls.Button btnCustomLayout;
        internal System.Windows.Controls.Primitives.Popup popupPlugin;
        internal System.Windows.Controls.TextBlock lblInstalledPlugin;
        internal System.Windows.Controls.ListBox lbPlugin;
        internal System.Windows.Controls.ListBoxItem itemPluginNO;
        internal System.Windows.Controls.ListBoxItem itemPluginAC;
        internal System.Windows.Controls.ListBoxItem itemPluginBA;
        internal System.Windows.Controls.ListBoxItem itemPluginFD;
        internal System.Windows.Controls.ListBoxItem itemPluginFR;
        internal System.Windows.Controls.ListBoxItem itemPluginIVS;
        internal System.Windows.Controls.ListBoxItem itemPluginLPR;
        internal System.Windows.Controls.ListBoxItem itemPluginM;
        internal System.Windows.Controls.ListBoxItem itemPluginMS;
        internal System.Windows.Controls.ListBoxItem itemPluginOV;
        internal System.Windows.Controls.ListBoxItem itemPluginPOS;
        internal System.Windows.Controls.ListBoxItem itemPluginTL;
        internal System.Windows.Controls.ListBoxItem itemPluginVF;
        internal System.Windows.Controls.TextBlock lblAvalablePlugin;
        internal System.Windows.Controls.Button btnPluginAC;
        internal System.Windows.Controls.Button btnPluginBA;
        internal System.Windows.Controls.Button btnPluginFD;
        internal System.Windows.Controls.Button btnPluginFR;
        internal System.Windows.Controls.Button btnPluginIVS;
        internal System.Windows.Controls.Button btnPluginLPR;
        internal System.Windows.Controls.Button btnPluginM;
        internal System.Windows.Controls.Button btnPluginMS;
        internal System.Windows.Controls.Button btnPluginOV;
        internal System.Windows.Controls.Button btnPluginPOS;
        internal System.Windows.Controls.Button btnPluginTL;
        internal System.Windows.Controls.Button btnPluginVF;
        internal System.Windows.Controls.Primitives.Popup popupEvent;
        internal System.Windows.Controls.Image imgEventSnapshot;
        internal System.Windows.Controls.Primitives.Popup popupDVRLive;
        internal System.Windows.Controls.TextBlock txtDVRLive;
        internal System.Windows.Controls.Primitives.ToggleButton rdoNetworkIndependent;
        internal System.Windows.Controls.TextBlock txtNetworkIndependent;
        internal System.Windows.Controls.Primitives.ToggleButton rdoAllInOne;
        internal System.Windows.Controls.TextBlock txtAllInOne;
        internal System.Windows.Controls.Button btnOKDVRLive;
        internal System.Windows.Controls.Button btnCancelDVRLive;
        internal System.Windows.Controls.Primitives.Popup popupRecord;
        internal System.Windows.Controls.Button btnStartRecSel;
        internal System.Windows.Controls.TextBlock txtStrartRecSel;
        internal System.Windows.Controls.ComboBox cbFolderGroup;
        internal System.Windows.Controls.TextBlock txtCbFolderGroup;
        internal System.Windows.Controls.Primitives.Popup popupHDD;
        internal System.Windows.Controls.StackPanel panelHDD;
        #endregion
    }
}
