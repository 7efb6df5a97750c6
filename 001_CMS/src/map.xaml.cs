/*
 * Shows one area's floor-plan image inside a scroll viewer, draws each camera mapped to that area
 * as a vector icon on a canvas, and writes every edit back to the database through DataAccess.
 * LoadMap runs once on the first Loaded event; it reads the area and its image, builds one Path
 * per device row and keeps the paths both in ListPath and in the canvas children. Mouse handlers
 * share the IsDragging, IsDropping, PathDraggedCam and PathSelectedCam fields to move, select,
 * rotate, add and remove cameras. Two ScaleTransforms give independent zoom for the map and for
 * the camera icons. Requests to maximize, restore, change, close, pop out or open live video are
 * raised as events for the host to handle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using Path = System.Windows.Shapes.Path;
using DataAccessLibrary;
using VMS.CustomMessageBox.WPFControls;

namespace VMS
{
    public partial class Map : UserControl
    {
        /// <summary>
        /// Every event passes this control or the camera Path as sender; data is the area id string
        /// or null, depending on the handler that raises it.
        /// </summary>
        public delegate void MapEventHandler(object sender, object data);
        public event MapEventHandler OnChangeMapRequest;
        public event MapEventHandler OnMaxMapRequest;
        public event MapEventHandler OnResMapRequest;
        public event MapEventHandler OnCloseMapRequest;
        public event MapEventHandler OnOpenLiveRequest;
        public event MapEventHandler OnCameraRemoved;
        public event MapEventHandler OnPop;
        public event MapEventHandler OnDrop;

        /// <summary>
        /// Step factor for each zoom click or key press: zooming in multiplies the scale by 1.1 and
        /// zooming out divides by it, so one step in and one step out return to the same scale.
        /// </summary>
        const double SCALE_RATE = 1.1;

        /// <summary>
        /// Path geometry for a plain camera icon; CreateCameraPath passes it to Geometry.Parse.
        /// </summary>
        const string CAM_SVG_PATH = "m 3.4644198,25.57839 c -1.9133,0 -3.46441999081241,-1.61421 -3.46441999081241,-3.60533 l 0,-18.36775 C 0,1.61419 1.5511198,0 3.4644198,0 L 14.62704,0 c 1.91331,0 3.46442,1.61419 3.46442,3.60531 l 0,18.36775 c 0,1.99112 -1.55111,3.60533 -3.46442,3.60533 l -11.1626202,0 z M 18.09146,39.17581 11.83255,28.43099 l -5.5736302,0 L 0,39.17581 18.09146,39.17581 z";
        /// <summary>
        /// Path geometry for a PTZ camera icon; CreateCameraPath picks it when the device type is
        /// "PTZ".
        /// </summary>
        const string PTZ_SVG_PATH = "m 10.477957,29.087669 c -0.03636,-0.03636 -0.06672,-0.35987 -0.06746,-0.718914 -0.0017,-0.840136 -0.07743,-1.128067 -0.276441,-1.051698 -0.08391,0.0322 -0.1851577,0.0058 -0.2249856,-0.05862 C 9.8692434,27.193997 9.6871853,27.130028 9.5044997,27.116283 9.0920453,27.085252 8.6395017,26.985342 8.3790598,26.867817 8.269983,26.818596 7.823761,26.664403 7.3874545,26.525163 6.9511481,26.385921 6.202034,26.071735 5.7227559,25.82697 3.1569497,24.516628 1.4269572,22.895746 0.55442266,20.984602 0.04652133,19.872129 0,19.50592 0,16.620257 0,14.213489 0.02075469,13.870093 0.2070098,13.195264 0.81547964,10.990682 2.8414513,8.8187933 5.432417,7.5935043 l 0.6139644,-0.290347 0.025994,-3.626491 0.025994,-3.62649098 16.1371616,-0.02509 16.137161,-0.025089999789 0.026,3.691818979789 0.026,3.69182 0.664206,0.363034 c 1.190489,0.650684 2.098389,1.307366 2.858975,2.067889 0.891253,0.8911727 1.472446,1.7531807 1.9074,2.8289947 l 0.320726,0.793284 0,3.123556 c 0,2.807339 -0.01876,3.173747 -0.185288,3.619357 -0.335263,0.897092 -0.683199,1.636148 -0.770278,1.636148 -0.04708,0 -0.08562,0.04936 -0.08562,0.109681 0,0.438255 -2.189435,2.566439 -3.209052,3.119271 -0.11659,0.06322 -0.495145,0.277311 -0.841232,0.475766 -0.346088,0.198455 -0.669599,0.335891 -0.718914,0.305412 -0.04931,-0.03048 -0.08966,-0.0082 -0.08966,0.0496 0,0.05776 -0.06132,0.105012 -0.136249,0.105012 -0.07494,0 -0.345323,0.116853 -0.60086,0.259674 -0.255532,0.142819 -0.61813,0.298997 -0.80577,0.347062 -0.187642,0.04806 -0.508502,0.134977 -0.713019,0.193141 -0.530655,0.150917 -0.993837,0.26579 -1.553629,0.385316 -0.268207,0.05727 -0.50952,0.12599 -0.53625,0.152716 -0.02674,0.02673 -0.03936,0.333713 -0.02809,0.682189 0.01128,0.348477 -0.0088,0.750469 -0.04467,0.893315 -0.08353,0.332813 -0.365657,0.338874 -0.579541,0.01245 -0.08911,-0.136002 -0.216955,-0.236402 -0.284095,-0.223111 -0.06714,0.01329 -0.111454,-0.03001 -0.09847,-0.09622 0.01364,-0.06957 -0.03868,-0.09648 -0.123952,-0.06376 -0.09451,0.03627 -0.14755,-0.0032 -0.14755,-0.109812 0,-0.151489 -0.218229,-0.449749 -0.329068,-0.449749 -0.02516,0 -0.287229,-0.234266 -0.582368,-0.520592 -0.295139,-0.286326 -0.816483,-0.775834 -1.158542,-1.087794 -0.42815,-0.390475 -0.611932,-0.627434 -0.589851,-0.760517 0.02966,-0.178783 0.79,-1.033412 2.816803,-3.166132 0.490968,-0.516626 0.846352,-0.815695 0.917233,-0.771887 0.07247,0.04479 0.115718,0.365849 0.115718,0.858949 0,0.433087 0.02429,0.787431 0.05399,0.787431 0.13436,0 1.474628,-0.346337 2.375438,-0.613838 1.367024,-0.405942 3.381276,-1.410841 4.44498,-2.217574 0.481363,-0.365074 1.163396,-1.001528 1.515627,-1.414342 0.60955,-0.714384 1.426939,-2.137372 1.426771,-2.483851 -7.8e-5,-0.26561 -0.572975,-1.395247 -1.03803,-2.046963 -0.535057,-0.749815 -1.430135,-1.588138 -2.366947,-2.216859 -0.899676,-0.603803 -1.589297,-1.004991 -1.72752,-1.004991 -0.05916,0 -0.160354,0.160005 -0.224898,0.355567 -0.152853,0.463149 -0.625809,0.995232 -1.099409,1.236843 -0.285819,0.145814 -0.581499,0.192479 -1.219609,0.192479 l -0.842321,0 -0.04879,0.322272 c -0.02684,0.177248 -0.07235,0.661554 -0.10116,1.076232 -0.09521,1.370615 -0.613975,3.187553 -1.301129,4.557161 -1.324834,2.640602 -3.806725,5.031259 -6.31722,6.084995 -0.204518,0.08584 -0.530024,0.226051 -0.723344,0.311574 -0.193321,0.08552 -0.561455,0.215333 -0.818073,0.288469 -0.256621,0.07313 -0.715502,0.203354 -1.019737,0.289374 -1.471369,0.416023 -5.176305,0.299136 -6.180204,-0.19498 -0.158359,-0.07794 -0.351419,-0.141716 -0.429024,-0.141716 -0.214021,0 -1.774564,-0.686924 -2.535101,-1.115905 C 12.032142,22.533353 9.4417596,18.441185 9.1572869,14.329286 9.0741629,13.127778 9.0490513,13.08978 8.3381079,13.08978 c -1.0511733,0 -1.9184262,-0.616586 -2.1467391,-1.526254 -0.037913,-0.151058 -0.1212661,-0.294733 -0.1852293,-0.31928 -0.1433703,-0.05501 -1.0659222,0.428183 -1.9853696,1.039863 -0.8042424,0.535039 -2.0652884,1.743441 -2.519641,2.414458 -0.380608,0.562106 -0.90597294,1.649349 -0.90608163,1.875138 -4.362e-5,0.08913 0.17686738,0.515575 0.3931348,0.947664 1.26206063,2.52152 4.21418963,4.491007 8.28671023,5.528401 0.5435225,0.138452 1.0216897,0.252138 1.0625927,0.252636 0.04091,4.72e-4 0.07437,-0.378385 0.07437,-0.84196 0,-0.634136 0.03258,-0.842864 0.131545,-0.842864 0.201614,0 3.657175,3.655693 3.720286,3.935751 0.02891,0.128304 -1.664133,1.886433 -2.324554,2.413911 -0.10476,0.08367 -0.293764,0.284472 -0.420008,0.446222 -0.126244,0.16175 -0.195349,0.227156 -0.153564,0.145349 0.06541,-0.12805 0.05263,-0.12981 -0.09181,-0.01265 -0.09228,0.07485 -0.167775,0.181487 -0.167775,0.236969 0,0.220271 -0.479679,0.452872 -0.628017,0.304535 z";
        /// <summary>
        /// Path geometry for a multi-channel recorder icon; CreateCameraPath picks it when the
        /// device type is "DVR".
        /// </summary>
        const string DVR_SVG_PATH = "m 3.2338086,1.4003885 c -0.3396628,0 -0.6145119,0.2383198 -0.6145119,0.5339043 l 0,16.5715692 c 0,0.295585 0.2748491,0.533904 0.6145119,0.533904 l 64.2401204,0 c 0.339661,0 0.614512,-0.238319 0.614512,-0.533904 l 0,-16.5715692 c 0,-0.2955845 -0.274851,-0.5339043 -0.614512,-0.5339043 l -64.2401204,0 z m 9.8321894,3.2855648 c 3.358553,0 6.074213,2.3547229 6.074213,5.2774392 0,2.9227155 -2.71566,5.2979735 -6.074213,5.2979735 -3.3585535,0 -6.0742132,-2.375258 -6.0742132,-5.2979735 0,-2.9227163 2.7156597,-5.2774392 6.0742132,-5.2774392 z m 0.04727,1.581178 c -2.402947,0 -4.3488521,1.6906557 -4.3488521,3.7784007 0,2.087745 1.9459051,3.7784 4.3488521,3.7784 2.402947,0 4.348853,-1.690655 4.348853,-3.7784 0,-2.087745 -1.945906,-3.7784007 -4.348853,-3.7784007 z m 9.241313,0.6160439 23.965962,0 c 0.339662,0 0.614511,0.2383192 0.614511,0.5339042 l 0,0.6981825 c 0,0.2955846 -0.274849,0.5339046 -0.614511,0.5339046 l -23.965962,0 c -0.339663,0 -0.614512,-0.23832 -0.614512,-0.5339046 l 0,-0.6981825 c 0,-0.295585 0.274849,-0.5339042 0.614512,-0.5339042 z m -0.04727,4.2917698 23.965961,0 c 0.339663,0 0.614512,0.258854 0.614512,0.554439 l 0,0.677648 c 0,0.295585 -0.274849,0.554439 -0.614512,0.554439 l -23.965961,0 c -0.339663,0 -0.614512,-0.258854 -0.614512,-0.554439 l 0,-0.677648 c 0,-0.295585 0.274849,-0.554439 0.614512,-0.554439 z";

        /// <summary>
        /// Format string with {0} for the user id and {1} for the area id, both passed through
        /// ToSqlId. The PARENT subquery links a device to a recorder row on "/ch0" that has the
        /// same SourceIp and either the same SourcePort or a direct port from that port up to
        /// port+16. Only enabled devices mapped to the given area are returned.
        /// </summary>
        const string SQL_DEV_AREA = "SELECT PD.device_id, PD.device_name, PD.device_info, PD.device_group_id, PD.device_x, PD.device_y, PD.device_angle, PD.is_multicast, PD.device_channels, PD.dvrch_group_id, PD.status, PDG.device_group_info AS group_model, AVM.SourceIp, AVM.SourcePort, AVM.SourceCh, AVM.SourceUserId, AVM.SourceUserPw, AVM.StreamingState, PDG.is_NVR, PDG.is_DVR, PDG.is_PTZ, PDCD.SourcePort AS direct_port, PDG_DIRECT.device_group_info AS group_model_direct, PDG_DIRECT.is_PTZ AS is_PTZ_direct, PARENT.deviceId AS parent_id, PUDP.live, PUDP.playback, PUDP.backup, REC.device_id AS rec_device_id FROM avmediaserver AS AVM JOIN privilege_device_area_mapping AS PDAM ON AVM.DeviceId = PDAM.device_id LEFT JOIN privilege_device AS PD ON AVM.DeviceId = PD.device_id LEFT JOIN privilege_device_additional AS PDA ON AVM.DeviceId = PDA.device_id LEFT JOIN record_info AS REC ON AVM.DeviceId = REC.device_id LEFT JOIN privilege_device_group AS PDG ON PD.device_group_id = PDG.device_group_id LEFT JOIN privilege_device_camera_direct AS PDCD ON AVM.DeviceId = PDCD.DeviceId LEFT JOIN (SELECT deviceId, live, playback, backup FROM privilege_user_device_permission WHERE userId={0}) AS PUDP ON AVM.DeviceId = PUDP.deviceId LEFT JOIN (SELECT device_group_info, device_group_id, is_PTZ FROM privilege_device_group) AS PDG_DIRECT ON PDCD.device_group_id = PDG_DIRECT.device_group_id LEFT JOIN (SELECT DeviceId, SourceIp, SourcePort, is_NVR, is_DVR FROM avmediaserver AS AVM_PARENT LEFT JOIN privilege_device AS PD_PARENT ON AVM_PARENT.DeviceId = PD_PARENT.device_id LEFT JOIN privilege_device_group AS PDG_PARENT ON PD_PARENT.device_group_id = PDG_PARENT.device_group_id WHERE SourceCh='/ch0' AND (is_DVR=1 OR is_NVR=1)) AS PARENT ON AVM.SourceIp = PARENT.SourceIp AND (AVM.SourcePort = PARENT.SourcePort OR (PDCD.SourcePort >= PARENT.SourcePort AND PDCD.SourcePort <= PARENT.SourcePort+16)) WHERE FlagEnabled=1 AND area_id={1} ";

        /// <summary>
        /// Set only at the end of LoadMap; it keeps LoadMap from running twice and holds AutoScale
        /// back until the canvas has content.
        /// </summary>
        bool IsLoaded;
        /// <summary>
        /// Stored by SetEditable; the menus it configures are what actually change between the two
        /// modes.
        /// </summary>
        bool IsEditable;
        bool IsDragging;       // 是否拖拽中
        public bool IsDropping;   // 是否拖放中
        public bool IsMax;        // 是否為最大化

        /// <summary>
        /// Grid column and row of the owning Border, read in the constructor and again in
        /// UpdateMapCoord.
        /// </summary>
        public int X;
        public int Y;
        public int XPop; // 彈出medaiCMS時的X
        public int YPop; // 彈出medaiCMS時的Y

        /// <summary>
        /// Taken from the third comma-separated point of area_path. Device positions larger than
        /// these are pulled back to half the size.
        /// </summary>
        double MapX;    //地圖寬度
        double MapY;    //地圖高度

        String StrUserId;   //登入時的用戶ID
        public String StrAreaId;
        string StrFloorId;
        String StrLiveId;

        /// <summary>
        /// Turns hex colour strings such as "#FF111111" into brushes for fills and strokes.
        /// </summary>
        BrushConverter BConverter;
        ContextMenu ContextMenuPath;
        public ContextMenu ContextMenuCanvas;
        /// <summary>
        /// Hides the zoom indicator popup one second after the last zoom change.
        /// </summary>
        DispatcherTimer TimerIndicator;
        /// <summary>
        /// Camera last chosen by left or right click; the context-menu handlers act on it.
        /// </summary>
        Path PathSelectedCam;
        /// <summary>
        /// Camera being moved; it is non-null only between a single left press and the matching
        /// button-up.
        /// </summary>
        Path PathDraggedCam;
        /// <summary>
        /// Device being dragged in from outside; the host sets it together with IsDropping, and
        /// Map_MouseLeftButtonUp reads it.
        /// </summary>
        public Device DeviceDroppingCam;
        /// <summary>
        /// Keeps the same Path objects as the canvas children; add and remove always touch both.
        /// </summary>
        public List<Path> ListPath;

        /// <summary>
        /// Mouse position and scroll offsets saved when a pan starts, so later moves are measured
        /// from that press.
        /// </summary>
        Point scrollStartPoint;
        Point scrollStartOffset;
        /// <summary>
        /// Applied as the canvas LayoutTransform, so it zooms the image and the icons together.
        /// </summary>
        ScaleTransform ScaleMap;
        /// <summary>
        /// Shared by every camera Path as its LayoutTransform, so one change resizes all icons at
        /// once.
        /// </summary>
        ScaleTransform ScaleCam;

        DataAccess DA;
        /// <summary>
        /// Comes from the "flashCam" resource and may be null if that resource is not found;
        /// FlashCamera checks for null before using it.
        /// </summary>
        Storyboard BlinkAnimation;
        public Border BorderOwner; // 對應的Border
        /// <summary>
        /// Translated UI strings looked up by key; every key used here must be present, because
        /// ToString is called on the result.
        /// </summary>
        Hashtable HtLang = null;
                

        /// <summary>
        /// 建構子
        /// </summary>
        public Map(string userId, string floorId, string areaId, Border owner, string dbClass, Hashtable htLang)
        {
            InitializeComponent();

            HtLang = htLang;
            IsLoaded = false;
            IsEditable = true;
            IsDragging = false;
            IsDropping = false;
            IsMax = false;

            StrUserId = userId;
            StrAreaId = areaId;
            StrFloorId = floorId;
            StrLiveId = "0";

            BConverter = new BrushConverter();
            ScaleMap = new ScaleTransform();
            ScaleCam = new ScaleTransform();
            // TryFindResource returns null instead of throwing when the key is missing.
            BlinkAnimation = TryFindResource("flashCam") as Storyboard;

            TimerIndicator = new DispatcherTimer();
            TimerIndicator.Tick += TimerIndicator_Tick;
            // The one-second interval sets how long the zoom indicator stays visible.
            TimerIndicator.Interval = new TimeSpan(0, 0, 1);

            // The second argument is passed as an empty string.
            DA = new DataAccess(dbClass, "");
            ListPath = new List<Path>();

            BorderOwner = owner;
            // A null owner means the map is not placed in a grid cell. X and Y then stay 0, and
            // LoadMap later makes the map read-only.
            if (owner != null)
            {
                X = Grid.GetColumn(owner);
                Y = Grid.GetRow(owner);
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Map_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control is re-attached to the visual tree; the flag
            // keeps menus and cameras from being built twice.
            if (!IsLoaded)
            {
                CreateContextMenus();
                // The transform must be attached before LoadMap so that its scale changes take
                // effect on the canvas.
                canvas.LayoutTransform = ScaleMap;
                LoadMap();
            }
        }

        /// <summary>
        /// 視窗大小改變事件
        /// </summary>
        private void Map_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Before LoadMap finishes, the canvas sizes are not final, so scaling is skipped.
            if (IsLoaded)
            {
                AutoScale();
            }
        }

        /// <summary>
        /// Builds the camera menu and the map menu. SetEditable addresses their items by position,
        /// so the order of the Items.Add calls must stay as written.
        /// </summary>
        private void CreateContextMenus()
        {
            // 直播
            Image liveIcon = new Image()
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/addtolive.png")),
                Width = 16,
                Height = 16
            };

            // 右旋轉
            Image rotateCWIcon = new Image()
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/rotate_cw.png")),
                Width = 16,
                Height = 16
            };

            // 左旋轉
            Image rotateCCWIcon = new Image()
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/rotate_ccw.png")),
                Width = 16,
                Height = 16
            };

            // 刪除(紅色叉叉 v2)
            Image removeIcon2 = new Image()
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/cancel.png")),
                Width = 16,
                Height = 16
            };

            MenuItem cm1 = new MenuItem()
            {
                Header = HtLang["AEUG:chkLive"].ToString(),
                FontWeight = FontWeights.Bold,
                Icon = liveIcon
            };
            cm1.Click += contextLiveCam_Click;

            MenuItem cm3 = new MenuItem()
            {
                Header = HtLang["MW:uiRotate"].ToString() + " +45°",
                Icon = rotateCCWIcon
            };
            cm3.Click += contextRotateCamCCW_Click;

            MenuItem cm2 = new MenuItem()
            {
                Header = HtLang["MW:uiRotate"].ToString() + " -45°",
                Icon = rotateCWIcon
            };
            cm2.Click += contextRotateCamCW_Click;

            MenuItem cm4 = new MenuItem()
            {
                Header = HtLang["MW:uiRemoveCam"].ToString(),
                Icon = removeIcon2,
            };
            cm4.Click += contextRemoveCam_Click;

            // Camera menu order: 0 live, 1 the "+45°" item, 2 the "-45°" item, 3 remove.
            // SetEditable shows items 1 to 3.
            ContextMenuPath = new ContextMenu();
            ContextMenuPath.Items.Add(cm1);
            ContextMenuPath.Items.Add(cm3);
            ContextMenuPath.Items.Add(cm2);
            ContextMenuPath.Items.Add(cm4);

            // 換圖
            Image uploadIcon = new Image()
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/upload.png")),
                Width = 16,
                Height = 16
            };

            MenuItem cm5 = new MenuItem()
            {
                Header = HtLang["MW:uiUpdateImage"].ToString(),
                Icon = uploadIcon
            };
            cm5.Click += contextUpdateImage_Click;

            // 選擇地圖
            MenuItem cm6 = new MenuItem();
            cm6.Header = HtLang["MW:uiChangeMap"].ToString();
            cm6.Click += contextChangeMap_Click;

            // 關閉(紅色叉叉)
            Image removeIcon = new Image()
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/cancel.png")),
                Width = 16,
                Height = 16
            };

            MenuItem cm7 = new MenuItem()
            {
                Header = HtLang["MW:uiCloseMap"].ToString(),
                Icon = removeIcon
            };
            cm7.Click += contextCloseMap_Click;

            // Map menu order: 0 change image, 1 change map, 2 close; the separator and the setup
            // item are added next as 3 and 4.
            ContextMenuCanvas = new ContextMenu();
            ContextMenuCanvas.Items.Add(cm5);
            ContextMenuCanvas.Items.Add(cm6);
            ContextMenuCanvas.Items.Add(cm7);

            // MapSetup
            Separator cs1 = new Separator();
            // The separator and the setup item start hidden; only SetEditable(false) makes either
            // of them visible.
            cs1.Visibility = Visibility.Collapsed;
            ContextMenuCanvas.Items.Add(cs1);

            MenuItem cm8 = new MenuItem()
            {
                Header = HtLang["MW:uiMapSetup"].ToString(),
                Visibility = Visibility.Collapsed
            };
            cm8.Click += contextPop_Click;
            ContextMenuCanvas.Items.Add(cm8);

            // The menu is attached here; SetEditable attaches it again after changing item
            // visibility.
            canvas.ContextMenu = ContextMenuCanvas;
        }

        /// <summary>
        /// 更新地圖的行列
        /// </summary>
        public void UpdateMapCoord()
        {
            // Call after the owner Border has been moved to another grid cell, so that X and Y
            // follow it.
            X = Grid.GetColumn(BorderOwner);
            Y = Grid.GetRow(BorderOwner);
        }

        /// <summary>
        /// Switches the two context menus between modes by showing or hiding items by index, then
        /// attaches them to the canvas and to every camera in ListPath.
        /// </summary>
        public void SetEditable(bool editable)
        {
            IsEditable = editable;
            if (editable)
            {
                // Indexes 1 to 3 are the two rotate items and the remove item; index 0 (live) is
                // not changed here.
                for (int i = 1; i < 4; i++) // 攝影機控制
                {
                    (ContextMenuPath.Items[i] as MenuItem).Visibility = Visibility.Visible;
                }
                // Walks all five map-menu items. With i == 3 the separator is hidden, with i == 4
                // the setup item is hidden, and items 0 to 2 are shown.
                for (int i = 0; i < 5; i++) // 地圖控制
                {
                    if(i==(5-2))
                        (ContextMenuCanvas.Items[i] as Separator).Visibility = Visibility.Collapsed;
                    else if (i == (5 - 1))
                        (ContextMenuCanvas.Items[i] as MenuItem).Visibility = Visibility.Collapsed;
                    else
                        (ContextMenuCanvas.Items[i] as MenuItem).Visibility = Visibility.Visible;
                }

                canvas.ContextMenu = ContextMenuCanvas;

                foreach (Path pathCam in ListPath)
                {
                    pathCam.ContextMenu = ContextMenuPath;
                }
                
            }
            else 
            {
                // The camera controls are set visible in this mode as well.
                for (int i = 1; i < 4; i++ ) // 攝影機控制
                {
                    (ContextMenuPath.Items[i] as MenuItem).Visibility = Visibility.Visible;
                }
                // Case by case: 0 image shown, 1 change map hidden, 2 close shown, 3 separator
                // shown, 4 setup shown. The cast matches the item type at each index.
                for (int i = 0; i < 5; i++) // 地圖控制
                {
                    if (i == 1)
                        (ContextMenuCanvas.Items[i] as MenuItem).Visibility = Visibility.Collapsed;
                    else if (i == 3)
                        (ContextMenuCanvas.Items[i] as Separator).Visibility = Visibility.Visible;
                    else
                        (ContextMenuCanvas.Items[i] as MenuItem).Visibility = Visibility.Visible;
                }

                canvas.ContextMenu = ContextMenuCanvas;

                foreach (Path pathCam in ListPath)
                {
                    pathCam.ContextMenu = ContextMenuPath;
                }
            }
        }

        /// <summary>
        /// 載入本地圖的數據
        /// </summary>
        private void LoadMap()
        {
            // Reads the area name, its outline and the floor image in one query; the area id is
            // passed through ToSqlId.
            String strSql = "SELECT area_name, area_path, floor_name, floor_image FROM privilege_area AS area LEFT JOIN privilege_floor AS floor ON area.floor_id = floor.floor_id LEFT JOIN privilege_building AS building ON floor.building_id = building.building_id WHERE area_id = " + ToSqlId(StrAreaId);
            
            DataSet ds1 = DA.GetInfoData(strSql);
            if (ds1.Tables.Count > 0)
            {
                DataTable dt1 = ds1.Tables[0];

                if (dt1.Rows.Count > 0)
                {
                    // 背景圖片
                    DataRow row1 = dt1.Rows[0];
                    // area_path is a comma-separated list of "x y" points, and element 2 holds the
                    // size. For example, "0 0,1240 0,1240 2237,0 2237" gives "1240 2237", so MapX
                    // = 1240 and MapY = 2237.
                    string coords = row1["area_path"].ToString().Split(',')[2]; //畢窒0號四邊形的右下角座標(1240 2237)
                    MapX = double.Parse(coords.Split(' ')[0]);
                    MapY = double.Parse(coords.Split(' ')[1]);
                    Debug.WriteLine("MAP: (" + MapX + ", " + MapY + ")");

                    // With no stored image, the canvas keeps its current image and tooltip.
                    if (row1["floor_image"] != DBNull.Value)
                    {
                        using (MemoryStream strmImg = new MemoryStream())
                        {
                            byte[] data = (byte[])row1["floor_image"];
                            BitmapImage bi = BitmapImageFromByteArray(data);
                            image.Source = bi;
                            canvas.ToolTip = row1["area_name"].ToString();
                        }
                    }
                    
                    // 攝影機列表
                    strSql = string.Format(SQL_DEV_AREA, ToSqlId(StrUserId), ToSqlId(StrAreaId));

                    DataSet ds = DA.GetInfoData(strSql);
                    if (ds.Tables.Count > 0)
                    {
                        DataTable dt = ds.Tables[0];
                        // Clears the icons from the canvas; ListPath is not cleared here.
                        canvas.Children.Clear();

                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            DataRow row = dt.Rows[i];

                            // A null position gives an empty string, which double.Parse rejects,
                            // so every mapped device needs device_x and device_y.
                            double devX = double.Parse(row["device_x"].ToString());
                            double devY = double.Parse(row["device_y"].ToString());
                            Debug.WriteLine(row["device_id"] + "_0: (" + devX + ", " + devY + ")");
                            double devAngle = 0;

                            // A point outside the map moves to half the map size on that axis. For
                            // example, x = 1500 on a map 1240 wide becomes 620.
                            if (devX > MapX) devX = MapX / 2;
                            if (devY > MapY) devY = MapY / 2;
                            Debug.WriteLine(row["device_id"] + "_t: (" + devX + ", " + devY + ")");

                            // A null angle leaves the icon unrotated at 0 degrees.
                            if (row["device_angle"] != DBNull.Value) devAngle = double.Parse(row["device_angle"].ToString());

                            string devId = row["device_id"].ToString();
                            int devPort = int.Parse(row["SourcePort"].ToString());
                            // For NVR rows the displayed port adds the channel number after the
                            // first three characters of SourceCh. For example, port 8000 with
                            // "/ch3" shows as 8003.
                            if (row["is_NVR"].ToString() == "1") devPort += int.Parse(row["SourceCh"].ToString().Substring(3));
                            string devInfo2nd = "";
                            // The info text is shown in brackets only when device_info is not
                            // empty.
                            if(row["device_info"].ToString()!="") devInfo2nd = " (" + row["device_info"].ToString() + ")";
                            // The tooltip has two lines: the name, then ip:port.
                            string devInfo = string.Format("{0}{1}\r\n{2}:{3}", row["device_name"], devInfo2nd, row["SourceIp"], devPort);

                            string devType = "CAM";
                            // PTZ has priority from either the group or the direct-camera group;
                            // otherwise any channel count other than "1" selects the recorder
                            // icon.
                            if (row["is_PTZ"].ToString() == "1" || row["is_PTZ_direct"].ToString() == "1") devType = "PTZ";
                            else if (row["device_channels"].ToString() != "1") devType = "DVR";

                            ListPath.Add(CreateCameraPath(devX, devY, devAngle, devId, devInfo, devType));

                            // Uses index i, so it adds the Path that was just appended only while
                            // ListPath held no entries before this loop.
                            canvas.Children.Add(ListPath[i]);
                        }
                    }

                    // Large maps get bigger icons. For example, a 3000×1500 map gives a factor of
                    // 3000/2000 = 1.5, and icons at scale 1.0 become 1.5.
                    double maxMapSize = MapX;
                    if (MapY > MapX) maxMapSize = MapY;
                    
                    if (maxMapSize > 2000)
                    {
                        ScaleCam.ScaleX *= maxMapSize / 2000;
                        ScaleCam.ScaleY *= maxMapSize / 2000;
                        // Shows the new icon scale briefly so the user can see it was raised.
                        ShowIndicator(true);
                    }
                }
            }

            // A map with no owner Border gets the read-only menu layout.
            if (BorderOwner == null) SetEditable(false);
            else SetEditable(true);

            // Must stay last: Map_SizeChanged and the Loaded guard both rely on this flag being
            // true only once loading is done.
            IsLoaded = true; // 重要!!!在LoadMap()的最後
        }


        /// <summary>
        /// Decodes an encoded image from bytes. The stream is set as StreamSource and is not
        /// disposed here.
        /// </summary>
        private static BitmapImage BitmapImageFromByteArray(byte[] bytes)
        {
            MemoryStream strm = new MemoryStream(bytes);
            strm.Seek(0, SeekOrigin.Begin);
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.StreamSource = strm;
            bitmap.EndInit();

            return bitmap;
        }

        /// <summary>
        /// 只允許數字ID放進SQL語句
        /// </summary>
        private static string ToSqlId(object value)
        {
            // Invariant parsing keeps the text the same on any culture. NumberStyles.Integer
            // allows surrounding spaces and a leading sign, so " 42 " becomes "42" and "-7" stays
            // "-7". null, "", "4a" and values beyond the long range all give the SQL literal NULL.
            long id;
            if (long.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                return id.ToString(CultureInfo.InvariantCulture);
            return "NULL";
        }

        /// <summary>
        /// Builds one camera icon. The Tag holds the device id, which every lookup, update and
        /// delete uses to find the camera.
        /// </summary>
        private Path CreateCameraPath(double devX, double devY, double devAngle, string devId, string devInfo, string devType)
        {
            // Any type other than "PTZ" or "DVR" falls back to the plain camera shape.
            string svgPath = CAM_SVG_PATH;
            if (devType == "PTZ") svgPath = PTZ_SVG_PATH;
            if (devType == "DVR") svgPath = DVR_SVG_PATH;

            // The render origin at the centre makes rotation turn the icon in place. Because
            // RenderTransform does not affect layout, Canvas.Left and Top stay the unrotated
            // top-left corner.
            Path pathCam = new Path()
            {
                Data = Geometry.Parse(svgPath),
                Fill = (Brush)BConverter.ConvertFrom("#FF111111"),
                Opacity = 0.8,
                Stroke = (Brush)BConverter.ConvertFrom("#FF333333"),
                StrokeThickness = 1,
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = new RotateTransform(devAngle),
                Tag = devId,
                ToolTip = devInfo,
                ContextMenu = ContextMenuPath,
                LayoutTransform = ScaleCam
            };

            pathCam.MouseEnter += camera_MouseEnter;
            pathCam.MouseLeave += camera_MouseLeave;
            // The preview (tunnelling) events let selection and drag start before the canvas and
            // ScrollViewer handle the press.
            pathCam.PreviewMouseLeftButtonDown += camera_MouseLeftButtonDown;
            pathCam.PreviewMouseRightButtonDown += camera_MouseRightButtonDown;
            pathCam.MouseLeftButtonUp += camera_MouseLeftButtonUp;

            // The stored coordinates are canvas units before ScaleMap, so they match device_x and
            // device_y in the database.
            Canvas.SetLeft(pathCam, devX);
            Canvas.SetTop(pathCam, devY);

            return pathCam;
        }

        /// <summary>
        /// 添加攝影機
        /// </summary>
        public void AddCamera(string devId, string devInfo, string devType)
        {
            // A device whose Tag already matches devId is ignored, so a device appears at most
            // once on this map.
            if (ListPath.Find(p => p.Tag.ToString() == devId) == null)
            {
                // The new camera is placed at the current mouse position, which is where the drop
                // happened.
                Point nowCoord = Mouse.GetPosition(canvas);
                Path pathCam = CreateCameraPath(nowCoord.X, nowCoord.Y, 0, devId, devInfo, devType);
                ListPath.Add(pathCam);
                canvas.Children.Add(pathCam);

                // Adds the area mapping and the starting position together in one batch call.
                List<string> listSql = new List<string>();
                String strSql = string.Format("INSERT INTO privilege_device_area_mapping (device_id, area_id) VALUES ({0}, {1})", ToSqlId(devId), ToSqlId(StrAreaId));
                listSql.Add(strSql);

                // Coordinates are cut to whole numbers, so 120.8 is saved as 120; the angle is
                // reset to 0.
                strSql = string.Format("UPDATE privilege_device SET device_x = {1}, device_y = {2}, device_angle = '0' WHERE device_id = {0}", ToSqlId(devId), (int)nowCoord.X, (int)nowCoord.Y);
                listSql.Add(strSql);

                DA.UpdateBatchInfoData(listSql);
            }
        }

        /// <summary>
        /// 移除攝影機
        /// </summary>
        public void RemoveCameraById(string deviceId)
        {
            // Finds the camera by its Tag. An id that is not on this map does nothing and raises
            // no event.
            Path pathCam = ListPath.Find(p => p.Tag.ToString() == deviceId);
            if (pathCam != null)
            {
                ListPath.Remove(pathCam);
                canvas.Children.Remove(pathCam);
                // Removes only this area's mapping row; the device row and its position stay.
                String sql = string.Format("DELETE FROM privilege_device_area_mapping WHERE device_id={0} AND area_id={1}", ToSqlId(pathCam.Tag), ToSqlId(StrAreaId));
                DA.UpdateInfoData(sql);

                // Tells the host which area lost a camera.
                OnCameraRemoved(this,StrAreaId);
            }
        }

        /// <summary>
        /// 直播該攝影機
        /// </summary>
        private void contextLiveCam_Click(object sender, RoutedEventArgs e)
        {
            // Remembers the device id and hands the selected Path to the host, which opens live
            // video.
            StrLiveId = PathSelectedCam.Tag.ToString();
            OnOpenLiveRequest(PathSelectedCam, StrAreaId);
        }

        /// <summary>
        /// 旋轉攝影機 -45度
        /// </summary>
        private void contextRotateCamCW_Click(object sender, RoutedEventArgs e)
        {
            // Adds 45 degrees to the current angle. For example, 90 becomes 135 on screen and in
            // device_angle. The cast needs the icon to keep a RotateTransform.
            RotateTransform oldTransform = (RotateTransform)PathSelectedCam.RenderTransform;
            double angle = oldTransform.Angle;
            PathSelectedCam.RenderTransform = new RotateTransform(angle + 45);
            DA.UpdateInfoData(string.Format("UPDATE privilege_device SET device_angle='{0}' WHERE device_id={1}", angle + 45, ToSqlId(PathSelectedCam.Tag)));
        }

        /// <summary>
        /// 旋轉攝影機 +45度
        /// </summary>
        private void contextRotateCamCCW_Click(object sender, RoutedEventArgs e)
        {
            // Subtracts 45 degrees, so 0 becomes -45. The angle is not wrapped into 0–360.
            RotateTransform oldTransform = (RotateTransform)PathSelectedCam.RenderTransform;
            double angle = oldTransform.Angle;
            PathSelectedCam.RenderTransform = new RotateTransform(angle - 45);
            DA.UpdateInfoData(string.Format("UPDATE privilege_device SET device_angle='{0}' WHERE device_id={1}", angle - 45, ToSqlId(PathSelectedCam.Tag)));
        }

        /// <summary>
        /// 移除攝影機
        /// </summary>
        private void contextRemoveCam_Click(object sender, RoutedEventArgs e)
        {
            // Acts on the camera chosen by the right click that opened the menu.
            ListPath.Remove(PathSelectedCam);
            canvas.Children.Remove(PathSelectedCam);

            string sql = string.Format("DELETE FROM privilege_device_area_mapping WHERE device_id={0} AND area_id={1}", ToSqlId(PathSelectedCam.Tag), ToSqlId(StrAreaId));
            DA.UpdateInfoData(sql);

            // Raises the same event as RemoveCameraById, with the area id.
            OnCameraRemoved(this, StrAreaId);
        }

        /// <summary>
        /// Hover highlight: a blue stroke three pixels wide. camera_MouseLeave restores the normal
        /// one-pixel dark stroke.
        /// </summary>
        private void camera_MouseEnter(object sender, MouseEventArgs e)
        {
            Brush myBrush = (Brush)BConverter.ConvertFrom("#FF3CADF0");
            (sender as Path).Stroke = myBrush;
            (sender as Path).StrokeThickness = 3;
        }

        private void camera_MouseLeave(object sender, MouseEventArgs e)
        {
            Brush myBrush = (Brush)BConverter.ConvertFrom("#FF333333");
            (sender as Path).Stroke = myBrush;
            (sender as Path).StrokeThickness = 1;
        }

        /// <summary>
        /// 選擇攝影機控制項
        /// </summary>
        private void SelectCamera(Path pathCam)
        {
            // Stops any alert flashing. Then it resets every fill to the default dark colour and
            // gives only the chosen camera the blue fill.
            BlinkAnimation.Stop();

            Brush myBrush = (Brush)BConverter.ConvertFrom("#FF111111");
            // The foreach cast requires every canvas child to be a Path.
            foreach (Path current in canvas.Children)
            {
                current.Fill = myBrush;
            }
            pathCam.Fill = (Brush)BConverter.ConvertFrom("#FF1088CF");

            PathSelectedCam = pathCam;
        }

        private void camera_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SelectCamera(sender as Path);

            // A second click of a double-click opens live video. A single press begins a drag,
            // which ends on the next left-button up.
            if (e.ClickCount > 1) // Double-click
            {
                StrLiveId = PathSelectedCam.Tag.ToString();
                OnOpenLiveRequest(PathSelectedCam, StrAreaId);
            }
            else // 攝影機拖拽
            {
                IsDragging = true;
                PathDraggedCam = (Path)sender;
            }
        }

        private void camera_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            SelectCamera(sender as Path);
        }

        private void camera_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Without an active drag, a plain click release saves nothing.
            if (!IsDragging) return;

            SaveCameraPos();
            ResetDragDrop();
        }

        /// <summary>
        /// Ends a drag when the button is released over the map itself instead of over the icon.
        /// </summary>
        private void canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsDragging) return;

            SaveCameraPos();
            ResetDragDrop();
        }

        /// <summary>
        /// 滑鼠在畫面上游走
        /// </summary>
        private void Map_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) // UserControl事件
        {
            // Handles release anywhere in the control. A drag in progress takes priority over a
            // drop from outside.
            if (!IsDragging && !IsDropping) return;

            // 攝影機拖拽
            if(IsDragging)
            {
                SaveCameraPos();
                ResetDragDrop();
            }

            // 攝影機拖放
            else if (IsDropping)
            {
                if (DeviceDroppingCam != null)
                {
                    // Returns 1 if the device is already on this map, -1 if it is on another map,
                    // and 0 if it is on no map. Any non-zero result cancels the add and shows a
                    // warning.
                    int checkResult = CheckIfDeviceInMap(DeviceDroppingCam.DeviceId, StrAreaId);

                    if (checkResult != 0)
                    {
                        ResetDragDrop();

                        string msg = HtLang["MW:msgCamInThisMap"].ToString();
                        if (checkResult == -1) msg = HtLang["MW:msgCamInOtherMap"].ToString(); // 已經被添加到別的地圖中

                        WPFMessageBox.Show("Message", msg, WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Warning);
                    }
                    else
                    {
                        // This tooltip format uses the device model name in brackets.
                        string devInfo = string.Format("{0} ({1})\r\n{2}:{3}", DeviceDroppingCam.DeviceName, DeviceDroppingCam.DeviceModelName, DeviceDroppingCam.DeviceIp, DeviceDroppingCam.DevicePort);

                        string devType = "CAM";
                        // PTZ is read only from IsPTZ here; otherwise a channel count other than
                        // "1" selects the recorder icon.
                        if (DeviceDroppingCam.IsPTZ == "1") devType = "PTZ";
                        else if (DeviceDroppingCam.DeviceTotalChannels != "1") devType = "DVR";

                        AddCamera(DeviceDroppingCam.DeviceId, devInfo, devType);
                    }
                }

                // The drop state is cleared and OnDrop is raised whether or not a camera was
                // added.
                IsDropping = false;
                DeviceDroppingCam = null;

                OnDrop(this, StrAreaId);
            }
        }
        
        private void Map_MouseMove(object sender, MouseEventArgs e) // UserControl事件
        {
            // Moves the icon only while a drag is active, the left button is still held, and a
            // camera is being dragged.
            if (!IsDragging) return;
            if (e.LeftButton != MouseButtonState.Pressed) return;
            if (PathDraggedCam == null) return;

            Point nowCoord = Mouse.GetPosition(canvas);
            // The icon follows the pointer only while the pointer stays more than 40 units inside
            // the right and bottom edges of the canvas. Moves beyond that leave the icon where it
            // was.
            if ((nowCoord.X < canvas.ActualWidth - 40) && (nowCoord.Y < canvas.ActualHeight - 40)) // 設置攝影機時要方有超出TPL, 當滑鼠往左時會有錯誤
            {
                Canvas.SetLeft(PathDraggedCam, nowCoord.X);
                Canvas.SetTop(PathDraggedCam, nowCoord.Y);
            }
        }

        /// <summary>
        /// Clears only the drag state; the drop state is cleared in Map_MouseLeftButtonUp.
        /// </summary>
        private void ResetDragDrop()
        {
            IsDragging = false;
            PathDraggedCam = null;
        }

        private void SaveCameraPos()
        {
            // Writes the dragged icon's canvas position, cut to whole numbers, along with its
            // current angle. It must run before ResetDragDrop, which sets PathDraggedCam to null.
            string sql = string.Format("UPDATE privilege_device SET device_x={0}, device_y={1}, device_angle='{2}' WHERE device_id={3}", (int)Canvas.GetLeft(PathDraggedCam), (int)Canvas.GetTop(PathDraggedCam), (PathDraggedCam.RenderTransform as RotateTransform).Angle, ToSqlId(PathDraggedCam.Tag));
            DA.UpdateInfoData(sql);
        }

        /// <summary>
        /// 檢查攝影機是否已經在畫面中了
        /// </summary>
        private int CheckIfDeviceInMap(string deviceId, string mapId)
        {
            // Reads the whole mapping table and checks rows in order. The first row whose
            // device_id matches decides the result.
            string strSql = "SELECT device_id, area_id FROM privilege_device_area_mapping";
            DataTable dt = DA.GetInfoData(strSql).Tables[0];

            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow row = dt.Rows[i];
                    if (row["device_id"].ToString() == deviceId)
                    {
                        if (row["area_id"].ToString() == mapId) return 1; // 已在此地圖中
                        else return -1; // 已在別的別圖中
                    }
                }
            }
            return 0; // 沒有紀錄
        }

        /// <summary>
        /// 詢問滑鼠是否有移到Path
        /// </summary>
        private bool IsMouseOverPath()
        {
            // Checks each icon's IsMouseOver, so a press on a camera is not treated as a press on
            // the empty map.
            foreach (Path pathCam in canvas.Children)
            {
                if (pathCam.IsMouseOver)
                    return true;
            }
            return false;
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // A double-click on empty map space toggles the size: it asks to maximize when IsMax
            // is false, otherwise it asks to restore. The host owns IsMax.
            if (!IsMouseOverPath() && e.ClickCount > 1)
            {
                if (!IsMax)
                {
                    OnMaxMapRequest(this, StrAreaId);
                }
                else
                {
                    OnResMapRequest(this, StrAreaId);
                }
            }

            if (scrollViewer.IsMouseOver)
            {
                // Pressing on an icon starts a camera drag, so panning starts only on empty space.
                if (!IsMouseOverPath()) // 滑鼠在Path可能是準備做地圖移動, 要排除
                {
                    scrollStartPoint = e.GetPosition(this);
                    scrollStartOffset.X = scrollViewer.HorizontalOffset;
                    scrollStartOffset.Y = scrollViewer.VerticalOffset;

                    // Shows the pan cursor only when the content is larger than the viewport on
                    // one of the two axes.
                    this.Cursor = (scrollViewer.ExtentWidth > scrollViewer.ViewportWidth) || (scrollViewer.ExtentHeight > scrollViewer.ViewportHeight) ?
                        Cursors.ScrollAll : Cursors.Arrow;
                    // Capturing the mouse keeps move and up events coming while the pointer leaves
                    // the control, and IsMouseCaptured marks that a pan is active.
                    this.CaptureMouse();
                }
            }

            base.OnPreviewMouseDown(e);
        }
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                Point p = e.GetPosition(this);
                // Both branches equal start minus current, so the content follows the pointer. For
                // example, a start X of 100 and a pointer at 130 give a delta of -30, and the
                // horizontal offset drops by 30.
                Point delta = new Point(p.X > this.scrollStartPoint.X ? -(p.X - this.scrollStartPoint.X) : (this.scrollStartPoint.X - p.X),
                    p.Y > this.scrollStartPoint.Y ? -(p.Y - this.scrollStartPoint.Y) : (this.scrollStartPoint.Y - p.Y));
                scrollViewer.ScrollToHorizontalOffset(this.scrollStartOffset.X + delta.X);
                scrollViewer.ScrollToVerticalOffset(this.scrollStartOffset.Y + delta.Y);
            }
            base.OnPreviewMouseMove(e);
        }
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            // Ends the pan and releases capture when any button is released.
            if (this.IsMouseCaptured)
            {
                this.Cursor = Cursors.Arrow;
                this.ReleaseMouseCapture();
            }
            base.OnPreviewMouseUp(e);
        }

        /// <summary>
        /// Fits the whole map in the control while keeping its proportions. For example, a control
        /// 800×600 and a canvas 1600×900 give a width scale of 0.5 and a height scale of about
        /// 0.667, so 0.5 is used on both axes.
        /// </summary>
        public void AutoScale()
        {
            double widthScale = this.ActualWidth / canvas.ActualWidth;
            double heightScale = this.ActualHeight / canvas.ActualHeight;
            double minScale = (widthScale <= heightScale) ? widthScale : heightScale;

            ScaleMap.ScaleX = minScale;
            ScaleMap.ScaleY = minScale;

            ShowIndicator(false);
        }

        private void canvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Ctrl with the wheel resizes only the camera icons; the wheel alone zooms the whole
            // map.
            if ((Keyboard.Modifiers & ModifierKeys.Control) > 0) // 攝影機縮放
            {
                if (e.Delta > 0)
                {
                    // Each notch multiplies or divides the scale by 1.1. For example, two notches
                    // up from 1.0 give 1.21, and two notches down return to 1.0.
                    ScaleCam.ScaleX *= SCALE_RATE;
                    ScaleCam.ScaleY *= SCALE_RATE;
                }
                else
                {
                    ScaleCam.ScaleX /= SCALE_RATE;
                    ScaleCam.ScaleY /= SCALE_RATE;
                }

                ShowIndicator(true);
            }
            else // 地圖縮放
            {
                if (e.Delta > 0)
                {
                    ScaleMap.ScaleX *= SCALE_RATE;
                    ScaleMap.ScaleY *= SCALE_RATE;
                }
                else
                {
                    ScaleMap.ScaleX /= SCALE_RATE;
                    ScaleMap.ScaleY /= SCALE_RATE;
                }

                ShowIndicator(false);
            }
        }

        private void Map_KeyUp(object sender, KeyEventArgs e)
        {
            // Both the numeric-keypad and main-keyboard plus and minus keys zoom the map. KeyUp
            // gives one step per release.
            if (e.Key == Key.Add || e.Key == Key.OemPlus)
            {
                ScaleMap.ScaleX *= SCALE_RATE;
                ScaleMap.ScaleY *= SCALE_RATE;

                ShowIndicator(false);
            }
            else if (e.Key == Key.Subtract || e.Key == Key.OemMinus)
            {
                ScaleMap.ScaleX /= SCALE_RATE;
                ScaleMap.ScaleY /= SCALE_RATE;

                ShowIndicator(false);
            }
        }

        /// <summary>
        /// Shows the scale as a percentage rounded to two decimals. For example, ScaleX 1.331
        /// displays as 133.1%.
        /// </summary>
        private void ShowIndicator(bool isCam = false)
        {
            if (isCam)
                txtIndicator.Text = HtLang["MW:uiCamScale"].ToString()+ ": " + Math.Round(ScaleCam.ScaleX * 100, 2) + "%";
            else
                txtIndicator.Text = HtLang["MW:uiMapZoom"].ToString()+ ": " + Math.Round(ScaleMap.ScaleX * 100, 2) + "%";

            // Restarting the timer keeps the popup open for one second after the latest zoom step.
            TimerIndicator.Stop();
            popupIndicator.IsOpen = true;
            TimerIndicator.Start();
        }

        /// <summary>
        /// Stopping here makes the timer fire only once per display.
        /// </summary>
        private void TimerIndicator_Tick(object sender, EventArgs e)
        {
            popupIndicator.IsOpen = false;
            TimerIndicator.Stop();
        }

        /// <summary>
        /// 閃爍報警攝影機
        /// </summary>
        /// <param name="deviceId">攝影機ID</param>
        public void AlertCamera(string deviceId)
        {
            // Compares the Tag as a string, so every icon whose Tag equals deviceId flashes.
            foreach (Path device in canvas.Children)
            {
                if (device.Tag as string == deviceId)
                {
                    FlashCamera(device);
                }
            }
        }

        /// <summary>
        /// 閃爍該攝影機
        /// </summary>
        /// <param name="pathCam">攝影機控制項</param>
        private void FlashCamera(Path pathCam)
        {
            // Without the storyboard resource, no alert is shown at all, and the fill stays
            // unchanged.
            if (BlinkAnimation != null)
            {
                // Points the single shared storyboard at this icon. It sets the fill to red and
                // starts the storyboard; SelectCamera stops it again.
                Storyboard.SetTarget(BlinkAnimation, pathCam);
                pathCam.Fill = (Brush)BConverter.ConvertFrom("#FFFF0000");
                BlinkAnimation.Begin();
            }
        }

        /// <summary>
        /// Opens a file picker limited to bmp, gif, jpg, jpeg and png files. UpdateImage runs only
        /// when the user confirms a file.
        /// </summary>
        private void contextUpdateImage_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog()
            {
                Multiselect = false,
                CheckFileExists = true,
                Filter = HtLang["MW:uiImageFiles"].ToString()+ " (*.bmp, *.gif, *.jpg, *.jpeg, *.png)|*.bmp;*.gif;*.jpg;*.jpeg;*.png"
            };

            if (dlg.ShowDialog() == true)
            {
                UpdateImage(dlg.FileName);
            }
        }

        /// <summary>
        /// Re-encodes the chosen file in its own format when that format is BMP, GIF, JPEG or PNG,
        /// and as JPEG for anything else. The image is shown and then stored on the floor row.
        /// </summary>
        private void UpdateImage(string fileName)
        {
            System.Drawing.Image img = System.Drawing.Image.FromFile(fileName);
            System.Drawing.Imaging.ImageFormat imf = ImageFormat.Jpeg;
            if (ImageFormat.Bmp.Equals(img.RawFormat))
            {
                imf = ImageFormat.Bmp;
            }
            else if (ImageFormat.Gif.Equals(img.RawFormat))
            {
                imf = ImageFormat.Gif;
            }

            if (ImageFormat.Jpeg.Equals(img.RawFormat))
            {
                imf = ImageFormat.Jpeg;
            }
            else if (ImageFormat.Png.Equals(img.RawFormat))
            {
                imf = ImageFormat.Png;
            }

            byte[] data;
            using (MemoryStream strm = new MemoryStream())
            {
                img.Save(strm, imf);
                // The same bytes are used both for the on-screen image and for the database.
                data = strm.ToArray();

                BitmapImage bi = BitmapImageFromByteArray(data);
                image.Source = bi;

                // The image goes in as the @floor_image parameter, not as text in the SQL. It
                // lives on the floor row, so it replaces the image for the floor identified by
                // StrFloorId.
                string strSql = "UPDATE privilege_floor SET floor_image = @floor_image WHERE floor_id = " + ToSqlId(StrFloorId);
                DA.AddMapInfoData(strSql, data);
            }
        }

        private void contextChangeMap_Click(object sender, RoutedEventArgs e)
        {
            // Passes null data; the host uses the sender to know which map wants to switch.
            OnChangeMapRequest(this, null);
        }

        private void contextCloseMap_Click(object sender, RoutedEventArgs e)
        {
            OnCloseMapRequest(this, null);
        }

        /// <summary>
        /// Raised by the setup item, which is shown only in the read-only layout set by
        /// SetEditable(false).
        /// </summary>
        private void contextPop_Click(object sender, RoutedEventArgs e)
        {
            OnPop(this, null);
        }
    }
}
