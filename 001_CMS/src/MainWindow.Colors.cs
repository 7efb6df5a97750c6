/*
 * Applies one of two visual themes to the main window and runs a splash window on its own UI
 * thread during startup. SetCustomColor builds solid, gradient and image brushes and pushes them
 * onto named controls, keyed window resources and implicit styles. SetCustomColor_Gray does the
 * same for a smaller set of controls, with a different palette and different style keys. The
 * splash path starts with OpenSplashInNewThread, which creates SplashBox on a separate STA thread;
 * SetSplashText updates its text from other threads, and ShowMainWindowCloseSplash shows this
 * window, records its column widths and closes the splash through the splash's own dispatcher.
 * SplashBox is the state the two threads share, so the text and close paths depend on the splash
 * thread having assigned it first.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace VMS
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Applies the blue-style theme and sets IsCustomColor to true, which the gray variant does
        /// not do. Each brush is built once and the same instance is assigned to many controls, so
        /// brushes are shared between controls rather than built per control. Every FindResource
        /// call throws if its key is absent from the lookup chain, and every GroupStyle[0] access
        /// needs the grid to declare at least one group style, so both must exist in the markup
        /// before this runs.
        /// </summary>
        private void SetCustomColor()
        {
            IsCustomColor = true;
            FontWeight fw = FontWeights.Bold;
            // This one thick value is reused for every border below that does not set its own
            // width; the login box, at 0.75, is the only exception in this method.
            Thickness thick = (Thickness)ThickConvert.ConvertFrom(1);
            Brush brushTabTitle = Brushes.Black;
            Brush brushBandTitle = Brushes.White;
            // These strings use the #AARRGGBB form: an alpha byte followed by red, green and blue.
            Brush brushBorderBase = (Brush)BrushConvert.ConvertFromString("#FF92C2CC");
            Brush brushGrayBackBase = (Brush)BrushConvert.ConvertFromString("#FFDFE9F6");
            Brush brushPlainBackBase = (Brush)BrushConvert.ConvertFromString("#FFC5D5E8");
            Brush brushBorderButton = (Brush)BrushConvert.ConvertFromString("#FF99BCE8");
            Brush brushBandText = (Brush)BrushConvert.ConvertFromString("#FF04408C");
            Brush brushListBoxHover = (Brush)BrushConvert.ConvertFromString("#FF8DB2E3");
            Brush brushContactTitle = (Brush)BrushConvert.ConvertFromString("#FF15428B");
            Brush brushDeviceColumnHeaderBack = (Brush)BrushConvert.ConvertFromString("#FFEDEDED");
            Brush brushDeviceBorderGridLine = (Brush)BrushConvert.ConvertFromString("#FFC5C5C5");
            // ColorConverter.ConvertFromString parses the hex string and throws on a malformed
            // value; the result is cast to Color for use as a gradient stop.
            Color c = (Color)ColorConverter.ConvertFromString("#FF00547E");
            Color c1 = (Color)ColorConverter.ConvertFromString("#FF006993");
            // Start point (0.5, 0) and end point (0.5, 1) are relative to the filled element's
            // bounds, so the gradient runs straight down. On a border 40 units high, the top edge
            // gets c, the bottom edge gets c1, and y = 20 gets an even blend of the two. Every
            // gradient in this file uses the same two points.
            System.Windows.Media.LinearGradientBrush lgbLoginBox = new LinearGradientBrush(c, c1, new System.Windows.Point(0.5, 0), new System.Windows.Point(0.5, 1));  //Brush Login Box Back
            Color c2 = (Color)ColorConverter.ConvertFromString("#FF7590B7");
            Color c3 = (Color)ColorConverter.ConvertFromString("#FF34537E");
            LinearGradientBrush lgbTitleButton = new LinearGradientBrush(c2, c3, new System.Windows.Point(0.5, 0), new System.Windows.Point(0.5, 1));  //Brush Top Back
            Color c4 = (Color)ColorConverter.ConvertFromString("#FFCADCF2");
            Color c5 = (Color)ColorConverter.ConvertFromString("#FFB6CEEE");
            LinearGradientBrush lgbTitleBack = new LinearGradientBrush(c4, c5, new System.Windows.Point(0.5, 0), new System.Windows.Point(0.5, 1));  //Brush Tab Title
            Color c6 = (Color)ColorConverter.ConvertFromString("#FFCCDEF6");
            Color c7 = (Color)ColorConverter.ConvertFromString("#FFDEECFD");
            LinearGradientBrush lgbButtonBackSel = new LinearGradientBrush(c6, c7, new System.Windows.Point(0.5, 0), new System.Windows.Point(0.5, 1));  //Brush Button Background Select
            Color c8 = (Color)ColorConverter.ConvertFromString("#FFD7E8FD");
            Color c9 = (Color)ColorConverter.ConvertFromString("#FFE8F4FF");
            LinearGradientBrush lgbButtonBackOver = new LinearGradientBrush(c8, c9, new System.Windows.Point(0.5, 0), new System.Windows.Point(0.5, 1));  //Brush Button Background mouse over
            Color c10 = (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
            Color c11 = (Color)ColorConverter.ConvertFromString("#FFDEECFD");
            LinearGradientBrush lgbButtonBack = new LinearGradientBrush(c10, c11, new System.Windows.Point(0.5, 0), new System.Windows.Point(0.5, 1));  //Brush Button Background
            Color c12 = (Color)ColorConverter.ConvertFromString("#FFDCE6F5");
            Color c13 = (Color)ColorConverter.ConvertFromString("#FFCBDAEF");
            LinearGradientBrush lgbDeviceBack = new LinearGradientBrush(c12, c13, new System.Windows.Point(0.5, 0), new System.Windows.Point(0.5, 1));  //Brush tab
            // These are the same two color values as lgbDeviceBack, but they build a separate
            // brush object, so the TabBack resource and the live device list never share an
            // instance.
            Color c14 = (Color)ColorConverter.ConvertFromString("#FFDCE6F5");
            Color c15 = (Color)ColorConverter.ConvertFromString("#FFCBDAEF");
            LinearGradientBrush lgbColumnHeaderBack = new LinearGradientBrush(c14, c15, new System.Windows.Point(0.5, 0), new System.Windows.Point(0.5, 1));  //Brush tab
            Color c16 = (Color)ColorConverter.ConvertFromString("#FFF8F8F8");
            Color c17 = (Color)ColorConverter.ConvertFromString("#FFE2E4E6");
            LinearGradientBrush lgbDeviceScrollBack = new LinearGradientBrush(c16, c17, new System.Windows.Point(0.5, 0), new System.Windows.Point(0.5, 1));  //Brush tab
            // The Image element only holds the decoded bitmap; the brush takes its Source. new Uri
            // throws UriFormatException unless StrRootPath plus the suffix forms an absolute URI,
            // so StrRootPath must be an absolute folder path.
            Image img = new Image();
            img.Source = new BitmapImage(new Uri(StrRootPath + @"\image\bg.jpg"));
            // Absolute viewport units make each tile exactly 10 by 2046 device-independent units,
            // whatever the size of the element it fills. FlipY mirrors every second row of tiles
            // vertically, so a panel 3000 units tall shows an upright tile from 0 to 2046 and a
            // flipped tile below it.
            System.Windows.Media.ImageBrush ibBackBase = new System.Windows.Media.ImageBrush //Brush base background Brush
            {
                ImageSource = img.Source,
                TileMode = System.Windows.Media.TileMode.FlipY,
                Viewport = new System.Windows.Rect(0, 0, 10, 2046),
                ViewportUnits = System.Windows.Media.BrushMappingMode.Absolute
            };
            Image img1 = new Image();
            // This pack URI loads an image embedded as a resource in the CMS assembly, so unlike
            // bg.jpg it does not depend on StrRootPath or on files on disk.
            img1.Source = new BitmapImage(new Uri(@"pack://application:,,,/CMS;component/Resources/ptz_bg_blue.png"));
            // Uniform scales the image to fit the circle grid while keeping its aspect ratio, so
            // empty bands can remain along one axis.
            System.Windows.Media.ImageBrush ibPTZback = new System.Windows.Media.ImageBrush //Brush PTZ background Brush
            {
                ImageSource = img1.Source,
                Stretch = Stretch.Uniform
            };
            // A ShadowDepth of 0 puts the shadow directly under the element with no offset, so it
            // shows as an even halo.
            DropShadowEffect imgShadowEffect = new DropShadowEffect();
            imgShadowEffect.ShadowDepth = 0;
            // FindResource searches this element's resources, then its ancestors' and the
            // application's, and throws ResourceReferenceKeyNotFoundException if the key is
            // missing. Each style is looked up once here and the same Style object is handed to
            // many buttons.
            Style stTopButton = (Style)FindResource("ControlBlueButtonStyle");             //Style  Top Margin Button, PTZ Button, Tab Button, Control Button
            Style stTopToggleButton = (Style)FindResource("ControlBlueToggleButtonStyle");

            // An empty Style keyed by type in grVMS's dictionary becomes the implicit style for
            // every CheckBox, ComboBox and Slider inside grVMS. It hides any implicit style
            // defined further up, so those controls fall back to their default theme look.
            // ResourceDictionary.Add throws ArgumentException when the key already exists, so
            // these three lines succeed only the first time unless the entries are removed between
            // calls.
            grVMS.Resources.Add(typeof(CheckBox), new Style { TargetType = typeof(CheckBox) });   // Style Defult checkbox
            grVMS.Resources.Add(typeof(ComboBox), new Style { TargetType = typeof(ComboBox) });   // Style Defult combobox
            grVMS.Resources.Add(typeof(Slider), new Style { TargetType = typeof(Slider) });       // Style Defult slider

            grVMS.Background = brushGrayBackBase;                                   //color of vms background
            // Indexer assignment adds or replaces the entry in the window's resource dictionary,
            // so unlike the Add calls above these keyed writes can be repeated; elements that look
            // the key up dynamically see the new value.
            Resources["ComboTextBrush"] = brushTabTitle;

            grTitleButton.Background = lgbTitleButton;
            btnShowHideLeft.Style = stTopToggleButton;
            btnShowHideRight.Style = stTopToggleButton;
            // Hidden still reserves the line's layout space, which Collapsed would not.
            crTitleLine.Visibility = Visibility.Hidden;

            /////////////////////Login/////////////////////
            panelLoginMask.Background = ibBackBase;
            borderLoginBox.Background = lgbLoginBox;
            borderLoginBox.BorderBrush = brushBorderBase;
            borderLoginBox.BorderThickness = (Thickness)ThickConvert.ConvertFrom(0.75);
            lblDefaultUser.Foreground = brushBorderBase;

            btnLogin.Style = stTopButton;

            ///////////////////////Layout////////////////////////
            borderLayoutTitle.Background = lgbTitleBack;
            borderLayoutTitle.BorderBrush = brushBorderButton;
            borderLayoutTitle.BorderThickness = thick;
            layoutTitle.Foreground = brushBandText;
            layoutTitle.FontWeight = fw;

            borderLayoutButtons.Background = brushGrayBackBase;
            borderLayoutButtons.BorderBrush = brushBorderButton;
            borderLayoutButtons.BorderThickness = thick;
            // All twenty layout buttons share this one toggle style object.
            btnLayout1.Style = stTopToggleButton;
            btnLayout4.Style = stTopToggleButton;
            btnLayout6.Style = stTopToggleButton;
            btnLayout8.Style = stTopToggleButton;
            btnLayout9.Style = stTopToggleButton;
            btnLayout12.Style = stTopToggleButton;
            btnLayout13.Style = stTopToggleButton;
            btnLayout16.Style = stTopToggleButton;
            btnLayout20.Style = stTopToggleButton;
            btnLayout24.Style = stTopToggleButton;
            btnLayout25.Style = stTopToggleButton;
            btnLayout32.Style = stTopToggleButton;
            btnLayout36.Style = stTopToggleButton;
            btnLayout40.Style = stTopToggleButton;
            btnLayout48.Style = stTopToggleButton;
            btnLayout60.Style = stTopToggleButton;
            btnLayout64.Style = stTopToggleButton;
            btnLayout90.Style = stTopToggleButton;
            btnLayout160.Style = stTopToggleButton;
            btnLayout240.Style = stTopToggleButton;

            /////////////////////ControlPanel/////////////////////
            borderPTZTitle.Background = lgbTitleBack;
            borderPTZTitle.BorderBrush = brushBorderButton;
            borderPTZTitle.BorderThickness = thick;
            ptzCameraName.Foreground = brushBandText;
            ptzCameraName.FontWeight = fw;

            borderPTZButtons.Background = brushPlainBackBase;
            borderPTZButtons.BorderBrush = brushBorderButton;
            borderPTZButtons.BorderThickness = thick;
            // Only the PTZ circle grid gets the uniform-stretched image; the surrounding
            // borderPTZButtons keeps the plain brush.
            grPTZCircle.Background = ibPTZback;
            btnAlarm.Style = stTopToggleButton;
            btnAudio.Style = stTopToggleButton;
            btnMic.Style = stTopToggleButton;
            btnLed.Style = stTopButton;

            btnSnapshot.Style = stTopButton;
            btnHotPoint.Style = stTopToggleButton;
            btnDPTZ.Style = stTopToggleButton;
            btnDevicePage.Style = stTopButton;
            btnRemoteDesktop.Style = stTopButton;

            btnFocusNear.Style = stTopButton;
            btnZoomIn.Style = stTopButton;
            btnZoomMax.Style = stTopButton;
            btnFocusFar.Style = stTopButton;
            btnZoomOut.Style = stTopButton;
            btnZoomMin.Style = stTopButton;
            btnAutoFocus.Style = stTopButton;
            btnSmartZoom.Style = stTopButton;
            btnAutoTracking.Style = stTopButton;
            btnEZUM.Style = stTopButton;

            /////////////////////Language/////////////////////
            txtBlockLanguage.Foreground = brushBandText;
            txtBlockLanguage.FontWeight = fw;

            btnAddLanguage.Style = stTopButton;

            /////////////////////LiveView/////////////////////
            grLive.Background = brushGrayBackBase;
            borderLiveDevice.Background = lgbDeviceBack;
            borderLiveDevice.BorderBrush = brushListBoxHover;
            borderLiveDevice.BorderThickness = thick;
            lbLive.Background = lgbDeviceBack;

            Resources["TabBack"] = lgbColumnHeaderBack;                 //Tab Case
            Resources["TabBorder"] = brushListBoxHover;
            Resources["TabFore"] = brushBandText;

            // Three separate gradient instances cover the tab button states, and the tab button
            // border brush is parsed inline rather than reused from the variables above.
            Resources["TabBtnBack"] = lgbButtonBackSel;          //Tab Button
            Resources["TabBtnOver"] = lgbButtonBackOver;
            Resources["TabBtnSel"] = lgbButtonBack;
            Resources["TabBtnBorder"] = (Brush)BrushConvert.ConvertFromString("#FF8CB2E2");

            /////////////////////Device/////////////////////

            tabsDevices.Background = brushGrayBackBase;
            tabsDevices.BorderBrush = brushBorderButton;

            lblDevice.Foreground = brushContactTitle;
            lblScanDevice.Foreground = brushContactTitle;
            lblUser.Foreground = brushContactTitle;
            lblEvent.Foreground = brushContactTitle;

            /////////////////////DeviceTab/////////////////////
            txtBlockHDD.FontWeight = fw;
            btnHDD.Style = stTopButton;
            // The same DropShadowEffect instance is shared by these three elements and by the
            // expand, collapse and user-group buttons further down, so changing its properties
            // later would change all of them.
            imgSearchDevice.Effect = imgShadowEffect;      //button shadow effect
            btnClearSearch.Effect = imgShadowEffect;
            imgRefreshStatus.Effect = imgShadowEffect;

            dgDeviceTable.Background = brushBandTitle;
            dgDeviceTable.BorderBrush = brushBorderButton;
            dgDeviceTable.BorderThickness = thick;                 //DataGrid Header
            // This replaces the container style of the first declared group style only; any
            // further group styles keep the style from their markup.
            dgDeviceTable.GroupStyle[0].ContainerStyle = (Style)FindResource("DeviceBlueHeaderStyle");
            dgDeviceTable.VerticalGridLinesBrush = brushDeviceBorderGridLine;
            dgDeviceTable.HorizontalGridLinesBrush = brushDeviceColumnHeaderBack;

            Resources["ColumnHeaderBack"] = lgbDeviceScrollBack;
            Resources["CommonFore"] = Brushes.Black;
            // The blue theme writes RowForeParent and RowForeLive; the gray theme writes
            // RowBackParent and RowBackLive under different keys instead.
            Resources["RowForeParent"] = (Brush)BrushConvert.ConvertFromString("#FF33B5E5");
            Resources["RowForeLive"] = (Brush)BrushConvert.ConvertFromString("#FF94C849");
            Resources["RowBack0"] = brushBandTitle;
            Resources["RowBack1"] = (Brush)BrushConvert.ConvertFromString("#FFFAFAFA");
            Resources["RowOver"] = (Brush)BrushConvert.ConvertFromString("#FFDFE8F6");
            Resources["ScrollBack"] = brushBorderButton;

            btnRecordSetting.Style = stTopButton;
            btnRecord.Style = stTopButton;
            btnStopRecord.Style = stTopButton;
            btnLocalPlayback.Style = stTopButton;
            btnBackup.Style = stTopButton;
            btnAddToGroup.Style = stTopButton;
            btnAddToLive.Style = stTopButton;
            btnEEPlayback.Style = stTopButton;

            borderDevGroupTitle.Background = lgbTitleBack;
            borderDevGroupTitle.BorderBrush = brushBorderButton;
            borderDevGroupTitle.BorderThickness = thick;

            /////////////////////DeviceSearch/////////////////////
            grScannedDevice.Background = brushGrayBackBase;

            txtBlockNetworkScan.Foreground = brushBandText;
            txtBlockNetworkScan.FontWeight = fw;

            btnExpand.Effect = imgShadowEffect;                  //button shadow effect
            btnCollapse.Effect = imgShadowEffect;

            dgScannedDevice.Background = brushBandTitle;
            dgScannedDevice.BorderBrush = brushBorderButton;
            dgScannedDevice.BorderThickness = thick;                 //DataGrid Header
            dgScannedDevice.GroupStyle[0].ContainerStyle = (Style)FindResource("ScannedDeviceBlueHeaderStyle");
            dgScannedDevice.VerticalGridLinesBrush = brushDeviceBorderGridLine;
            dgScannedDevice.HorizontalGridLinesBrush = brushDeviceColumnHeaderBack;

            lblDevicePrefix.Foreground = brushTabTitle;
            btnRescan.Style = stTopButton;
            btnAddScanned.Style = stTopButton;
            btnEZ.Style = stTopButton;

            txtBlockManuallyAddDevice.Foreground = brushBandText;
            txtBlockManuallyAddDevice.FontWeight = fw;

            lblDeviceName.Foreground = brushTabTitle;
            lblIPAddress.Foreground = brushTabTitle;
            lblPort.Foreground = brushTabTitle;
            lblSubnetmask.Foreground = brushTabTitle;
            lblGateway.Foreground = brushTabTitle;
            lblAccount.Foreground = brushTabTitle;
            lblPassword.Foreground = brushTabTitle;
            lblCustom.Foreground = brushTabTitle;
            btnEditIp.Style = stTopButton;
            btnAddManually.Style = stTopButton;

            /////////////////////Grouping/////////////////////

            borderUserGroupTitle.Background = lgbTitleBack;
            borderUserGroupTitle.BorderBrush = brushBorderButton;
            borderUserGroupTitle.BorderThickness = thick;

            grUserGroup.Background = brushGrayBackBase;

            lbUserGroup.Background = brushGrayBackBase;
            txtBlockUserGroupName.Foreground = brushBandText;
            txtBlockUserGroupName.FontWeight = fw;

            btnAddUserGroup.Effect = imgShadowEffect;            //button shadow effect
            btnAddUser.Effect = imgShadowEffect;
            btnUserGroupBack.Effect = imgShadowEffect;

            dgUser.Background = brushBandTitle;
            dgUser.BorderBrush = brushBorderButton;
            dgUser.BorderThickness = thick;                 //DataGrid Header
            dgUser.Foreground = brushTabTitle;
            dgUser.VerticalGridLinesBrush = brushDeviceBorderGridLine;
            dgUser.HorizontalGridLinesBrush = brushDeviceColumnHeaderBack;

            dgDevicePerms.Background = brushBandTitle;
            dgDevicePerms.BorderBrush = brushBorderButton;
            dgDevicePerms.BorderThickness = thick;                 //DataGrid Header
            dgDevicePerms.GroupStyle[0].ContainerStyle = (Style)FindResource("DevicePermsBlueHeaderStyle");
            dgDevicePerms.VerticalGridLinesBrush = brushDeviceBorderGridLine;
            dgDevicePerms.HorizontalGridLinesBrush = brushDeviceColumnHeaderBack;


            /////////////////////Event/////////////////////
            dgEvent.Background = brushBandTitle;
            dgEvent.BorderBrush = brushBorderButton;
            dgEvent.BorderThickness = thick;
            dgEvent.Foreground = brushTabTitle;
            dgEvent.VerticalGridLinesBrush = brushDeviceBorderGridLine;
            dgEvent.HorizontalGridLinesBrush = brushDeviceColumnHeaderBack;
            // Under this theme only one of the two event detail columns is shown. Column
            // visibility hides the whole column, header included. The gray theme leaves both
            // columns as they are.
            EventDetailColumn.Visibility = System.Windows.Visibility.Collapsed;
            EventDetailColumn2.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Applies the gray theme to a subset of what SetCustomColor touches. It leaves alone
        /// IsCustomColor, the implicit CheckBox/ComboBox/Slider styles, the Tab resources, the
        /// event grid and every data grid except dgDeviceTable, so anything set earlier by the
        /// other theme stays in place. Each FindResource call is repeated per control but returns
        /// the same resource each time, and a missing key throws.
        /// </summary>
        private void SetCustomColor_Gray()
        {
            ImageBrush ibBackBase = new ImageBrush();
            // Tile repeats the bitmap unflipped in fixed 128 by 84 unit cells from the top-left
            // corner, so a panel 300 units wide shows two full columns of cells and part of a
            // third.
            ibBackBase.TileMode = TileMode.Tile;   //Brush base background Brush
            ibBackBase.ViewportUnits = BrushMappingMode.Absolute;
            ibBackBase.Viewport = new System.Windows.Rect(0, 0, 128, 84);
            Image img = new Image();
            // The same absolute-URI rule as bg.jpg applies to StrRootPath here.
            img.Source = new BitmapImage(new Uri(StrRootPath + @"\image\noise_tile.jpg"));
            ibBackBase.ImageSource = img.Source;

            ///////////////Login////////////////
            panelLoginMask.Background = ibBackBase;
            txtBlockVMSLogin.Foreground = Brushes.Black;
            Color c16 = (Color)ColorConverter.ConvertFromString("#FFD3D6DB");
            Color c17 = (Color)ColorConverter.ConvertFromString("#FFBDC0C5");
            // This single gradient instance is reused for the login box, the layout and PTZ title
            // bars, the ColumnHeaderBack resource and grDevGroupTitle.
            LinearGradientBrush lgbDeviceScrollBack = new LinearGradientBrush(c16, c17, new System.Windows.Point(0.5, 0), new System.Windows.Point(0.5, 1));
            borderLoginBox.Background = lgbDeviceScrollBack;
            borderLoginBox.BorderBrush = (Brush)BrushConvert.ConvertFromString("#FF91969C");
            borderLoginBox.BorderThickness = (Thickness)ThickConvert.ConvertFrom(1);
            lblLoginUsername.Foreground = Brushes.Black;
            lblLoginPassword.Foreground = Brushes.Black;
            chkAutoLogin.Foreground = Brushes.Black;
            btnLogin.Style = (Style)FindResource("ControlGrayButtonStyle");

            Color c2 = (Color)ColorConverter.ConvertFromString("#FF818489");
            Color c3 = (Color)ColorConverter.ConvertFromString("#FF676B74");
            LinearGradientBrush lgbTitleButton = new LinearGradientBrush(c2, c3, new System.Windows.Point(0.5, 0), new System.Windows.Point(0.5, 1));  //Brush Top Back
            grTitleButton.Background = lgbTitleButton;
            btnShowHideLeft.Style = (Style)FindResource("ControlGrayToggleButtonStyle");
            btnShowHideRight.Style = (Style)FindResource("ControlGrayToggleButtonStyle");

            borderLayoutTitle.Background = lgbDeviceScrollBack;
            layoutTitle.Foreground = Brushes.Black;
            // The noise image brush from above is shared by the login mask, the layout button
            // strip, the PTZ button strip and tabsDevices.
            borderLayoutButtons.Background = ibBackBase;
            btnLayout1.Style = (Style)FindResource("ControlGrayToggleButtonStyle");
            btnLayout4.Style = (Style)FindResource("ControlGrayToggleButtonStyle");
            btnLayout6.Style = (Style)FindResource("ControlGrayToggleButtonStyle");
            btnLayout8.Style = (Style)FindResource("ControlGrayToggleButtonStyle");
            btnLayout9.Style = (Style)FindResource("ControlGrayToggleButtonStyle");
            btnLayout12.Style = (Style)FindResource("ControlGrayToggleButtonStyle");
            btnLayout13.Style = (Style)FindResource("ControlGrayToggleButtonStyle");
            btnLayout16.Style = (Style)FindResource("ControlGrayToggleButtonStyle");
            btnLayout20.Style = (Style)FindResource("ControlGrayToggleButtonStyle");
            btnLayout24.Style = (Style)FindResource("ControlGrayToggleButtonStyle");
            btnLayout25.Style = (Style)FindResource("ControlGrayToggleButtonStyle");
            btnLayout32.Style = (Style)FindResource("ControlGrayToggleButtonStyle");
            btnLayout36.Style = (Style)FindResource("ControlGrayToggleButtonStyle");
            btnLayout40.Style = (Style)FindResource("ControlGrayToggleButtonStyle");
            btnLayout48.Style = (Style)FindResource("ControlGrayToggleButtonStyle");
            btnLayout60.Style = (Style)FindResource("ControlGrayToggleButtonStyle");
            btnLayout64.Style = (Style)FindResource("ControlGrayToggleButtonStyle");
            btnLayout90.Style = (Style)FindResource("ControlGrayToggleButtonStyle");
            btnLayout160.Style = (Style)FindResource("ControlGrayToggleButtonStyle");
            btnLayout240.Style = (Style)FindResource("ControlGrayToggleButtonStyle");

            borderPTZTitle.Background = lgbDeviceScrollBack;
            ptzCameraName.Foreground = Brushes.Black;
            borderPTZButtons.Background = ibBackBase;

            Image img1 = new Image();
            img1.Source = new BitmapImage(new Uri(@"pack://application:,,,/CMS;component/Resources/ptz_bg_gray.png"));
            System.Windows.Media.ImageBrush ibPTZback = new System.Windows.Media.ImageBrush()
            {
                Stretch = Stretch.Uniform,
                ImageSource = img1.Source
            };

            grPTZCircle.Background = ibPTZback;
            btnAlarm.Style = (Style)FindResource("ControlGrayToggleButtonStyle");
            btnAudio.Style = (Style)FindResource("ControlGrayToggleButtonStyle");
            btnMic.Style = (Style)FindResource("ControlGrayToggleButtonStyle");
            btnLed.Style = (Style)FindResource("ControlGrayButtonStyle");
            btnSnapshot.Style = (Style)FindResource("ControlGrayButtonStyle");
            btnHotPoint.Style = (Style)FindResource("ControlGrayToggleButtonStyle");
            btnDPTZ.Style = (Style)FindResource("ControlGrayToggleButtonStyle");
            btnDevicePage.Style = (Style)FindResource("ControlGrayButtonStyle");
            btnRemoteDesktop.Style = (Style)FindResource("ControlGrayButtonStyle");

            btnFocusNear.Style = (Style)FindResource("ControlGrayButtonStyle");
            btnZoomIn.Style = (Style)FindResource("ControlGrayButtonStyle");
            btnZoomMax.Style = (Style)FindResource("ControlGrayButtonStyle");
            btnFocusFar.Style = (Style)FindResource("ControlGrayButtonStyle");
            btnZoomOut.Style = (Style)FindResource("ControlGrayButtonStyle");
            btnZoomMin.Style = (Style)FindResource("ControlGrayButtonStyle");
            btnAutoFocus.Style = (Style)FindResource("ControlGrayButtonStyle");
            btnSmartZoom.Style = (Style)FindResource("ControlGrayButtonStyle");
            btnAutoTracking.Style = (Style)FindResource("ControlGrayButtonStyle");
            btnEZUM.Style = (Style)FindResource("ControlGrayButtonStyle");

            tabsDevices.Background = ibBackBase;

            txtBlockHDD.FontWeight = FontWeights.Bold;
            btnHDD.Style = (Style)FindResource("ControlGrayButtonStyle");
            dgDeviceTable.Background = (Brush)BrushConvert.ConvertFromString("#FFDBDEE3");
            dgDeviceTable.GroupStyle[0].ContainerStyle = (Style)FindResource("DeviceGrayHeaderStyle");
            dgDeviceTable.VerticalGridLinesBrush = (Brush)BrushConvert.ConvertFromString("#FFA6A8AC");

            Resources["ColumnHeaderBack"] = lgbDeviceScrollBack;
            Resources["CommonFore"] = Brushes.Black;
            // Entries that SetCustomColor stored under other keys, such as RowForeParent, RowOver
            // and ScrollBack, are not removed or overwritten here.
            Resources["RowBackParent"] = (Brush)BrushConvert.ConvertFromString("#FF33B5E5");
            Resources["RowBackLive"] = (Brush)BrushConvert.ConvertFromString("#FF00FF00");
            Resources["RowBack0"] = (Brush)BrushConvert.ConvertFromString("#FFDBDEE3");
            Resources["RowBack1"] = (Brush)BrushConvert.ConvertFromString("#FFFFFFFF");

            btnRecordSetting.Style = (Style)FindResource("ControlGrayButtonStyle");
            btnRecord.Style = (Style)FindResource("ControlGrayButtonStyle");
            btnStopRecord.Style = (Style)FindResource("ControlGrayButtonStyle");
            btnLocalPlayback.Style = (Style)FindResource("ControlGrayButtonStyle");
            btnBackup.Style = (Style)FindResource("ControlGrayButtonStyle");
            btnAddToGroup.Style = (Style)FindResource("ControlGrayButtonStyle");
            btnAddToLive.Style = (Style)FindResource("ControlGrayButtonStyle");
            btnEEPlayback.Style = (Style)FindResource("ControlGrayButtonStyle");

            // This targets grDevGroupTitle, not the borderDevGroupTitle element that
            // SetCustomColor styles.
            grDevGroupTitle.Background = lgbDeviceScrollBack;
        }

        /// <summary>
        /// Starts the splash UI on its own thread, so it is pumped separately from this window's
        /// thread. WPF windows need a single-threaded apartment, and SetApartmentState only works
        /// before Start. As a background thread, its dispatcher loop does not keep the process
        /// alive once the foreground threads end.
        /// </summary>
        private void OpenSplashInNewThread()
        {
            Thread thread = new Thread(new ThreadStart(SplashThreadStartingPoint));
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Runs on the splash thread. The Splash window is created here so that it belongs to this
        /// thread's dispatcher, and from then on code on other threads must reach it through
        /// SplashBox's dispatcher, as SetSplashText and CloseSplashInNewThread do.
        /// </summary>
        private void SplashThreadStartingPoint()
        {
            try
            {
                SplashBox = new Splash(false, IsPlus);
                SplashBox.Topmost = true;
                SplashBox.Show();
                // The static Dispatcher.Run pumps messages for the current thread and blocks until
                // that dispatcher is shut down; closing the window alone does not end the loop.
                System.Windows.Threading.Dispatcher.Run();
            }
            catch (ThreadAbortException)
            {
                SplashBox.Close();
                Dispatcher.InvokeShutdown();
            }
        }

        /// <summary>
        /// Closes a window from any thread. On the window's own thread it closes directly;
        /// otherwise Invoke marshals Close onto that window's dispatcher and blocks the caller
        /// until Close has run. A null window throws NullReferenceException at the access check.
        /// </summary>
        private void CloseSplashInNewThread(Window window)
        {
            if (window.Dispatcher.CheckAccess()) // CheckAccess returns true if you're on the dispatcher thread 
                window.Close();
            else // CheckAccess returns false if you're NOT on the dispatcher thread 
                window.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(window.Close));
        }

        private void SetSplashText(string text)
        {
            // BeginInvoke queues the assignment on the text block's dispatcher and returns at
            // once. Background priority puts it behind input and rendering work, so repeated calls
            // apply in call order but can show up later than they were made. SplashBox must
            // already be assigned by the splash thread, or this throws NullReferenceException.
            SplashBox.txtSplash.Dispatcher.BeginInvoke(new Action(() => SplashBox.txtSplash.Text = text), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// This is the final startup step: it shows this window, sets its state, records the main
        /// column widths and then closes the splash. isLoading defaults to true. With IsPlus and
        /// isLoading both true, the window opens in Normal state at screen position (0, 0); every
        /// other combination, such as IsPlus true with isLoading false, maximizes it.
        /// </summary>
        private void ShowMainWindowCloseSplash(bool isLoading = true)
        {
            // Show runs before any widths are read, because ActualWidth is 0 for an element that
            // has never been laid out.
            Show();
            if (IsPlus && isLoading)
            {
                WindowState = System.Windows.WindowState.Normal;
                Left = 0.0;
                Top = 0.0;
            }else WindowState = System.Windows.WindowState.Maximized;
            ShowInTaskbar = true;
            // Resets DWidthRatio to 1.0 alongside the width snapshot taken in the lines below.
            DWidthRatio = 1.0;
            DFullWindowWidth = VMS.ActualWidth;
            DLeftColumnWidth = grLeft.ActualWidth;
            DRightColumnWidth = grRight.ActualWidth;
            DMiddleColumnWidth = grMiddle.ActualWidth;
            // This pins grMiddle's Width to its current rendered width, so from here on its size
            // is fixed rather than left to the layout.
            grMiddle.Width = grMiddle.ActualWidth;
            // This reads the second column of grContent, so the grid must define at least two
            // columns or the indexer throws.
            DSpaceColumnWidth = grContent.ColumnDefinitions[1].ActualWidth;
            // The splash closes only after the main window has been shown and measured, so the two
            // windows overlap briefly rather than leaving a gap.
            CloseSplashInNewThread(SplashBox);
            // The value is compared as a string, so only the exact value "0" opens the popup.
            if (StrLoginPrompt == "0")
            {
                popupLoginPrompt.IsOpen = true;
            }
            // Activate runs after the splash is gone, so this window is asked to take the
            // foreground with no topmost splash above it.
            Activate();
        }
    }
}
