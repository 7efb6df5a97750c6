/*
 * Builds the cells of the live-view grid for a layout id and manages the placeholder icons and
 * event-monitor controls shown inside them. CreateBlankLayout makes one Border per cell and fills
 * it from HTMap, HTLive and IEventMonitor with a Map control, a map-live icon, the event panel or
 * a "set as map" icon. It then records map-live cells from the emap_live table in DictMapLive and
 * places each border in grLive by a fixed pattern for that layout. Icons carry their role in Tag
 * ("setmap", "setlive", "maplive", "event"), and the click handlers switch cells between these
 * roles while UCMapSetup is open. The event panel is built once, cached in PanelEventControls and
 * moved between cells, and its live/playback choice is kept in an "evmon" file in the application
 * base directory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using VMS.CustomMessageBox.WPFControls;
using DataAccessLibrary;

namespace VMS
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Recreates every cell for a layout. The cell count t is the layout id itself, except for
        /// the ids 40, 60, 90, 160 and 240, which give 4, 6, 9, 16 and 24 cells. Index i in
        /// ListBorder is the cell position shared by HTMap, HTLive, IEventMonitor and the live_pos
        /// column. For each patterned layout below, the body of the while loop places exactly t
        /// borders, so the loop runs once. For example, 160 gives t = 16: four large cells and
        /// twelve small ones.
        /// </summary>
        private void CreateBlankLayout(int layoutId)
        {
            int t = layoutId;
            if (layoutId == 40 || layoutId == 60 || layoutId == 90 || layoutId == 160 || layoutId == 240)
                t = layoutId / 10;

            // A map that is shown scaled is passed to the restore handler before the cells are
            // replaced.
            if (ScaledMap != null)
                Map_OnResMapRequest(ScaledMap, null);

            // A new list on each call. Borders from the previous layout are not reused.
            ListBorder = new List<Border>();

            for (int i = 0; i < t; i++)
            {
                ListBorder.Add(new Border());
                ListBorder[i].BorderBrush = (Brush)BrushConvert.ConvertFrom("#FF5B6168");
                ListBorder[i].BorderThickness = new Thickness(0.5);
                Border b = ListBorder[i];

                b.Background = (Brush)BrushConvert.ConvertFrom("#FF1A1A1A");

                // Layouts with 48 and 64 cells get plain empty borders. Only the other layouts get
                // a map, icon or event panel.
                if (layoutId != 48 && layoutId != 64)
                {
                    // Order of precedence for a cell: an assigned map, then a map-live marker,
                    // then the event monitor position, otherwise a "set as map" icon.
                    if (HTMap[i] != null)
                    {
                        // An existing Map control for the same area id is reused, so its state and
                        // event subscriptions survive a layout change. A new one is subscribed
                        // once and stored in ListUCMap, so later layouts find it.
                        Map thisMap = ListUCMap.Find(m => m.StrAreaId == HTMap[i].ToString());
                        if (thisMap == null)
                        {
                            thisMap = new Map(StrCurrentUserId, HTMap[i].ToString(), HTMap[i].ToString(), ListBorder[i], StrDBClass, HtLang);
                            thisMap.OnChangeMapRequest += Map_OnChangeMapRequest;
                            thisMap.OnMaxMapRequest += Map_OnMaxMapRequest;
                            thisMap.OnResMapRequest += Map_OnResMapRequest;
                            thisMap.OnCloseMapRequest += Map_OnCloseMapRequest;
                            thisMap.OnOpenLiveRequest += Map_OnOpenLiveRequest;
                            thisMap.OnCameraRemoved += new Map.MapEventHandler(Map_OnCameraRemoved);
                            thisMap.OnPop += new Map.MapEventHandler(Map_OnPop);
                            thisMap.OnDrop += new Map.MapEventHandler(Map_OnDrop);
                            ListUCMap.Add(thisMap);
                        }

                        // A WPF element can have only one parent. The map is detached from the
                        // Border that held it in the previous layout, otherwise assigning it as
                        // Child below would throw.
                        if (thisMap.Parent != null && thisMap.Parent.GetType().ToString().Contains("Border"))
                            (thisMap.Parent as Border).Child = null;

                        ListBorder[i].Child = thisMap;
                        // BorderOwner lets the map know which cell now hosts it.
                        thisMap.BorderOwner = ListBorder[i];

                        // Kept free of duplicates. The loop at the end of this method uses this
                        // list to refresh coordinates.
                        if (!ListOpenedMapId.Contains(thisMap.StrAreaId))
                            ListOpenedMapId.Add(thisMap.StrAreaId);
                    }
                    else if (HTLive[i] != null)
                    {
                        ListBorder[i].Child = CreateEmapIcon("maplive");
                    }
                    else if (i == IEventMonitor)
                    {
                        ListBorder[i].Child = null;
                        // Returns the single cached event panel after detaching it from whichever
                        // cell held it before.
                        ListBorder[i].Child = GetEventControls();
                    }
                    else
                    {
                        // create 'set as map' icon
                        ListBorder[i].Child = CreateEmapIcon("setmap");
                    }
                }
            }

            // Maps each map id to the border at its stored live position. Later rows with the same
            // map id overwrite earlier ones.
            string query = "SELECT map_id, live_pos FROM emap_live" ;
            DataTable dt = DataAccess.GetInfoData(query).Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                int livePos = Convert.ToInt32(dr["live_pos"]);
                // Positions of -1 or of t and above are skipped, so a smaller layout never indexes
                // past ListBorder. Entries skipped here are not removed, so they keep the border
                // stored by an earlier call.
                if (livePos > -1 && livePos < t)
                    DictMapLive[dr["map_id"].ToString()] = ListBorder[livePos];
            }

            int index = 0;

            // Thirteen cells on a 4x4 grid: one 2x2 cell in the centre (rows 1-2, columns 1-2),
            // four cells across row 0, two down column 0, two down column 3, and four across row
            // 3. That gives 1+4+2+2+4 = 13.
            if (layoutId == 13)
            {
                while (index < t)
                {
                    Grid.SetRow(ListBorder[index], 1);
                    Grid.SetColumn(ListBorder[index], 1);
                    Grid.SetRowSpan(ListBorder[index], 2);
                    Grid.SetColumnSpan(ListBorder[index], 2);
                    grLive.Children.Add(ListBorder[index]);
                    index++;
                    // first group of ui camera ( 4 )
                    for (int i = 0; i < 4; i++)
                    {
                        Grid.SetRow(ListBorder[index], 0);
                        Grid.SetColumn(ListBorder[index], i);
                        grLive.Children.Add(ListBorder[index]);
                        index++;
                    }

                    // 2nd big 
                    Grid.SetRow(ListBorder[index], 1);
                    Grid.SetColumn(ListBorder[index], 0);
                    grLive.Children.Add(ListBorder[index]);
                    index++;


                    // 3rd big
                    Grid.SetRow(ListBorder[index], 2);
                    Grid.SetColumn(ListBorder[index], 0);
                    grLive.Children.Add(ListBorder[index]);
                    index++;

                    // 4th big
                    Grid.SetRow(ListBorder[index], 1);
                    Grid.SetColumn(ListBorder[index], 3);
                    grLive.Children.Add(ListBorder[index]);
                    index++;

                    // 5th big
                    Grid.SetRow(ListBorder[index], 2);
                    Grid.SetColumn(ListBorder[index], 3);
                    grLive.Children.Add(ListBorder[index]);
                    index++;

                    // 2nd group of ui camera ( 4 )
                    for (int i = 0; i < 4; i++)
                    {
                        Grid.SetRow(ListBorder[index], 3);
                        Grid.SetColumn(ListBorder[index], i);
                        grLive.Children.Add(ListBorder[index]);
                        index++;
                    }
                }
            }
            else if (layoutId == 8)
            {
                // Eight cells on a 4x4 grid: one 3x3 cell at the top left, three cells stacked in
                // column 3, and four across row 3 (1+3+4 = 8).
                while (index < t)
                {
                    Grid.SetRow(ListBorder[index], 0);
                    Grid.SetColumn(ListBorder[index], 0);
                    Grid.SetRowSpan(ListBorder[index], 3);
                    Grid.SetColumnSpan(ListBorder[index], 3);
                    grLive.Children.Add(ListBorder[index]);
                    index++;

                    for (int i = 0; i < 3; i++)
                    {
                        Grid.SetRow(ListBorder[index], i);
                        Grid.SetColumn(ListBorder[index], 3);
                        grLive.Children.Add(ListBorder[index]);
                        index++;
                    }
                    for (int i = 0; i < 4; i++)
                    {
                        Grid.SetRow(ListBorder[index], 3);
                        Grid.SetColumn(ListBorder[index], i);
                        grLive.Children.Add(ListBorder[index]);
                        index++;
                    }
                }

            }
            else if (layoutId == 6)
            {
                // Plain 2 rows by 3 columns, filled row by row. j counts the borders, while k and
                // l give the row and column.
                for (int j = 0, k = 0; k < 2; k++)
                {
                    for (int l = 0; l < 3; l++)
                    {
                        Grid.SetRow(ListBorder[j], k);
                        Grid.SetColumn(ListBorder[j], l);
                        grLive.Children.Add(ListBorder[j]);
                        j++;
                    }
                }
            }
            else if (layoutId == 12)
            {
                // Plain 3 rows by 4 columns, filled row by row.
                for (int j = 0, k = 0; k < 3; k++)
                {
                    for (int l = 0; l < 4; l++)
                    {
                        Grid.SetRow(ListBorder[j], k);
                        Grid.SetColumn(ListBorder[j], l);
                        grLive.Children.Add(ListBorder[j]);
                        j++;
                    }
                }
            }
            else if (layoutId == 20)
            {
                // Plain 4 rows by 5 columns, filled row by row.
                for (int j = 0, k = 0; k < 4; k++)
                {
                    for (int l = 0; l < 5; l++)
                    {
                        Grid.SetRow(ListBorder[j], k);
                        Grid.SetColumn(ListBorder[j], l);
                        grLive.Children.Add(ListBorder[j]);
                        j++;
                    }
                }
            }
            else if (layoutId == 24)
            {
                // Plain 4 rows by 6 columns, filled row by row.
                for (int j = 0, k = 0; k < 4; k++)
                {
                    for (int l = 0; l < 6; l++)
                    {
                        Grid.SetRow(ListBorder[j], k);
                        Grid.SetColumn(ListBorder[j], l);
                        grLive.Children.Add(ListBorder[j]);
                        j++;
                    }
                }
            }
            else if (layoutId == 32)
            {
                // Plain 4 rows by 8 columns, filled row by row.
                for (int j = 0, k = 0; k < 4; k++)
                {
                    for (int l = 0; l < 8; l++)
                    {
                        Grid.SetRow(ListBorder[j], k);
                        Grid.SetColumn(ListBorder[j], l);
                        grLive.Children.Add(ListBorder[j]);
                        j++;
                    }
                }
            }
            else if (layoutId == 40)
            {
                // Id 40 gives 4 cells: one cell spanning 3 rows and 2 columns on the left, and
                // three cells stacked in column 2.
                while (index < t)
                {
                    Grid.SetRow(ListBorder[index], 0);
                    Grid.SetColumn(ListBorder[index], 0);
                    Grid.SetRowSpan(ListBorder[index], 3);
                    Grid.SetColumnSpan(ListBorder[index], 2);
                    grLive.Children.Add(ListBorder[index]);
                    index++;

                    for (int i = 0; i < 3; i++)
                    {
                        Grid.SetRow(ListBorder[index], i);
                        Grid.SetColumn(ListBorder[index], 2);
                        grLive.Children.Add(ListBorder[index]);
                        index++;
                    }
                }
            }
            else if (layoutId == 60)
            {
                while (index < t)
                {
                    // Runs twice (i = 0 then 2) and places two 2x2 cells side by side across rows
                    // 0-1. m only caps the count. With the four cells in row 2, id 60 yields 6
                    // cells.
                    for (int i = 0, m = 0; i < 4 && m < 2; i += 2, m++)
                    {
                        Grid.SetRow(ListBorder[index], 0);
                        Grid.SetColumn(ListBorder[index], i);
                        Grid.SetRowSpan(ListBorder[index], 2);
                        Grid.SetColumnSpan(ListBorder[index], 2);
                        grLive.Children.Add(ListBorder[index]);
                        index++;
                    }

                    for (int i = 0; i < 4; i++)
                    {
                        Grid.SetRow(ListBorder[index], 2);
                        Grid.SetColumn(ListBorder[index], i);
                        grLive.Children.Add(ListBorder[index]);
                        index++;
                    }
                }
            }
            else if (layoutId == 90)
            {
                // Id 90 gives 9 cells: a 2x2 cell at the top left, a 2x2 block of single cells in
                // rows 0-1 and columns 2-3, and four cells across row 2 (1+4+4 = 9).
                while (index < t)
                {
                    Grid.SetRow(ListBorder[index], 0);
                    Grid.SetColumn(ListBorder[index], 0);
                    Grid.SetRowSpan(ListBorder[index], 2);
                    Grid.SetColumnSpan(ListBorder[index], 2);
                    grLive.Children.Add(ListBorder[index]);
                    index++;

                    for (int i = 0; i < 2; i++)
                    {
                        for (int j = 2; j < 4; j++)
                        {
                            Grid.SetRow(ListBorder[index], i);
                            Grid.SetColumn(ListBorder[index], j);
                            grLive.Children.Add(ListBorder[index]);
                            index++;
                        }
                    }

                    for (int i = 0; i < 4; i++)
                    {
                        Grid.SetRow(ListBorder[index], 2);
                        Grid.SetColumn(ListBorder[index], i);
                        grLive.Children.Add(ListBorder[index]);
                        index++;
                    }
                }
            }
            else if (layoutId == 160)
            {
                while (index < t)
                {
                    // Id 160 places four large cells, each 3 rows by 2 columns, at rows 0 and 3
                    // and columns 0 and 2. Twelve single cells then fill rows 0-5 of columns 4-5.
                    // Cells 0-3 are therefore the large ones.
                    for (int i = 0; i < 6; i += 3)
                    {
                        for (int j = 0; j < 4; j += 2)
                        {
                            Grid.SetRow(ListBorder[index], i);
                            Grid.SetColumn(ListBorder[index], j);
                            Grid.SetRowSpan(ListBorder[index], 3);
                            Grid.SetColumnSpan(ListBorder[index], 2);
                            grLive.Children.Add(ListBorder[index]);
                            index++;
                        }
                    }

                    for (int i = 0; i < 6; i++)
                    {
                        for (int j = 4; j < 6; j++)
                        {
                            Grid.SetRow(ListBorder[index], i);
                            Grid.SetColumn(ListBorder[index], j);
                            grLive.Children.Add(ListBorder[index]);
                            index++;
                        }
                    }
                }
            }
            else if (layoutId == 240)
            {
                while (index < t)
                {
                    // Id 240 places eight 2x2 cells across rows 0-3 and columns 0-7. Sixteen
                    // single cells then fill rows 4-5, so cells 0-7 are the large ones.
                    for (int i = 0; i < 4; i += 2)
                    {
                        for (int j = 0; j < 8; j += 2)
                        {
                            Grid.SetRow(ListBorder[index], i);
                            Grid.SetColumn(ListBorder[index], j);
                            Grid.SetRowSpan(ListBorder[index], 2);
                            Grid.SetColumnSpan(ListBorder[index], 2);
                            grLive.Children.Add(ListBorder[index]);
                            index++;
                        }
                    }

                    for (int i = 4; i < 6; i++)
                    {
                        for (int j = 0; j < 8; j++)
                        {
                            Grid.SetRow(ListBorder[index], i);
                            Grid.SetColumn(ListBorder[index], j);
                            grLive.Children.Add(ListBorder[index]);
                            index++;
                        }
                    }
                }
            }
            else if (layoutId == 36)
            {
                while (index < t)
                {
                    // Four 2x2 cells across the top (columns 0, 2, 4, 6). Thirty-two single cells
                    // then fill rows 2-5 of eight columns, giving 4+32 = 36.
                    for (int i = 0; i < 8; i += 2)
                    {
                        Grid.SetRow(ListBorder[index], 0);
                        Grid.SetColumn(ListBorder[index], i);
                        Grid.SetRowSpan(ListBorder[index], 2);
                        Grid.SetColumnSpan(ListBorder[index], 2);
                        grLive.Children.Add(ListBorder[index]);
                        index++;
                    }

                    for (int i = 2; i < 6; i++)
                    {
                        for (int j = 0; j < 8; j++)
                        {
                            Grid.SetRow(ListBorder[index], i);
                            Grid.SetColumn(ListBorder[index], j);
                            grLive.Children.Add(ListBorder[index]);
                            index++;
                        }
                    }
                }
            }
            else if (layoutId == 48)
            {
                // Plain 6 rows by 8 columns, filled row by row.
                for (int j = 0, k = 0; k < 6; k++)
                {
                    for (int l = 0; l < 8; l++)
                    {
                        Grid.SetRow(ListBorder[j], k);
                        Grid.SetColumn(ListBorder[j], l);
                        grLive.Children.Add(ListBorder[j]);
                        j++;
                    }
                }
            }
            else
            {
                // Any other count is laid out as a square of side sqrt(t) rounded to the nearest
                // integer. For example, 9 gives 3x3 and 64 gives 8x8.
                int num = Convert.ToInt32(Math.Sqrt(Convert.ToDouble(t)));
                for (int j = 0, k = 0; k < num; k++)
                {
                    for (int l = 0; l < num; l++)
                    {
                        Grid.SetRow(ListBorder[j], k);
                        Grid.SetColumn(ListBorder[j], l);
                        grLive.Children.Add(ListBorder[j]);
                        j++;
                    }
                }
            }

            // Runs after every border is in grLive, so the opened maps recompute their coordinates
            // in their new cells.
            foreach (Map map in ListUCMap)
            {
                if (ListOpenedMapId.Contains(map.StrAreaId))
                    map.UpdateMapCoord();
            }
        }

        /// <summary>
        /// Returns the one event-monitor panel. The "evmon" file decides the default mode: exactly
        /// "live" selects auto-live, and a missing file or any other text selects playback when it
        /// is allowed. The first call builds a row of live toggle, playback toggle and close image
        /// above the event icon. Later calls reuse that panel.
        /// </summary>
        private StackPanel GetEventControls()
        {
            bool showLive = false;
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "evmon"))
            {
                if (File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "evmon") == "live")
                    showLive = true;
            }

            if (PanelEventControls != null)
            {
                // The panel must leave its previous cell before a new Border can take it as Child.
                // This assumes its parent, if any, is a Border.
                Border b = (Border)PanelEventControls.Parent;
                if (b != null)
                    b.Child = null;
                // Playback permission depends on IActiveLayoutId and IEventMonitor, which can
                // change between layouts, so the cached toggles are refreshed on every reuse.
                bool allowPB = AllowEventPlayback();
                BtnEventPB.IsChecked = !showLive & allowPB;
                BtnEventPB.IsEnabled = allowPB;
                return PanelEventControls;
            }

            Image img = CreateEmapIcon("event");
            DropShadowEffect deffect = new DropShadowEffect() { BlurRadius = 5, ShadowDepth = 1, Direction = 270, Color = Colors.Black };

            Image imgClose = new Image()
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/live-close.png")),
                Width = 20,
                Height = 20,
                Margin = new Thickness(5, 0, 0, 0),
                Cursor = Cursors.Hand,
                ToolTip = HtLang["MW:ttRemove"].ToString(),
                Effect = deffect
            };
            imgClose.MouseLeftButtonUp += imgCloseEvent_MouseLeftButtonUp;

            // Stored in fields, so each click handler can set both toggles and they act as one
            // exclusive pair.
            BtnEventLive = new ToggleButton()
            {
                Content = "Auto-" + HtLang["MW:LiveColumnUser"].ToString(),
                Foreground = Brushes.White,
                FontSize = 12,
                Style = (Style)this.FindResource("ControlGradientToggleButtonLeftStyle"),
                Height = 20,
                Width = 60,
                IsChecked = showLive
            };
            BtnEventLive.Click += BtnEventLive_Click;

            // Checked only when auto-live is off and the layout and position permit playback. It
            // is disabled entirely where playback is not permitted.
            BtnEventPB = new ToggleButton()
            {
                Content = HtLang["AEUG:chkPlayback"].ToString(),
                Foreground = Brushes.White,
                FontSize = 12,
                Style = (Style)this.FindResource("ControlGradientToggleButtonRightStyle"),
                Height = 20,
                Width = 60,
                IsChecked = !showLive && AllowEventPlayback(),
                IsEnabled = AllowEventPlayback()
            };
            BtnEventPB.Click += BtnEventPB_Click;

            StackPanel sp = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 20)
            };
            sp.Children.Add(BtnEventLive);
            sp.Children.Add(BtnEventPB);
            sp.Children.Add(imgClose);

            PanelEventControls = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                VerticalAlignment = VerticalAlignment.Center
            };
            PanelEventControls.Children.Add(sp);
            PanelEventControls.Children.Add(img);

            return PanelEventControls;
        }

        /// <summary>
        /// Decides whether the event cell may use playback. Playback is refused for layout ids 24,
        /// 25 and 32. For 160 and 360 it is refused at positions above 3, and for 240 at positions
        /// above 7. In layout 160, for example, positions 0-3 are the four large cells, so an event
        /// monitor at position 2 allows playback and one at position 5 does not.
        /// </summary>
        private bool AllowEventPlayback()
        {
            if (IActiveLayoutId == 24 || IActiveLayoutId == 25 || IActiveLayoutId == 32)
                return false;
            if (IActiveLayoutId == 160 && IEventMonitor > 3)
                return false;
            if (IActiveLayoutId == 240 && IEventMonitor > 7)
                return false;
            if (IActiveLayoutId == 360 && IEventMonitor > 3)
                return false;
            return true;
        }

        /// <summary>
        /// Forces the pair into the live state even if the live toggle was already checked, because
        /// a ToggleButton flips its own state before Click fires. The choice is saved to "evmon" so
        /// the next panel build starts in this mode.
        /// </summary>
        private void BtnEventLive_Click(object sender, RoutedEventArgs e)
        {
            BtnEventLive.IsChecked = true;
            BtnEventPB.IsChecked = false;
            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "evmon", "live");
        }

        /// <summary>
        /// Same as the live handler, with the states mirrored. Anything other than "live" in
        /// "evmon" is read as playback.
        /// </summary>
        private void BtnEventPB_Click(object sender, RoutedEventArgs e)
        {
            BtnEventLive.IsChecked = false;
            BtnEventPB.IsChecked = true;
            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "evmon", "pb");
        }

        /// <summary>
        /// Removes the event monitor from its cell. IEventMonitor is used as the index for every
        /// step before it is set to -1. Because -1 never equals a cell index, later layouts place
        /// no event panel.
        /// </summary>
        private void imgCloseEvent_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ListBorder[IEventMonitor].Child = null;
            Controller.ClearEventPos(StrCurrentUserId, IEventMonitor);
            // The freed cell goes back to a clickable "set as map" icon.
            ListBorder[IEventMonitor].Child = CreateEmapIcon("setmap");
            ListTextBlock[IEventMonitor].Text = "0";
            IEventMonitor = -1;
        }

        /// <summary>
        /// Creates a 64x64 placeholder icon. The type string is stored in Tag, and the other
        /// handlers read Tag to tell the icons apart. Only "setmap" and "setlive" icons are
        /// clickable. "maplive" and "event" icons are display only. Any other type gives an image
        /// with no source and only its tag set.
        /// </summary>
        private Image CreateEmapIcon(string type)
        {
            Image img = new Image();
            if (type == "setmap")
            {
                img.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/map-gray.png"));
                img.Width = 64;
                img.Height = 64;
                img.Cursor = Cursors.Hand;
                img.ToolTip = HtLang["MW:ttSetMap"].ToString();
                img.MouseEnter += mapBtn_MouseEnter;
                img.MouseLeave += mapBtn_MouseLeave;
                img.MouseLeftButtonUp += mapBtn_MouseLeftButtonUp;
            }
            else if (type == "setlive")
            {
                img.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/live-white.png"));
                img.Width = 64;
                img.Height = 64;
                img.Cursor = Cursors.Hand;
                img.ToolTip = HtLang["MW:ttSetMapLive"].ToString();
                img.MouseEnter += mapLiveBtn_MouseEnter;
                img.MouseLeave += mapLiveBtn_MouseLeave;
                img.MouseLeftButtonUp += mapLiveBtn_MouseLeftButtonUp;
            }
            else if (type == "maplive")
            {
                img.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/live-green.png"));
                img.Width = 64;
                img.Height = 64;
                img.ToolTip = HtLang["MW:ttMapLive"].ToString();
            }
            else if (type == "event")
            {
                img.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/evmon.png"));
                img.Width = 64;
                img.Height = 64;
                img.ToolTip = HtLang["MW:ttEventMonitor"].ToString();
            }


            img.Tag = type;
            return img;
        }

        /// <summary>
        /// Opens UCMapSetup in the clicked "set as map" cell. If setup is already visible in
        /// another cell, it only shows a message and changes nothing.
        /// </summary>
        private void mapBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (UCMapSetup.IsVisible)
            {
                CustomMessageBox.WPFControls.WPFMessageBox.Show("Message", HtLang["MW:msgCompleteMap"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.None);
            }
            else
            {

                // Every Live control currently in a map-live cell is closed and replaced by its
                // marker icon before setup starts.
                foreach (KeyValuePair<string, Border> entry in DictMapLive)
                {
                    if (entry.Value != null && entry.Value.Child.GetType().ToString().Contains("Live"))
                    {
                        (entry.Value.Child as Live).Close();
                        entry.Value.Child = CreateEmapIcon("maplive");
                    }
                }

                // CountBlankBlocks decides whether the setup panel shows its prompt to pick a
                // map-live cell. With fewer than 2 blank blocks, the prompt and its "or" text are
                // hidden.
                if (CountBlankBlocks() < 2)
                {
                    UCMapSetup.txtLiveSelect.Visibility = Visibility.Collapsed;
                    UCMapSetup.txtLiveOr.Visibility = Visibility.Collapsed;
                }
                else
                {
                    UCMapSetup.txtLiveSelect.Visibility = Visibility.Visible;
                    UCMapSetup.txtLiveOr.Visibility = Visibility.Visible;
                }

                // If a previous setup still occupies a cell, that cell gets back its saved image,
                // and a map cell gets back UCMap. Replacing those children also detaches the
                // single UCMapSetup control so it can move to the new cell. This must happen
                // before ImgMapSetup is overwritten below.
                if (BorderSetAsMap != null && BorderSetAsMap.Child != null && BorderSetAsMap.Child.GetType().ToString() == "VMS.MapSetup")
                {
                    BorderSetAsMap.Child = ImgMapSetup;
                }

                if (BorderMap != null && BorderMap.Child != null && BorderMap.Child.GetType().ToString() == "VMS.MapSetup")
                {
                    BorderMap.Child = UCMap;
                }

                // The clicked image and its cell are saved so a later setup can restore them as
                // above.
                ImgMapSetup = (Image)sender;
                BorderSetAsMap = (Border)ImgMapSetup.Parent;

                UCMapSetup.BorderOwner = BorderSetAsMap;
                UCMapSetup.IsNew = true;
                UCMapSetup.IsPop = false;
                UCMapSetup.overlay.Visibility = Visibility.Visible;
                UCMapSetup.txtMapName.Text = "";

                BorderSetAsMap.Child = UCMapSetup;

                // Every "setmap" or "maplive" icon becomes a "setlive" icon, offering those cells
                // as map-live targets. The clicked cell now holds UCMapSetup rather than an Image,
                // so it is not changed.
                foreach (Border b in ListBorder)
                {
                    if (b.Child.GetType().ToString().Contains("Image"))
                    {
                        if ((b.Child as Image).Tag.ToString() == "setmap" || (b.Child as Image).Tag.ToString() == "maplive")
                        {
                            b.Child = CreateEmapIcon("setlive");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the map-live choice: clears the chosen border, turns every "setlive" icon back
        /// into "setmap" and hides the setup overlay.
        /// </summary>
        private void btnMapLive_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BorderSetAsMapLive = null;

            foreach (Border b in ListBorder)
            {
                if (b.Child.GetType().ToString().Contains("Image"))
                {
                    if ((b.Child as Image).Tag.ToString() == "setlive")
                    {
                        b.Child = CreateEmapIcon("setmap");
                    }
                }
            }

            UCMapSetup.overlay.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Makes the clicked cell the map-live target. The clicked image is changed in place rather
        /// than replaced, so ImgMapLiveSetup keeps pointing at the object shown in the cell. Its
        /// hover and click handlers are removed, so the cell cannot be chosen again.
        /// </summary>
        private void mapLiveBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ImgMapLiveSetup = (Image)sender;
            BorderSetAsMapLive = (Border)(sender as Image).Parent;
            foreach (Border b in ListBorder)
            {
                if (b == BorderSetAsMapLive)
                {
                    (sender as Image).Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/live-green.png"));
                    (sender as Image).Cursor = Cursors.Arrow;
                    (sender as Image).Tag = "maplive";
                    (sender as Image).ToolTip = "E-map live";
                    (sender as Image).MouseEnter -= mapLiveBtn_MouseEnter;
                    (sender as Image).MouseLeave -= mapLiveBtn_MouseLeave;
                    (sender as Image).MouseLeftButtonUp -= mapLiveBtn_MouseLeftButtonUp;
                }
                else if (b.Child.GetType().ToString().Contains("Image"))
                {
                    // Every other offered target reverts to a "set as map" icon, so only one cell
                    // ends up marked map-live.
                    if ((b.Child as Image).Tag.ToString() == "setlive")
                    {
                        b.Child = CreateEmapIcon("setmap");
                    }
                }
            }

            // The overlay is hidden once a target is chosen, the same as when the choice is
            // cancelled.
            UCMapSetup.overlay.Visibility = Visibility.Hidden;
        }
    }
}
