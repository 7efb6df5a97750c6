/*
 * Handles dragging a device from the device table, a live cell or the event monitor onto the live
 * grid or a map, and then saves and reopens the affected channels. Mouse moves open the drag
 * helper popups, show the drop zone and track the hovered cell in TextBlockHovered. Each cell's
 * text holds a device id, "0" for empty, "-1" for the event monitor, "l…" for a reserved cell or
 * "m" plus a map id. Releasing the button checks the drop against that text and then adds the
 * device to a map, rewrites a cell and calls SaveLayout, swaps two cells, or places the event
 * monitor. SaveLayout writes the comma-separated id lists to device_live in one batch, reloads the
 * layout and opens or moves channels, either directly or, for layouts 48 and 64, by messages to
 * the four block processes started by OpenBigLayout. ResetDragDrop ends every drop outcome by
 * clearing all drag flags, popups and the hovered cell.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Forms.Integration;
using System.IO;
using DataAccessLibrary;
using VMS.Helpers;
using VMS.CustomMessageBox.WPFControls;
using VisualTreeHelper = System.Windows.Media.VisualTreeHelper;
using QDCCSLive_Interop;
using System.Linq;
using System.Web;
using SHDocVw;
using Newtonsoft.Json;

namespace VMS
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Grid Dragdrop

        /// <summary>
        /// Runs on every mouse move over the main grid. It keeps the drag popup under the cursor
        /// and highlights the cell beneath it. The drop zone stays hidden while the map window is
        /// visible, not minimized and on the same screen as this window.
        /// </summary>
        private void grVMS_MouseMove(object sender, MouseEventArgs e)
        {
            bool showDropZone = true;

            if (WindowMap != null)
            {
                if (WindowMap.IsVisible && WindowMap.WindowState != WindowState.Minimized &&
                    IsWindowsInSameScreen(this, WindowMap))
                {
                    showDropZone = false;
                }
            }

            // Nothing happens unless one of the three drag flags is set.
            if ((!IsDraggingDevice && !IsDraggingLive && !IsDraggingEvent)) return;
            // For any layout other than 48 and 64 the drag continues only while the left button is
            // held. For 48 and 64 it continues even with the button released.
            if ((e.LeftButton != MouseButtonState.Pressed) && (IActiveLayoutId != 48 && IActiveLayoutId != 64)) return;

            // StrMaxMapID "0" means no map is maximized. In that case the live area has to be
            // fully on screen before any drag feedback is shown.
            if (StrMaxMapID == "0" && !IsElementFullyOnScreen(liveBorder)) return;
            if (DPTZPlayer != null && DPTZPlayer.IsVisible) return;
            // Device and live drags use popupDragHelper, with a drop zone the size of liveBorder
            // that opens only when no map is maximized. Event drags use popupDragEventHelper, with
            // a drop zone the size of grLive.
            if (!IsDraggingEvent)
            {
                if (!popupDragHelper.IsOpen)
                {
                    popupDragHelper.IsOpen = true;
                    if (StrMaxMapID == "0" && showDropZone)
                    {
                        popupDropZone.Width = liveBorder.ActualWidth;
                        popupDropZone.Height = liveBorder.ActualHeight;
                        popupDropZone.IsOpen = true;
                    }
                }

                var controlSize = new System.Windows.Size(popupDragHelper.ActualWidth, popupDragHelper.ActualHeight);
                // The placement rectangle starts at the cursor position relative to this window,
                // so the helper popup follows the mouse on every move.
                popupDragHelper.PlacementRectangle = new Rect(e.GetPosition(this), controlSize);
            }
            else
            {
                if (!popupDragEventHelper.IsOpen)
                {
                    popupDragEventHelper.IsOpen = true;
                    if (showDropZone)
                    {
                        popupDropZone.Width = grLive.ActualWidth;
                        popupDropZone.Height = grLive.ActualHeight;
                        popupDropZone.IsOpen = true;
                    }
                }

                var controlSize = new System.Windows.Size(popupDragEventHelper.ActualWidth, popupDragEventHelper.ActualHeight);
                popupDragEventHelper.PlacementRectangle = new Rect(e.GetPosition(this), controlSize);
            }

            // Cells are highlighted only when no map is maximized, because a drop onto a maximized
            // map ignores cells.
            if (StrMaxMapID == "0")
            {
                Point point = e.GetPosition(grDrop);
                TextBlock block = UIHelpers.TryFindFromPoint<TextBlock>(grDrop, point);

                if (block != null)
                {
                    TextBlockHovered = block;
                    // ResetDropHover turns the earlier highlight black again before the new cell
                    // is painted. Background and foreground get the same brush, so the id stored
                    // in the text never becomes readable.
                    ResetDropHover();
                    block.Background = Brushes.Gray;
                    block.Foreground = Brushes.Gray;
                }
            }
        }

        /// <summary>
        /// Opens the helper popup and a drop zone the size of grLive for live drags. It waits until
        /// liveBorder is fully on screen and IsMDTimerTicked is set. It does not move the popup.
        /// </summary>
        private void HandleMouseMove(object sender, object data)
        {
            if (!IsDraggingLive) return;
            if (!IsElementFullyOnScreen(this.liveBorder)) return;

            if (!IsMDTimerTicked) return;
            if (!popupDragHelper.IsOpen)
            {
                popupDragHelper.IsOpen = true;
                popupDropZone.Width = grLive.ActualWidth;
                popupDropZone.Height = grLive.ActualHeight;
                popupDropZone.IsOpen = true;
            }
        }

        /// <summary>
        /// Decides what a drop does. Devices go first to a maximized map, otherwise to the hovered
        /// cell. Live cells are swapped. The event monitor takes an empty cell.
        /// </summary>
        private void grVMS_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsDraggingDevice && !IsDraggingLive && !IsDraggingEvent) return;

            // With a maximized map the device goes straight into that map. CheckIfDeviceInMap
            // returns 1 if the device is already in that map, -1 if it is in another map and 0 if
            // it is in none. A parent device is refused first, whatever the map result.
            if (IsDraggingDevice && StrMaxMapID != "0")
            {
                int mapCond = CheckIfDeviceInMap(DraggedItem.DeviceId, StrMaxMapID);
                if (DraggedItem.IsParent)
                {
                    ResetDragDrop();
                    WPFMessageBox.Show("Message", HtLang["MW:msgDragChannel"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
                }
                else if (mapCond != 0)
                {
                    ResetDragDrop();
                    string errMsg = HtLang["MW:msgCamInThisMap"].ToString();
                    if (mapCond == -1) errMsg = HtLang["MW:msgCamInOtherMap"].ToString();
                    WPFMessageBox.Show("Message", errMsg, WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
                }
                else
                {
                    AddDeviceToMap(StrMaxMapID, DraggedItem);
                    ResetDragDrop();
                }
                return;
            }

            if (IsDraggingDevice && TextBlockHovered != null)
            {
                // A single-channel child counts as one channel. A parent or multi-channel device
                // counts DeviceTotalChannels, unless IsDVR is "1" and the controller reports DVR
                // live mode, in which case it counts one. For example, 30 open channels plus a
                // 4-channel device gives 34, which is refused whenever that exceeds
                // MAX_DEVICE_NAME.
                int devChCount = 1;
                if (DraggedItem.IsParent || !DraggedItem.IsSingleChannel)
                {
                    if(DraggedItem.IsDVR == "1" && Controller.GetDVRLiveMode(DraggedItem.DeviceId))
                        devChCount = 1;
                    else
                        devChCount = Convert.ToInt32(DraggedItem.DeviceTotalChannels);
                }

                int existingLives = Controller.GetLiveExistChannels();
                if (existingLives + devChCount > MAX_DEVICE_NAME)
                {
                    WPFMessageBox.Show("The maximum number of channels supported by the CMS Lite is 32.    \n( If you need to use more channels, please upgrade to CMS Plus. )");
                    return;
                }
                
                // A "-1" cell holds the event monitor and an "l" cell is reserved, so neither
                // accepts a device.
                if (TextBlockHovered.Text.StartsWith("-1"))
                {
                    ResetDragDrop();
                    WPFMessageBox.Show("Message", HtLang["MW:msgReservedEventMonitor"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
                    return;
                }

                if (TextBlockHovered.Text.StartsWith("l"))
                {
                    ResetDragDrop();
                    WPFMessageBox.Show("Message", HtLang["MW:msgReservedEmapLive"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
                    return;
                }

                if (TextBlockHovered.Text.StartsWith("m"))
                {
                    // Substring(1) strips the leading "m" to get the map id; for example "m12"
                    // becomes "12". Parent devices and model names containing "MAG" are refused
                    // before the map check is applied.
                    int mapCond = CheckIfDeviceInMap(DraggedItem.DeviceId, TextBlockHovered.Text.Substring(1));
                    if (DraggedItem.IsParent)
                    {
                        ResetDragDrop();
                        WPFMessageBox.Show("Message", HtLang["MW:msgDragChannel"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
                        return;
                    }
                    if (DraggedItem.DeviceModelName.Contains("MAG"))
                    {
                        ResetDragDrop();
                        WPFMessageBox.Show("Message", DraggedItem.DeviceModelName + " " + HtLang["MW:msgNotSupported"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
                        return;
                    }
                    if (mapCond != 0)
                    {
                        ResetDragDrop();
                        string errMsg = HtLang["MW:msgCamInThisMap"].ToString();
                        if (mapCond == -1) errMsg = HtLang["MW:msgCamInOtherMap"].ToString();
                        WPFMessageBox.Show("Message", errMsg, WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
                        return;
                    }
                    AddDeviceToMap(TextBlockHovered.Text.Substring(1), DraggedItem);
                    ResetDragDrop();
                    return;
                }

                // In ordinary layouts a device may sit in only one of the user's layouts. In
                // layouts 48 and 64 the device is checked only against that layout.
                if (IActiveLayoutId != 48 && IActiveLayoutId != 64 && Controller.IsDeviceInAnyLayout(DraggedItem.DeviceId, StrCurrentUserId))
                {
                    ResetDragDrop();
                    WPFMessageBox.Show("Message", HtLang["MW:msgAlreadyInLive"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
                    return;
                }

                if ((IActiveLayoutId == 48 || IActiveLayoutId == 64) && Controller.IsDeviceInLayout(DraggedItem.DeviceId, IActiveLayoutId, StrCurrentUserId))
                {
                    ResetDragDrop();
                    WPFMessageBox.Show("Message", HtLang["MW:msgAlreadyInLive"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
                    return;
                }

                if (DraggedItem.DeviceStatus == "VLOSS")
                {
                    ResetDragDrop();
                    WPFMessageBox.Show("Message", DraggedItem.DeviceName + " VLOSS", WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
                    return;
                }

                if (DraggedItem.DeviceModelName.Contains("MAG"))
                {
                    ResetDragDrop();
                    WPFMessageBox.Show("Message", DraggedItem.DeviceModelName + " " + HtLang["MW:msgNotSupported"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
                    return;
                }

                // Store dragged device in a temp var
                string oldDeviceId = TextBlockHovered.Text;

                // The cell text is rewritten before SaveLayout, because SaveLayout builds the id
                // lists from ListTextBlock. oldDeviceId is passed so that the replaced device is
                // removed from the user's list.
                TextBlockHovered.Text = DraggedItem.DeviceId;
                SaveLayout(true, oldDeviceId, DraggedItem.DeviceId);
            }
            else if (IsDraggingLive && TextBlockHovered != null)
            {
                // A live cell dragged onto a reserved, event or map cell is refused with that
                // cell's message.
                if (TextBlockHovered.Text.StartsWith("-1"))
                {
                    ResetDragDrop();
                    WPFMessageBox.Show("Message", HtLang["MW:msgReservedEventMonitor"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
                    return;
                }

                if (TextBlockHovered.Text.StartsWith("m"))
                {
                    ResetDragDrop();
                    WPFMessageBox.Show("Message", HtLang["MW:msgReservedEmap"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
                    return;
                }

                if (TextBlockHovered.Text.StartsWith("l"))
                {
                    ResetDragDrop();
                    WPFMessageBox.Show("Message", HtLang["MW:msgReservedEmapLive"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
                    return;
                }

                // Swaps the two cells. Every cell holding the dragged id receives the hovered id,
                // then the hovered cell receives the dragged id. For example, dragging "7" onto
                // "3" leaves "3" where 7 was and "7" in the hovered cell. Dropping a cell on
                // itself does nothing.
                if (TextBlockHovered.Text != DraggedDeviceId)
                {
                    // Store hovered device in a temp var
                    string oldDeviceId = TextBlockHovered.Text;

                    // Get the textblock control with the dragged item and change to the hovered deviceId
                    for (int i = 0; i < ListTextBlock.Count; i++)
                    {
                        if (ListTextBlock[i].Text == DraggedDeviceId)
                        {
                            ListTextBlock[i].Text = oldDeviceId;
                        }
                    }
                    
                    TextBlockHovered.Text = DraggedDeviceId;

                    // isNew false makes SaveLayout move the existing channels instead of opening a
                    // new one.
                    SaveLayout(false, oldDeviceId, DraggedDeviceId);
                }
            }
            else if (IsDraggingEvent && TextBlockHovered != null)
            {
                if (TextBlockHovered.Text.StartsWith("l"))
                {
                    ResetDragDrop();
                    WPFMessageBox.Show("Message", HtLang["MW:msgReservedEmapLive"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
                    return;
                }

                if (TextBlockHovered.Text.StartsWith("m"))
                {
                    ResetDragDrop();
                    WPFMessageBox.Show("Message", HtLang["MW:msgReservedEmap"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
                    return;
                }

                // The event monitor can only be dropped onto an empty cell, one whose text is
                // exactly "0".
                if (TextBlockHovered.Text != "0")
                {
                    ResetDragDrop();
                    WPFMessageBox.Show("Message", HtLang["MW:msgReserved"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
                    return;
                }

                // The cell is marked "-1" so that SaveLayout writes 0 for it. Its border gets the
                // event controls, and IEventMonitor plus the stored position record which cell
                // index holds the monitor.
                int index = ListTextBlock.FindIndex(tb => tb == TextBlockHovered);
                TextBlockHovered.Text = "-1";
                ListBorder[index].Child = null;
                IEventMonitor = index;
                ListBorder[index].Child = GetEventControls();
                Controller.SetEventPos(StrCurrentUserId, index);
            }

            // Every branch that reaches here, including a drop onto no cell, ends the drag.
            ResetDragDrop();
        }

        // Checks if deviceId is already in map.
        private int CheckIfDeviceInMap(string deviceId, string mapId)
        {
            // Scans every map's paths, whose Tag holds a device id. The first match decides the
            // result: 1 when that map's StrAreaId equals mapId, otherwise -1. It returns 0 when no
            // map holds the device.
            foreach (Map UC in ListUCMap)
            {
                foreach (System.Windows.Shapes.Path path in UC.ListPath)
                {
                    if (path.Tag.ToString() == deviceId)
                    {
                        if (mapId == UC.StrAreaId)
                            return 1;
                        return -1;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Leaving the drop grid turns the highlighted cell black again and ends the whole drag, so
        /// a drop outside the grid is dropped.
        /// </summary>
        private void grDrop_MouseLeave(object sender, MouseEventArgs e)
        {
            if (TextBlockHovered != null)
            {
                TextBlockHovered.Background = Brushes.Black;
                TextBlockHovered.Foreground = Brushes.Black;
            }
            TextBlockHovered = null;
            ResetDragDrop();
        }

        private void grTitle_MouseEnter(object sender, MouseEventArgs e)
        {
            ResetDragDrop();
        }

        private void grDeviceGroup_MouseLeave(object sender, MouseEventArgs e)
        {
            ResetDragDrop();
        }

        /// <summary>
        /// Clears all three drag flags, closes the three popups and forgets the hovered cell. Each
        /// drop path and several window events call it, so no drag state survives a drop, a resize,
        /// a move or losing focus.
        /// </summary>
        private void ResetDragDrop()
        {
            IsDraggingDevice = false;
            IsDraggingLive = false;
            IsDraggingEvent = false;
            popupDragHelper.IsOpen = false;
            popupDragEventHelper.IsOpen = false;
            popupDropZone.IsOpen = false;
            TextBlockHovered = null;
        }

        private void ResetDropHover()
        {
            // Resets only the first IActiveLayoutCh cells, which are the cells of the active
            // layout.
            for (int i = 0; i < IActiveLayoutCh; i++)
            {
                ListTextBlock[i].Background = Brushes.Black;
                ListTextBlock[i].Foreground = Brushes.Black;
            }
        }

        /// <summary>
        /// Persists the layout after a drop and then reopens the channels. isNew true means a
        /// device was placed from the table; false means two cells were swapped. prevDeviceId is
        /// the id the target cell held before the drop and deviceId is the id it holds now.
        /// </summary>
        private void SaveLayout(bool isNew, string prevDeviceId = "", string deviceId = "")
        {
            int colIdx = 0, rowIdx = 0;
            string StrDeviceIds = "";
            string strDeviceIds = "";
            List<string> listDeviceIds = new List<string>();

            // strDeviceIds is positional, with one entry per cell and 0 for empty or reserved
            // cells. StrDeviceIds collects only the non-zero ids in cell order.
            for (int c = 0; c < ListTextBlock.Count; c++)
            {
                string strDvcId = ListTextBlock[c].Text;

                // Map, reserved and event-monitor cells are saved as 0, so their markers never
                // reach the database.
                if ((strDvcId.StartsWith("m") || strDvcId.StartsWith("l")) || strDvcId.StartsWith("-1")) strDvcId = "0";

                if (strDvcId != "0")
                {
                    StrDeviceIds = StrDeviceIds + strDvcId + ",";
                    listDeviceIds.Add(strDvcId);
                }

                // Records the grid column and row of the parent of the cell that now holds
                // deviceId. The channel is opened or moved there.
                if (strDvcId == deviceId)
                {
                    colIdx = Grid.GetColumn(VisualTreeHelper.GetParent(ListTextBlock[c]) as UIElement);
                    rowIdx = Grid.GetRow(VisualTreeHelper.GetParent(ListTextBlock[c]) as UIElement);
                }

                strDeviceIds = strDeviceIds + strDvcId + ",";
            }

            // Removes the trailing comma. With an empty ListTextBlock the length would be 0 and
            // Substring(0, -1) would throw.
            strDeviceIds = strDeviceIds.Substring(0, strDeviceIds.Length - 1);
            List<string> add_trl = new List<string>();
            // The layout_id 0 row holds the user's full ordered device list across every page.
            string qry = "SELECT device_ids FROM device_live WHERE layout_id = 0 AND user_id = " + StrCurrentUserId;
            string currentDeviceIds = DataAccess.GetInfoData(qry).Tables[0].Rows[0]["device_ids"].ToString();
            string evDvcIds = "";

            if (currentDeviceIds.Trim() != "")
            {
                string[] CurDvIds = currentDeviceIds.Split(',');
                // Entries for pages before the current one, the first IActiveLayoutCh ×
                // (ICurrentLayoutPage − 1), stay in front in their old order. Later entries are
                // appended after the current page's ids unless they are already present or equal
                // prevDeviceId. For example, with a 4-cell layout on page 2 the first 4 stored ids
                // are kept unchanged.
                for (int c = 0; c < CurDvIds.Length; c++)
                {
                    if (c < IActiveLayoutCh * (ICurrentLayoutPage - 1))
                        evDvcIds = evDvcIds + CurDvIds[c] + ",";
                    else
                    {
                        if (!listDeviceIds.Contains(CurDvIds[c]) && CurDvIds[c] != prevDeviceId)
                            StrDeviceIds = StrDeviceIds + CurDvIds[c] + ",";
                    }
                }
            }

            StrDeviceIds = evDvcIds + StrDeviceIds;
            StrDeviceIds = StrDeviceIds.TrimEnd(',');

            // For every layout except 48 and 64, the merged list is saved as layout 0 and spread
            // again into every other layout in ArrLayouts.
            if (IActiveLayoutId != 48 && IActiveLayoutId != 64)
            {
                qry = string.Format("UPDATE device_live SET device_ids = '{0}' WHERE layout_id = 0 AND user_id = {1}", StrDeviceIds, StrCurrentUserId);
                add_trl.Add(qry);

                foreach (int layout in ArrLayouts)
                {
                    // Layout ids 40, 60, 90, 160 and 240 have id/10 cells, so 40 gives 4 and 240
                    // gives 24. Every other id is its own cell count.
                    var currentLayoutCanvas = (layout == 40 || layout == 60 || layout == 90 || layout == 160 || layout == 240) ? layout / 10 : layout;
                    // The active layout is skipped only on page 1, because its positional list is
                    // written separately below.
                    if (layout != IActiveLayoutId || layout == IActiveLayoutId && ICurrentLayoutPage != 1)
                    {
                        string[] tmpDvcIds = StrDeviceIds.Split(',');
                        string temp = "";
                        int a = 0, b = 0;
                        while (a < currentLayoutCanvas)
                        {
                            // Cells that hold a map (HTMap), a live map (HTLive) or the event
                            // monitor get 0 and use up no id. Other cells take the next id, or 0
                            // once the ids run out. For example, 4 cells with the event monitor at
                            // index 1 and the ids "5,6,7" give "5,0,6,7".
                            if ((HTMap[a] != null || HTLive[a] != null) || a == IEventMonitor)
                            {
                                temp += "0,";
                            }
                            else
                            {
                                if (b < tmpDvcIds.Length)
                                {
                                    temp = temp + tmpDvcIds[b] + ",";
                                    b++;
                                }
                                else
                                {
                                    temp += "0,";
                                }
                            }

                            a++;
                        }

                        temp = temp.TrimEnd(',');
                        qry = $"UPDATE device_live SET device_ids='{temp}' WHERE layout_id={layout} AND user_id={StrCurrentUserId}";
                        add_trl.Add(qry);
                    }
                }
            }
            // The positional list of the active layout is stored only on page 1, or always for
            // layouts 48 and 64.
            qry = string.Format("UPDATE device_live SET device_ids = '{0}' WHERE layout_id = {1} AND user_id = {2}", strDeviceIds, IActiveLayoutId, StrCurrentUserId);
            if (ICurrentLayoutPage == 1 || IActiveLayoutId == 48 || IActiveLayoutId == 64) add_trl.Add(qry);

            DataAccess.UpdateBatchInfoData(add_trl);
            // Reset wnd_number in table so that no other device will use the same wnd_number
            Controller.ResetMappingChId(StrCurrentUserId);
            // After the batch update the live list and layout members are reloaded, so the steps
            // below work on the saved state.
            LoadLiveList(IActiveLayoutId, ICurrentLayoutPage, false);
            LoadLayoutMembers(1);

            if (isNew)
            {
                if (IActiveLayoutId == 48 || IActiveLayoutId == 64)
                {
                    // For 48 and 64, a visible grLive means the big layout is not open yet, so it
                    // is rebuilt as a whole. Otherwise the cell is mapped to one of four blocks.
                    if (grLive.IsVisible)
                    {
                        OpenBigLayout();
                    }
                    else
                    {
                        // Columns 4 and above go to the right-hand blocks. Rows 3 and above in
                        // layout 48, or 4 and above in layout 64, go to the lower blocks.
                        // Coordinates are then made local to the block. For example, layout 48
                        // with col 5 and row 4 gives block 4, col 1, row 1.
                        int blockId = 1, newCol = colIdx, newRow = rowIdx;
                        if (IActiveLayoutId == 48)
                        {
                            if (colIdx > 3 && rowIdx < 3)
                            {
                                blockId = 2;
                                newCol -= 4;
                            }
                            else if (colIdx < 4 && rowIdx > 2)
                            {
                                blockId = 3;
                                newRow -= 3;
                            }
                            else if (colIdx > 3 && rowIdx > 2)
                            {
                                blockId = 4;
                                newCol -= 4;
                                newRow -= 3;
                            }
                        }
                        else if (IActiveLayoutId == 64)
                        {
                            if (colIdx > 3 && rowIdx < 4)
                            {
                                blockId = 2;
                                newCol -= 4;
                            }
                            else if (colIdx < 4 && rowIdx > 3)
                            {
                                blockId = 3;
                                newRow -= 4;
                            }
                            else if (colIdx > 3 && rowIdx > 3)
                            {
                                blockId = 4;
                                newCol -= 4;
                                newRow -= 4;
                            }
                        }
                        // Tells the block process that owns the cell to open the device at the
                        // cell's local column and row.
                        DictMsgService[blockId].Callback.SendCallbackMessage(string.Format("OpenChannelByDeviceId={0},{1},{2}", deviceId, newCol, newRow));
                        EnableDisablePTZControls(false, null, false);
                    }
                }
                else
                {
                    // When there is no target id or only one live entry, the whole live view is
                    // initialised again. Otherwise the replaced channel is closed and the new one
                    // is opened at the recorded cell.
                    if (deviceId == "" || Controller.ListLive.Count == 1)
                    {
                        InitLive("0", "0");
                    }
                    else
                    {
                        if (prevDeviceId != "0")
                        {
                            CloseChannelByDeviceId(prevDeviceId);
                        }

                        OpenChannelByDeviceId(deviceId, colIdx, rowIdx);
                        EnableDisablePTZControls(false, null, false);
                    }
                }
            }
            else
            {
                if (IActiveLayoutId == 48 || IActiveLayoutId == 64)
                {
                    int blockId = 1, newCol = colIdx, newRow = rowIdx;
                    if (IActiveLayoutId == 48)
                    {
                        if (colIdx > 3 && rowIdx < 3)
                        {
                            blockId = 2;
                            newCol -= 4;
                        }
                        else if (colIdx < 4 && rowIdx > 2)
                        {
                            blockId = 3;
                            newRow -= 3;
                        }
                        else if (colIdx > 3 && rowIdx > 2)
                        {
                            blockId = 4;
                            newCol -= 4;
                            newRow -= 3;
                        }
                    }
                    else if (IActiveLayoutId == 64)
                    {
                        if (colIdx > 3 && rowIdx < 4)
                        {
                            blockId = 2;
                            newCol -= 4;
                        }
                        else if (colIdx < 4 && rowIdx > 3)
                        {
                            blockId = 3;
                            newRow -= 4;
                        }
                        else if (colIdx > 3 && rowIdx > 3)
                        {
                            blockId = 4;
                            newCol -= 4;
                            newRow -= 4;
                        }
                    }
                    // DragSourceBlockId is the block the drag started from. When source and target
                    // are the same block, one message moves both ids. Otherwise the dragged
                    // channel is closed in the source and opened in the target. In a swap the
                    // displaced channel is also closed in the target and reopened in the source.
                    // Both open messages use the target cell's local column and row.
                    if (blockId == DragSourceBlockId)
                    {
                        DictMsgService[blockId].Callback.SendCallbackMessage(string.Format("MoveChannelsByDeviceId={0},{1},{2},{3},{4},{5},{6}", deviceId, prevDeviceId, IActiveLayoutId, newCol, newRow, 1, 1));
                    }
                    else
                    {
                        if (prevDeviceId == "" || prevDeviceId == "0")
                        {
                            DictMsgService[DragSourceBlockId].Callback.SendCallbackMessage(string.Format("CloseChannelByDeviceId={0}", deviceId));
                            DictMsgService[blockId].Callback.SendCallbackMessage(string.Format("OpenChannelByDeviceId={0},{1},{2}", deviceId, newCol, newRow));
                        }
                        else
                        {
                            DictMsgService[DragSourceBlockId].Callback.SendCallbackMessage(string.Format("CloseChannelByDeviceId={0}", deviceId));
                            DictMsgService[blockId].Callback.SendCallbackMessage(string.Format("CloseChannelByDeviceId={0}", prevDeviceId));

                            DictMsgService[DragSourceBlockId].Callback.SendCallbackMessage(string.Format("OpenChannelByDeviceId={0},{1},{2}", prevDeviceId, newCol, newRow));
                            DictMsgService[blockId].Callback.SendCallbackMessage(string.Format("OpenChannelByDeviceId={0},{1},{2}", deviceId, newCol, newRow));
                        }
                    }
                }
                else
                {
                    // Ordinary layouts swap the two channels in place at the recorded cell.
                    MoveChannelsByDeviceIds(deviceId, prevDeviceId, colIdx, rowIdx);
                }
            }
            // Clears the table selection once the drop has been handled.
            dgDeviceTable.UnselectAll();
        }

        /// <summary>
        /// Replaces the live area with a 2×2 grid of WinForms panels and runs one helper block
        /// process inside each panel. Single and group live windows and the current layout live
        /// view are closed first. The loading indicator is hidden again on both success and
        /// failure.
        /// </summary>
        private void OpenBigLayout()
        {
            try
            {
                OpenLoadingInNewThread();

                if (DPTZPlayer != null)
                {
                    btnDPTZ.IsChecked = false;
                }

                if (LiveSingle != null)
                {
                    LiveSingle.Close();
                    LiveSingle = null;
                }

                if (LiveGroup != null)
                {
                    LiveGroup.Close();
                    LiveGroup = null;
                }

                CloseLayoutLive();
                EnableDisablePTZControls(false, null, false);
                txtBlockCurrentLive.Foreground = Brushes.DeepSkyBlue;

                // The lists are reused when they already exist, so the indexes 0 to 3 line up with
                // the new panels and processes.
                if (ListPanel == null) ListPanel = new List<System.Windows.Forms.Panel>();
                else ListPanel.Clear();

                if (ListProcess == null) ListProcess = new List<Process>();
                else ListProcess.Clear();

                liveBorder.Child = null;
                GridBigLayout.Children.Clear();
                liveBorder.Child = GridBigLayout;

                for (int i = 0; i < 4; i++)
                {
                    ListPanel.Add(new System.Windows.Forms.Panel());

                    // Use WindowsFormsHost for hosting WinForms Panel
                    var host = new WindowsFormsHost();
                    host.Child = ListPanel[i];

                    int row = 0, col = 0;
                    // Index to quadrant: 0 is (0,0), 1 is (0,1), 2 is (1,0) and 3 is (1,1). This
                    // matches block ids 1 to 4 and the block mapping in SaveLayout.
                    if (i == 1) col = 1;
                    else if (i == 2) row = 1;
                    else if (i == 3) { row = 1; col = 1; }

                    Grid.SetRow(host, row);
                    Grid.SetColumn(host, col);
                    GridBigLayout.Children.Add(host);

                    ListProcess.Add(new Process());

                    // Block Live application setup
                    ProcessStartInfo psi = new ProcessStartInfo();
                    // The file name and working directory are both taken from the application's
                    // base directory, so the executable starts from there.
                    psi.FileName = System.IO.Path.GetFileName(AppDomain.CurrentDomain.BaseDirectory + "BlockLive.exe");
                    psi.WorkingDirectory = System.IO.Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory + "BlockLive.exe");
                    // Each process gets the user id, the layout id, its share of the channels
                    // (IActiveLayoutCh / 4; for example, 48 cells gives 12) and its block number 1
                    // to 4 as arguments.
                    psi.Arguments = $"0 {StrCurrentUserId} 0 {IActiveLayoutId} {(IActiveLayoutCh / 4)} {(i + 1)} M 0 {StrDBClass}";
                    psi.WindowStyle = ProcessWindowStyle.Minimized;

                    ListProcess[i].StartInfo = psi;
                    ListProcess[i].Start();
                }

                // MainWindowHandle is zero until a started process has created its window. The
                // fixed wait comes before the handles are used for reparenting.
                System.Threading.Thread.Sleep(EMBED_PROCESS_SHORT_WAIT_TIME);
                for (int i = 0; i < 4; i++)
                {
                    // SetParent embeds each process's main window into the matching WinForms
                    // panel.
                    SetParent(ListProcess[i].MainWindowHandle, ListPanel[i].Handle);
                    ListProcess[i].StartInfo.WindowStyle = ProcessWindowStyle.Normal;

                    int win = GetWindowLong(ListProcess[i].MainWindowHandle, GWL_STYLE);
                    // Clears the caption and thick-frame style bits, so each embedded window shows
                    // no title bar and cannot be resized by its border.
                    win = win &
                    ~WS_CAPTION // Window Styles - WS_CAPTION
                    & ~WS_THICKFRAME; // Window Styles - WS_SIZEBOX (Can Resize | Maximize Button)
                    SetWindowLong(ListProcess[i].MainWindowHandle, GWL_STYLE, win);
                }

                // TimerProcessResize keeps resizing the embedded windows to fit their panels.
                TimerProcessResize.Start();

                btnRemoveAllFromLive.Visibility = Visibility.Visible;

                // Detach Map when Big Layout is opened
                if (WindowMap == null || !WindowMap.IsVisible) DetachMaps();

                HideLoadingInNewThread(InitDialog);
            }
            catch (Exception ex)
            {
                // On any failure the loading indicator is still hidden, a message is shown and the
                // exception is written only to debug output.
                HideLoadingInNewThread(InitDialog);
                WPFMessageBox.Show("Message", "Failed to open Live Layout.", WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Error);
                Debug.WriteLine("[48/64]");
                Debug.WriteLine(ex.Message);
                Debug.WriteLine(ex.StackTrace);
            }
        }
        #endregion
    }
}
