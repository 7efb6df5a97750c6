/*
 * Shows a window that tiles the open maps in a grid sized from their count; the open area ids are
 * kept in the "sampp" file in the base directory. When that file has content it replaces the list
 * passed in, and ids with no matching Map raise OnNeedCreateMap. A Win32 hook greys the system
 * Close item and swallows WM_CLOSE until CanClose is set. The window position and size travel as a
 * "left,top,width,height" string: it is applied on Loaded, and OnNeedSaveLoc is raised one second
 * after the last move.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Windows.Threading;

namespace VMS
{
    /// <summary>
    /// Interaction logic for PopupMap.xaml
    /// </summary>
    public partial class PopupMap : Window
    {
        public delegate void PopMapEventHandler(Object sender, object data);
        /// <summary>
        /// Raised with the missing area id as a string and without a null check, so a handler must
        /// be attached before the window loads.
        /// </summary>
        public event PopMapEventHandler OnNeedCreateMap;
        /// <summary>
        /// Raised with StrPos, the "left,top,width,height" text in invariant culture.
        /// </summary>
        public event PopMapEventHandler OnNeedSaveLoc;

        //user32.dll method
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        //user32.dll method
        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        // GetSystemMenu - True to revert the menu to its default state.
        // This value is ignored for windows with the WS_POPUP style as Windows provides copies of the menu only for overlapped windows.
        // http://msdn.microsoft.com/en-us/library/windows/desktop/ms647625(v=vs.85).aspx

        // EnableMenuItem
        //  -  http://msdn.microsoft.com/en-us/library/windows/desktop/ms647985(v=vs.85).aspx

        private const int WM_SHOWWINDOW = 0x00000018;

        private const uint MF_BYCOMMAND = 0x00000000;

        //BOOL EnableMenuItem(
        //  _In_  HMENU hMenu,     == GetSystemMenu return value
        //  _In_  UINT uIDEnableItem,     The item by command or by position to be enabled/disabled
        //  _In_  UINT uEnable      The flags for enabling or disabling
        // );
        //uIDEnableItem
        //  The identifier of the menu item that the uEnable parameter applies to or the menu item's position, depending on the setting of the uEnable parameter.
        //uEnable
        //  Controls interpretation of the uIDEnableItem parameter and indicates whether the menu item is enabled or disabled. This parameter is a combination of either MF_BYCOMMAND or MF_BYPOSITION and MF_ENABLED, MF_DISABLED, or MF_GRAYED flags.
        private const uint MF_GRAYED = 0x00000001;

        /// <summary>
        /// System command id of the Close item in the window's system menu.
        /// </summary>
        private const uint SC_CLOSE = 0xF060;

        private const int WM_CLOSE = 0x0010;

        /// <summary>
        /// Stays false until Loaded has applied the saved position, so moves made during setup do
        /// not overwrite StrPos or start the save timer.
        /// </summary>
        private bool IsControlLoaded;
        /// <summary>
        /// While false, WM_CLOSE is marked handled and the window stays open.
        /// </summary>
        public bool CanClose;
        private String StrPos;
        private List<string> ListOpenMapID;
        /// <summary>
        /// Holds the caller's list itself, not a copy; the Map objects in it are the controls
        /// placed in gridMain.
        /// </summary>
        private List<Map> ListMap;
        private DispatcherTimer TimerLocation;

        /// <summary>
        /// An empty strPos centres the window; otherwise the startup location is Manual and
        /// PopupMap_Loaded applies the saved bounds.
        /// </summary>
        public PopupMap(List<Map> listMap, List<string> listOpenMapID, String strPos)
        {
            InitializeComponent();

            IsControlLoaded = false;
            CanClose = false;
            StrPos = strPos;
            ListMap = listMap;
            // ToList makes a separate list, so later changes here leave the caller's list
            // untouched.
            ListOpenMapID = listOpenMapID.ToList<string>();

            TimerLocation = new DispatcherTimer();
            TimerLocation.Interval = TimeSpan.FromSeconds(1);
            TimerLocation.Tick += TimerLocation_Tick;

            if (strPos == "")
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            else
                WindowStartupLocation = WindowStartupLocation.Manual;
        }



        /// <summary>
        /// The timer stops after one tick, so each burst of moves gives one save; the save is
        /// skipped while minimized.
        /// </summary>
        void TimerLocation_Tick(object sender, EventArgs e)
        {
            if (WindowState != WindowState.Minimized)
                OnNeedSaveLoc(this, StrPos);
            
            TimerLocation.Stop();
        }

        /// <summary>
        /// The hook is added once the HWND exists, which is the earliest point where messages can
        /// be intercepted.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            //The below code adds a Win32 message hook to listen to Windows messages
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null)
            {
                source.AddHook(HwndSourceHook);
            }
        }


        // http://msdn.microsoft.com/en-us/library/windows/desktop/ms633573(v=vs.85).aspx

        private IntPtr HwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_SHOWWINDOW:
                    {
                        // Passing false returns the window's own system menu; greying SC_CLOSE
                        // disables the Close item.
                        IntPtr hMenu = GetSystemMenu(hwnd, false);
                        if (hMenu != IntPtr.Zero)
                        {
                            EnableMenuItem(hMenu, SC_CLOSE, MF_GRAYED);
                        }
                        break;
                    }
                case WM_CLOSE:
                    {

                        if (!CanClose)
                        {
                            handled = true;
                        }
                        break;
                    }


            }
            // Returns zero for every message; only the handled flag changes what happens.
            return IntPtr.Zero;
        }

        /// <summary>
        /// StrPos must hold four comma-separated invariant-culture numbers, such as
        /// "100,50,800,600"; fewer parts or bad text throw here.
        /// </summary>
        private void PopupMap_Loaded(object sender, RoutedEventArgs e)
        {
            if (StrPos != "")
            {
                String[] arrPos = StrPos.Split(',');
                this.Left = double.Parse(arrPos[0], CultureInfo.InvariantCulture);
                this.Top = double.Parse(arrPos[1], CultureInfo.InvariantCulture);
                this.Width = double.Parse(arrPos[2], CultureInfo.InvariantCulture);
                this.Height = double.Parse(arrPos[3], CultureInfo.InvariantCulture);
            }

            InitializeGrid(ListOpenMapID);
            // Set only after the grid is built, so from now on moves are recorded.
            IsControlLoaded = true;
        }

        private void PopupMap_LocationChanged(object sender, EventArgs e)
        {
            if (IsControlLoaded)
            {
                // ActualWidth and ActualHeight are stored too, so the saved string also restores
                // the size.
                StrPos = this.Left.ToString(CultureInfo.InvariantCulture) + "," + this.Top.ToString(CultureInfo.InvariantCulture) + "," + this.ActualWidth.ToString(CultureInfo.InvariantCulture) + "," + this.ActualHeight.ToString(CultureInfo.InvariantCulture);

                // Restarting the timer on each move delays the save until one second after the
                // last move.
                TimerLocation.Stop();
                TimerLocation.Start();
            }
        }

        /// <summary>
        /// When the file is empty, the given ids are merged into ListOpenMapID without duplicates;
        /// otherwise the file's ids replace it. strNewMapID "0" means nothing to append. The result
        /// is written back before layout.
        /// </summary>
        public void InitializeGrid(List<String> listOpenMapID, String strNewMapID = "0")
        {
            String sAppCfg = "";

            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "sampp"))
            {
                sAppCfg = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "sampp");
            }

            if (sAppCfg == "")
            {
                foreach (String s in listOpenMapID)
                {
                    if (!ListOpenMapID.Contains(s))
                        ListOpenMapID.Add(s);
                }
            }
            else
            {
                ListOpenMapID = new List<String>(sAppCfg.Split(','));

                foreach (String sid in ListOpenMapID)
                {
                    Map mapFind = ListMap.Find(m => m.StrAreaId == sid);
                    if (mapFind == null)
                    {
                        OnNeedCreateMap(this, sid);
                    }
                }
            }

            if (strNewMapID != "0")
                ListOpenMapID.Add(strNewMapID);

            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "sampp", String.Join(",", ListOpenMapID.ToArray()));

            Debug.WriteLine(ListMap.Count + " > " + ListOpenMapID.Count);

            // Columns cx and rows cy; for example, 11 maps fall in the 10 to 12 range and give 4
            // columns by 3 rows. Counts of 0, or above 64, keep 1 by 1.
            int c = ListOpenMapID.Count, cx = 1, cy = 1;

            if (c > 1 && c < 5)
            {
                cx = cy = 2;
            }
            else if (c > 4 && c < 7)
            {
                cx = 3;
                cy = 2;
            }
            else if (c > 6 && c < 10)
            {
                cx = cy = 3;
            }
            else if (c > 9 && c < 13)
            {
                cx = 4;
                cy = 3;
            }
            else if (c > 12 && c < 17)
            {
                cx = cy = 4;
            }
            else if (c > 16 && c < 21)
            {
                cx = 5;
                cy = 4;
            }
            else if (c > 20 && c < 25)
            {
                cx = 6;
                cy = 4;
            }
            else if (c == 25)
            {
                cx = cy = 5;
            }
            else if (c > 25 && c < 33)
            {
                cx = 8;
                cy = 4;
            }
            else if (c > 32 && c < 49)
            {
                cx = 8;
                cy = 6;
            }
            else if (c > 48 && c < 65)
            {
                cx = cy = 8;
            }

            gridMain.RowDefinitions.Clear();


            for (int i = 0; i < cy; i++)
            {
                gridMain.RowDefinitions.Add(new RowDefinition());
            }

            gridMain.ColumnDefinitions.Clear();

            for (int i = 0; i < cx; i++)
            {
                gridMain.ColumnDefinitions.Add(new ColumnDefinition());
            }

            int X = 0, Y = 0;

            // Children are cleared before the maps are added back, because a Map can belong to
            // only one parent panel.
            gridMain.Children.Clear();

            // Cells fill row by row in ListMap order, not file order; with cx 3, X runs 0, 1, 2
            // and then Y advances. XPop and YPop keep each map's cell.
            foreach (Map map in ListMap)
            {
                if (ListOpenMapID.Contains(map.StrAreaId))
                {
                    map.XPop = X;
                    map.YPop = Y;

                    Grid.SetColumn(map, X);
                    Grid.SetRow(map, Y);
                    gridMain.Children.Add(map);

                    if (X + 1 < cx)
                        X++;
                    else
                    {
                        X = 0;
                        Y++;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the map's area id from the file and from ListOpenMapID when the file has
        /// content, then rebuilds the grid from that list.
        /// </summary>
        public void CloseMap(Map map)
        {
            String sAppCfg = "";

            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "sampp"))
            {
                sAppCfg = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "sampp");
            }

            if (sAppCfg != "")
            {
                ListOpenMapID.Clear();

                String[] arrSetting = sAppCfg.Split(',');

                foreach (String s in arrSetting)
                {
                    if (s != map.StrAreaId)
                        ListOpenMapID.Add(s);
                }

                File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "sampp", String.Join(",", ListOpenMapID.ToArray()));
            }

            InitializeGrid(ListOpenMapID);
        }
    }
}
