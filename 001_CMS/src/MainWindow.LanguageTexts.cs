/*
 * Keeps a long list of string properties on the main window and reports each change through
 * INotifyPropertyChanged, so that listeners such as WPF data bindings whose source is this window
 * can re-read the new text. Every property follows one pattern: the getter returns its private
 * backing field as it is, and the setter stores the new value and then calls RaisePropertyChanged
 * with the property's own name written as a string literal. RaisePropertyChanged, near the end, is
 * the one path from all of these setters to the PropertyChanged event, and it does nothing while
 * no handler is attached. The accessors hold no other logic: no checks, no trimming, no fallback
 * text.
 */
using System.ComponentModel;
using System.Windows;

namespace VMS
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region Language

        /// <summary>
        /// This is the first of many properties built to one template, so a change to the template
        /// should be repeated for every property below. The setter has no equality check, so
        /// assigning the same text twice raises PropertyChanged twice and each listener re-reads
        /// the getter both times. Any string, including null or an empty string, is stored and
        /// announced.
        /// </summary>
        public string TooltipBtnShowHideLeft
        {
            // Returns the backing field with no conversion or default, so a property that has
            // never been assigned returns null until some caller sets it.
            get
            {
                return _tooltipBtnShowHideLeft;
            }
            set
            {
                // The field is written before the notification is raised, and that order matters.
                // Handlers usually read the property during the event, so if the two lines were
                // swapped, listeners would read the old text and keep showing it.
                _tooltipBtnShowHideLeft = value;
                // The literal must match the property name exactly, including case. WPF compares
                // this string with the binding path, so a misspelled name such as
                // "TooltipBtnShowHideleft" would be ignored and the bound element would keep its
                // old text without any error.
                RaisePropertyChanged("TooltipBtnShowHideLeft");
            }
        }
        /// <summary>
        /// This is a separate property with its own field from the Left variant above, so setting
        /// one never notifies listeners of the other. A caller that changes both texts must assign
        /// both.
        /// </summary>
        public string TooltipBtnShowHideRight
        {
            get
            {
                return _tooltipBtnShowHideRight;
            }
            set
            {
                // Stores the text first and then announces it, the same order as every other
                // setter here.
                _tooltipBtnShowHideRight = value;
                RaisePropertyChanged("TooltipBtnShowHideRight");
            }
        }
        /// <summary>
        /// Like the tooltip properties, this is a plain string. The "Content" prefix is only part
        /// of the name, and the getter and setter treat it the same way as the others.
        /// </summary>
        public string ContentBtnActivate
        {
            get
            {
                return _contentBtnActivate;
            }
            set
            {
                _contentBtnActivate = value;
                // The notification name is "ContentBtnActivate" and follows the property name, not
                // the backing field name, which starts with a lower-case letter and an underscore.
                RaisePropertyChanged("ContentBtnActivate");
            }
        }
        public string TooltipBtnConfig
        {
            get
            {
                return _tooltipBtnConfig;
            }
            set
            {
                _tooltipBtnConfig = value;
                RaisePropertyChanged("TooltipBtnConfig");
            }
        }
        public string TooltipBtnFullScreen
        {
            get
            {
                return _tooltipBtnFullScreen;
            }
            set
            {
                _tooltipBtnFullScreen = value;
                RaisePropertyChanged("TooltipBtnFullScreen");
            }
        }
        /// <summary>
        /// This is another plain string with no extra handling. Whatever text is assigned, empty or
        /// not, is passed on unchanged to listeners.
        /// </summary>
        public string UpgradeAd
        {
            get
            {
                return _upgradeAd;
            }
            set
            {
                _upgradeAd = value;
                RaisePropertyChanged("UpgradeAd");
            }
        }
        /// <summary>
        /// Works like the properties around it. A listener bound to "LayoutText" sees the new value
        /// right after the assignment, because the event is raised on the same call.
        /// </summary>
        public string LayoutText
        {
            get
            {
                return _layoutText;
            }
            set
            {
                _layoutText = value;
                RaisePropertyChanged("LayoutText");
            }
        }
        public string TooltipBtnRestore
        {
            get
            {
                return _tooltipBtnRestore;
            }
            set
            {
                _tooltipBtnRestore = value;
                RaisePropertyChanged("TooltipBtnRestore");
            }
        }
        /// <summary>
        /// This is a single tooltip property that is independent of the numbered layout properties
        /// that follow. Changing it does not raise notifications for any of them.
        /// </summary>
        public string TooltipBtnLayout
        {
            get
            {
                return _tooltipBtnLayout;
            }
            set
            {
                _tooltipBtnLayout = value;
                RaisePropertyChanged("TooltipBtnLayout");
            }
        }
        public string TooltipBtnChannel
        {
            get
            {
                return _tooltipBtnChannel;
            }
            set
            {
                _tooltipBtnChannel = value;
                RaisePropertyChanged("TooltipBtnChannel");
            }
        }
        public string TooltipBtnClose
        {
            get
            {
                return _tooltipBtnClose;
            }
            set
            {
                _tooltipBtnClose = value;
                RaisePropertyChanged("TooltipBtnClose");
            }
        }
        /// <summary>
        /// This starts a numbered series (1, 4, 6, 8, 9, 13, 12, 16, 20, 24, 25, 32). Each number
        /// is a separate property with its own field and its own notification name, and nothing
        /// maps a number to a property. Supporting another count means adding a new property, field
        /// and literal by hand.
        /// </summary>
        public string TooltipBtnLayout1
        {
            get
            {
                return _tooltipBtnLayout1;
            }
            set
            {
                _tooltipBtnLayout1 = value;
                // The literal "TooltipBtnLayout1" must not be confused with "TooltipBtnLayout12",
                // "13", "16" and so on. Copying a block and changing only the property name while
                // keeping the old literal would send notifications for the wrong property.
                RaisePropertyChanged("TooltipBtnLayout1");
            }
        }
        public string TooltipBtnLayout4
        {
            get
            {
                return _tooltipBtnLayout4;
            }
            set
            {
                _tooltipBtnLayout4 = value;
                RaisePropertyChanged("TooltipBtnLayout4");
            }
        }
        public string TooltipBtnLayout6
        {
            get
            {
                return _tooltipBtnLayout6;
            }
            set
            {
                _tooltipBtnLayout6 = value;
                RaisePropertyChanged("TooltipBtnLayout6");
            }
        }
        public string TooltipBtnLayout8
        {
            get
            {
                return _tooltipBtnLayout8;
            }
            set
            {
                _tooltipBtnLayout8 = value;
                RaisePropertyChanged("TooltipBtnLayout8");
            }
        }
        public string TooltipBtnLayout9
        {
            get
            {
                return _tooltipBtnLayout9;
            }
            set
            {
                _tooltipBtnLayout9 = value;
                RaisePropertyChanged("TooltipBtnLayout9");
            }
        }
        /// <summary>
        /// It is declared before TooltipBtnLayout12. The order of declaration has no effect on
        /// behaviour, because each property is looked up by name.
        /// </summary>
        public string TooltipBtnLayout13
        {
            get
            {
                return _tooltipBtnLayout13;
            }
            set
            {
                _tooltipBtnLayout13 = value;
                RaisePropertyChanged("TooltipBtnLayout13");
            }
        }
        /// <summary>
        /// This is an ordinary copy of the template. Its literal "TooltipBtnLayout12" is the only
        /// thing that ties the notification to this property.
        /// </summary>
        public string TooltipBtnLayout12
        {
            get
            {
                return _tooltipBtnLayout12;
            }
            set
            {
                _tooltipBtnLayout12 = value;
                RaisePropertyChanged("TooltipBtnLayout12");
            }
        }
        public string TooltipBtnLayout16
        {
            get
            {
                return _tooltipBtnLayout16;
            }
            set
            {
                _tooltipBtnLayout16 = value;
                RaisePropertyChanged("TooltipBtnLayout16");
            }
        }
        public string TooltipBtnLayout20
        {
            get
            {
                return _tooltipBtnLayout20;
            }
            set
            {
                _tooltipBtnLayout20 = value;
                RaisePropertyChanged("TooltipBtnLayout20");
            }
        }
        public string TooltipBtnLayout24
        {
            get
            {
                return _tooltipBtnLayout24;
            }
            set
            {
                _tooltipBtnLayout24 = value;
                RaisePropertyChanged("TooltipBtnLayout24");
            }
        }
        public string TooltipBtnLayout25
        {
            get
            {
                return _tooltipBtnLayout25;
            }
            set
            {
                _tooltipBtnLayout25 = value;
                RaisePropertyChanged("TooltipBtnLayout25");
            }
        }
        /// <summary>
        /// This is the last and highest number in the layout tooltip series. Each property in the
        /// series only stores a string and announces it.
        /// </summary>
        public string TooltipBtnLayout32
        {
            get
            {
                return _tooltipBtnLayout32;
            }
            set
            {
                _tooltipBtnLayout32 = value;
                RaisePropertyChanged("TooltipBtnLayout32");
            }
        }
        /// <summary>
        /// This is one of four related resolution tooltip properties (this one plus High, Med and
        /// Low). They do not depend on each other: assigning this one leaves the other three
        /// unchanged and sends no notification for them.
        /// </summary>
        public string TooltipCbRes
        {
            get
            {
                return _tooltipCbRes;
            }
            set
            {
                _tooltipCbRes = value;
                RaisePropertyChanged("TooltipCbRes");
            }
        }
        public string TooltipCbResHigh
        {
            get
            {
                return _tooltipCbResHigh;
            }
            set
            {
                _tooltipCbResHigh = value;
                // Announces "TooltipCbResHigh" only. A binding on TooltipCbRes is not refreshed by
                // this assignment.
                RaisePropertyChanged("TooltipCbResHigh");
            }
        }
        public string TooltipCbResMed
        {
            get
            {
                return _tooltipCbResMed;
            }
            set
            {
                _tooltipCbResMed = value;
                RaisePropertyChanged("TooltipCbResMed");
            }
        }
        public string TooltipCbResLow
        {
            get
            {
                return _tooltipCbResLow;
            }
            set
            {
                _tooltipCbResLow = value;
                RaisePropertyChanged("TooltipCbResLow");
            }
        }
        /// <summary>
        /// Follows the same store-then-notify template as the toolbar tooltip properties around it.
        /// </summary>
        public string TooltipBtnHotPoint
        {
            get
            {
                return _tooltipBtnHotPoint;
            }
            set
            {
                _tooltipBtnHotPoint = value;
                RaisePropertyChanged("TooltipBtnHotPoint");
            }
        }
        public string TooltipBtnSnapshot
        {
            get
            {
                return _tooltipBtnSnapshot;
            }
            set
            {
                _tooltipBtnSnapshot = value;
                RaisePropertyChanged("TooltipBtnSnapshot");
            }
        }
        public string TooltipBtnAudio
        {
            get
            {
                return _tooltipBtnAudio;
            }
            set
            {
                _tooltipBtnAudio = value;
                RaisePropertyChanged("TooltipBtnAudio");
            }
        }
        public string TooltipBtnAudioOut
        {
            get
            {
                return _tooltipBtnAudioOut;
            }
            set
            {
                _tooltipBtnAudioOut = value;
                RaisePropertyChanged("TooltipBtnAudioOut");
            }
        }
        /// <summary>
        /// This is a separate property from the TooltipCbResHigh entry above, even though the two
        /// names are similar. Each has its own field and its own notification name.
        /// </summary>
        public string TooltipBtnHighRes
        {
            get
            {
                return _tooltipBtnHighRes;
            }
            set
            {
                _tooltipBtnHighRes = value;
                RaisePropertyChanged("TooltipBtnHighRes");
            }
        }
        /// <summary>
        /// The Remove and RemoveAll variants are two separate properties. Setting one does not
        /// change or announce the other.
        /// </summary>
        public string TooltipBtnRemoveLive
        {
            get
            {
                return _tooltipBtnRemoveLive;
            }
            set
            {
                _tooltipBtnRemoveLive = value;
                RaisePropertyChanged("TooltipBtnRemoveLive");
            }
        }
        public string TooltipBtnRemoveAllLive
        {
            get
            {
                return _tooltipBtnRemoveAllLive;
            }
            set
            {
                _tooltipBtnRemoveAllLive = value;
                RaisePropertyChanged("TooltipBtnRemoveAllLive");
            }
        }
        /// <summary>
        /// This starts a set of nine numbered properties, PTZ1 to PTZ9. As with the layout series,
        /// there is no indexer or lookup by number, so code that assigns them must name each
        /// property explicitly.
        /// </summary>
        public string TooltipBtnPTZ1
        {
            get
            {
                return _tooltipBtnPTZ1;
            }
            set
            {
                _tooltipBtnPTZ1 = value;
                // For example, assigning TooltipBtnPTZ1 = "a" stores "a" and then raises
                // PropertyChanged with PropertyName "TooltipBtnPTZ1". A binding whose path is
                // TooltipBtnPTZ1 then calls the getter and receives "a".
                RaisePropertyChanged("TooltipBtnPTZ1");
            }
        }
        public string TooltipBtnPTZ2
        {
            get
            {
                return _tooltipBtnPTZ2;
            }
            set
            {
                _tooltipBtnPTZ2 = value;
                RaisePropertyChanged("TooltipBtnPTZ2");
            }
        }
        public string TooltipBtnPTZ3
        {
            get
            {
                return _tooltipBtnPTZ3;
            }
            set
            {
                _tooltipBtnPTZ3 = value;
                RaisePropertyChanged("TooltipBtnPTZ3");
            }
        }
        public string TooltipBtnPTZ4
        {
            get
            {
                return _tooltipBtnPTZ4;
            }
            set
            {
                _tooltipBtnPTZ4 = value;
                RaisePropertyChanged("TooltipBtnPTZ4");
            }
        }
        public string TooltipBtnPTZ5
        {
            get
            {
                return _tooltipBtnPTZ5;
            }
            set
            {
                _tooltipBtnPTZ5 = value;
                RaisePropertyChanged("TooltipBtnPTZ5");
            }
        }
        public string TooltipBtnPTZ6
        {
            get
            {
                return _tooltipBtnPTZ6;
            }
            set
            {
                _tooltipBtnPTZ6 = value;
                RaisePropertyChanged("TooltipBtnPTZ6");
            }
        }
        public string TooltipBtnPTZ7
        {
            get
            {
                return _tooltipBtnPTZ7;
            }
            set
            {
                _tooltipBtnPTZ7 = value;
                RaisePropertyChanged("TooltipBtnPTZ7");
            }
        }
        public string TooltipBtnPTZ8
        {
            get
            {
                return _tooltipBtnPTZ8;
            }
            set
            {
                _tooltipBtnPTZ8 = value;
                RaisePropertyChanged("TooltipBtnPTZ8");
            }
        }
        /// <summary>
        /// This is the ninth and last property of the numbered PTZ set. Its setter notifies only
        /// its own name.
        /// </summary>
        public string TooltipBtnPTZ9
        {
            get
            {
                return _tooltipBtnPTZ9;
            }
            set
            {
                _tooltipBtnPTZ9 = value;
                RaisePropertyChanged("TooltipBtnPTZ9");
            }
        }
        /// <summary>
        /// Starts a group of focus and zoom tooltip properties (FocusNear, ZoomIn, ZoomMax,
        /// FocusFar, ZoomOut, ZoomMin). Each one is a separate string with no link between paired
        /// names such as Near and Far.
        /// </summary>
        public string TooltipBtnFocusNear
        {
            get
            {
                return _tooltipBtnFocusNear;
            }
            set
            {
                _tooltipBtnFocusNear = value;
                RaisePropertyChanged("TooltipBtnFocusNear");
            }
        }
        public string TooltipBtnZoomIn
        {
            get
            {
                return _tooltipBtnZoomIn;
            }
            set
            {
                _tooltipBtnZoomIn = value;
                // A worked trace: setting TooltipBtnZoomIn to "x" writes the field, then the event
                // is raised with sender this window and PropertyName "TooltipBtnZoomIn", so only
                // bindings on that name re-read and show "x".
                RaisePropertyChanged("TooltipBtnZoomIn");
            }
        }
        public string TooltipBtnZoomMax
        {
            get
            {
                return _tooltipBtnZoomMax;
            }
            set
            {
                _tooltipBtnZoomMax = value;
                RaisePropertyChanged("TooltipBtnZoomMax");
            }
        }
        public string TooltipBtnFocusFar
        {
            get
            {
                return _tooltipBtnFocusFar;
            }
            set
            {
                _tooltipBtnFocusFar = value;
                RaisePropertyChanged("TooltipBtnFocusFar");
            }
        }
        public string TooltipBtnZoomOut
        {
            get
            {
                return _tooltipBtnZoomOut;
            }
            set
            {
                _tooltipBtnZoomOut = value;
                RaisePropertyChanged("TooltipBtnZoomOut");
            }
        }
        public string TooltipBtnZoomMin
        {
            get
            {
                return _tooltipBtnZoomMin;
            }
            set
            {
                _tooltipBtnZoomMin = value;
                RaisePropertyChanged("TooltipBtnZoomMin");
            }
        }
        /// <summary>
        /// This is the first of the auto-focus, smart-zoom and auto-tracking tooltip properties.
        /// Like all the others, it holds a single string value.
        /// </summary>
        public string TooltipBtnAutoFocus
        {
            get
            {
                return _tooltipBtnAutoFocus;
            }
            set
            {
                _tooltipBtnAutoFocus = value;
                RaisePropertyChanged("TooltipBtnAutoFocus");
            }
        }
        public string TooltipBtnSmartZoom
        {
            get
            {
                return _tooltipBtnSmartZoom;
            }
            set
            {
                _tooltipBtnSmartZoom = value;
                RaisePropertyChanged("TooltipBtnSmartZoom");
            }
        }
        public string TooltipBtnAutoTracking
        {
            get
            {
                return _tooltipBtnAutoTracking;
            }
            set
            {
                _tooltipBtnAutoTracking = value;
                RaisePropertyChanged("TooltipBtnAutoTracking");
            }
        }
        /// <summary>
        /// This is a tooltip property without the Btn part in its name. The shorter name makes no
        /// difference to how it is stored or announced.
        /// </summary>
        public string TooltipJoystick
        {
            get
            {
                return _tooltipJoystick;
            }
            set
            {
                _tooltipJoystick = value;
                RaisePropertyChanged("TooltipJoystick");
            }
        }
        /// <summary>
        /// This is a text property rather than a tooltip one. The TextBlock prefix is only part of
        /// the name, and the accessors behave the same way as every other property.
        /// </summary>
        public string TextBlockLanguage
        {
            get
            {
                return _textBlockLanguage;
            }
            set
            {
                _textBlockLanguage = value;
                RaisePropertyChanged("TextBlockLanguage");
            }
        }
        public string TooltipBtnAddLanguage
        {
            get
            {
                return _tooltipBtnAddLanguage;
            }
            set
            {
                _tooltipBtnAddLanguage = value;
                RaisePropertyChanged("TooltipBtnAddLanguage");
            }
        }
        /// <summary>
        /// Tab label text. It has a separate property from TooltipTabDeviceLabel below, so a label
        /// and its tooltip are set and announced independently.
        /// </summary>
        public string TabDeviceLabel
        {
            get
            {
                return _tabDeviceLabel;
            }
            set
            {
                _tabDeviceLabel = value;
                RaisePropertyChanged("TabDeviceLabel");
            }
        }
        public string TooltipTabDeviceLabel
        {
            get
            {
                return _tooltipTabDeviceLabel;
            }
            set
            {
                _tooltipTabDeviceLabel = value;
                RaisePropertyChanged("TooltipTabDeviceLabel");
            }
        }
        public string TooltipTabScanDeviceLabel
        {
            get
            {
                return _tooltipTabScanDeviceLabel;
            }
            set
            {
                _tooltipTabScanDeviceLabel = value;
                RaisePropertyChanged("TooltipTabScanDeviceLabel");
            }
        }
        public string TooltipTabUsersLabel
        {
            get
            {
                return _tooltipTabUsersLabel;
            }
            set
            {
                _tooltipTabUsersLabel = value;
                RaisePropertyChanged("TooltipTabUsersLabel");
            }
        }
        /// <summary>
        /// This is an ordinary string property. A null value is stored and announced like any other
        /// value, and the getter does not replace it with a default.
        /// </summary>
        public string SearchDeviceWatermark
        {
            get
            {
                return _searchDeviceWatermark;
            }
            set
            {
                _searchDeviceWatermark = value;
                RaisePropertyChanged("SearchDeviceWatermark");
            }
        }
        public string TooltipBtnSearch
        {
            get
            {
                return _tooltipBtnSearch;
            }
            set
            {
                _tooltipBtnSearch = value;
                RaisePropertyChanged("TooltipBtnSearch");
            }
        }
        public string TooltipBtnClearSearch
        {
            get
            {
                return _tooltipBtnClearSearch;
            }
            set
            {
                _tooltipBtnClearSearch = value;
                RaisePropertyChanged("TooltipBtnClearSearch");
            }
        }
        /// <summary>
        /// This is another tooltip property that uses the same template. It has no Btn or Chk part
        /// in its name.
        /// </summary>
        public string TooltipRefreshDeviceStatus
        {
            get
            {
                return _tooltipRefreshDeviceStatus;
            }
            set
            {
                _tooltipRefreshDeviceStatus = value;
                RaisePropertyChanged("TooltipRefreshDeviceStatus");
            }
        }
        /// <summary>
        /// This is the first of two select-all checkbox tooltip properties, Device and Scan, which
        /// are independent of each other.
        /// </summary>
        public string TooltipChkSelectAllDevice
        {
            get
            {
                return _tooltipChkSelectAllDevice;
            }
            set
            {
                _tooltipChkSelectAllDevice = value;
                RaisePropertyChanged("TooltipChkSelectAllDevice");
            }
        }
        public string TooltipChkSelectAllScan
        {
            get
            {
                return _tooltipChkSelectAllScan;
            }
            set
            {
                _tooltipChkSelectAllScan = value;
                RaisePropertyChanged("TooltipChkSelectAllScan");
            }
        }
        /// <summary>
        /// Starts a group of recording, playback and backup tooltip properties. Each is set and
        /// announced on its own.
        /// </summary>
        public string TooltipBtnRecordSetting
        {
            get
            {
                return _tooltipBtnRecordSetting;
            }
            set
            {
                _tooltipBtnRecordSetting = value;
                RaisePropertyChanged("TooltipBtnRecordSetting");
            }
        }
        public string TooltipBtnRecord
        {
            get
            {
                return _tooltipBtnRecord;
            }
            set
            {
                _tooltipBtnRecord = value;
                RaisePropertyChanged("TooltipBtnRecord");
            }
        }
        public string TooltipBtnStopRecord
        {
            get
            {
                return _tooltipBtnStopRecord;
            }
            set
            {
                _tooltipBtnStopRecord = value;
                RaisePropertyChanged("TooltipBtnStopRecord");
            }
        }
        public string TooltipBtnLocalPlayback
        {
            get
            {
                return _tooltipBtnLocalPlayback;
            }
            set
            {
                _tooltipBtnLocalPlayback = value;
                RaisePropertyChanged("TooltipBtnLocalPlayback");
            }
        }
        public string TooltipBtnBackup
        {
            get
            {
                return _tooltipBtnBackup;
            }
            set
            {
                _tooltipBtnBackup = value;
                RaisePropertyChanged("TooltipBtnBackup");
            }
        }
        public string TooltipBtnAddToGroup
        {
            get
            {
                return _tooltipBtnAddToGroup;
            }
            set
            {
                _tooltipBtnAddToGroup = value;
                RaisePropertyChanged("TooltipBtnAddToGroup");
            }
        }
        public string TooltipBtnAddToLive
        {
            get
            {
                return _tooltipBtnAddToLive;
            }
            set
            {
                _tooltipBtnAddToLive = value;
                RaisePropertyChanged("TooltipBtnAddToLive");
            }
        }
        /// <summary>
        /// The name contains "EE", which is kept exactly as written. The notification literal must
        /// repeat it in the same way.
        /// </summary>
        public string TooltipBtnEEPlayback
        {
            get
            {
                return _tooltipBtnEEPlayback;
            }
            set
            {
                _tooltipBtnEEPlayback = value;
                RaisePropertyChanged("TooltipBtnEEPlayback");
            }
        }
        public string TooltipBtnAddNewDevice
        {
            get
            {
                return _tooltipBtnAddNewDevice;
            }
            set
            {
                _tooltipBtnAddNewDevice = value;
                RaisePropertyChanged("TooltipBtnAddNewDevice");
            }
        }
        public string TooltipBtnGroupBack
        {
            get
            {
                return _tooltipBtnGroupBack;
            }
            set
            {
                _tooltipBtnGroupBack = value;
                RaisePropertyChanged("TooltipBtnGroupBack");
            }
        }
        /// <summary>
        /// This is a tab label property, separate from TooltipTabScanDeviceLabel above. Both follow
        /// the same store-then-notify steps.
        /// </summary>
        public string TabScanDeviceLabel
        {
            get
            {
                return _tabScanDeviceLabel;
            }
            set
            {
                _tabScanDeviceLabel = value;
                RaisePropertyChanged("TabScanDeviceLabel");
            }
        }
        public string TextBlockNetworkScan
        {
            get
            {
                return _textBlockNetworkScan;
            }
            set
            {
                _textBlockNetworkScan = value;
                RaisePropertyChanged("TextBlockNetworkScan");
            }
        }
        /// <summary>
        /// Expand and Collapse are two separate tooltip properties. Neither setter touches the
        /// other's field.
        /// </summary>
        public string TooltipBtnExpand
        {
            get
            {
                return _tooltipBtnExpand;
            }
            set
            {
                _tooltipBtnExpand = value;
                RaisePropertyChanged("TooltipBtnExpand");
            }
        }
        public string TooltipBtnCollapse
        {
            get
            {
                return _tooltipBtnCollapse;
            }
            set
            {
                _tooltipBtnCollapse = value;
                RaisePropertyChanged("TooltipBtnCollapse");
            }
        }
        public string TooltipBtnRescan
        {
            get
            {
                return _tooltipBtnRescan;
            }
            set
            {
                _tooltipBtnRescan = value;
                RaisePropertyChanged("TooltipBtnRescan");
            }
        }
        /// <summary>
        /// The name contains "EZ", which is kept exactly as written in both the property and its
        /// notification literal.
        /// </summary>
        public string TooltipBtnEZ
        {
            get
            {
                return _tooltipBtnEZ;
            }
            set
            {
                _tooltipBtnEZ = value;
                RaisePropertyChanged("TooltipBtnEZ");
            }
        }
        /// <summary>
        /// This is one of two similar properties, DevicePrefixLabel and DevicePrefixText. Both are
        /// plain strings with their own fields and their own notification names.
        /// </summary>
        public string DevicePrefixLabel
        {
            get
            {
                return _devicePrefixLabel;
            }
            set
            {
                _devicePrefixLabel = value;
                RaisePropertyChanged("DevicePrefixLabel");
            }
        }
        /// <summary>
        /// Stores any text given, including an empty string, and announces "DevicePrefixText". This
        /// setter does not read or change DevicePrefixLabel.
        /// </summary>
        public string DevicePrefixText
        {
            get
            {
                return _devicePrefixText;
            }
            set
            {
                _devicePrefixText = value;
                RaisePropertyChanged("DevicePrefixText");
            }
        }
        public string TooltipBtnAddScanned
        {
            get
            {
                return _tooltipBtnAddScanned;
            }
            set
            {
                _tooltipBtnAddScanned = value;
                RaisePropertyChanged("TooltipBtnAddScanned");
            }
        }
        /// <summary>
        /// This is a text block property in the same group as the device field labels that follow.
        /// </summary>
        public string TextBlockManuallyAddDevice
        {
            get
            {
                return _textBlockManuallyAddDevice;
            }
            set
            {
                _textBlockManuallyAddDevice = value;
                RaisePropertyChanged("TextBlockManuallyAddDevice");
            }
        }
        public string DeviceNameLabel
        {
            get
            {
                return _deviceNameLabel;
            }
            set
            {
                _deviceNameLabel = value;
                RaisePropertyChanged("DeviceNameLabel");
            }
        }
        public string GroupNameLabel
        {
            get
            {
                return _groupNameLabel;
            }
            set
            {
                _groupNameLabel = value;
                RaisePropertyChanged("GroupNameLabel");
            }
        }
        /// <summary>
        /// The backing field is spelled _ipAddressLabel while the property is IPAddressLabel. The
        /// notification uses the property spelling "IPAddressLabel", because WPF matches the
        /// binding path against property names and never against field names.
        /// </summary>
        public string IPAddressLabel
        {
            get
            {
                return _ipAddressLabel;
            }
            set
            {
                _ipAddressLabel = value;
                // If this literal were changed to match the field name, "ipAddressLabel", the case
                // would no longer match the property and bindings on IPAddressLabel would stop
                // refreshing.
                RaisePropertyChanged("IPAddressLabel");
            }
        }
        public string PortLabel
        {
            get
            {
                return _portLabel;
            }
            set
            {
                _portLabel = value;
                RaisePropertyChanged("PortLabel");
            }
        }
        public string SubnetMaskLabel
        {
            get
            {
                return _subnetMaskLabel;
            }
            set
            {
                _subnetMaskLabel = value;
                RaisePropertyChanged("SubnetMaskLabel");
            }
        }
        public string GatewayLabel
        {
            get
            {
                return _gatewayLabel;
            }
            set
            {
                _gatewayLabel = value;
                RaisePropertyChanged("GatewayLabel");
            }
        }
        /// <summary>
        /// This is one of two credential-related label properties, Account and Password. Both are
        /// ordinary strings with no special handling in the setter.
        /// </summary>
        public string AccountLabel
        {
            get
            {
                return _accountLabel;
            }
            set
            {
                _accountLabel = value;
                RaisePropertyChanged("AccountLabel");
            }
        }
        public string PasswordLabel
        {
            get
            {
                return _passwordLabel;
            }
            set
            {
                _passwordLabel = value;
                RaisePropertyChanged("PasswordLabel");
            }
        }
        /// <summary>
        /// This is a general label property. Its only behaviour is storing the text and raising a
        /// notification.
        /// </summary>
        public string CustomLabel
        {
            get
            {
                return _customLabel;
            }
            set
            {
                _customLabel = value;
                RaisePropertyChanged("CustomLabel");
            }
        }
        /// <summary>
        /// This is the tooltip property for the IP edit button. It follows the template, with the
        /// field name _tooltipBtnEditIp matching the property name apart from the prefix and case.
        /// </summary>
        public string TooltipBtnEditIp
        {
            get
            {
                return _tooltipBtnEditIp;
            }
            set
            {
                _tooltipBtnEditIp = value;
                RaisePropertyChanged("TooltipBtnEditIp");
            }
        }
        public string TooltipBtnAddManually
        {
            get
            {
                return _tooltipBtnAddManually;
            }
            set
            {
                _tooltipBtnAddManually = value;
                RaisePropertyChanged("TooltipBtnAddManually");
            }
        }
        /// <summary>
        /// This is a tab label property, separate from TooltipTabUsersLabel above.
        /// </summary>
        public string TabUsersLabel
        {
            get
            {
                return _tabUsersLabel;
            }
            set
            {
                _tabUsersLabel = value;
                RaisePropertyChanged("TabUsersLabel");
            }
        }
        /// <summary>
        /// This is a separate property from TooltipBtnGroupBack, even though the two names are
        /// similar. Assigning one never notifies the other.
        /// </summary>
        public string TooltipBtnUserGroupBack
        {
            get
            {
                return _tooltipBtnUserGroupBack;
            }
            set
            {
                _tooltipBtnUserGroupBack = value;
                RaisePropertyChanged("TooltipBtnUserGroupBack");
            }
        }
        public string TooltipBtnAddUserGroup
        {
            get
            {
                return _tooltipBtnAddUserGroup;
            }
            set
            {
                _tooltipBtnAddUserGroup = value;
                RaisePropertyChanged("TooltipBtnAddUserGroup");
            }
        }
        public string TooltipBtnAddUser
        {
            get
            {
                return _tooltipBtnAddUser;
            }
            set
            {
                _tooltipBtnAddUser = value;
                RaisePropertyChanged("TooltipBtnAddUser");
            }
        }
        /// <summary>
        /// Two similar text properties, RecDir and RecPar, follow here. The notification for each
        /// uses its full name.
        /// </summary>
        public string TextBlockRecDirSetting
        {
            get
            {
                return _textBlockRecDirSetting;
            }
            set
            {
                _textBlockRecDirSetting = value;
                RaisePropertyChanged("TextBlockRecDirSetting");
            }
        }
        public string TextBlockRecParSetting
        {
            get
            {
                return _textBlockRecParSetting;
            }
            set
            {
                _textBlockRecParSetting = value;
                RaisePropertyChanged("TextBlockRecParSetting");
            }
        }
        public string TextBlockSelectDevGroup
        {
            get
            {
                return _textBlockSelectDevGroup;
            }
            set
            {
                _textBlockSelectDevGroup = value;
                RaisePropertyChanged("TextBlockSelectDevGroup");
            }
        }

        /// <summary>
        /// This is an ordinary string property in the group-selection set, together with
        /// TextBlockSelectDevGroup above and the video and audio group texts below.
        /// </summary>
        public string TextBlockNewDevGroup
        {
            get
            {
                return _textBlockNewDevGroup;
            }
            set
            {
                _textBlockNewDevGroup = value;
                RaisePropertyChanged("TextBlockNewDevGroup");
            }
        }
        public string TextBlockVideoGroup
        {
            get
            {
                return _textBlockVideoGroup;
            }
            set
            {
                _textBlockVideoGroup = value;
                RaisePropertyChanged("TextBlockVideoGroup");
            }
        }
        public string TextBlockAudioGroup
        {
            get
            {
                return _textBlockAudioGroup;
            }
            set
            {
                _textBlockAudioGroup = value;
                RaisePropertyChanged("TextBlockAudioGroup");
            }
        }
        /// <summary>
        /// These are the Ok and Cancel tooltip properties for the group selection. They are two
        /// independent strings.
        /// </summary>
        public string TooltipBtnOkSelectGroup
        {
            get
            {
                return _tooltipBtnOkSelectGroup;
            }
            set
            {
                _tooltipBtnOkSelectGroup = value;
                RaisePropertyChanged("TooltipBtnOkSelectGroup");
            }
        }
        public string TooltipBtnCancelSelectGroup
        {
            get
            {
                return _tooltipBtnCancelSelectGroup;
            }
            set
            {
                _tooltipBtnCancelSelectGroup = value;
                RaisePropertyChanged("TooltipBtnCancelSelectGroup");
            }
        }
        /// <summary>
        /// The name ends in "PB" and is kept as written. The backing field uses the same spelling
        /// with a lower-case first letter and an underscore.
        /// </summary>
        public string TxtBlockInitPB
        {
            get
            {
                return _txtBlockInitPB;
            }
            set
            {
                _txtBlockInitPB = value;
                RaisePropertyChanged("TxtBlockInitPB");
            }
        }
        /// <summary>
        /// This is a text property with the shortened "Txt" prefix. The prefix has no effect on
        /// behaviour.
        /// </summary>
        public string TxtBlockLoginPrompt
        {
            get
            {
                return _txtBlockLoginPrompt;
            }
            set
            {
                _txtBlockLoginPrompt = value;
                RaisePropertyChanged("TxtBlockLoginPrompt");
            }
        }
        /// <summary>
        /// This is the first of three properties, Now, Later and Never, each with its own field and
        /// notification. There is no shared state between them, so each one must be set on its own.
        /// </summary>
        public string BtnNow
        {
            get
            {
                return _btnNow;
            }
            set
            {
                _btnNow = value;
                RaisePropertyChanged("BtnNow");
            }
        }
        public string BtnLater
        {
            get
            {
                return _btnLater;
            }
            set
            {
                _btnLater = value;
                RaisePropertyChanged("BtnLater");
            }
        }
        public string BtnNever
        {
            get
            {
                return _btnNever;
            }
            set
            {
                _btnNever = value;
                RaisePropertyChanged("BtnNever");
            }
        }


        /// <summary>
        /// Starts the "SC" group. The backing fields here are spelled _SCchk... with a lower-case
        /// "chk", while the properties and their notification literals use "Chk". Notifications
        /// follow the property spelling, "SCChkAutostart".
        /// </summary>
        public string SCChkAutostart
        {
            get
            {
                return _SCchkAutostart;
            }
            set
            {
                _SCchkAutostart = value;
                // A literal copied from the field spelling, "SCchkAutostart", would differ in case
                // and would be ignored by bindings on SCChkAutostart.
                RaisePropertyChanged("SCChkAutostart");
            }
        }
        public string SCChkAutologin
        {
            get
            {
                return _SCchkAutologin;
            }
            set
            {
                _SCchkAutologin = value;
                RaisePropertyChanged("SCChkAutologin");
            }
        }
        public string SCChkTutorial
        {
            get
            {
                return _SCchkTutorial;
            }
            set
            {
                _SCchkTutorial = value;
                RaisePropertyChanged("SCChkTutorial");
            }
        }
        public string SCChkCleanTemp
        {
            get
            {
                return _SCchkCleanTemp;
            }
            set
            {
                _SCchkCleanTemp = value;
                RaisePropertyChanged("SCChkCleanTemp");
            }
        }
        public string SCChkAutoUpdate
        {
            get
            {
                return _SCchkAutoUpdate;
            }
            set
            {
                _SCchkAutoUpdate = value;
                RaisePropertyChanged("SCChkAutoUpdate");
            }
        }
        /// <summary>
        /// In this part of the SC group the backing fields use the lower-case "txt" spelling. The
        /// same rule applies: the literal follows the property name, "SCTxtBlockExport".
        /// </summary>
        public string SCTxtBlockExport
        {
            get
            {
                return _SCtxtBlockExport;
            }
            set
            {
                _SCtxtBlockExport = value;
                RaisePropertyChanged("SCTxtBlockExport");
            }
        }
        public string SCTxtBlockImport
        {
            get
            {
                return _SCtxtBlockImport;
            }
            set
            {
                _SCtxtBlockImport = value;
                RaisePropertyChanged("SCTxtBlockImport");
            }
        }
        /// <summary>
        /// Export and Import directory texts are separate properties. Each one notifies only its
        /// own name.
        /// </summary>
        public string SCBtnExportDir
        {
            get
            {
                return _SCbtnExportDir;
            }
            set
            {
                _SCbtnExportDir = value;
                RaisePropertyChanged("SCBtnExportDir");
            }
        }
        public string SCBtnImportDir
        {
            get
            {
                return _SCbtnImportDir;
            }
            set
            {
                _SCbtnImportDir = value;
                RaisePropertyChanged("SCBtnImportDir");
            }
        }
        public string SCBtnExport
        {
            get
            {
                return _SCbtnExport;
            }
            set
            {
                _SCbtnExport = value;
                RaisePropertyChanged("SCBtnExport");
            }
        }
        public string SCBtnImport
        {
            get
            {
                return _SCbtnImport;
            }
            set
            {
                _SCbtnImport = value;
                RaisePropertyChanged("SCBtnImport");
            }
        }
        /// <summary>
        /// The Exporting and Importing properties are separate from SCTxtBlockExport and
        /// SCTxtBlockImport above. Each of the four has its own field.
        /// </summary>
        public string SCTxtBlockExporting
        {
            get
            {
                return _SCtxtBlockExporting;
            }
            set
            {
                _SCtxtBlockExporting = value;
                RaisePropertyChanged("SCTxtBlockExporting");
            }
        }
        public string SCTxtBlockImporting
        {
            get
            {
                return _SCtxtBlockImporting;
            }
            set
            {
                _SCtxtBlockImporting = value;
                RaisePropertyChanged("SCTxtBlockImporting");
            }
        }

        /// <summary>
        /// Here the field _SCTabPath uses the same casing as the property. The rule does not depend
        /// on that: the literal always follows the property name.
        /// </summary>
        public string SCTabPath
        {
            get
            {
                return _SCTabPath;
            }
            set
            {
                _SCTabPath = value;
                RaisePropertyChanged("SCTabPath");
            }
        }
        public string SCTabStartup
        {
            get
            {
                return _SCTabStartup;
            }
            set
            {
                _SCTabStartup = value;
                RaisePropertyChanged("SCTabStartup");
            }
        }
        /// <summary>
        /// This is one of two path text properties, Snapshot and Record. The setter stores the
        /// value exactly as given and does not check it or change it in any way.
        /// </summary>
        public string SCSnapshotPath
        {
            get
            {
                return _SCSnapshotPath;
            }
            set
            {
                _SCSnapshotPath = value;
                RaisePropertyChanged("SCSnapshotPath");
            }
        }
        public string SCRecordPath
        {
            get
            {
                return _SCRecordPath;
            }
            set
            {
                _SCRecordPath = value;
                RaisePropertyChanged("SCRecordPath");
            }
        }
        /// <summary>
        /// This is a plain string like the rest. It has no link to any save logic.
        /// </summary>
        public string SCBtnSave
        {
            get
            {
                return _SCBtnSave;
            }
            set
            {
                _SCBtnSave = value;
                RaisePropertyChanged("SCBtnSave");
            }
        }

        /// <summary>
        /// This is the last property of the SC group. It uses the same template as the properties
        /// before it.
        /// </summary>
        public string SCExportTarget
        {
            get
            {
                return _SCExportTarget;
            }
            set
            {
                _SCExportTarget = value;
                RaisePropertyChanged("SCExportTarget");
            }
        }

        /// <summary>
        /// Starts the "PDT" group. The fields use a lower-case "textBlock" or "tooltipBtn"
        /// spelling, while the properties and their notification literals use the upper-case forms.
        /// </summary>
        public string PDTTextBlockBeginTime
        {
            get
            {
                return _PDTtextBlockBeginTime;
            }
            set
            {
                _PDTtextBlockBeginTime = value;
                RaisePropertyChanged("PDTTextBlockBeginTime");
            }
        }
        public string PDTTextBlockEndTime
        {
            get
            {
                return _PDTtextBlockEndTime;
            }
            set
            {
                _PDTtextBlockEndTime = value;
                RaisePropertyChanged("PDTTextBlockEndTime");
            }
        }
        public string PDTTextBlockDirectory
        {
            get
            {
                return _PDTtextBlockDirectory;
            }
            set
            {
                _PDTtextBlockDirectory = value;
                RaisePropertyChanged("PDTTextBlockDirectory");
            }
        }
        /// <summary>
        /// Continue and Cancel appear here as PDT-specific properties. They are separate from the
        /// properties with the same endings in the AEUG, AEU, AD and ACs groups below.
        /// </summary>
        public string PDTTooltipBtnContinue
        {
            get
            {
                return _PDTtooltipBtnContinue;
            }
            set
            {
                _PDTtooltipBtnContinue = value;
                RaisePropertyChanged("PDTTooltipBtnContinue");
            }
        }
        public string PDTTooltipBtnCancel
        {
            get
            {
                return _PDTtooltipBtnCancel;
            }
            set
            {
                _PDTtooltipBtnCancel = value;
                RaisePropertyChanged("PDTTooltipBtnCancel");
            }
        }

        /// <summary>
        /// Starts the "AEUG" group, which holds the largest set of checkbox text properties in this
        /// region. Each one is independent and follows the template.
        /// </summary>
        public string AEUGUserGroupNameLabel
        {
            get
            {
                return _AEUGuserGroupNameLabel;
            }
            set
            {
                _AEUGuserGroupNameLabel = value;
                RaisePropertyChanged("AEUGUserGroupNameLabel");
            }
        }
        public string AEUGTextBlockAllowedSetting
        {
            get
            {
                return _AEUGtextBlockAllowedSetting;
            }
            set
            {
                _AEUGtextBlockAllowedSetting = value;
                RaisePropertyChanged("AEUGTextBlockAllowedSetting");
            }
        }
        /// <summary>
        /// This is the first of the AEUG checkbox text properties. Setting one never changes or
        /// announces any other.
        /// </summary>
        public string AEUGCheckBoxAddDevice
        {
            get
            {
                return _AEUGcheckBoxAddDevice;
            }
            set
            {
                _AEUGcheckBoxAddDevice = value;
                RaisePropertyChanged("AEUGCheckBoxAddDevice");
            }
        }
        public string AEUGCheckBoxDevicePage
        {
            get
            {
                return _AEUGcheckBoxDevicePage;
            }
            set
            {
                _AEUGcheckBoxDevicePage = value;
                RaisePropertyChanged("AEUGCheckBoxDevicePage");
            }
        }
        public string AEUGCheckBoxUserAccount
        {
            get
            {
                return _AEUGcheckBoxUserAccount;
            }
            set
            {
                _AEUGcheckBoxUserAccount = value;
                RaisePropertyChanged("AEUGCheckBoxUserAccount");
            }
        }
        public string AEUGCheckBoxPasswordChange
        {
            get
            {
                return _AEUGcheckBoxPasswordChange;
            }
            set
            {
                _AEUGcheckBoxPasswordChange = value;
                RaisePropertyChanged("AEUGCheckBoxPasswordChange");
            }
        }
        /// <summary>
        /// This is a text property that sits between two runs of AEUG checkbox properties. It has
        /// no link to the checkbox properties beyond its position in the file.
        /// </summary>
        public string AEUGTextBlockDefaultDevPermissions
        {
            get
            {
                return _AEUGtextBlockDefaultDevPermissions;
            }
            set
            {
                _AEUGtextBlockDefaultDevPermissions = value;
                RaisePropertyChanged("AEUGTextBlockDefaultDevPermissions");
            }
        }
        public string AEUGCheckBoxLive
        {
            get
            {
                return _AEUGcheckBoxLive;
            }
            set
            {
                _AEUGcheckBoxLive = value;
                RaisePropertyChanged("AEUGCheckBoxLive");
            }
        }
        public string AEUGCheckBoxPlayback
        {
            get
            {
                return _AEUGcheckBoxPlayback;
            }
            set
            {
                _AEUGcheckBoxPlayback = value;
                RaisePropertyChanged("AEUGCheckBoxPlayback");
            }
        }
        public string AEUGCheckBoxBackup
        {
            get
            {
                return _AEUGcheckBoxBackup;
            }
            set
            {
                _AEUGcheckBoxBackup = value;
                RaisePropertyChanged("AEUGCheckBoxBackup");
            }
        }
        public string AEUGCheckBoxRecord
        {
            get
            {
                return _AEUGcheckBoxRecord;
            }
            set
            {
                _AEUGcheckBoxRecord = value;
                RaisePropertyChanged("AEUGCheckBoxRecord");
            }
        }
        public string AEUGCheckBoxOverwrite
        {
            get
            {
                return _AEUGcheckBoxOverwrite;
            }
            set
            {
                _AEUGcheckBoxOverwrite = value;
                RaisePropertyChanged("AEUGCheckBoxOverwrite");
            }
        }
        /// <summary>
        /// The AEUG Continue tooltip property is separate from the PDT, AEU, AD and ACs properties
        /// with the same ending.
        /// </summary>
        public string AEUGTooltipBtnContinue
        {
            get
            {
                return _AEUGtooltipBtnContinue;
            }
            set
            {
                _AEUGtooltipBtnContinue = value;
                RaisePropertyChanged("AEUGTooltipBtnContinue");
            }
        }
        public string AEUGTooltipBtnCancel
        {
            get
            {
                return _AEUGtooltipBtnCancel;
            }
            set
            {
                _AEUGtooltipBtnCancel = value;
                RaisePropertyChanged("AEUGTooltipBtnCancel");
            }
        }

        /// <summary>
        /// Starts the "AEU" group. AEU and AEUG are different prefixes, so for example
        /// AEUTooltipBtnContinue and AEUGTooltipBtnContinue are two separate properties.
        /// </summary>
        public string AEULoginNameLabel
        {
            get
            {
                return _AEUloginNameLabel;
            }
            set
            {
                _AEUloginNameLabel = value;
                RaisePropertyChanged("AEULoginNameLabel");
            }
        }
        public string AEUFullNameLabel
        {
            get
            {
                return _AEUfullNameLabel;
            }
            set
            {
                _AEUfullNameLabel = value;
                RaisePropertyChanged("AEUFullNameLabel");
            }
        }
        public string AEUPasswordLabel
        {
            get
            {
                return _AEUpasswordLabel;
            }
            set
            {
                _AEUpasswordLabel = value;
                RaisePropertyChanged("AEUPasswordLabel");
            }
        }
        /// <summary>
        /// This is separate from AEUPasswordLabel above. Both are plain strings, and neither setter
        /// compares or checks the two values.
        /// </summary>
        public string AEUConfirmPasswordLabel
        {
            get
            {
                return _AEUconfirmPasswordLabel;
            }
            set
            {
                _AEUconfirmPasswordLabel = value;
                RaisePropertyChanged("AEUConfirmPasswordLabel");
            }
        }
        public string AEUTooltipBtnContinue
        {
            get
            {
                return _AEUtooltipBtnContinue;
            }
            set
            {
                _AEUtooltipBtnContinue = value;
                RaisePropertyChanged("AEUTooltipBtnContinue");
            }
        }
        public string AEUTooltipBtnCancel
        {
            get
            {
                return _AEUtooltipBtnCancel;
            }
            set
            {
                _AEUtooltipBtnCancel = value;
                RaisePropertyChanged("AEUTooltipBtnCancel");
            }
        }

        /// <summary>
        /// Starts the "AD" group. As before, the backing fields start with a lower-case letter
        /// after the prefix, and the notification literals match the property names.
        /// </summary>
        public string ADCheckBoxInit
        {
            get
            {
                return _ADcheckBoxInit;
            }
            set
            {
                _ADcheckBoxInit = value;
                RaisePropertyChanged("ADCheckBoxInit");
            }
        }
        /// <summary>
        /// The property is spelled "Framrate", and the field and the notification literal use the
        /// same spelling. Any binding path has to use it too. Renaming only the property or only
        /// the literal would break the match.
        /// </summary>
        public string ADCheckBoxFramrate
        {
            get
            {
                return _ADcheckBoxFramrate;
            }
            set
            {
                _ADcheckBoxFramrate = value;
                RaisePropertyChanged("ADCheckBoxFramrate");
            }
        }
        public string ADCheckBoxBitrate
        {
            get
            {
                return _ADcheckBoxBitrate;
            }
            set
            {
                _ADcheckBoxBitrate = value;
                RaisePropertyChanged("ADCheckBoxBitrate");
            }
        }
        /// <summary>
        /// This is the first of two radio button text properties, Local and Remote. They are
        /// independent strings, so setting one does not clear or announce the other.
        /// </summary>
        public string ADRadioButtonLocal
        {
            get
            {
                return _ADradioButtonLocal;
            }
            set
            {
                _ADradioButtonLocal = value;
                RaisePropertyChanged("ADRadioButtonLocal");
            }
        }
        public string ADRadioButtonRemote
        {
            get
            {
                return _ADradioButtonRemote;
            }
            set
            {
                _ADradioButtonRemote = value;
                RaisePropertyChanged("ADRadioButtonRemote");
            }
        }
        public string ADSupportedDevicesLabel
        {
            get
            {
                return _ADsupportedDevicesLabel;
            }
            set
            {
                _ADsupportedDevicesLabel = value;
                RaisePropertyChanged("ADSupportedDevicesLabel");
            }
        }
        public string ADTooltipBtnContinue
        {
            get
            {
                return _ADtooltipBtnContinue;
            }
            set
            {
                _ADtooltipBtnContinue = value;
                RaisePropertyChanged("ADTooltipBtnContinue");
            }
        }
        public string ADTooltipBtnCancel
        {
            get
            {
                return _ADtooltipBtnCancel;
            }
            set
            {
                _ADtooltipBtnCancel = value;
                RaisePropertyChanged("ADTooltipBtnCancel");
            }
        }

        /// <summary>
        /// Starts the "ACs" group, which has a lower-case "s" in its prefix. The notification
        /// literals keep that spelling, for example "ACsTextBlockNote".
        /// </summary>
        public string ACsTextBlockNote
        {
            get
            {
                return _ACstextBlockNote;
            }
            set
            {
                _ACstextBlockNote = value;
                RaisePropertyChanged("ACsTextBlockNote");
            }
        }
        public string ACsTooltipBtnContinue
        {
            get
            {
                return _ACstooltipBtnContinue;
            }
            set
            {
                _ACstooltipBtnContinue = value;
                RaisePropertyChanged("ACsTooltipBtnContinue");
            }
        }
        /// <summary>
        /// This is the last property in the region. Like every property before it, it reaches the
        /// event only through RaisePropertyChanged.
        /// </summary>
        public string ACsTooltipBtnCancel
        {
            get
            {
                return _ACstooltipBtnCancel;
            }
            set
            {
                _ACstooltipBtnCancel = value;
                RaisePropertyChanged("ACsTooltipBtnCancel");
            }
        }

        #endregion

        #region INotifyPropertyChanged

        /// <summary>
        /// This is the event that WPF bindings, and any other listener, subscribe to. Every setter
        /// in this class raises it with the name of the single property that changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This is the single helper used by every setter. It passes this window as the sender and
        /// wraps the given name in new PropertyChangedEventArgs. By the common WPF convention, a
        /// null or empty name would mean "all properties changed," but every caller here passes one
        /// explicit property name.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers the event field is null, and invoking it would throw a
            // NullReferenceException. The check makes setters called before any binding subscribes
            // just store the value and return.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
