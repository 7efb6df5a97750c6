/*
 * Lists maps stored in the database, adds a map from an image file, renames it and deletes it.
 * Each map is a privilege_area row joined to a privilege_floor row, and a new map creates both
 * rows. The floor row holds the re-encoded image bytes, and the area path is a rectangle the size
 * of the image. Every change runs through DA and then calls LoadMapList, which rebuilds ListMap
 * and refreshes lbMap. Deletion also strips the area id from the comma-separated "sampp" file in
 * the application base directory. PopupMap reads and writes that same file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using DataAccessLibrary;
using VMS.CustomMessageBox.WPFControls;
using System.Collections;
using System.Diagnostics;

namespace VMS
{
    /// <summary>
    /// Interaction logic for MapSetup.xaml
    /// </summary>
    /// 
    public partial class MapSetup : UserControl
    {
        private DataAccess DA;
        /// <summary>
        /// Filled only by LoadMapList and bound to lbMap as its ItemsSource; a List raises no
        /// change notifications, so the listbox is refreshed explicitly after each reload.
        /// </summary>
        List<MapInfo> ListMap;

        public Border BorderOwner;
        /// <summary>
        /// IsPop is only read here: when true, deletion also refuses maps whose area id is listed
        /// in the sampp file.
        /// </summary>
        public Boolean IsNew = false, IsPop = false;

        /// <summary>
        /// Put into the emap_live query without quotes, so it has to be text that the database
        /// accepts as a numeric literal.
        /// </summary>
        private String StrUserId;
        private Hashtable HtLang;

        /// <summary>
        /// htLang must contain every key read here and in the handlers; a missing key gives null
        /// from the Hashtable indexer, and ToString then throws NullReferenceException.
        /// </summary>
        public MapSetup(string userId, string dbClass, Hashtable htLang)
        {
            InitializeComponent();

            HtLang=htLang;
            StrUserId = userId;
            ListMap = new List<MapInfo>();
            DA = new DataAccess(dbClass, "");

            txtLiveSelect.Text = htLang["MW:uiSelBlock"].ToString();
            txtLiveOr.Text = htLang["MW:uiOr"].ToString();
            txtLiveWindow.Text = htLang["MW:uiMapLiveWindow"].ToString() + ":";
            btnMapLive.ToolTip = htLang["MW:uiMapLiveWindow"].ToString();
            lblMapName.Text = htLang["MW:uiMapName"].ToString();
            btnAddMap.ToolTip = htLang["MW:uiAddMap"].ToString();
            btnCancelMap.ToolTip = htLang["MW:btnCancelSelectGroup"].ToString();
            btnRenameOk.ToolTip = htLang["MW:btnOkSelectGroup"].ToString();
            btnRenameCancel.ToolTip = htLang["MW:btnCancelSelectGroup"].ToString();
        }

        /// <summary>
        /// Loaded can fire again each time the control re-enters the visual tree, and each time the
        /// list is rebuilt from the database.
        /// </summary>
        private void MapSetup_Loaded(object sender, RoutedEventArgs e)
        {
            LoadMapList();
        }

        /// <summary>
        /// One MapInfo is built per area row, and its display name comes from area_name, not
        /// floor_name; because of the LEFT JOIN, areas without a matching floor are still listed.
        /// </summary>
        private void LoadMapList()
        {
          ListMap.Clear();

            string strQuery = "SELECT area_id, area_name, floor.floor_id, floor_name FROM privilege_area AS area" +
                                " LEFT JOIN privilege_floor AS floor ON area.floor_id = floor.floor_id";

            DataSet dsMap = DA.GetInfoData(strQuery);
            // When the query yields no table, the list stays empty but is still rebound.
            if (dsMap.Tables.Count > 0)
            {
                DataTable dtMap = dsMap.Tables[0];
                for (int i = 0; i < dtMap.Rows.Count; i++)
                {
                    DataRow r = dtMap.Rows[i];
                    ListMap.Add(new MapInfo(r["floor_id"].ToString(), r["area_id"].ToString(), r["area_name"].ToString()));
                    Debug.WriteLine(r["area_name"].ToString());
                }
            }

            lbMap.ItemsSource = ListMap;
            lbMap.Items.Refresh();
        }

        /// <summary>
        /// The checks run in order: the count limit, then an empty name, then a duplicate name; the
        /// file dialog opens only when all of them pass.
        /// </summary>
        private void btnAddMap_Click(object sender, RoutedEventArgs e)
        {
            // Adding stops once 64 maps exist; that is also the largest count PopupMap lays out
            // (an 8 by 8 grid).
            if (ListMap.Count > 63)
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgMaxMap"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Information);
                return;
            }
            else if (txtMapName.Text == "")
            {
                // An empty map name is reported with the msgInvalidUserName text.
                WPFMessageBox.Show("Message", HtLang["MW:msgInvalidUserName"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Exclamation);
                txtMapName.Focus();
                return;
            }
            else if (IsMapNameExist(txtMapName.Text))
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgMapExist"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Exclamation);
                txtMapName.Focus();
            }
            else
            {
                OpenFileDialog OpenImage = new OpenFileDialog();
                OpenImage.CheckFileExists = true;
                OpenImage.CheckPathExists = true;
                OpenImage.Filter = HtLang["MW:uiImageFiles"].ToString() + " (*.bmp, *.gif, *.jpg, *.jpeg, *.png)|*.bmp;*.gif;*.jpg;*.jpeg;*.png";
                OpenImage.Multiselect = false;
                OpenImage.Title = HtLang["MW:uiSelImage"].ToString();
                OpenImage.ValidateNames = true;

                // ShowDialog returns a nullable bool, so a cancelled dialog (false or null) adds
                // nothing.
                if (OpenImage.ShowDialog() == true)
                {
                    AddNewMap(txtMapName.Text, OpenImage.FileName);
                }
            }
        }

        /// <summary>
        /// Counts privilege_floor rows whose floor_name equals the name exactly, with single quotes
        /// doubled for the SQL literal; any count other than "0" means the name is taken.
        /// </summary>
        private bool IsMapNameExist(String name)
        {
            string strQuery = String.Format("SELECT COUNT(floor_name) AS cnt FROM privilege_floor WHERE floor_name = '{0}'", name.Replace("'", "''"));

            if (DA.GetInfoData(strQuery).Tables[0].Rows[0]["cnt"].ToString() != "0")
                return true;
            else
                return false;
        }

        /// <summary>
        /// Wraps the bytes in a MemoryStream rewound to the start and sets it as StreamSource
        /// between BeginInit and EndInit.
        /// </summary>
        private static BitmapImage BitmapImageFromByteArray(byte[] bytes)
        {
            MemoryStream memoryStream = new MemoryStream(bytes);
            memoryStream.Seek(0, SeekOrigin.Begin);

            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = memoryStream;
            bitmapImage.EndInit();

            return bitmapImage;
        }

        /// <summary>
        /// Loads the file with System.Drawing, re-encodes it, and makes sure a building exists. It
        /// then inserts the floor with the image and the matching area, and reloads the list.
        /// </summary>
        private void AddNewMap(String mapName,String fileName)
        {
            System.Drawing.Image img = System.Drawing.Image.FromFile(fileName);
            // JPEG is the default, so a raw format matching none of BMP, GIF, JPEG or PNG is saved
            // as JPEG.
            System.Drawing.Imaging.ImageFormat format = System.Drawing.Imaging.ImageFormat.Jpeg;
            System.Drawing.Size size = img.Size;

            if (System.Drawing.Imaging.ImageFormat.Bmp.Equals(img.RawFormat))
	        {
                format = System.Drawing.Imaging.ImageFormat.Bmp;
	        }
            else if (System.Drawing.Imaging.ImageFormat.Gif.Equals(img.RawFormat))
	        {
                format = System.Drawing.Imaging.ImageFormat.Gif;
	        }

            if (System.Drawing.Imaging.ImageFormat.Jpeg.Equals(img.RawFormat))
	        {
                format = System.Drawing.Imaging.ImageFormat.Jpeg;
	        }
            else if (System.Drawing.Imaging.ImageFormat.Png.Equals(img.RawFormat))
	        {
                format = System.Drawing.Imaging.ImageFormat.Png;
	        }

            // Pixel size of the loaded image; it becomes the area outline below.
            int iWidth = size.Width;
            int iHeight = size.Height;

            byte[] imageData;
            using (MemoryStream oMemoryStream = new MemoryStream())
            {
                // save image to stream
                img.Save(oMemoryStream, format);
                // fill byte[] with data from the stream
                imageData = oMemoryStream.ToArray();
                var b = BitmapImageFromByteArray(imageData);

                // building id
                int iBuildingId = 1;
                // The map is attached to the building with the lowest building_id.
                string strQuery = "SELECT building_id FROM privilege_building ORDER BY building_id LIMIT 1";
                DataTable dtBuilding = DA.GetInfoData(strQuery).Tables[0];
                if (dtBuilding.Rows.Count > 0)
                {
                    iBuildingId = Convert.ToInt32(dtBuilding.Rows[0]["building_id"]);
                }
                else
                {
                    // insert default building 'Building 1'
                    strQuery = "INSERT INTO privilege_building (building_name) VALUES ('Building 1')";
                    // When no building exists yet, one named 'Building 1' is created and its id is
                    // read back as the largest building_id.
                    DA.AddInfoData(strQuery);

                    // get the last building id
                    strQuery = "SELECT MAX(building_id) AS lastId FROM privilege_building";
                    iBuildingId = Convert.ToInt32(DA.GetInfoData(strQuery).Tables[0].Rows[0]["lastId"]);
                }

                // insert new map to privilege_floor
                strQuery = String.Format("INSERT INTO privilege_floor (floor_name, floor_underground, building_id, floor_image) VALUES ('{0}', 0, {1}, @floor_image)", mapName.Replace("'", "''"), iBuildingId);

                // AddMapInfoData receives the image bytes together with the query that names
                // @floor_image.
                DA.AddMapInfoData(strQuery, imageData);                

                // insert new map to privilege_area
                String strPath = String.Format("0 0,{0} 0,{0} {1},0 {1}", iWidth, iHeight);
                // The new floor's id is taken as the largest floor_id after the insert, and the
                // area row is linked to it.
                strQuery = "SELECT MAX(floor_id) AS lastId FROM privilege_floor";
                int iFloorId = int.Parse(DA.GetInfoData(strQuery).Tables[0].Rows[0]["lastId"].ToString());
                strQuery = String.Format("INSERT INTO privilege_area (area_name, area_path, floor_id) VALUES ('{0}', '{1}', {2})", mapName.Replace("'", "''"), strPath, iFloorId);

                DA.AddMapInfoData(strQuery, imageData);

            }

            // Reloaded after the using block, so the list shows the new map.
            LoadMapList();
        }

        /// <summary>
        /// True when emap_live has a row for this user with map_id equal to the map's area id; the
        /// delete handler uses it as a guard.
        /// </summary>
        private bool IsMapOpen(MapInfo map)
        {
            string strQuery = String.Format("SELECT COUNT(map_id) FROM emap_live WHERE user_id = {0} AND map_id = {1}", StrUserId, map.AreaId);

            int iCount = Convert.ToInt32(DA.GetInfoData(strQuery).Tables[0].Rows[0][0]);

            if (iCount > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Reads the sampp file as comma-separated area ids and checks for an exact match; a
        /// missing or empty file returns false.
        /// </summary>
        private bool IsMapPop(MapInfo map)
        {
            string sAppCfg = "";

            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "sampp"))
            {
                sAppCfg = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "sampp");
            }

            if (sAppCfg == "")
            {
                return false;
            }
            else
            {
                String[] arrSetting = sAppCfg.Split(',');

                foreach (String s in arrSetting)
                {
                    if (s == map.AreaId)
                        return true;
                }

                return false;
            }

        }

        /// <summary>
        /// Renames the floor and the area in one batch, so the name checked by IsMapNameExist and
        /// the name shown in the list stay the same. It then reloads and closes the rename popup.
        /// </summary>
        private void RenameMap(MapInfo map, String name)
        {
            List<String> strSQL = new List<string>();

            string strQuery = String.Format("UPDATE privilege_floor SET floor_name = '{0}' WHERE floor_id = {1}", name.Replace("'", "''"), map.FloorId);
            strSQL.Add(strQuery);


            strQuery = String.Format("UPDATE privilege_area SET area_name = '{0}' WHERE area_id = {1}", name.Replace("'", "''"), map.AreaId);
            strSQL.Add(strQuery);

            DA.UpdateBatchInfoData(strSQL);

            LoadMapList();
            popupRenameMap.IsOpen = false;
        }

        /// <summary>
        /// Deletes the floor, the area, its device mappings and its emap_live rows in one batch,
        /// then removes the area id from the sampp file.
        /// </summary>
        private void DeleteMap(MapInfo map)
        {
            List<String> strSQL = new List<string>();

            String strQuery = "DELETE FROM privilege_floor WHERE floor_id = " + map.FloorId;
            strSQL.Add(strQuery);

            strQuery = "DELETE FROM privilege_area WHERE area_id = " + map.AreaId;
            strSQL.Add(strQuery);

            strQuery = "DELETE FROM privilege_device_area_mapping WHERE area_id = " + map.AreaId;
            strSQL.Add(strQuery);

            strQuery = "DELETE FROM emap_live WHERE map_id = " + map.AreaId;
            strSQL.Add(strQuery);

            DA.UpdateBatchInfoData(strSQL);

            string sAppCfg = "";

            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "sampp"))
            {
                sAppCfg = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "sampp");
            }

            // The file is rewritten only when it had content; with "3,7,9" and area 7, the loop
            // builds "3,9," and TrimEnd leaves "3,9".
            if (sAppCfg != "")
            {
                String[] arrSetting = sAppCfg.Split(',');
                String strNew = "";

                foreach (String s in arrSetting)
                {
                    if (s != map.AreaId)
                        strNew = strNew + s + ",";
                }

                strNew = strNew.TrimEnd(',');

                File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "sampp", strNew);
            }

            LoadMapList();
        }

        /// <summary>
        /// The button sits inside a list item, so ContainerFromElement finds its ListBoxItem. The
        /// item's MapInfo is stored in txtRename.Tag for btnRenameOk_Click to read.
        /// </summary>
        private void btnRenameMap_Click(object sender, RoutedEventArgs e)
        {
            var Item = (ListBoxItem)lbMap.ContainerFromElement((Button)sender);
            MapInfo map = (MapInfo)Item.Content;

            txtRename.Tag = map;
            txtRename.Text = map.Name;
            popupRenameMap.IsOpen = true;

            txtRename.Focus();
            txtRename.SelectAll();
        }

        /// <summary>
        /// Enter raises the OK button's Click event, so keyboard confirmation goes through the same
        /// checks as a mouse click.
        /// </summary>
        private void txtRename_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                btnRenameOk.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Uses the same checks as adding; keeping the current name fails too, because that name
        /// already exists in privilege_floor.
        /// </summary>
        private void btnRenameOk_Click(object sender, RoutedEventArgs e)
        {
            if (txtRename.Text == "")
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgInvalidUserName"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Exclamation);
                txtRename.Focus();
                return;
            }
            else if (IsMapNameExist(txtRename.Text))
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgMapExist"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Exclamation);
                txtRename.Focus();
            }
            else
            {
                RenameMap((MapInfo)txtRename.Tag, txtRename.Text);
            }
        }

        private void btnRenameCancel_Click(object sender, RoutedEventArgs e)
        {
            popupRenameMap.IsOpen = false;
        }

        /// <summary>
        /// A map that this user has open in a live window, or (when IsPop) one listed in the sampp
        /// file, gets the same msgMapOpen warning and is kept; any other map is deleted only after
        /// a Yes answer.
        /// </summary>
        private void btnDeleteMap_Click(object sender, RoutedEventArgs e)
        {
            var Item = (ListBoxItem)lbMap.ContainerFromElement((Button)sender);
            MapInfo map = (MapInfo)Item.Content;

            if (IsMapOpen(map))
            {
                WPFMessageBoxResult result = WPFMessageBox.Show("Message", HtLang["MW:msgMapOpen"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Exclamation);
            }
            else if (IsPop && IsMapPop(map))
            {
                WPFMessageBoxResult result = WPFMessageBox.Show("Message", HtLang["MW:msgMapOpen"].ToString(), WPFMessageBoxButtons.Ok, WPFMessageBoxImage.Exclamation);
            }
            else
            {
                WPFMessageBoxResult result = WPFMessageBox.Show("Confirmation", HtLang["MW:msgDeleteMap"].ToString() + ": '" + map.Name + "'?", WPFMessageBoxButtons.YesNo, WPFMessageBoxImage.Question);
                if (result == WPFMessageBoxResult.Yes)
                {
                    DeleteMap(map);
                }
            }
        }

        // Map setup
        private void Image_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as Image).Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/newwin_blue.png"));
        }

        /// <summary>
        /// Restores the white icon that Image_MouseEnter swapped for the blue one.
        /// </summary>
        private void Image_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as Image).Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/newwin_white.png"));
        }

    }
}
