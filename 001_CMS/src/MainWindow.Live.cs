/*
 * Builds and rearranges the live-video area of the main window in three forms: a paged layout grid
 * of Live blocks, one device shown alone, or a group view. InitLive tears down whatever is showing
 * and rebuilds the view chosen by the live type, then refreshes PTZ controls, resolution and
 * toggle state; ClipLive instead reuses existing Live blocks and re-seats them in free cells. Each
 * Live block is made by CreateLiveBlock, which wires its events to the handlers here; blocks sit
 * as Border children taken from ListBorder, while ListUCLive tracks them. AutoLive and
 * AutoLiveSelbetia write default device lists for every layout to the database, then call
 * InitLive. The resolution handlers move a block's Border between grLive and liveBorder.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Data;
using System.Linq;

using DataAccessLibrary;

namespace VMS
{
    public partial class MainWindow
    {
        /// <summary>
        /// Rebuilds the live area for liveType "0" (layout of Controller.ListLive), "1"
        /// (CurrentLiveDevice alone) or "2" (CurrentLiveGroup). Any other value still runs the full
        /// teardown and the control refresh below, leaving only the previous grid content. isDrop
        /// goes to InitLayout.
        /// </summary>
        private void InitLive(string liveType, string liveId, bool isDrop = false)
        {
            TimerLiveOpen.Start();
            if (DPTZPlayer != null)
            {
                // Unchecks the DPTZ toggle whenever a DPTZ player exists, so it is off before the
                // view is swapped.
                btnDPTZ.IsChecked = false;
            }
            if (LiveSingle != null)
            {
                // Each Close runs before the reference is dropped, so at most one single view and
                // one group view are ever open.
                LiveSingle.Close(); LiveSingle = null;
            }
            if (LiveGroup != null)
            {
                LiveGroup.Close(); LiveGroup = null;
            }
            // Layout blocks are closed and ListUCLive emptied for every live type, not just "0".
            CloseLayoutLive();

            // The resolution handlers read StrCurrentLiveType to decide whether a Border must move
            // between grLive and liveBorder.
            StrCurrentLiveType = liveType;

            if (liveType == "0")
            {
                // InitLayout seats new blocks in the existing ListBorder cells. The header then
                // reads layout channel count and current page.
                InitLayout(isDrop);
                txtBlockCurrentLive.Text = HtLang["MW:uiLayout"].ToString() + ": " + IActiveLayoutCh + " " +
                    HtLang["MW:uiChannel"].ToString() + " - " + HtLang["MW:uiPage"].ToString() + " " + ICurrentLayoutPage;
                btnRemoveAllFromLive.Visibility = System.Windows.Visibility.Visible;
            }
            else if (liveType == "1")
            {
                // Type 1 is passed to the Live constructor, unlike the default type 0 used for
                // layout blocks.
                LiveSingle = CreateLiveBlock(CurrentLiveDevice, 1);
                grLive.RowDefinitions.Clear();
                grLive.ColumnDefinitions.Clear();
                grLive.Children.Clear();
                grLive.Children.Add(LiveSingle);
                // The check compares the runtime type name. When liveBorder holds a Border, a
                // block zoomed by HandleChannelHighRes, the grid is put back so the new content is
                // visible.
                if (liveBorder.Child.GetType().ToString().Contains("Border")) liveBorder.Child = grLive;
                txtBlockCurrentLive.Text = HtLang["MW:uiDevice"].ToString() + ": " + CurrentLiveDevice.DeviceName;
                btnRemoveAllFromLive.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (liveType == "2")// group
            {
                List<Device> listGroupedDevice = new List<Device>();
                // DeviceIds is a comma list. Ids with no match in Controller.ListDevice are
                // skipped and order is kept; for example, "3,7,9" with 7 unknown yields devices 3
                // and 9.
                string[] devIds = CurrentLiveGroup.DeviceIds.Split(',');
                foreach (string devId in devIds)
                {
                    Device dev = Controller.ListDevice.Find(x => x.DeviceId == devId);
                    if (dev != null) listGroupedDevice.Add(dev);
                }
                // Unlike CreateLiveBlock, the group wires OnChannelClosed but not mouse-down or
                // mouse-move.
                LiveGroup = new LiveGroup(CurrentLiveGroup, listGroupedDevice, Controller.DictProxy, IsStreamMediaServer, IsSoftwareDecoding,
                    Controller.StrCompany.ToLower().Contains("honeywell"));
                //Sub Device Control Events
                LiveGroup.OnChannelHighRes += HandleChannelHighRes;
                LiveGroup.OnChannelMedRes += HandleChannelMedRes;

                LiveGroup.OnLMouseButtonUp += HandleLMouseButtonUp;

                LiveGroup.OnCloseHover += HandleCloseHover;
                LiveGroup.OnChannelClosed += HandleChannelClosed;

                LiveGroup.OnRMouseButtonUp += HandleRMouseButtonUp;

                grLive.RowDefinitions.Clear();
                grLive.ColumnDefinitions.Clear();
                grLive.Children.Clear();
                grLive.Children.Add(LiveGroup);
                if (liveBorder.Child.GetType().ToString().Contains("Border")) liveBorder.Child = grLive;
                txtBlockCurrentLive.Text = HtLang["MW:uiGroup"].ToString() + ": " + CurrentLiveGroup.GroupName;
                btnRemoveAllFromLive.Visibility = System.Windows.Visibility.Hidden;
            }
            // Picks the device for PTZ controls. With exactly one live device, it becomes
            // CurrentLiveDevice and controls are enabled. Otherwise controls are enabled only when
            // lbLive has a selection, and dvc is that selection. Reading ListLive[0] needs at
            // least one live device.
            bool spt = false;
            Device dvc = Controller.ListLive[0];
            if (Controller.ListLive.Count == 1)
            {
                CurrentLiveDevice = dvc;
                spt = true;
            }
            else
            {
                if (lbLive.SelectedItem != null)
                {
                    spt = true;
                    dvc = (Device)lbLive.SelectedItem;
                }
            }
            EnableDisablePTZControls(spt, dvc, true, false, false);

            LoadLayoutMembers(1);
            // Clears any scaled channel and returns the resolution box to "M". ShowCloseHover
            // stays inert only while ScaledDevice is set.
            ScaledDevice = null;
            cbRes.SelectedValue = "M";

            lbLive.IsEnabled = true;
            imgFullScreen.IsEnabled = true;
            imgFullScreen.Opacity = 1;

            // With no current device, the hot point, audio and mic toggles are unchecked and the
            // mute icon is shown.
            if (CurrentLiveDevice == null)
            {
                btnHotPoint.IsChecked = false;
                audioimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/mute.png"));
                btnAudio.IsChecked = false;
                btnMic.IsChecked = false;
            }
        }

        /// <summary>
        /// Every layout block is closed before the list is emptied, so no stream is left running
        /// without a reference.
        /// </summary>
        private void CloseLayoutLive()
        {
            foreach (var live in ListUCLive)
            {
                live.Close();
            }
            ListUCLive.Clear();
        }

        /// <summary>
        /// Creates one block per live device and places it in the next free cell index. The scan
        /// skips cells that already have an HTMap or HTLive entry, and the IEventMonitor cell. With
        /// isDrop, it also advances until ListTextBlock text equals the device id. For example,
        /// with IEventMonitor = 0 and HTMap[1] set, the first device lands in cell 2. iter1 indexes
        /// ListUCLive in step with the devices because the list starts empty.
        /// </summary>
        private void InitLayout(bool isDrop)
        {
            foreach (var live in ListUCLive)
            {
                live.Close();
            }
            ListUCLive.Clear();
            int map1 = 0, iter1 = 0;
            foreach (Device item in Controller.ListLive)
            {
                ListUCLive.Add(CreateLiveBlock(item));
                while (!(HTMap[map1] == null && HTLive[map1] == null) || map1 == IEventMonitor)
                {
                    map1++;
                }
                while (isDrop && ListTextBlock[map1].Text != item.DeviceId)
                {
                    map1++;
                }
                // A block whose cell index runs past ListBorder stays in ListUCLive but is not
                // shown.
                if (map1 < ListBorder.Count)
                {
                    // X and Y keep the block's grid cell. HandleChannelMedRes uses them to put the
                    // Border back after a zoom.
                    ListUCLive[iter1].X = Grid.GetColumn(ListBorder[map1]);
                    ListUCLive[iter1].Y = Grid.GetRow(ListBorder[map1]);
                    ListBorder[map1].Child = ListUCLive[iter1];
                }
                map1++; iter1++;
            }
        }

        /// <summary>
        /// Requires a Controller.DictProxy entry for the device id; the dictionary indexer throws
        /// KeyNotFoundException otherwise. Every block's events go to this window's handlers.
        /// </summary>
        private Live CreateLiveBlock(Device device, int type = 0, bool isMapLive = false)
        {
            Proxy proxy = Controller.DictProxy[device.DeviceId];
            Live live = new Live(device, proxy, type, isMapLive, false, IsStreamMediaServer, IsSoftwareDecoding,
                Controller.StrCompany.ToLower().Contains("honeywell"));
            live.OnChannelHighRes += HandleChannelHighRes;
            live.OnChannelMedRes += HandleChannelMedRes;
            live.OnLMouseButtonDown += HandleLMouseButtonDown;
            live.OnLMouseButtonUp += HandleLMouseButtonUp;
            live.OnMouseMove += HandleMouseMove;
            live.OnCloseHover += HandleCloseHover;
            live.OnRMouseButtonUp += HandleRMouseButtonUp;
            return live;
        }

        /// <summary>
        /// Refreshes the layout without recreating it. ClipLayout reuses open blocks, and the rest
        /// mirrors InitLive's control refresh. Hot point and audio are reset through ResetHotPoint
        /// and ResetAudio when a current device exists.
        /// </summary>
        private void ClipLive(int layout, int page)
        {
            TimerLiveOpen.Start();
            if (DPTZPlayer != null)
            {
                btnDPTZ.IsChecked = false;
            }
            ClipLayout();
            txtBlockCurrentLive.Text = HtLang["MW:uiLayout"].ToString() + ": " + IActiveLayoutCh + " " +
                    HtLang["MW:uiChannel"].ToString() + " - " + HtLang["MW:uiPage"].ToString() + " " + ICurrentLayoutPage;
            bool spt = false;
            Device dvc = Controller.ListLive[0];
            if (Controller.ListLive.Count == 1)
            {
                CurrentLiveDevice = dvc;
                spt = true;
            }
            else
            {
                if (lbLive.SelectedItem != null)
                {
                    spt = true;
                    dvc = (Device)lbLive.SelectedItem;
                }
            }
            EnableDisablePTZControls(spt, dvc, true, false, false);

            LoadLayoutMembers(1);
            ScaledDevice = null;
            cbRes.SelectedValue = "M";

            lbLive.IsEnabled = true;
            btnRemoveAllFromLive.Visibility = System.Windows.Visibility.Visible;

            if (CurrentLiveDevice != null)
            {
                ResetHotPoint();
                ResetAudio();
            }
            else
            {
                btnHotPoint.IsChecked = false;
                audioimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/mute.png"));
                btnAudio.IsChecked = false;
                btnMic.IsChecked = false;
            }
        }

        /// <summary>
        /// Uses the same free-cell scan as InitLayout, with no drop matching. A block is reused
        /// when one with the same DeviceId exists, otherwise it is created. map1 advances only when
        /// a cell was used; once cells run out, the remaining devices are skipped.
        /// </summary>
        private void ClipLayout()
        {
            int map1 = 0;
            foreach (Device dev in Controller.ListLive)
            {
                while (!(HTMap[map1] == null && HTLive[map1] == null) || map1 == IEventMonitor)
                {
                    map1++;
                }
                if (map1 < ListBorder.Count)
                {
                    if (!ListUCLive.Any(tr => tr.Dev.DeviceId == dev.DeviceId))
                    {
                        ListUCLive.Add(CreateLiveBlock(dev));
                    }
                    // Cannot be null here, since a block for this id was just ensured.
                    Live live = ListUCLive.Find(x => x.Dev.DeviceId == dev.DeviceId);
                    live.X = Grid.GetColumn(ListBorder[map1]);
                    live.Y = Grid.GetRow(ListBorder[map1]);
                    // A WPF element can have only one logical parent. The old Border must release
                    // the block before the new one takes it, or the assignment throws.
                    if (live.Parent != null)
                    {
                        Border bdr = (Border)live.Parent;
                        bdr.Child = null;
                    }
                    ListBorder[map1].Child = live;
                    map1++;
                }
            }
        }

        /// <summary>
        /// Does nothing for an id not found in Controller.ListDevice.
        /// </summary>
        private void OpenChannelByDeviceId(string deviceId, int col, int row)
        {
            Device device = Controller.ListDevice.Find(x => x.DeviceId == deviceId);
            if (device != null) OpenChannelByDevice(device, col, row);
        }

        private void OpenChannelByDevice(Device device, int col, int row)
        {
            // Finds the target cell by grid column and row. With no such Border, no block is
            // created.
            Border bdr = ListBorder.Find(b => Grid.GetColumn(b) == col && Grid.GetRow(b) == row);
            if (bdr == null) return;
            Live live = CreateLiveBlock(device);
            live.X = col;
            live.Y = row;
            ListUCLive.Add(live);
            bdr.Child = live;
        }

        /// <summary>
        /// Only the first block with this id is closed. Its Border is captured before Close and
        /// then gets a "setmap" icon in place of the video.
        /// </summary>
        private void CloseChannelByDeviceId(string deviceId)
        {
            Live live = ListUCLive.Find(x => x.Dev.DeviceId == deviceId);
            if (live != null)
            {
                Border bdr = (Border)live.Parent;
                live.Close();
                ListUCLive.Remove(live);
                if (bdr != null) bdr.Child = CreateEmapIcon("setmap");
            }
        }

        /// <summary>
        /// Moves a block to the cell at col/row and swaps it with whatever was there. It returns
        /// early when the block or cell is missing or the block is already in that cell.
        /// </summary>
        private void MoveChannelsByDeviceIds(string deviceId, string prevDeviceId, int col, int row)
        {
            Live live = ListUCLive.Find(x => x.Dev.DeviceId == deviceId);
            Border target = ListBorder.Find(b => Grid.GetColumn(b) == col && Grid.GetRow(b) == row);
            if (live == null || target == null || live.Parent == target) return;
            Border source = (Border)live.Parent;
            UIElement prevChild = target.Child;
            // Both Borders give up their children first, so neither element is ever parented twice
            // during the swap.
            source.Child = null; target.Child = null;
            live.X = col;
            live.Y = row;
            target.Child = live;
            // Example: block A at (0,0) moved onto (1,0) holding block B. A gets X=1,Y=0, and B
            // moves to (0,0) with its X/Y updated. An empty target instead leaves a "setmap" icon
            // behind.
            if (prevChild is Live)
            {
                (prevChild as Live).X = Grid.GetColumn(source);
                (prevChild as Live).Y = Grid.GetRow(source);
            }
            source.Child = prevChild ?? CreateEmapIcon("setmap");
        }

        /// <summary>
        /// Returns when the first text block starts with "-1". Otherwise it proceeds only when
        /// avmediaserver has exactly one distinct SourceIp/SourcePort pair, comparing the count as
        /// the string "1".
        /// </summary>
        private void AutoLive()
        {
            if (ListTextBlock != null && ListTextBlock.Count > 0 && ListTextBlock[0].Text.StartsWith("-1")) return;
            string sql_cmd_1 = "select count(*) from (select distinct SourceIp, SourcePort from avmediaserver) as count_unique";
            string strMsCount = DataAccess.GetInfoData(sql_cmd_1).Tables[0].Rows[0][0].ToString();
            if (strMsCount == "1")
            {
                // Takes the device with the lowest device_id; an empty result ends the method
                // without changes.
                sql_cmd_1 = "select device_id, device_channels, is_NVR, is_DVR from privilege_device as pd left join " +
                   "privilege_device_group as pdg on pd.device_group_id = pdg.device_group_id order by device_id limit 1";
                DataSet ds = DataAccess.GetInfoData(sql_cmd_1);
                if (ds.Tables.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    if (dt.Rows.Count > 0)
                    {
                        tabsDevices.SelectedIndex = 0;
                        tabDeviceTable.Background = (Brush)BrushConvert.ConvertFrom("#FF2389C6");
                        tabScannedDevice.Background = (Brush)BrushConvert.ConvertFrom("#FF2A65AF");
                        DataRow dr = dt.Rows[0];

                        // Raising the click event runs the layout-1 button's own handler, as if
                        // the user pressed it.
                        btnLayout1.RaiseEvent(new RoutedEventArgs(ToggleButton.ClickEvent));
                        List<string> listSql = new List<string>();
                        // Layout 0 gets just the device id. Every layout in ArrLayouts gets the id
                        // padded with ",0" to its channel count, and all updates run as one batch.
                        sql_cmd_1 = String.Format("UPDATE device_live SET device_ids = '{0}' WHERE layout_id = 0 AND user_id = {1}",
                                        dr["device_id"], StrCurrentUserId);
                        listSql.Add(sql_cmd_1);
                        foreach (int layout in ArrLayouts)
                        {
                            int actCh = layout;
                            // Layout ids 40, 60, 90, 160 and 240 use id/10 channels. For example,
                            // device 5 gives "5,0,0,0" for layout 40 and "5,0,0,0,0,0,0,0,0" for
                            // layout 9.
                            if (layout == 40 || layout == 60 || layout == 90 || layout == 160 || layout == 240) actCh = layout / 10;
                            string addStr = "";
                            for (int i = 1; i < actCh; i++)
                            {
                                addStr += ",0";
                            }
                            sql_cmd_1 = String.Format("UPDATE device_live SET device_ids = '{0}' WHERE layout_id = {1} AND user_id = {2}",
                                    dr["device_id"].ToString() + addStr, layout, StrCurrentUserId);
                            listSql.Add(sql_cmd_1);
                        }
                        DataAccess.UpdateBatchInfoData(listSql);
                        // LoadLiveList returns the active layout id. The channel count is derived
                        // from it by the same /10 rule.
                        IActiveLayoutId = LoadLiveList(0, 1, true);
                        IActiveLayoutCh = IActiveLayoutId;
                        if (IActiveLayoutId == 40 || IActiveLayoutId == 60 || IActiveLayoutId == 90 || IActiveLayoutId == 160 || IActiveLayoutId == 240) 
                            IActiveLayoutCh = IActiveLayoutId / 10;
                        foreach (Device dv in Controller.ListLive)
                        {
                            // Each live device's remove tooltip is refreshed from the language
                            // table.
                            dv.TooltipBtnRemoveLive = HtLang["MW:btnRemoveLive"].ToString();
                        }
                        ICurrentLayoutPage = 1;
                        SetSelectedLayout(IActiveLayoutId);
                        LoadLayoutMembers(1);
                        StrCurrentLiveType = "0";
                        // InitLive reads ListLive[0], so it is called only when the list is
                        // non-empty.
                        if (Controller.ListLive.Count > 0)
                        {
                            InitLive("0", "0");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as AutoLive, except the device's channel count picks the layout and fills
        /// consecutive ids.
        /// </summary>
        private void AutoLiveSelbetia()
        {
            if (ListTextBlock != null && ListTextBlock.Count > 0 && ListTextBlock[0].Text.StartsWith("-1")) return;
            string sql_cmd_1 = "select count(*) from (select distinct SourceIp, SourcePort from avmediaserver) as count_unique";
            string strMsCount = DataAccess.GetInfoData(sql_cmd_1).Tables[0].Rows[0][0].ToString();
            if (strMsCount == "1")
            {
                sql_cmd_1 = "select device_id, device_channels, is_NVR, is_DVR from privilege_device as pd left join " +
                   "privilege_device_group as pdg on pd.device_group_id = pdg.device_group_id order by device_id limit 1";
                DataSet ds = DataAccess.GetInfoData(sql_cmd_1);
                if (ds.Tables.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    if (dt.Rows.Count > 0)
                    {
                        tabsDevices.SelectedIndex = 0;
                        tabDeviceTable.Background = (Brush)BrushConvert.ConvertFrom("#FF2389C6");
                        tabScannedDevice.Background = (Brush)BrushConvert.ConvertFrom("#FF2A65AF");
                        DataRow dr = dt.Rows[0];
                        int iChNum = Convert.ToInt32(dr["device_channels"]);
                        // Channel counts 1, 4, 8 or 9, and 16 click a matching layout button;
                        // other counts click none.
                        if (iChNum == 1) btnLayout1.RaiseEvent(new RoutedEventArgs(ToggleButton.ClickEvent));
                        else if (iChNum == 4) btnLayout4.RaiseEvent(new RoutedEventArgs(ToggleButton.ClickEvent));
                        else if (iChNum == 8 || iChNum == 9) btnLayout9.RaiseEvent(new RoutedEventArgs(ToggleButton.ClickEvent));
                        else if (iChNum == 16) btnLayout16.RaiseEvent(new RoutedEventArgs(ToggleButton.ClickEvent));

                        int iDeviceId = Convert.ToInt32(dr["device_id"]);
                        // For more than one channel, ids are taken as base+1 onward. For example,
                        // base 10 with 4 channels gives "11,12,13,14", while a 1-channel device
                        // uses its own id.
                        int[] arrActives = new int[iChNum];
                        string deviceIds;
                        if (iChNum > 1)
                        {
                            for (int i = 0; i < iChNum; i++)
                            {
                                arrActives[i] = iDeviceId + i + 1;
                            }
                            deviceIds = string.Join(",", Array.ConvertAll(arrActives, i => i.ToString()));
                        }
                        else deviceIds = iDeviceId.ToString();

                        List<string> listSql = new List<string>();
                        sql_cmd_1 = String.Format("UPDATE device_live SET device_ids = '{0}' WHERE layout_id = 0 AND user_id = {1}",
                                        deviceIds, StrCurrentUserId);
                        listSql.Add(sql_cmd_1);
                        foreach (int layout in ArrLayouts)
                        {
                            int actCh = layout;
                            if (layout == 40 || layout == 60 || layout == 90 || layout == 160 || layout == 240) actCh = layout / 10;
                            string strDvLive = "";
                            // Each layout takes the first min(channels, layout channels) ids, then
                            // ",0" padding from the channel count up to the layout channel count.
                            // For example, 4 channels in layout 9 gives "11,12,13,14,0,0,0,0,0",
                            // and in layout 1 just "11".
                            for (int i = 0; i < arrActives.Length; i++)
                            {
                                if (i < actCh) strDvLive += arrActives[i] + ",";
                            }
                            strDvLive = strDvLive.TrimEnd(',');
                            string addStr = "";
                            for (int i = iChNum; i < actCh; i++)
                            {
                                addStr += ",0";
                            }
                            sql_cmd_1 = String.Format("UPDATE device_live SET device_ids = '{0}' WHERE layout_id = {1} AND user_id = {2}",
                                    (iChNum > 1 ? strDvLive : dr["device_id"].ToString()) + addStr, layout, StrCurrentUserId);
                            listSql.Add(sql_cmd_1);
                        }
                        DataAccess.UpdateBatchInfoData(listSql);
                        IActiveLayoutId = LoadLiveList(0, 1, true);
                        IActiveLayoutCh = IActiveLayoutId;
                        if (IActiveLayoutId == 40 || IActiveLayoutId == 60 || IActiveLayoutId == 90 || IActiveLayoutId == 160 || IActiveLayoutId == 240)
                            IActiveLayoutCh = IActiveLayoutId / 10;
                        foreach (Device dv in Controller.ListLive)
                        {
                            dv.TooltipBtnRemoveLive = HtLang["MW:btnRemoveLive"].ToString();
                        }
                        ICurrentLayoutPage = 1;
                        SetSelectedLayout(IActiveLayoutId);
                        LoadLayoutMembers(1);
                        StrCurrentLiveType = "0";
                        if (Controller.ListLive.Count > 0)
                        {
                            InitLive("0", "0");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A request made while the worker is busy is dropped, not queued.
        /// </summary>
        private void SilentUpdateModel(string strAddedNvrIp)
        {
            if (!WorkerSilentUpdate.IsBusy)
            {
                WorkerSilentUpdate.RunWorkerAsync(strAddedNvrIp);
            }
        }

        #region Live control events
        /// <summary>
        /// In layout mode, the clicked block's Border leaves grLive and becomes liveBorder's only
        /// child, filling the area. It is removed from the grid first because it can have one
        /// parent.
        /// </summary>
        private void HandleChannelHighRes(object sender, object data)
        {
            if (StrCurrentLiveType == "0")
            {
                Live live = (Live)sender;
                Border bdr = (Border)live.Parent;
                grLive.Children.Remove(bdr);
                liveBorder.Child = null; liveBorder.Child = bdr;
            }
            Device device = (Device)data;
            // orlSelectDev remembers the zoomed device, which HandleChannelMedRes checks before
            // shrinking it.
            orlSelectDev = device;
            IHDTimerCount = 0;
            // Selects the matching live device in lbLive. With no match, the old selection stays,
            // and ScaledDevice takes it.
            for (int i = 0; i < Controller.ListLive.Count; i++)
            {
                if (Controller.ListLive[i].DeviceId == device.DeviceId)
                {
                    lbLive.SelectedItem = Controller.ListLive[i];
                    break;
                }
            }
            ScaledDevice = (Device)lbLive.SelectedItem;
            cbRes.SelectedValue = "H";
            IsMediumRes = false;
            // Layout buttons are enabled on zoom-in and again on zoom-out, in the non-medium
            // branch.
            EnableLayoutButttons(true);
        }

        private void HandleChannelTabSelected() 
        {
            IHDTimerCount = 0;
            ScaledDevice = (Device)lbLive.SelectedItem;
            cbRes.SelectedValue = "H";
        }

        /// <summary>
        /// Reverses a zoom. It returns early when IsParentDev is set and the selected device is the
        /// one zoomed in. Otherwise the Border goes back into grLive at the cell stored in the
        /// block's X/Y.
        /// </summary>
        private void HandleChannelMedRes(object sender, object data)
        {
            Device clickedSubDev = (Device)lbLive.SelectedItem;
            if (orlSelectDev != null)
            {
                if (IsParentDev && orlSelectDev.DeviceId == clickedSubDev.DeviceId) return;
            }
            IsDraggingLive = false;
            if (StrCurrentLiveType == "0")
            {
                Live live = (Live)sender;
                // With several live blocks, the block's hot point, audio and audio out are turned
                // off before it shrinks.
                if (Controller.ListLive.Count > 1)
                {
                    live.SetHotPoint(0);
                    live.SetAudio(false);
                    live.SetAudioOut(false);
                }
                Border bdr = (Border)live.Parent;
                // liveBorder is cleared before grLive is reattached, so the Border is free to be
                // added back to the grid.
                liveBorder.Child = null; liveBorder.Child = grLive;
                Grid.SetRow(bdr, live.Y);
                Grid.SetColumn(bdr, live.X);
                grLive.Children.Add(bdr);
            }
            Device device = (Device)data;
            IHDTimerCount = 0;
            // With IsMediumRes set, the channel stays selected and scaled. Otherwise the selection
            // is cleared and PTZ follows the live count: one device keeps PTZ enabled for it,
            // several disable PTZ and reset its hot point and audio.
            if (IsMediumRes)
            {
                for (int i = 0; i < Controller.ListLive.Count; i++)
                {
                    if (Controller.ListLive[i].DeviceId == device.DeviceId)
                    {
                        lbLive.SelectedItem = Controller.ListLive[i];
                        break;
                    }
                }
                ScaledDevice = (Device)lbLive.SelectedItem;
            }
            else
            {
                if (Controller.ListLive.Count == 1)
                {
                    lbLive.UnselectAll(); DialogFullScreen.lbLiveChannel.UnselectAll();
                    EnableDisablePTZControls(true, clickedSubDev, true, false, false);
                }
                else if (Controller.ListLive.Count > 1)
                {
                    ResetHotPointByDevice(clickedSubDev);
                    btnHotPoint.IsChecked = false;
                    ResetAudioByDevice(clickedSubDev);
                    audioimage.Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/mute.png"));
                    btnAudio.IsChecked = false;
                    btnMic.IsChecked = false;
                    lbLive.UnselectAll(); DialogFullScreen.lbLiveChannel.UnselectAll();
                    EnableDisablePTZControls(false, null, false, false, false);
                }
                ScaledDevice = null;
                EnableLayoutButttons(true);
            }
            cbRes.SelectedValue = "M";
            IsMediumRes = false;
        }

        private void HandleCloseHover(object sender, object data)
        {
            ShowCloseHover((Device)data);
        }

        /// <summary>
        /// Has no effect while a channel is scaled. Otherwise it shows only panels named
        /// "panel_&lt;id&gt;_…". The trailing underscore keeps id 1 from matching "panel_12_".
        /// </summary>
        private void ShowCloseHover(Device device)
        {
            if (ScaledDevice != null) return;
            foreach (StackPanel panel in ListClosePanel)
            {
                panel.Visibility = panel.Name.StartsWith("panel_" + device.DeviceId + "_") ? Visibility.Visible : Visibility.Hidden;
            }
            popupCloseLive.IsOpen = true;
        }

        /// <summary>
        /// Closes the hover popup. It clears CurrentLiveDevice and disables PTZ only when the
        /// closed device is the current one.
        /// </summary>
        private void HandleChannelClosed(object sender, object data)
        {
            Device device = (Device)data;
            popupCloseLive.IsOpen = false;
            if (CurrentLiveDevice != null && device != null && CurrentLiveDevice.DeviceId == device.DeviceId)
            {
                CurrentLiveDevice = null;
                EnableDisablePTZControls(false, null, false, false, false);
            }
        }

        private void HandleChannelLowRes() { }
        #endregion

        /// <summary>
        /// Sets every layout button listed here to the same enabled state.
        /// </summary>
        private void EnableLayoutButttons(bool enable)
        {
            btnLayout1.IsEnabled = enable;
            btnLayout4.IsEnabled = enable;
            btnLayout6.IsEnabled = enable;
            btnLayout9.IsEnabled = enable;
            btnLayout12.IsEnabled = enable;
            btnLayout16.IsEnabled = enable;
            btnLayout20.IsEnabled = enable;
            btnLayout24.IsEnabled = enable;
            btnLayout25.IsEnabled = enable;
            btnLayout32.IsEnabled = enable;
            btnLayout13.IsEnabled = enable;
            btnLayout8.IsEnabled = enable;
            btnLayout40.IsEnabled = enable;
            btnLayout60.IsEnabled = enable;
            btnLayout90.IsEnabled = enable;
            btnLayout160.IsEnabled = enable;
            btnLayout240.IsEnabled = enable;
            btnLayout36.IsEnabled = enable;
            btnLayout48.IsEnabled = enable;
            btnLayout64.IsEnabled = enable;
        }

        /// <summary>
        /// Rebuilds an empty grid for layoutId and resets live state. actCh is the channel count
        /// shown in the header, for example 24 for layout 240.
        /// </summary>
        private void ClearLiveGrid(int layoutId)
        {
            int actCh = layoutId;
            if (layoutId == 40 || layoutId == 60 || layoutId == 90 || layoutId == 160 || layoutId == 240) actCh = layoutId / 10;
            // The single and group views are dropped here, and grLive is put back into liveBorder
            // before its children, rows and columns are cleared.
            StrMaxMapID = "0"; LiveSingle = null; LiveGroup = null;
            liveBorder.Child = null; liveBorder.Child = grLive;
            grLive.Children.Clear(); grLive.RowDefinitions.Clear(); grLive.ColumnDefinitions.Clear();
            int actualCh = actCh;
            // Fixed shapes are columns × rows: 6 is 3×2, 12/60/90 are 4×3, 20 is 5×4, 24 is 6×4,
            // 32 is 8×4, and 240/36/48 are 8×6.
            if (layoutId == 6)
            {
                for (int i = 0; i < 3; i++) grLive.ColumnDefinitions.Add(new ColumnDefinition());
                for (int i = 0; i < 2; i++) grLive.RowDefinitions.Add(new RowDefinition());
            }
            else if (layoutId == 12 || layoutId == 60 || layoutId == 90)
            {
                for (int j = 0; j < 4; j++) grLive.ColumnDefinitions.Add(new ColumnDefinition());
                for (int i = 0; i < 3; i++) grLive.RowDefinitions.Add(new RowDefinition());
            }
            else if (layoutId == 20)
            {
                for (int j = 0; j < 5; j++) grLive.ColumnDefinitions.Add(new ColumnDefinition());
                for (int i = 0; i < 4; i++) grLive.RowDefinitions.Add(new RowDefinition());
            }
            else if (layoutId == 24)
            {
                for (int j = 0; j < 6; j++) grLive.ColumnDefinitions.Add(new ColumnDefinition());
                for (int i = 0; i < 4; i++) grLive.RowDefinitions.Add(new RowDefinition());
            }
            else if (layoutId == 32)
            {
                for (int j = 0; j < 8; j++) grLive.ColumnDefinitions.Add(new ColumnDefinition());
                for (int i = 0; i < 4; i++) grLive.RowDefinitions.Add(new RowDefinition());
            }
            else if (layoutId == 240 || layoutId == 36 || layoutId == 48)
            {
                for (int j = 0; j < 8; j++) grLive.ColumnDefinitions.Add(new ColumnDefinition());
                for (int i = 0; i < 6; i++) grLive.RowDefinitions.Add(new RowDefinition());
            }
            else
            {
                // Other ids form a square of rounded sqrt(actualCh). For example, 16 gives 4×4; 13
                // and 8 become 16, so 4×4; 40 becomes 9, so 3×3; 160 becomes 36, so 6×6.
                if (layoutId == 13 || layoutId == 8) actualCh = 16;
                else if (layoutId == 40) actualCh = 9;
                else if (layoutId == 160) actualCh = 36;
                int num = Convert.ToInt32(Math.Sqrt(Convert.ToDouble(actualCh)));
                for (int i = 0; i < num; i++)
                {
                    grLive.RowDefinitions.Add(new RowDefinition());
                    grLive.ColumnDefinitions.Add(new ColumnDefinition());
                }
            }
            // Rows and columns exist before CreateBlankLayout runs with the same layout id.
            CreateBlankLayout(layoutId);

            if (DPTZPlayer != null)
            {
                DPTZPlayer.Visibility = System.Windows.Visibility.Hidden;
            }
            // Hides the DPTZ player and both popups and disables PTZ. The snapshot button stays
            // off until a channel is chosen again.
            popupLiveOverlay.IsOpen = false; popupCloseLive.IsOpen = false;
            EnableDisablePTZControls(false, null, false, false, false);
            txtBlockCurrentLive.Text = HtLang["MW:uiLayout"].ToString() + ": " + actCh + " " + HtLang["MW:uiChannel"].ToString();
            btnRemoveAllFromLive.Visibility = System.Windows.Visibility.Hidden;
            ScaledDevice = null;
            cbRes.SelectedValue = "M";
            btnSnapshot.IsEnabled = false;
            imgFullScreen.IsEnabled = true;
            imgFullScreen.Opacity = 1;
        }
    }
}
