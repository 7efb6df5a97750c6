/*
 * A WPF user control that shows one device's health: name, IP, disk, power and fan status, a
 * header colored by device state, and a grid of channel tiles. The constructor keeps the language
 * table, lays out and fills the tiles through UpdateBlock, then sets the field labels from the
 * table. UpdateBlock builds the grid and tiles only when the grid is empty and keeps the tiles in
 * index-aligned lists; later calls rewrite text and colors in those same tiles. The header mouse
 * handlers pick colors from the stored state, and clicks raise OnClick with the device Id or
 * OnRecData with the Id and the shown name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace HealthCheck
{
    public partial class Block : UserControl
    {
        /// <summary>
        /// Both arguments are loosely typed: OnClick passes the clicked element as sender and the
        /// device Id as data, while OnRecData passes the Id as sender and the device name as data.
        /// </summary>
        public delegate void BlockEventHandler(object sender, Object data);
        public event BlockEventHandler OnClick;
        public event BlockEventHandler OnRecData;
        /// <summary>
        /// Device identifier from the last update, sent out through both events.
        /// </summary>
        int Id;
        public int Chs;
        /// <summary>
        /// Device state from the last update, read by the mouse handlers to decide the hover and
        /// restore colors.
        /// </summary>
        string Stat;
        BrushConverter BrushConvert;
        /// <summary>
        /// The tile lists are created together in UpdateBlock's first branch, and entry i in each
        /// belongs to channel i of data.ListChannel; the update branch relies on this alignment.
        /// </summary>
        public List<Border> ListBorder;
        List<StackPanel> ListPanel;
        public List<TextBlock> ListChNum;
        public List<TextBlock> ListChStat;
        Hashtable HtLang;

        /// <summary>
        /// Block Initialization()
        /// </summary>
        /// <param name="data"></param>
        public Block(MainBlockData data, Hashtable htLang)
        {
            // Must run first, because every step below writes to named elements defined in the
            // markup.
            this.InitializeComponent();
            HtLang = htLang;
            BrushConvert = new BrushConverter();
            // Runs after BrushConvert is created, since the state colors and tile backgrounds are
            // parsed with it.
            UpdateBlock(data);
            // Each key must exist in htLang: a missing key makes the Hashtable indexer return null
            // and ToString then throws.
            txtNameLabel.Text = htLang["MW:DeviceNameColumn"].ToString();
            txtIpLabel.Text = htLang["MW:IPAddrColumnDev"].ToString();
            txtHddLabel.Text = htLang["HC:uiHdd"].ToString();
            txtHddStatLabel.Text = htLang["HC:uiHddStat"].ToString();
            txtPwrStatLabel.Text = htLang["HC:uiPower"].ToString();
            txtFanStatLabel.Text = htLang["HC:uiFan"].ToString();
        }

        /// <summary>
        /// Block update function()
        /// </summary>
        /// <param name="data"></param>
        public void UpdateBlock(MainBlockData data)
        {
            Id = data.Id;
            Stat = data.Stat;
            txtName.Text = data.Name;
            txtIp.Text = data.Ip;
            txtHdd.Text = data.Hdd;
            txtHddStat.Text = data.HddStat;
            txtPwrStat.Text = data.PwrStat;
            txtFanStat.Text = data.FanStat;

            // A state outside these four leaves the header background as it was; these colors must
            // match the ones panelTop_MouseLeave restores.
            switch (data.Stat)
            {
                case "Normal":
                    panelTop.Background = (SolidColorBrush)BrushConvert.ConvertFrom("#FF333333");
                    break;
                case "Backup":
                    panelTop.Background = (SolidColorBrush)BrushConvert.ConvertFrom("#FF1934BE");
                    break;
                case "Error":
                    panelTop.Background = (SolidColorBrush)BrushConvert.ConvertFrom("#FFDD0000");
                    break;
                case "Offline":
                    panelTop.Background = (SolidColorBrush)BrushConvert.ConvertFrom("#FF000000");
                    break;
                default:
                    break;
            }

            int chs = data.ListChannel.Count;
            Chs = chs;
            // The grid shape and the number of tiles are fixed on this first pass; later calls
            // only refresh the existing tiles.
            if (gridChannels.Children.Count == 0) // Create first time only; When UpdateBlock first time only.
            {
                // One row always; rows hold up to eight tiles, and every band of eight channels
                // past 16 adds a row and 45 units of height. Example: 20 channels add rows for >8
                // and >16, giving 3 rows, block height 185 and channel row 135. With 9 to 16
                // channels two rows exist and no height is set here.
                gridChannels.RowDefinitions.Add(new RowDefinition());
                if (chs > 8)
                {
                    gridChannels.RowDefinitions.Add(new RowDefinition());
                    if (chs > 16)
                    {
                        gridChannels.RowDefinitions.Add(new RowDefinition());
                        gridBlock.Height = 185;
                        rowChannels.Height = new GridLength(135);
                    }
                    if (chs > 24)
                    {
                        gridChannels.RowDefinitions.Add(new RowDefinition());
                        gridBlock.Height = 230;
                        rowChannels.Height = new GridLength(180);
                    }
                    if (chs > 32)
                    {
                        gridChannels.RowDefinitions.Add(new RowDefinition());
                        gridBlock.Height = 275;
                        rowChannels.Height = new GridLength(225);
                    }
                    if (chs > 40)
                    {
                        gridChannels.RowDefinitions.Add(new RowDefinition());
                        gridBlock.Height = 320;
                        rowChannels.Height = new GridLength(270);
                    }
                    if (chs > 48)
                    {
                        gridChannels.RowDefinitions.Add(new RowDefinition());
                        gridBlock.Height = 365;
                        rowChannels.Height = new GridLength(315);
                    }
                    if (chs > 56)
                    {
                        gridChannels.RowDefinitions.Add(new RowDefinition());
                        gridBlock.Height = 410;
                        rowChannels.Height = new GridLength(360);
                    }
                }
                else
                {
                    // Eight or fewer channels fit in one row: block 95 high, channel row 45.
                    gridBlock.Height = 95;
                    rowChannels.Height = new GridLength(45);
                }

                // Four columns always, widened to eight when there are more than four channels;
                // with four or fewer the block shrinks to 220 wide.
                for (int i = 0; i < 4; i++)
                {
                    gridChannels.ColumnDefinitions.Add(new ColumnDefinition());
                }
                if (chs > 4)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        gridChannels.ColumnDefinitions.Add(new ColumnDefinition());
                    }
                }
                else
                {
                    gridBlock.Width = 220;
                    gridBlock.MinWidth = 220;
                }
                ListBorder = new List<Border>();
                ListPanel = new List<StackPanel>();
                ListChNum = new List<TextBlock>();
                ListChStat = new List<TextBlock>();

                int count = 0;
                // Tiles are placed row by row, left to right, and count stops creating tiles once
                // every channel has one, so trailing cells stay empty. Example: 6 channels give 1
                // row and 8 columns, filling columns 0 to 5 and leaving 6 and 7 empty.
                for (int i = 0; i < gridChannels.RowDefinitions.Count; i++)
                {
                    for (int k = 0; k < gridChannels.ColumnDefinitions.Count; k++)
                    {
                        if (count < chs)
                        {
                            TextBlock t1 = new TextBlock
                            {
                                Foreground = (SolidColorBrush)BrushConvert.ConvertFrom("#FF304468"),
                                FontWeight = FontWeights.Bold,
                                Text = data.ListChannel[count].Ch.ToString(),
                            };
                            ListChNum.Add(t1);

                            TextBlock t2 = new TextBlock();
                            t2.Foreground = (SolidColorBrush)BrushConvert.ConvertFrom("#FF304468");
                            // An offline channel shows no status text and carries its state as
                            // tooltip; any other channel shows its state and has its name as
                            // tooltip. The update branch below applies the same rule.
                            if (data.ListChannel[count].Stat == "Offline")
                            {
                                t2.Text = "";
                                t2.ToolTip = data.ListChannel[count].Stat;
                            }
                            else
                            {
                                t2.Text = data.ListChannel[count].Stat;
                                t2.ToolTip = data.ListChannel[count].Name;
                            }
                            ListChStat.Add(t2);

                            StackPanel sp = new StackPanel
                            {
                                Orientation = Orientation.Vertical
                            };
                            sp.Children.Add(t1);
                            sp.Children.Add(t2);
                            ListPanel.Add(sp);

                            // Light must be a string BrushConverter accepts, such as a #AARRGGBB
                            // color, or ConvertFrom throws while the tile is built.
                            Border b1 = new Border
                            {
                                Margin = new Thickness(2),
                                Padding = new Thickness(5),
                                CornerRadius = new CornerRadius(3),
                                Background = (SolidColorBrush)BrushConvert.ConvertFrom(data.ListChannel[count].Light),
                                Child = sp
                            };
                            ListBorder.Add(b1);
                            // k is the column and i the row, matching the row-major fill order.
                            Grid.SetColumn(b1, k);
                            Grid.SetRow(b1, i);
                            gridChannels.Children.Add(b1);
                            count++;
                        }
                    }
                }
            }
            else
            {
                // Refreshes in place by position, so channel i in the new data is written into the
                // tile built for channel i on the first call.
                for (int i = 0; i < chs; i++)
                {
                    ListChNum[i].Text = data.ListChannel[i].Ch.ToString();
                    if (data.ListChannel[i].Stat == "Offline")
                    {
                        ListChStat[i].Text = "";
                        ListChStat[i].ToolTip = data.ListChannel[i].Stat;
                    }
                    else
                    {
                        ListChStat[i].Text = data.ListChannel[i].Stat;
                        ListChStat[i].ToolTip = data.ListChannel[i].Name;
                    }
                    ListBorder[i].Background = (SolidColorBrush)BrushConvert.ConvertFrom(data.ListChannel[i].Light);
                }
            }
        }

        /// <summary>
        /// Builds a phrase table for the given language name, then substitutes every entry into
        /// strTxt; an unrecognized language leaves the table empty and returns the text unchanged.
        /// Example: lang "English" and "Ch1 Vloss" give "Ch1 VLOSS".
        /// </summary>
        private string TranslateHealthCheck(string strTxt, string lang)
        {
            Dictionary<string, string> list = new Dictionary<string, string>();

            // Lowercased so that "English", "english" and "ENGLISH" select the same case.
            lang = lang.ToLower();
            switch (lang)
            {
                case "english":
                    list.Add("Vloss", "VLOSS");
                    list.Add("Recover", "Recovering");
                    break;
                case "chinese":
                    list.Add("Offline", "離線");
                    list.Add("OK", "良好");
                    list.Add("Fail", "故障");
                    list.Add("Rebuild", "重建");
                    list.Add("None", "未插卡");
                    list.Add("Error", "錯誤");
                    list.Add("Full", "已滿");
                    list.Add("Vloss", "影像遺失");
                    list.Add("Recover", "影像接回");
                    list.Add("SD Card", "安全數位卡");
                    list.Add("Fan", "風扇");
                    list.Add("Power", "電源");
                    list.Add("HDD", "硬碟");
                    list.Add("Motion", "移動");
                    list.Add("Online", "在線");
                    list.Add("Trigger", "觸發");
                    break;
                case "czech":
                    list.Add("Offline", "Odpojeno");
                    list.Add("OK", "OK");
                    list.Add("Fail", "Fail");
                    list.Add("Rebuild", "Rebuild");
                    list.Add("None", "None");
                    list.Add("Error", "Chyba");
                    list.Add("Full", "Full");
                    list.Add("Vloss", "Ztráta");
                    list.Add("Recover", "Obnovování");
                    list.Add("SD Card", "SD Card");
                    list.Add("Fan", "Větrák");
                    list.Add("Power", "Napájení");
                    list.Add("HDD", "HDD");
                    list.Add("Motion", "Pohyb");
                    list.Add("Online", "Online");
                    list.Add("Trigger", "Trigger");
                    break;
                case "french":
                    list.Add("Offline", "Déconnectée");
                    list.Add("OK", "OK");
                    list.Add("Fail", "Fail");
                    list.Add("Rebuild", "Rebuild");
                    list.Add("None", "None");
                    list.Add("Error", "Erreur");
                    list.Add("Full", "Full");
                    list.Add("Vloss", "Perte vidéo");
                    list.Add("Recover", "Recouvrement en cours");
                    list.Add("SD Card", "SD Card");
                    list.Add("Fan", "Ventil");
                    list.Add("Power", "ALIM");
                    list.Add("HDD", "HDD");
                    list.Add("Motion", "Mouvement");
                    list.Add("Online", "En ligne");
                    list.Add("Trigger", "Trigger");
                    break;
                case "russian":
                    list.Add("Offline", "Off line");
                    list.Add("OK", "OK");
                    list.Add("Fail", "Fail");
                    list.Add("Rebuild", "Rebuild");
                    list.Add("None", "None");
                    list.Add("Error", "Ошибка");
                    list.Add("Full", "Full");
                    list.Add("Vloss", "Потеря видеосигнала");
                    list.Add("Recover", "Восстановление");
                    list.Add("SD Card", "SD Card");
                    list.Add("Fan", "Вентилятор");
                    list.Add("Power", "Питание (PWR)");
                    list.Add("HDD", "HDD");
                    list.Add("Motion", "Движение");
                    list.Add("Online", "онлайн");
                    list.Add("Trigger", "Trigger");
                    break;
                default:
                    break;
            }

            // Replace works on substrings, so a key is swapped wherever it occurs, including
            // inside longer words, and a later key can also match text an earlier substitution
            // produced.
            foreach (KeyValuePair<String, String> kvp in list)
            {
                strTxt = strTxt.Replace(kvp.Key, kvp.Value);
            }

            return strTxt;
        }

        /// <summary>
        /// Lightens the header on hover unless the device is offline; only a StackPanel sender is
        /// recolored.
        /// </summary>
        private void panelTop_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Stat != "Offline")
            {
                if (sender is StackPanel)
                    (sender as StackPanel).Background = (SolidColorBrush)BrushConvert.ConvertFrom("#FF424242");
            }
        }

        private void panelTop_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Stat != "Offline")
            {
                // Restores the same colors UpdateBlock sets for Backup and Error; every other
                // state falls back to the Normal color. Offline is skipped, so its header keeps
                // the color UpdateBlock gave it.
                if (sender is StackPanel)
                    (sender as StackPanel).Background = (SolidColorBrush)BrushConvert.ConvertFrom(Stat == "Backup" ? "#FF1934BE" : Stat == "Error" ? "#FFDD0000" : "#FF333333");
            }
        }

        private void panelTop_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The event is raised without a null check, so a handler must be attached before the
            // header can be clicked.
            this.OnClick(sender, Id);
        }

        private void btnRecData_Click(object sender, RoutedEventArgs e)
        {
            // The Id goes in the sender slot and the displayed name in the data slot.
            this.OnRecData(Id, txtName.Text);
        }
    }
}
