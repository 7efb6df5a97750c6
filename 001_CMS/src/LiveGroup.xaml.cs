/*
 * A WPF control that shows a group of device video channels as cells in a grid. The constructor
 * only stores its inputs; on Loaded it builds one Live per non-null device, subscribes to its
 * events, then sizes the grid from the group's layout number and puts every channel into a
 * bordered cell. Expanding a channel moves its border out of the grid into bg, which hides the
 * grid; going back to medium resolution restores the grid and puts the border back at its saved
 * column and row. Most Live events are raised again as this control's own events, with the device
 * as data. ListGroupLive and ListGroupDevice serve every lookup by device id and both shrink when
 * a channel is closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Media;
using System.Diagnostics;

namespace VMS
{
    /// <summary>
    /// LiveGroup.xaml 的互動邏輯
    /// </summary>
    public partial class LiveGroup : UserControl
    {        
        /// <summary>
        /// Signature shared by every event here; data carries the Device of the Live that raised
        /// it, or null when no channel matches.
        /// </summary>
        public delegate void GroupEventHandler(object sender, object data);
        /// <summary>
        /// These events are invoked directly, so each needs a subscriber before a channel can
        /// trigger it.
        /// </summary>
        public event GroupEventHandler OnChannelHighRes, OnChannelMedRes, OnLMouseButtonUp, OnCloseHover, OnChannelClosed, OnRMouseButtonUp;

        // 串流媒體相關 
        private bool IsStreamMediaServer;

        // 進行軟解而非硬解
        private bool IsSoftwareDecoding;

        // 自定義畫面撥放時的明亮度、對比度和飽和度調整
        private bool IsCustomColor;
        /// <summary>
        /// Device of the channel last right-clicked, set in HandleRMouseButtonUp so the owner can
        /// read it after OnRMouseButtonUp.
        /// </summary>
        public Device CurrentDev;
        private Group Grp;
        /// <summary>
        /// The caller's list object; removals in CloseChannelByDeviceId are visible to the caller
        /// as well.
        /// </summary>
        private List<Device> ListGroupDevice;
        /// <summary>
        /// Holds only non-null devices, so its indices can differ from ListGroupDevice when that
        /// list contains nulls.
        /// </summary>
        private List<Live> ListGroupLive;
        /// <summary>
        /// One border per layout slot; border i holds ListGroupLive[i] while i is below the live
        /// count, and later slots stay empty.
        /// </summary>
        private List<Border> ListLiveBorder;
        /// <summary>
        /// Keyed by DeviceId; must hold an entry for every non-null device, or InitLiveGroup throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<string, Proxy> DictProxy;
        public LiveGroup(Group group, List<Device> listGroupDevice, Dictionary<string, Proxy> dictProxy, bool isMediaServer, bool isSoftwareDecoding, bool isCustomColor=false)
        {
            InitializeComponent();
            IsStreamMediaServer = isMediaServer;
            IsSoftwareDecoding = isSoftwareDecoding;
            IsCustomColor = isCustomColor;
            Grp = group;
            ListGroupDevice = listGroupDevice;
            DictProxy = dictProxy;
        }
        private void LiveGroup_Loaded(object sender, RoutedEventArgs e)
        {
            // Built on Loaded, not in the constructor, so InitializeComponent has already created
            // grid and bg.
            InitLiveGroup();
        }
        private void InitLiveGroup()
        {
            ListGroupLive = new List<Live>();
            foreach (Device d in ListGroupDevice)
            {
                if (d != null)
                {
                    // The proxy is looked up by device id; the literal arguments are passed
                    // through as given.
                    Live live = new Live(d, DictProxy[d.DeviceId], 2, false, false, IsStreamMediaServer, IsSoftwareDecoding, IsCustomColor);
                    live.OnChannelHighRes += HandleChannelHighRes;
                    live.OnChannelMedRes += HandleChannelMedRes;
                    live.OnLMouseButtonDown += HandleLMouseButtonDown;
                    live.OnMouseMove += HandleMouseMove;
                    live.OnLMouseButtonUp += HandleLMouseButtonUp;
                    live.OnCloseHover += HandleCloseHover;
                    live.OnRMouseButtonUp += HandleRMouseButtonUp;   
                    ListGroupLive.Add(live);
                }
            }
            // GroupLayout must parse as an integer or Int32.Parse throws. The row and column
            // definitions have to exist before CreateGroupLayout assigns cells to them.
            CreateLiveGrid(Int32.Parse(Grp.GroupLayout));
            CreateGroupLayout(Int32.Parse(Grp.GroupLayout));
        }
        /// <summary>
        /// Re-creates the video decoder only for channels that are still alive and match deviceId;
        /// others are left untouched.
        /// </summary>
        public void ReInitLiveForDVR(string deviceId, bool isAllInOne)
        {
            foreach (Live live in ListGroupLive)
            {
                if (live != null)
                {
                    if (live.IsAlive)
                    {
                        if (live.Dev.DeviceId == deviceId)
                        {
                            live.InitVideoDecoder(isAllInOne);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds row and column definitions for the layout: fixed shapes for 6 (3x2), 12 (4x3), 20
        /// (5x4), 24 (6x4), 25 (5x5) and 32 (8x4), otherwise a square grid.
        /// </summary>
        private void CreateLiveGrid(int layoutChannels)
        {            
            int createLayoutChannels = layoutChannels;
            if (layoutChannels == 6)
            {
                for (int c = 0; c < 3; c++)
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                for (int r = 0; r < 2; r++)
                    grid.RowDefinitions.Add(new RowDefinition());
            }
            else if (layoutChannels == 12)
            {
                for (int c = 0; c < 4; c++)
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                for (int r = 0; r < 3; r++)
                    grid.RowDefinitions.Add(new RowDefinition());
            }
            else if (layoutChannels == 20)
            {
                for (int c = 0; c < 5; c++)
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                for (int r = 0; r < 4; r++)
                    grid.RowDefinitions.Add(new RowDefinition());
            }
            else if (layoutChannels == 24)
            {
                for (int c = 0; c < 6; c++)
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                for (int r = 0; r < 4; r++)
                    grid.RowDefinitions.Add(new RowDefinition());
            }
            else if (layoutChannels == 25)
            {
                for (int c = 0; c < 5; c++)
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                for (int r = 0; r < 5; r++)
                    grid.RowDefinitions.Add(new RowDefinition());
            }
            else if (layoutChannels == 32)
            {
                for (int c = 0; c < 8; c++)
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                for (int r = 0; r < 4; r++)
                    grid.RowDefinitions.Add(new RowDefinition());
            }
            else
            {
                // The 13 and 8 layouts use spanning cells on a 4x4 grid, so they are sized as 16.
                if (layoutChannels == 13 || layoutChannels == 8)
                    createLayoutChannels = 16;

                // The side is the square root rounded by Convert.ToInt32, e.g. 9 gives 3x3, 16
                // gives 4x4, and 10 gives sqrt 3.16, so 3x3.
                int rowCol = Convert.ToInt32(Math.Sqrt(Convert.ToDouble(createLayoutChannels)));
                for (int r = 0; r < rowCol; r++)
                {
                    grid.RowDefinitions.Add(new RowDefinition());
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                }
            }
        }
        /// <summary>
        /// Creates one border per slot, fills it with the matching live, then places each border in
        /// the grid according to the layout.
        /// </summary>
        private void CreateGroupLayout(int layoutChannels)
        {
            BrushConverter bc = new BrushConverter();
            ListLiveBorder = new List<Border>();
            
            for (int i = 0; i < layoutChannels; i++)
            {
                ListLiveBorder.Add(new Border());
                // Slot outline and dark background are set from hex ARGB strings, so empty slots
                // still show as framed cells.
                ListLiveBorder[i].BorderBrush = (Brush)bc.ConvertFrom("#FF5B6168");
                ListLiveBorder[i].BorderThickness = new Thickness(0.5);
                ListLiveBorder[i].Background = (Brush)bc.ConvertFrom("#FF101010");
                
                if (i < ListGroupLive.Count)
                {
                    ListLiveBorder[i].Child = ListGroupLive[i];
                }
            }

            int count = 0;
            // Thirteen cells on 4x4: four across row 0, two down column 0 (rows 1-2), one 2x2 cell
            // at row 1 column 1, two down column 3, and four across row 3, giving 4+2+1+2+4 = 13;
            // the while loop therefore runs once.
            if (layoutChannels == 13)
            {
                while (count < layoutChannels)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        Grid.SetRow(ListLiveBorder[count], 0);
                        Grid.SetColumn(ListLiveBorder[count], c);
                        grid.Children.Add(ListLiveBorder[count]);
                        count++;
                    }
                    Grid.SetRow(ListLiveBorder[count], 1);
                    Grid.SetColumn(ListLiveBorder[count], 0);
                    grid.Children.Add(ListLiveBorder[count]);
                    count++;
                    Grid.SetRow(ListLiveBorder[count], 2);
                    Grid.SetColumn(ListLiveBorder[count], 0);
                    grid.Children.Add(ListLiveBorder[count]);
                    count++;
                    Grid.SetRow(ListLiveBorder[count], 1);
                    Grid.SetColumn(ListLiveBorder[count], 1);
                    Grid.SetRowSpan(ListLiveBorder[count], 2);
                    Grid.SetColumnSpan(ListLiveBorder[count], 2);
                    grid.Children.Add(ListLiveBorder[count]);
                    count++;
                    Grid.SetRow(ListLiveBorder[count], 1);
                    Grid.SetColumn(ListLiveBorder[count], 3);
                    grid.Children.Add(ListLiveBorder[count]);
                    count++;
                    Grid.SetRow(ListLiveBorder[count], 2);
                    Grid.SetColumn(ListLiveBorder[count], 3);
                    grid.Children.Add(ListLiveBorder[count]);
                    count++;
                    for (int c = 0; c < 4; c++)
                    {
                        Grid.SetRow(ListLiveBorder[count], 3);
                        Grid.SetColumn(ListLiveBorder[count], c);
                        grid.Children.Add(ListLiveBorder[count]);
                        count++;
                    }
                }
            }
            else if (layoutChannels == 8)
            {
                // Eight cells on 4x4: one 3x3 cell at the top left, three down column 3 (rows
                // 0-2), and four across row 3, giving 1+3+4 = 8; the loop runs once.
                while (count < layoutChannels )
                {

                    Grid.SetRow(ListLiveBorder[count], 0);
                    Grid.SetColumn(ListLiveBorder[count], 0);
                    Grid.SetRowSpan(ListLiveBorder[count], 3);
                    Grid.SetColumnSpan(ListLiveBorder[count], 3);
                    grid.Children.Add(ListLiveBorder[count]);
                    count++;

                    for (int r = 0; r < 3; r++)
                    {
                        Grid.SetRow(ListLiveBorder[count], r);
                        Grid.SetColumn(ListLiveBorder[count], 3);
                        grid.Children.Add(ListLiveBorder[count]);
                        count++;
                    }
                    for (int c = 0; c < 4; c++)
                    {
                        Grid.SetRow(ListLiveBorder[count], 3);
                        Grid.SetColumn(ListLiveBorder[count], c);
                        grid.Children.Add(ListLiveBorder[count]);
                        count++;
                    }
                }
            }
            else if (layoutChannels == 6)
            {
                // Fills row by row, left to right, matching the 3x2 grid built by CreateLiveGrid.
                int i = 0;
                for (int r = 0; r < 2; r++)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        Grid.SetRow(ListLiveBorder[i], r);
                        Grid.SetColumn(ListLiveBorder[i], c);
                        grid.Children.Add(ListLiveBorder[i]);
                        i++;
                    }
                }
            }       
            else if (layoutChannels == 12)
            {
                int i = 0;
                for (int r = 0; r < 3; r++)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        Grid.SetRow(ListLiveBorder[i], r);
                        Grid.SetColumn(ListLiveBorder[i], c);
                        grid.Children.Add(ListLiveBorder[i]);
                        i++;
                    }
                }
            }
            else if (layoutChannels == 20)
            {
                int i = 0;
                for (int r = 0; r < 4; r++)
                {
                    for (int c = 0; c < 5; c++)
                    {
                        Grid.SetRow(ListLiveBorder[i], r);
                        Grid.SetColumn(ListLiveBorder[i], c);
                        grid.Children.Add(ListLiveBorder[i]);
                        i++;
                    }
                }
            }
            else if (layoutChannels == 24)
            {
                int i = 0;
                for (int r = 0; r < 4; r++)
                {
                    for (int c = 0; c < 6; c++)
                    {
                        Grid.SetRow(ListLiveBorder[i], r);
                        Grid.SetColumn(ListLiveBorder[i], c);
                        grid.Children.Add(ListLiveBorder[i]);
                        i++;
                    }
                }                
            }
            else if (layoutChannels == 25)
            {
                int i = 0;
                for (int r = 0; r < 5; r++)
                {
                    for (int c = 0; c < 5; c++)
                    {
                        Grid.SetRow(ListLiveBorder[i], r);
                        Grid.SetColumn(ListLiveBorder[i], c);
                        grid.Children.Add(ListLiveBorder[i]);
                        i++;
                    }
                }
            }
            else if (layoutChannels == 32)
            {
                int i = 0;
                for (int r = 0; r < 4; r++)
                {
                    for (int c = 0; c < 8; c++)
                    {
                        Grid.SetRow(ListLiveBorder[i], r);
                        Grid.SetColumn(ListLiveBorder[i], c);
                        grid.Children.Add(ListLiveBorder[i]);
                        i++;
                    }
                }
            }
            else
            {                
                // Same rounded square root as CreateLiveGrid, so rowCol x rowCol borders are
                // placed in order; a perfect square such as 16 fills every slot.
                int rowCol = Convert.ToInt32(Math.Sqrt(Convert.ToDouble(layoutChannels)));
                int j = 0;
                for (int r = 0; r < rowCol; r++)
                {
                    for (int c = 0; c < rowCol; c++)
                    {
                        Grid.SetRow(ListLiveBorder[j], r);
                        Grid.SetColumn(ListLiveBorder[j], c);
                        grid.Children.Add(ListLiveBorder[j]);
                        j++;
                    }
                }
            }
            // Records each live's column as X and row as Y (the top-left cell for spanning slots)
            // so HandleChannelMedRes can put the border back in the same place.
            for (int i = 0; i < layoutChannels; i++)
            {
                if (i < ListGroupLive.Count)
                {
                    ListGroupLive[i].X = Grid.GetColumn(ListLiveBorder[i]);
                    ListGroupLive[i].Y = Grid.GetRow(ListLiveBorder[i]);

                    ListLiveBorder[i].Child = ListGroupLive[i];
                }
            }
        }
        /// <summary>
        /// Only the first live with that device id is switched; the search stops there.
        /// </summary>
        public void SetHighResByDeviceId(string deviceId)
        {
            foreach (Live live in ListGroupLive)
            {
                if (live.Dev.DeviceId == deviceId)
                {
                    live.SetHighRes();
                    break;
                }
            }
        }
        public void SetMedResByDeviceId(string deviceId)
        {
            foreach (Live live in ListGroupLive)
            {
                if (live.Dev.DeviceId == deviceId)
                {
                    live.SetMedRes();
                    // Called directly after SetMedRes so the layout is restored and
                    // OnChannelMedRes is raised for this device.
                    HandleChannelMedRes(live, live.Dev);
                    break;
                }
            }
        }
        /// <summary>
        /// Expands a channel: its border leaves the grid and becomes bg's direct child while the
        /// grid, with every other channel, is detached; the border keeps its Live child.
        /// </summary>
        private void HandleChannelHighRes(object sender, object data)
        {
            Live live  = (Live)sender;
            Border border = (Border)live.Parent;
            // The border must leave the grid before it is added to bg, because a WPF element can
            // have only one visual parent.
            grid.Children.Remove(border);

            bg.Children.Remove(grid);

            bg.Children.Add(border);

            OnChannelHighRes(this, live.Dev);
        }
        /// <summary>
        /// Reverses HandleChannelHighRes, so it expects the border to be in bg and the grid
        /// detached; the border's row and column come from the X/Y saved during layout.
        /// </summary>
        private void HandleChannelMedRes(object sender, object data)
        {
            Live live  = (Live)sender;
            // Hot point and both audio directions are reset only when the group has more than one
            // device; a single-device group keeps them.
            if (ListGroupDevice.Count > 1)
	        {
                live.SetHotPoint(0);
                live.SetAudio(false);
                live.SetAudioOut(false);
	        }

            Border border = (Border)live.Parent;
            bg.Children.Remove(border);

            bg.Children.Add(grid);
            // Row and column spans set during layout stay on the border, so a 2x2 or 3x3 slot
            // comes back at its full size.
            Grid.SetRow(border, live.Y);
            Grid.SetColumn(border, live.X);
            grid.Children.Add(border);
            OnChannelMedRes(this, live.Dev);
        }
        private void HandleLMouseButtonDown(object sender, object data)
        {
        }
        private void HandleMouseMove(object sender, object data)
        {
        }
        /// <summary>
        /// Marks the clicked channel as selected: its inner border gets thickness 4 and every other
        /// channel gets 0. dev stays null if the sender is not in ListGroupLive.
        /// </summary>
        private void HandleLMouseButtonUp(object sender, object data)
        {
            Device dev = null;
            foreach (Live live in ListGroupLive)
            {
                if (live == (Live)sender)
                {
                    live.border.BorderThickness = new Thickness(4);
                    dev = live.Dev;
                }
                else
                {
                    live.border.BorderThickness = new Thickness(0);
                }
            }
            OnLMouseButtonUp(this, dev);
        }
        private void HandleCloseHover(object sender, object data)
        {
            Live live  = (Live)sender;
            OnCloseHover(this, live.Dev);
        }
        private void HandleRMouseButtonUp(object sender, object data)
        {
            Live live = (Live)sender;
            // Stored before the event is raised so handlers of OnRMouseButtonUp can already read
            // CurrentDev.
            CurrentDev = live.Dev ;

            OnRMouseButtonUp(this, live.Dev);
        }
        public Live GetLiveByDeviceId(string deviceId)
        {
            // Returns the first match, or null when no live has that device id.
            return ListGroupLive.Find(lv => lv.Dev.DeviceId == deviceId);
        }
        public void SaveSnapshots(string strPath)
        {
            foreach (Live live in ListGroupLive)
            {
                // Every live writes its own snapshot to the same strPath.
                live.SaveSnapshot(strPath);
            }
        }
        public void RenameDeviceByDeviceId(string deviceId, string name)
        {
            Debug.WriteLine(ListGroupLive.Count);
            // Renaming is skipped without error when no channel has the id.
            Live live = ListGroupLive.Find(lv => lv.Dev.DeviceId == deviceId);
            if (live != null)
            {
                live.RenameDevice(name);
            }
        }
        /// <summary>
        /// Closes one channel: its stream is closed, it leaves both lists, and its border stays in
        /// the grid as an empty slot, so the other channels keep their positions.
        /// </summary>
        public void CloseChannelByDeviceId(string deviceId)
        {
            // dev can be null if the id is not in ListGroupDevice; it is still removed and passed
            // to OnChannelClosed as is.
            Device dev = ListGroupDevice.Find(dv => dv.DeviceId == deviceId);
         
            Live live = ListGroupLive.Find(lv => lv.Dev.DeviceId == deviceId);
            if (live != null)
            {
                // The parent border is read before Close and removal, while the live is still
                // attached to it.
                Border border = (Border)live.Parent;
                live.Close();
                ListGroupLive.Remove(live);
                ListGroupDevice.Remove(dev);
                // Detaching the live frees its place in the visual tree; the border itself keeps
                // its cell and background.
                border.Child = null;
                OnChannelClosed(this, dev);
              
            }
        }
        /// <summary>
        /// Closes every live without removing it from the lists or the grid.
        /// </summary>
        public void Close()
        {
            foreach (Live live in ListGroupLive)
            {
                live.Close();
            }
        }
    }
}
