/*
 * Runs the e-map side of the main window: hover icons, placing a map in a grid cell through the
 * setup control, opening camera live from a map, maximizing, restoring and closing maps, moving
 * maps into a separate map window for layouts 48 and 64, and building the drop-zone grid. Grid
 * cells are tracked in parallel collections indexed by their position in ListBorder: ListTextBlock
 * holds a per-cell code ("0", "m"+area id for a map, "l"+area id for the live block fed by a map),
 * HTMap maps cell index to area id, and HTLive maps the live cell index to area id. DictMapLive
 * maps each area id to the border that shows its live video, or null. Map_OnChangeMapRequest and
 * Map_OnPop set UCMapSetup's IsNew, IsPop and BorderOwner, and lbMap_SelectionChanged and
 * btnCancelMap_Click read those flags later to choose their branch. SetPopMapEvents swaps each
 * Map's handlers depending on whether the map sits in the grid or in the map window.
 */
namespace VMS
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Data;
  using System.Diagnostics;
  using System.IO;
  using System.Media;
  using System.Reflection;
  using System.Timers;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Input;
  using System.Windows.Interop;
  using System.Windows.Media;
  using System.Windows.Media.Animation;
  using System.Windows.Media.Imaging;
  using VMS.CustomMessageBox.WPFControls;
  using QAvtechDeviceSearch;
  using WinForms = System.Windows.Forms;
  using System.ServiceModel;
  using QDCCSLive_Interop;
  using Ionic.Zip;
  using Newtonsoft.Json.Linq;
  using AdornedControl;

  public partial class MainWindow : Window, INotifyPropertyChanged
  {
    #region E-map Small Map Button Mouse Hover Event

    /// <summary>
    /// Each of the four hover handlers swaps the hovered Image's source between an idle icon and a
    /// blue icon loaded by pack URI from the CMS assembly's resources. The sender is cast with as,
    /// so the handlers expect to be attached to Image controls.
    /// </summary>
    private void mapBtn_MouseLeave(object sender, MouseEventArgs e)
    {
      (sender as Image).Source = new BitmapImage(new Uri
        ("pack://application:,,,/CMS;component/Resources/map-gray.png"));
    }

    private void mapBtn_MouseEnter(object sender, MouseEventArgs e)
    {
      (sender as Image).Source = new BitmapImage(new Uri
        ("pack://application:,,,/CMS;component/Resources/map-blue.png"));
    }

    private void mapLiveBtn_MouseLeave(object sender, MouseEventArgs e)
    {
      (sender as Image).Source = new BitmapImage(new Uri
        ("pack://application:,,,/CMS;component/Resources/live-white.png"));
    }

    private void mapLiveBtn_MouseEnter(object sender, MouseEventArgs e)
    {
      (sender as Image).Source = new BitmapImage(new Uri
        ("pack://application:,,,/CMS;component/Resources/live-blue.png"));
    }

    #endregion E-map Small Map Button Mouse Hover Event

    #region E-map Button Events
    /// <summary>
    /// Cancels the setup control in one of three ways. In map-window mode it just closes the popup.
    /// For a new map it restores the placeholder image and turns a chosen "maplive" cell back into
    /// "setmap". When changing a map, it puts the previous map back and rebuilds its live
    /// bookkeeping.
    /// </summary>
    private void btnCancelMap_Click(object sender, RoutedEventArgs e)
    {
      if (UCMapSetup.IsPop)
      {
        WindowMap.popupMapSetup.IsOpen = false;
        WindowMap.borderMapSetup.Child = null;
        return;
      }

      //if New Map, set ImageMap back
      if (UCMapSetup.IsNew)
      {
        BorderSetAsMap.Child = ImgMapSetup;

        // GetType().ToString() returns the full type name, so Contains("Image") matches
        // System.Windows.Controls.Image; the Tag then tells which e-map icon the image is.
        if (BorderSetAsMapLive != null && BorderSetAsMapLive.Child.GetType().ToString().Contains("Image"))
        {
          if (((Image)BorderSetAsMapLive.Child).Tag.ToString() == "maplive")
          {
            BorderSetAsMapLive.Child = CreateEmapIcon("setmap");
          }
        }
      }
      else
      {
        //Set Back UCMap
        BorderMap.Child = UCMap;
        // Map_OnChangeMapRequest removed this area id from ListOpenedMapId, so cancelling has to
        // add it back.
        ListOpenedMapId.Add(UCMap.StrAreaId);

        int liveBorderIndex;
        int liveTextIndex;
        if (BorderSetAsMapLive != null)
        {
          // All opened maps share one live border, so every entry is pointed at the same border,
          // or at null when no live cell was chosen.
          foreach (var item in ListOpenedMapId)
          {
            DictMapLive[item] = BorderSetAsMapLive;
          }
          DictMapLive[UCMap.StrAreaId] = BorderSetAsMapLive;
          liveBorderIndex = ListBorder.IndexOf(BorderSetAsMapLive);
        }
        else
        {
          foreach (var item in ListOpenedMapId)
          {
            DictMapLive[item] = null;
          }
          DictMapLive[UCMap.StrAreaId] = null;
          liveBorderIndex = -1;
        }
        // Looks for the cell that was showing this map's live. If several HTLive entries hold the
        // area id, the last one enumerated wins, and Hashtable order is not defined.
        liveTextIndex = -1;
        foreach (DictionaryEntry item in HTLive)
        {
          if (item.Value.ToString() == UCMap.StrAreaId)
          {
            liveTextIndex = Convert.ToInt32(item.Key);
          }
        }

        // The old live cell is freed by dropping its HTLive entry and resetting its code to "0".
        // The Count check keeps a stale index from throwing.
        if (liveTextIndex != -1)
        {
          HTLive.Remove(liveTextIndex);
          if (liveTextIndex < ListTextBlock.Count) ListTextBlock[liveTextIndex].Text = "0";
        }

        // Example: live cell 3 and area "12" give HTLive[3] = "12" and cell code "l12".
        if (liveBorderIndex != -1)
        {
          HTLive[liveBorderIndex] = UCMap.StrAreaId;
          ListTextBlock[liveBorderIndex].Text = "l" + UCMap.StrAreaId;
        }
        // Passes -1 in the map-cell argument and the chosen live cell index, or -1 when there is
        // none.
        Controller.SetMapPos(StrCurrentUserId, UCMap.StrAreaId, -1, liveBorderIndex);
      }

      // Turns every registered live border back to the idle "maplive" icon, replacing the
      // "setlive" icons put up when the change began.
      foreach (var item in DictMapLive)
      {
        if (item.Value != null)
          item.Value.Child = CreateEmapIcon("maplive");
      }
    }

    /// <summary>
    /// Reacts to picking a map in the list. A map that is already visible is refused. In map-window
    /// mode the map opens in that window. Otherwise it goes into the setup control's cell, and the
    /// cell, live and controller records are updated.
    /// </summary>
    private void lbMap_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      object _selectedItem = (sender as ListBox).SelectedItem;

      if (_selectedItem != null)
      {
        MapInfo map = (MapInfo)_selectedItem;
        Map tempMap = ListUCMap.Find(m => m.StrAreaId == map.AreaId);

        // UnselectAll raises SelectionChanged again with no selected item, and the null check
        // above lets that second call fall through.
        if (tempMap != null && tempMap.IsVisible)
        {
          WPFMessageBox.Show("Message", HtLang["MW:msgMapOpened"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Warning);
          (sender as ListBox).UnselectAll();
        }
        else if (UCMapSetup.IsPop)
        {
          // PopMap_OnNeedCreateMap adds the missing Map to ListUCMap. Any maximized map is
          // restored before the map-window grid is rebuilt for this area.
          if (tempMap == null) PopMap_OnNeedCreateMap(WindowMap, map.AreaId);
          if (ScaledMap != null) Map_OnResMapRequest(ScaledMap, null);
          WindowMap.popupMapSetup.IsOpen = false;
          WindowMap.borderMapSetup.Child = null;
          WindowMap.InitializeGrid(new List<string>(), map.AreaId);
        }
        else
        {
          // The cell's index in ListBorder is the number used as key for HTMap, HTLive and
          // ListTextBlock and sent to Controller.
          Border borderOwner = UCMapSetup.BorderOwner;
          int borderIndex = ListBorder.IndexOf(borderOwner);
          string floorId = map.FloorId;
          string areaId = map.AreaId;

          Map newMap = ListUCMap.Find(m => m.StrAreaId == areaId);
          // A new Map is wired to the grid-side handlers. A reused map gets its new owner and its
          // column and row, which Map_OnResMapRequest later uses to put its border back after a
          // maximize.
          if (newMap == null)
          {
            newMap = new Map(StrCurrentUserId, floorId, areaId, borderOwner, StrDBClass, HtLang);
            newMap.OnChangeMapRequest += new Map.MapEventHandler(Map_OnChangeMapRequest);
            newMap.OnMaxMapRequest += new Map.MapEventHandler(Map_OnMaxMapRequest);
            newMap.OnResMapRequest += new Map.MapEventHandler(Map_OnResMapRequest);
            newMap.OnCloseMapRequest += new Map.MapEventHandler(Map_OnCloseMapRequest);
            //For Live to show in map
            newMap.OnOpenLiveRequest += new Map.MapEventHandler(Map_OnOpenLiveRequest);
            newMap.OnCameraRemoved += new Map.MapEventHandler(Map_OnCameraRemoved);
            newMap.OnPop += new Map.MapEventHandler(Map_OnPop);
            newMap.OnDrop += new Map.MapEventHandler(Map_OnDrop);
            ListUCMap.Add(newMap);
          }
          else
          {
            newMap.BorderOwner = borderOwner;
            newMap.X = Grid.GetColumn(borderOwner);
            newMap.Y = Grid.GetRow(borderOwner);
          }

          // Putting the map into the cell also replaces the setup control that was sitting there.
          borderOwner.Child = newMap;

          //Process for live
          if (!UCMapSetup.IsNew)
            DictMapLive.Remove(UCMap.StrAreaId);

          // When an existing map was being replaced, its DictMapLive entry was just removed. Every
          // opened map plus the new area then point at the chosen live border, or at null.
          int liveBorderIndex;
          if (BorderSetAsMapLive != null)
          {
            foreach (var item in ListOpenedMapId)
            {
              DictMapLive[item] = BorderSetAsMapLive;
            }
            DictMapLive[areaId] = BorderSetAsMapLive;
            liveBorderIndex = ListBorder.IndexOf(BorderSetAsMapLive);
          }
          else
          {
            foreach (var item in ListOpenedMapId)
            {
              DictMapLive[item] = null;
            }
            DictMapLive[areaId] = null;
            liveBorderIndex = -1;
          }

          // The new id is added after the loops and set directly above, so it ends up with the
          // same live border as the rest.
          ListOpenedMapId.Add(areaId);

          // If the cell already held a map, that map's live cell is freed, its live entry is
          // dropped and the controller clears its old placement. Otherwise the cell gets a new
          // HTMap entry.
          if (HTMap.ContainsKey(borderIndex))
          {
            string oldMapId = HTMap[borderIndex].ToString();
            HTMap[borderIndex] = areaId;


            int liveTextIndex = -1;
            foreach (DictionaryEntry item in HTLive)
            {
              if (item.Value.ToString() == oldMapId)
              {
                liveTextIndex = Convert.ToInt32(item.Key);
              }
            }

            if (liveTextIndex != -1)
            {
              HTLive.Remove(liveTextIndex);
              ListTextBlock[liveTextIndex].Text = "0";
            }

            DictMapLive.Remove(oldMapId);
            Controller.ClearMapPos(StrCurrentUserId, oldMapId, borderIndex, liveTextIndex);
          }
          else
          {
            HTMap.Add(borderIndex, areaId);
          }
          // Example: area "7" placed in cell 2 sets cell 2's code to "m7".
          ListTextBlock[borderIndex].Text = "m" + areaId;

          if (liveBorderIndex != -1)
          {
            if (HTLive.ContainsKey(liveBorderIndex))
            {
              HTLive[liveBorderIndex] = areaId;
            }
            else
            {
              HTLive.Add(liveBorderIndex, areaId);
            }
            ListTextBlock[liveBorderIndex].Text = "l" + areaId;
          }

          // Records the new map cell and live cell (-1 for none) for the current user.
          Controller.SetMapPos(StrCurrentUserId, areaId, borderIndex, liveBorderIndex);
        }
      }
    }
    #endregion E-map Button Events

    #region E-map Events to trigger for main window
    /// <summary>
    /// Handles a camera click on a map. The sender is the camera's Path shape with the device id in
    /// its Tag, and data is the map's area id. A grid map with a live border shows the video in
    /// that border. In layouts 48 and 64, or with no live border, the video opens in the external
    /// BlockLive.exe process.
    /// </summary>
    private void Map_OnOpenLiveRequest(object sender, object data)
    {
      string deviceId = (sender as System.Windows.Shapes.Path).Tag.ToString();

      if (DictMapLive.ContainsKey(data.ToString())
        && DictMapLive[data.ToString()] != null
        && IActiveLayoutId != 48
        && IActiveLayoutId != 64)
      {

        bool isAnyBlankBlock = false;
        // The flag is set when HTLive has an entry for any cell index below the active channel
        // count, meaning a map-live cell exists in the current layout.
        for (int i = 0; i < IActiveLayoutCh; i++)
        {
          if (HTLive.ContainsKey(i))
          {
            isAnyBlankBlock = true;
            break;
          }
        }

        if (isAnyBlankBlock)
        {
          // Closes every Live playing in a map-live border so that only one map live plays at a
          // time.
          foreach (string mapId in DictMapLive.Keys)
          {
            if (DictMapLive[mapId].Child.GetType().ToString().Contains("Live"))
            {
              ((Live)DictMapLive[mapId].Child).Close();
            }
          }

          // The new block gets a 4-pixel green border that marks it as a map live.
          Live MapLive = CreateLiveBlock(Controller.ListDevice.Find(x => x.DeviceId == deviceId), 1, true);
          MapLive.border.BorderBrush = (Brush)BrushConvert.ConvertFrom("#FF00AA00");
          MapLive.border.BorderThickness = new Thickness(4);
          DictMapLive[data.ToString()].Child = MapLive;

          SelectMapLive(deviceId);
        }
        else
        {
          WPFMessageBox.Show("Message", HtLang["MW:msgSwitchLayout"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
        }
      }
      else
      {
        // The display index comes from DictMultiDisplay only when IsPlus is set; otherwise it is
        // 0.
        int multiDisplay = 0;
        if (IsPlus && DictMultiDisplay.ContainsKey("E-map Live"))
          multiDisplay = DictMultiDisplay["E-map Live"];

        // One Process object is reused. A running instance is killed and awaited before
        // restarting, so only one external map live runs at a time. Failures go to debug output
        // only.
        if (EmapLiveProcess != null)
        {
          if (!EmapLiveProcess.HasExited)
          {
            try
            {
              EmapLiveProcess.Kill();
              EmapLiveProcess.WaitForExit();
            }
            catch (Exception ex)
            {
              System.Diagnostics.Debug.WriteLine(ex.Message);
            }
          }
        }
        else EmapLiveProcess = new Process();

        // FileName is just the file name, and WorkingDirectory is the application base directory.
        // Example arguments: display 0, user "5", device "21" and DB class "A" give "0 5 1 21 1 1
        // M 0 A".
        string appFile = AppDomain.CurrentDomain.BaseDirectory + "BlockLive.exe";
        ProcessStartInfo startInfo = new ProcessStartInfo()
        {
          FileName = Path.GetFileName(appFile),
          WorkingDirectory = Path.GetDirectoryName(appFile),
          Arguments = string.Format("{0} {1} 1 {2} 1 1 M 0 {3}", multiDisplay, StrCurrentUserId, deviceId, StrDBClass)
        };
        EmapLiveProcess.StartInfo = startInfo;
        EmapLiveProcess.Start();

        SelectMapLive(deviceId);
        // Remembered so that CloseEmapPopupLive can kill the external live when this device goes
        // away.
        StrCurrentEmapPopupLiveId = deviceId;
      }
    }

    /// <summary>
    /// Clears the selection border of every grid Live block and the live list's selection, then
    /// enables PTZ controls for the first device with this id. With no match, the controls are left
    /// unchanged.
    /// </summary>
    private void SelectMapLive(string deviceId)
    {
      foreach (Live live in ListUCLive)
      {
        live.border.BorderThickness = new Thickness(0);
      }
      lbLive.UnselectAll();
      for (int i = 0; i < Controller.ListDevice.Count; i++)
      {
        if (Controller.ListDevice[i].DeviceId == deviceId)
        {
          EnableDisablePTZControls(true, Controller.ListDevice[i], true, false, true);
          return;
        }
      }
    }

    /// <summary>
    /// data is the map's area id. A Live playing in that map's live border is closed, and the
    /// border goes back to the idle "maplive" icon.
    /// </summary>
    private void Map_OnCameraRemoved(object sender, object data)
    {
      if (DictMapLive.ContainsKey(data.ToString()) && DictMapLive[data.ToString()] != null &&
        DictMapLive[data.ToString()].Child.GetType().ToString().Contains("Live"))
      {
        ((Live)(DictMapLive[data.ToString()].Child)).Close();
        DictMapLive[data.ToString()].Child = CreateEmapIcon("maplive");
      }
    }

    /// <summary>
    /// Maps in the map window get this empty handler through SetPopMapEvents, so a change request
    /// from there does nothing.
    /// </summary>
    private void PopMap_OnChangeMapRequest(object sender, object data)
    {
    }

    /// <summary>
    /// The maximized map is restored first so that it is back in the window's grid before
    /// WindowMap.CloseMap runs.
    /// </summary>
    private void PopMap_OnCloseMapRequest(object sender, object data)
    {
      if (ScaledMap != null) Map_OnResMapRequest(ScaledMap, null);
      Map map = (Map)sender;
      WindowMap.CloseMap(map);
    }

    /// <summary>
    /// Maps in the map window have no inline live, so removing any camera only kills the external
    /// live process if it is running.
    /// </summary>
    private void PopMap_OnCameraRemoved(object sender, object data)
    {
      if (EmapLiveProcess != null)
      {
        if (!EmapLiveProcess.HasExited)
        {
          try
          {
            EmapLiveProcess.Kill();
            EmapLiveProcess.WaitForExit();
          }
          catch (Exception ex)
          {
            System.Diagnostics.Debug.WriteLine(ex.Message);
          }
        }
      }
    }

    /// <summary>
    /// data is used as both the floor id and the area id. The owner border is null because the map
    /// lives in the map window. Map-window handlers come from SetPopMapEvents, and maximize,
    /// restore, live, pop and drop share the grid handlers.
    /// </summary>
    private void PopMap_OnNeedCreateMap(object sender, object data)
    {
      Map map = new Map(StrCurrentUserId, data.ToString(), data.ToString(), null, StrDBClass, HtLang);
      SetPopMapEvents(map, true);
      map.OnMaxMapRequest += Map_OnMaxMapRequest;
      map.OnResMapRequest += Map_OnResMapRequest;
      map.OnOpenLiveRequest += Map_OnOpenLiveRequest;
      map.OnPop += Map_OnPop;
      map.OnDrop += Map_OnDrop;
      ListUCMap.Add(map);
    }

    /// <summary>
    /// Saves the map window's location text to "samppos" in the base directory. DetachMaps reads
    /// that file when it creates the PopupMap.
    /// </summary>
    private void PopMap_OnNeedSaveLoc(object sender, object data)
    {
      File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "samppos", data.ToString());
    }

    /// <summary>
    /// Moves the setup control out of any grid cell into the map window's popup. IsPop = true sends
    /// the next list selection or cancel into the map-window branches, and the overlay is hidden.
    /// </summary>
    private void Map_OnPop(object sender, object data)
    {
      if (WindowMap == null) return;
      if (UCMapSetup.Parent is Border) (UCMapSetup.Parent as Border).Child = null;
      UCMapSetup.BorderOwner = null;
      UCMapSetup.IsNew = false;
      UCMapSetup.IsPop = true;
      UCMapSetup.overlay.Visibility = Visibility.Hidden;
      UCMapSetup.txtMapName.Text = "";
      WindowMap.borderMapSetup.Child = UCMapSetup;
      WindowMap.popupMapSetup.IsOpen = true;
    }

    /// <summary>
    /// Ends a drop: every map leaves dropping mode, the drag state is reset and TimerDrag restarts.
    /// </summary>
    private void Map_OnDrop(object sender, object data)
    {
      SetMapsDropping(null);
      ResetDragDrop();
      TimerDrag.Start();
    }

    // The maps of the map window take the device dragged from the device table (null: none)
    private void SetMapsDropping(Device device)
    {
      // A null device turns dropping off on every map and clears the device they hold.
      foreach (Map map in ListUCMap)
      {
        map.IsDropping = device != null;
        map.DeviceDroppingCam = device;
      }
    }

    /// <summary>
    /// Starts changing a grid map. The request is refused while the setup control is visible, so
    /// only one change or setup runs at a time. The "select live" hint shows only when
    /// CountBlankBlocks finds at least one free block.
    /// </summary>
    private void Map_OnChangeMapRequest(object sender, object data)
    {
      if (UCMapSetup.IsVisible)
      {
        WPFMessageBox.Show("Message", HtLang["MW:msgCompleteMap"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
        return;
      }

      if (CountBlankBlocks() < 1)
      {
        UCMapSetup.txtLiveSelect.Visibility = System.Windows.Visibility.Collapsed;
        UCMapSetup.txtLiveOr.Visibility = System.Windows.Visibility.Collapsed;
      }
      else
      {
        UCMapSetup.txtLiveSelect.Visibility = System.Windows.Visibility.Visible;
        UCMapSetup.txtLiveOr.Visibility = System.Windows.Visibility.Visible;
      }

      UCMap = (Map)sender;

      // Stops this map's live and shows "setlive" in its border so that the user can choose a live
      // cell again.
      if (DictMapLive.ContainsKey(UCMap.StrAreaId) && DictMapLive[UCMap.StrAreaId] != null)
      {
        if (DictMapLive[UCMap.StrAreaId].Child.GetType().ToString().Contains("Live"))
        {
          ((Live)DictMapLive[UCMap.StrAreaId].Child).Close();
        }

        DictMapLive[UCMap.StrAreaId].Child = CreateEmapIcon("setlive");
      }

      // If the setup control still sits in another cell from an earlier action, that cell gets
      // back its placeholder image or its map. The check compares the full type name
      // "VMS.MapSetup".
      if (BorderSetAsMap != null && BorderSetAsMap.Child != null && BorderSetAsMap.Child.GetType().ToString() == "VMS.MapSetup")
      {
        BorderSetAsMap.Child = ImgMapSetup;
      }

      if (BorderMap != null && BorderMap.Child != null && BorderMap.Child.GetType().ToString() == "VMS.MapSetup")
      {
        BorderMap.Child = UCMap;
      }

      // The map's cell becomes the setup owner. IsNew = false tells cancel to restore UCMap and
      // tells selection to replace it.
      BorderMap = UCMap.BorderOwner;
      UCMapSetup.BorderOwner = BorderMap;
      UCMapSetup.IsNew = false;
      UCMapSetup.IsPop = false;
      UCMapSetup.overlay.Visibility = Visibility.Visible;
      UCMapSetup.txtMapName.Text = "";
      BorderMap.Child = UCMapSetup;

      // Removed so that the live loops during selection skip this map; cancel adds it back.
      ListOpenedMapId.Remove(UCMap.StrAreaId);

      // Every cell showing the "setmap" or "maplive" icon turns into "setlive" so that it can be
      // picked as the live target.
      foreach (Border borderLive in ListBorder)
      {
        if (borderLive.Child.GetType().ToString().Contains("Image"))
        {
          if (((Image)borderLive.Child).Tag.ToString() == "setmap" || ((Image)(borderLive.Child)).Tag.ToString() == "maplive")
          {
            borderLive.Child = CreateEmapIcon("setlive");
          }
        }
      }
    }

    /// <summary>
    /// In layouts 48 and 64 the map moves from the map window's grid into its main border.
    /// Otherwise the map's cell border moves from grLive into liveBorder, but only when the map has
    /// no live border. Setting Child to null first detaches the previous content.
    /// </summary>
    private void Map_OnMaxMapRequest(object sender, object data)
    {
      if (IActiveLayoutId == 48 || IActiveLayoutId == 64)
      {
        Map map = (Map)sender;
        WindowMap.gridMain.Children.Remove(map);

        WindowMap.borderMain.Child = null;
        WindowMap.borderMain.Child = map;

        ScaledMap = map;

        map.IsMax = true;
        StrMaxMapID = map.StrAreaId;
      }
      else
      {

        // A missing entry and a null entry both mean the map has no live border.
        if (!DictMapLive.ContainsKey(data.ToString()) || (DictMapLive.ContainsKey(data.ToString()) && DictMapLive[data.ToString()] == null))
        {
          Map map = (Map)sender;
          Border border = (Border)map.Parent;
          grLive.Children.Remove(border);

          liveBorder.Child = null;
          liveBorder.Child = border;

          ScaledMap = map;
          map.IsMax = true;
          StrMaxMapID = map.StrAreaId;
        }
      }
    }

    /// <summary>
    /// Reverses a maximize. In the map window it uses the map's XPop and YPop; in the grid it puts
    /// the cell border back at the map's X and Y. StrMaxMapID "0" marks that no map is maximized.
    /// </summary>
    private void Map_OnResMapRequest(object sender, object data)
    {
      Map map = (Map)sender;
      if (IActiveLayoutId == 48 || IActiveLayoutId == 64)
      {
        WindowMap.borderMain.Child = null;
        WindowMap.borderMain.Child = WindowMap.gridMain;

        Grid.SetRow(map, map.YPop);
        Grid.SetColumn(map, map.XPop);
        WindowMap.gridMain.Children.Add(map);

        map.IsMax = false;

        ScaledMap = null;
        StrMaxMapID = "0";
      }
      else
      {
        System.Windows.Controls.Border border = (Border)map.Parent;
        liveBorder.Child = null;
        liveBorder.Child = grLive;

        Grid.SetRow(border, map.Y);
        Grid.SetColumn(border, map.X);
        grLive.Children.Add(border);

        map.IsMax = false;

        ScaledMap = null;
        StrMaxMapID = "0";
      }
    }

    /// <summary>
    /// Closes a grid map. It is refused while setup is visible, and any maximized map is restored
    /// first so that the border parents are back in place.
    /// </summary>
    private void Map_OnCloseMapRequest(object sender, object data)
    {
      if (UCMapSetup.IsVisible)
      {
        WPFMessageBox.Show("Message", HtLang["MW:msgCompleteMap"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
        return;
      }

      if (ScaledMap != null) Map_OnResMapRequest(ScaledMap, null);

      Map map = (Map)sender;

      if (DictMapLive.ContainsKey(map.StrAreaId) && DictMapLive[map.StrAreaId] != null)
      {
        if (DictMapLive[map.StrAreaId].Child.GetType().ToString().Contains("Live"))
        {
          ((Live)DictMapLive[map.StrAreaId].Child).Close();
        }

        // The live border goes back to "setmap" only when this map is the sole DictMapLive entry;
        // other maps may still share that border.
        if (DictMapLive.Count == 1)
          DictMapLive[map.StrAreaId].Child = CreateEmapIcon("setmap");
      }

      DictMapLive.Remove(map.StrAreaId);

      Border border = map.BorderOwner;
      // A WPF element can have only one parent, so the placeholder image is reused only when it is
      // detached; otherwise a new "setmap" icon is made.
      if (ImgMapSetup != null && ImgMapSetup.Parent == null)
      {
        border.Child = ImgMapSetup;
      }
      else
      {
        border.Child = CreateEmapIcon("setmap");
      }

      CloseMap(map.StrAreaId);
      ListOpenedMapId.Remove(map.StrAreaId);
    }
    #endregion E-map Events to trigger for main window

    #region E-map Methods & Functions

    /// <summary>
    /// Picks a random named brush by reflecting over the static properties of Brushes and reading
    /// one with GetValue(null, null). A new Random each call is seeded from the clock, so rapid
    /// calls can return the same brush.
    /// </summary>
    private Brush PickBrush()
    {
      Brush result = Brushes.Transparent;

      Random random = new Random();

      Type brushesType = typeof(Brushes);

      System.Reflection.PropertyInfo[] properties = brushesType.GetProperties();

      int random2 = random.Next(properties.Length);
      result = (Brush)properties[random2].GetValue(null, null);

      return result;
    }

    /// <summary>
    /// For layouts 48 and 64 the result is the layout id minus the live count; for example, 48 with
    /// 40 lives gives 8. For other layouts it counts the cells showing the "setmap" icon.
    /// </summary>
    private int CountBlankBlocks()
    {
      if (IActiveLayoutId == 48 || IActiveLayoutId == 64)
        return IActiveLayoutId - Controller.ListLive.Count;
      else
      {
        int count = 0;
        foreach (Border border in ListBorder)
        {
          if (border.Child.GetType().ToString().Contains("Image"))
          {
            if (((Image)border.Child).Tag.ToString() == "setmap")
            {
              count++;
            }
          }
        }
        return count;
      }
    }

    /// <summary>
    /// Scans the cell codes in order. The "m"+mapId cell is reset and removed from HTMap. An "l"
    /// cell is recorded as the live index and is reset only when DictMapLive is empty. The scan
    /// stops after two matches. Example: codes "l5", "m5" with mapId "5" stop at index 1 and call
    /// ClearMapPos with map cell 1 and live cell 0. If no map cell is found, the map-cell index
    /// stays 0.
    /// </summary>
    private void CloseMap(string mapId)
    {
      int TBIndex = 0;
      int count = 0;
      int borderIndex = 0;
      int liveTextIndex = -1;

      foreach (TextBlock textBlock in ListTextBlock)
      {
        if (textBlock.Text.StartsWith("m") && textBlock.Text.Substring(1) == mapId)
        {
          textBlock.Text = "0";
          HTMap.Remove(TBIndex);
          borderIndex = TBIndex;
          count++;
        }
        else if (textBlock.Text.StartsWith("l"))
        {
          if (DictMapLive.Count == 0)
          {
            textBlock.Text = "0";
            HTLive.Remove(TBIndex);
          }
          liveTextIndex = TBIndex;
          count++;
        }
        TBIndex++;
        if (count >= 2)
          break;
      }

      Controller.ClearMapPos(StrCurrentUserId, mapId, borderIndex, liveTextIndex);
    }

    /// <summary>
    /// Only maps already in ListUCMap get the camera. IsPTZ "1" gives PTZ, a channel count other
    /// than "1" gives DVR, and anything else is CAM. The label is "name (model)", then a new line
    /// with ip:port.
    /// </summary>
    private void AddDeviceToMap(string mapId, Device device)
    {
      Map map = ListUCMap.Find(m => m.StrAreaId == mapId);
      if (map == null) return;

      string devType = "CAM";
      if (device.IsPTZ == "1") devType = "PTZ";
      else if (device.DeviceTotalChannels != "1") devType = "DVR";

      map.AddCamera(device.DeviceId, string.Format("{0} ({1})\r\n{2}:{3}", device.DeviceName, device.DeviceModelName, device.DeviceIp, device.DevicePort), devType);
    }

    private void RemoveDeviceFromMaps(string deviceId)
    {
      foreach (Map map in ListUCMap)
      {
        map.RemoveCameraById(deviceId);
      }
    }

    // The e-map live window closes with its device
    private void CloseEmapPopupLive(string deviceId)
    {
      // Only the device whose live runs in the external process closes it.
      if (StrCurrentEmapPopupLiveId != deviceId) return;
      PopMap_OnCameraRemoved(null, deviceId);
      StrCurrentEmapPopupLiveId = "";
    }

    // Big layouts (48, 64) leave no room for maps: the open maps move to the map window
    private void DetachMaps()
    {
      // Returns early when no map is open and the "sampp" file is missing or empty.
      string strMapFile = AppDomain.CurrentDomain.BaseDirectory + "sampp";
      if (ListOpenedMapId.Count == 0 && (!File.Exists(strMapFile) || File.ReadAllText(strMapFile) == "")) return;

      foreach (Map map in ListUCMap)
      {
        // Each map leaves its grid cell and gets the map-window handlers, which also make it
        // read-only.
        if (map.Parent is Border) (map.Parent as Border).Child = null;
        map.BorderOwner = null;
        SetPopMapEvents(map, true);
      }

      // The window is created once and reused until ReAttachMaps closes it. Its position comes
      // from "samppos" when that file exists.
      if (WindowMap == null)
      {
        string strPos = "";
        if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "samppos"))
          strPos = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "samppos");

        WindowMap = new PopupMap(ListUCMap, ListOpenedMapId, strPos);
        WindowMap.OnNeedCreateMap += PopMap_OnNeedCreateMap;
        WindowMap.OnNeedSaveLoc += PopMap_OnNeedSaveLoc;
      }
      WindowMap.Show();
    }

    /// <summary>
    /// Restores any maximized map, closes the setup popup, clears the window's grid so that the
    /// maps lose their parent, sets CanClose before Close, and then moves every map back to the
    /// grid handlers. Placing the maps back in cells is left to other code.
    /// </summary>
    private void ReAttachMaps()
    {
      if (ScaledMap != null) Map_OnResMapRequest(ScaledMap, null);
      if (WindowMap == null) return;

      WindowMap.popupMapSetup.IsOpen = false;
      WindowMap.borderMapSetup.Child = null;
      WindowMap.gridMain.Children.Clear();
      WindowMap.CanClose = true;
      WindowMap.Close();
      WindowMap = null;

      foreach (Map map in ListUCMap)
      {
        SetPopMapEvents(map, false);
      }
    }

    /// <summary>
    /// Both handler variants are unsubscribed first, since removing an unsubscribed delegate does
    /// nothing, so repeated calls never subscribe a handler twice. Editing is allowed only for grid
    /// maps, and only once ContextMenuCanvas exists.
    /// </summary>
    private void SetPopMapEvents(Map map, bool isPop)
    {
      map.OnChangeMapRequest -= Map_OnChangeMapRequest;
      map.OnChangeMapRequest -= PopMap_OnChangeMapRequest;
      map.OnCloseMapRequest -= Map_OnCloseMapRequest;
      map.OnCloseMapRequest -= PopMap_OnCloseMapRequest;
      map.OnCameraRemoved -= Map_OnCameraRemoved;
      map.OnCameraRemoved -= PopMap_OnCameraRemoved;
      if (isPop)
      {
        map.OnChangeMapRequest += PopMap_OnChangeMapRequest;
        map.OnCloseMapRequest += PopMap_OnCloseMapRequest;
        map.OnCameraRemoved += PopMap_OnCameraRemoved;
      }
      else
      {
        map.OnChangeMapRequest += Map_OnChangeMapRequest;
        map.OnCloseMapRequest += Map_OnCloseMapRequest;
        map.OnCameraRemoved += Map_OnCameraRemoved;
      }
      if (map.ContextMenuCanvas != null) map.SetEditable(!isPop);
    }
    #endregion E-memp Methods & Functions

    #region Drop Zone
    /// <summary>
    /// Rebuilds the drop grid for a layout id. Ids 40, 60, 90, 160 and 240 are divided by 10 to
    /// give shownLayoutId. Ids 6, 12, 20, 24, 32, 36, 48, 60, 90 and 240 get fixed column-by-row
    /// shapes; other ids get a square grid.
    /// </summary>
    private void OpenDropZone(int layoutId)
    {
      int shownLayoutId = layoutId;

      switch (layoutId)
      {
        case 40:
        case 60:
        case 90:
        case 160:
        case 240:
          shownLayoutId = layoutId / 10;
          break;
      }

      grDrop.Children.Clear();
      grDrop.RowDefinitions.Clear();
      grDrop.ColumnDefinitions.Clear();

      int rowCh = shownLayoutId;

      if (layoutId == 6)
      {
        for (int i = 0; i < 3; i++)
        {
          grDrop.ColumnDefinitions.Add(new ColumnDefinition());
        }
        for (int i = 0; i < 2; i++)
        {
          grDrop.RowDefinitions.Add(new RowDefinition());
        }
      }
      else if (layoutId == 12 || layoutId == 60 || layoutId == 90)
      {
        for (int i = 0; i < 4; i++)
        {
          grDrop.ColumnDefinitions.Add(new ColumnDefinition());
        }
        for (int i = 0; i < 3; i++)
        {
          grDrop.RowDefinitions.Add(new RowDefinition());
        }
      }
      else if (layoutId == 20)
      {
        for (int i = 0; i < 5; i++)
        {
          grDrop.ColumnDefinitions.Add(new ColumnDefinition());
        }
        for (int i = 0; i < 4; i++)
        {
          grDrop.RowDefinitions.Add(new RowDefinition());
        }
      }
      else if (layoutId == 24)
      {
        for (int i = 0; i < 6; i++)
        {
          grDrop.ColumnDefinitions.Add(new ColumnDefinition());
        }
        for (int i = 0; i < 4; i++)
        {
          grDrop.RowDefinitions.Add(new RowDefinition());
        }
      }
      else if (layoutId == 32)
      {
        for (int i = 0; i < 8; i++)
        {
          grDrop.ColumnDefinitions.Add(new ColumnDefinition());
        }
        for (int i = 0; i < 4; i++)
        {
          grDrop.RowDefinitions.Add(new RowDefinition());
        }
      }
      else if (layoutId == 240 || layoutId == 36)
      {
        for (int i = 0; i < 8; i++)
        {
          grDrop.ColumnDefinitions.Add(new ColumnDefinition());
        }
        for (int i = 0; i < 6; i++)
        {
          grDrop.RowDefinitions.Add(new RowDefinition());
        }
      }
      else if (layoutId == 48)
      {
        for (int i = 0; i < 8; i++)
        {
          grDrop.ColumnDefinitions.Add(new ColumnDefinition());
        }
        for (int i = 0; i < 6; i++)
        {
          grDrop.RowDefinitions.Add(new RowDefinition());
        }
      }
      else
      {
        // Ids 13 and 8 use a 16-cell square, 40 uses 9 and 160 uses 36. Any other id uses its own
        // value, for example 64 gives 8 by 8.
        if (layoutId == 13 || layoutId == 8)
          rowCh = 16;
        else if (layoutId == 40)
          rowCh = 9;
        else if (layoutId == 160)
          rowCh = 36;

        // Convert.ToInt32 rounds the square root, so a non-square count such as 10 gives 3 by 3
        // and 3 gives 2 by 2.
        int sqrtLayout = Convert.ToInt32(Math.Sqrt(Convert.ToDouble(rowCh)));

        for (int i = 0; i < sqrtLayout; i++)
        {
          grDrop.RowDefinitions.Add(new RowDefinition());
          grDrop.ColumnDefinitions.Add(new ColumnDefinition());
        }
      }

      // PrepareDropZone gets the original layout id, not shownLayoutId, and the live overlay popup
      // is then closed.
      PrepareDropZone(layoutId);
      popupLiveOverlay.IsOpen = false;
    }
    #endregion Drop Zone
  }
}
