/*
 * Draws one channel's recording history as two tubes. The date tube has one equal-width column per
 * day, coloured by that day's status. Clicking a day with mixed status fills a detail time tube
 * whose segments are sized by their share of 24 hours. The click, hover and close handlers share
 * two fields. BorderSelected is the highlighted day and DateCurrentDetail is the day shown in the
 * detail. They move each day border between normal, hover and selected looks. The hover handlers
 * are removed while a border is selected and re-added when it returns to normal.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;

namespace HealthCheck
{
    /// <summary>
    /// Bar.xaml 的交互逻辑
    /// </summary>
    public partial class Bar : UserControl
    {
        #region 參數
        /// <summary>
        /// Each status pairs one of these colour strings with the style of the same colour. The
        /// string goes into the tooltip's Tag next to its text.
        /// </summary>
        const string GREEN_BORDER = "#FF8FC16C";
        const string GOLD_BORDER = "#FFD6AC1C";
        const string SALMON_BORDER = "#FFDB7E5F";
        const string BLUE_BORDER = "#FF167DE6";
        const string SILVER_BORDER = "#FFB6BCC7";

        const string GREEN_STYLE = "GreenBarStyle";
        const string GOLD_STYLE = "GoldBarStyle";
        const string SALMON_STYLE = "SalmonBarStyle";
        const string BLUE_STYLE = "BlueBarStyle";
        const string SILVER_STYLE = "SilverBarStyle";
        const string TOOLTIP_STYLE = "ToolTipStyle";

        System.Windows.Media.BrushConverter BrushConv;
        Brush BrushSalmon;
        /// <summary>
        /// Gold is used for past days and blue for today. The Normal colours are the gradient tops
        /// for the normal and hover looks, and the Sel colours are the tops for the selected look.
        /// </summary>
        Color ColorGold, ColorBlue, ColorGoldNormal, ColorBlueNormal, ColorGoldSel, ColorBlueSel;
        Style StyleGreen, StyleGold, StyleSalmon, StyleBlue, StyleSilver, StyleToolTip;

        /// <summary>
        /// Holds the date whose segments are currently in the detail tube, so a second click on the
        /// same day can be told apart from a click on another day.
        /// </summary>
        DateTime DateCurrentDetail;
        /// <summary>
        /// Holds the border last passed to SetSelected; ClearSelection restores it to the normal
        /// look.
        /// </summary>
        Border BorderSelected;

        SortedDictionary<DateTime, DailyRecords> ChannelRecord;
        #endregion

        #region 實體方法
        public Bar(int iCh, SortedDictionary<DateTime, DailyRecords> channelRecord)
        {
            InitializeComponent();
            #region 建構子內容
            BrushConv = new BrushConverter();
            BrushSalmon = (Brush)BrushConv.ConvertFrom("#FFFD9A70");

            ColorGold = (Color)ColorConverter.ConvertFromString("#FFFFC825");
            ColorBlue = (Color)ColorConverter.ConvertFromString("#FF3899F7");
            ColorGoldNormal = (Color)ColorConverter.ConvertFromString("#FFFFD969");
            ColorBlueNormal = (Color)ColorConverter.ConvertFromString("#FF96C9FB");
            ColorGoldSel = (Color)ColorConverter.ConvertFromString("#FFC1971C");
            ColorBlueSel = (Color)ColorConverter.ConvertFromString("#FF2B74BC");

            StyleGreen = (Style)this.FindResource(GREEN_STYLE);
            StyleGold = (Style)this.FindResource(GOLD_STYLE);
            StyleSalmon = (Style)this.FindResource(SALMON_STYLE);
            StyleBlue = (Style)this.FindResource(BLUE_STYLE);
            StyleSilver = (Style)this.FindResource(SILVER_STYLE);
            StyleToolTip = (Style)this.FindResource(TOOLTIP_STYLE);

            txtCh.Text = "CH " + iCh; 
            ChannelRecord = channelRecord;

            // A channel with no days gets a single NO DATA placeholder instead of date columns.
            if (channelRecord.Count > 0)
            {
                ConstructDateTube();
            }
            else
            {
                PlaceEmptyTube();
            }
            #endregion
        }

        /// <summary>
        /// Walks ChannelRecord in ascending date order, adding one star-width grid column and one
        /// Border per day. The first and last borders are rounded on the outer side, and txtBegin
        /// and txtEnd show those days.
        /// </summary>
        private void ConstructDateTube()
        {
            // 製作date tube
            int iColumnIdx = 0;
            string strStatus;   // 顯示資訊
            string strBorderColor;  // toolTip邊框(用來獨立設定顏色, 反查色碼)
            Style styleBar;
            foreach (KeyValuePair<DateTime, DailyRecords> kvpair in ChannelRecord)
            {
                DailyRecords dailyRec = kvpair.Value;

                #region 將影片資訊加入Bar
                // 先行畫出border, 再把畫面同步更新下去
                gridDateTube.ColumnDefinitions.Add(new ColumnDefinition());   // 加欄數
                Border p_innerBorder = new Border();   // Bar圖型, 每個date區塊代表一天
                Grid.SetColumn(p_innerBorder, iColumnIdx);   // 設行
                // With a single day only this branch runs, so txtEnd keeps its XAML text and the
                // right corners stay square.
                if (iColumnIdx == 0)    // 改txtBegin
                {
                    txtBegin.Text = dailyRec.Date.ToString("MM/dd");
                    // 左半圓角, 右邊直角
                    p_innerBorder.CornerRadius = new CornerRadius(6, 0, 0, 6);
                }
                else if (iColumnIdx == ChannelRecord.Count - 1)    // 改txtEnd
                {
                    txtEnd.Text = dailyRec.Date.ToString("MM/dd");
                    // 左半直角, 右圓角
                    p_innerBorder.CornerRadius = new CornerRadius(0, 6, 6, 0);
                }

                // 由回傳status判斷bar的顯示資訊
                if (dailyRec.Status == 0)   // 該日全段都沒有錄影, 比對背景色
                {
                    // Status 0 is a day with no recording at all and status 1 is a fully recorded
                    // day.
                    strStatus = "Total VLOSS";
                    strBorderColor = SALMON_BORDER;
                    styleBar = this.StyleSalmon;
                }
                else if (dailyRec.Status == 1)     // 該日全段都有錄影
                {
                    strStatus = "Normal";
                    strBorderColor = GREEN_BORDER;
                    styleBar = this.StyleGreen;
                }
                else    // 若為當日則為ongoing; 不是當日則為partial VLOSS
                {
                    // Any other status is a mixed day: today shows as Ongoing in blue and earlier
                    // days as Partial VLOSS in gold. Only these borders get mouse handlers, so
                    // green and salmon days can be neither clicked nor highlighted.
                    if (dailyRec.Date == DateTime.Today.Date)
                    {
                        strStatus = "Ongoing";
                        strBorderColor = BLUE_BORDER;
                        styleBar = this.StyleBlue;
                    }
                    else
                    {
                        strStatus = "Partial VLOSS";
                        strBorderColor = GOLD_BORDER;
                        styleBar = this.StyleGold;
                    }

                    // 滑鼠點選事件
                    p_innerBorder.MouseLeftButtonUp += Border_MouseLeftButtonUp;
                    p_innerBorder.MouseEnter += Border_MouseEnter;
                    p_innerBorder.MouseLeave += Border_MouseLeave;
                }

                // 放入額外資訊
                p_innerBorder.Tag = dailyRec;
                // The Tag holds the day's DailyRecords so the click and visual-state handlers can
                // get the date back from the sender.
                p_innerBorder.Style = styleBar;
                p_innerBorder.ToolTip = new ToolTip()
                {
                    Style = this.StyleToolTip,
                    Content = dailyRec.Date.ToString("yyyy-MM-dd") + "\n" + "(" + strStatus + ")",
                    Tag = strBorderColor
                };

                // 將內層Border加入grid中, 並更新UI
                gridDateTube.Children.Add(p_innerBorder);
                #endregion

                iColumnIdx++;
            }
        }

        /// <summary>
        /// Rebuilds the detail tube for one day, adding one column per Record in ListRecord order.
        /// Each column's star width is proportional to the record's duration. Recorded spans are
        /// green; gaps are salmon VLOSS, except a trailing gap on today, which is silver NO DATA.
        /// </summary>
        private void ConstructTimeTube(DailyRecords dailyRec)
        {
            // 設txtDate
            // 刪除舊tube, 並重新製作tube
            txtDate.Text = dailyRec.Date.ToString("yyyy-MM-dd");
            // Both children and columns are cleared; keeping old columns would shift the new
            // segments' widths and positions.
            gridTimeTube.Children.Clear();
            gridTimeTube.ColumnDefinitions.Clear();

            int iColumnIdx  = 0;   // 欄序
            string strStatus;   // 顯示資訊
            string strBorderColor;  // toolTip邊框(用來獨立設定顏色, 反查色碼)
            Style styleBar;
            foreach (Record Rec in dailyRec.ListRecord)
            {
                // 由設置begin/end抓出該段時間的長度, 計算出欄寬佔比(total: 86400sec = 24hrs * 3600 sec)=>再/100
                double dblTimeInterval = Rec.End.Subtract(Rec.Begin).TotalSeconds;
                // Dividing seconds by 864 gives the percentage of a 86400-second day. For example,
                // 02:00–04:00 is 7200 s, or about 8.33, and a full day sums to 100. Star widths
                // are relative, so a zero-length record gets no visible width.
                double dblWidthPercent = dblTimeInterval / (864);   // 佔比的100倍

                #region 將影片資訊加入Bar
                // 加欄數
                ColumnDefinition p_defn = new ColumnDefinition();
                p_defn.Width = new GridLength(dblWidthPercent, GridUnitType.Star);
                gridTimeTube.ColumnDefinitions.Add(p_defn);

                // 內層border，每個剖面為一影片
                Border p_innerBorder = new Border();   
                Grid.SetColumn(p_innerBorder, iColumnIdx); // 設定外部grid中border的欄
                // As in the date tube, a day with one record only gets the left rounding.
                if (iColumnIdx == 0)
                {
                    p_innerBorder.CornerRadius = new CornerRadius(6, 0, 0, 6);
                }
                else if (iColumnIdx == dailyRec.ListRecord.Count - 1)
                {
                    p_innerBorder.CornerRadius = new CornerRadius(0, 6, 6, 0);
                }

                // 由回傳status判斷bar的顯示資訊
                if (Rec.IsRecord)
                {
                    strStatus = "Normal";
                    strBorderColor = GREEN_BORDER;
                    styleBar = this.StyleGreen;
                }
                else // 若為當日的最後剖面則是no data; 其餘缺失剖面為VLOSS
                {
                    // Only the last segment of today counts as not yet recorded; a gap anywhere
                    // else, or on an earlier day, is video loss.
                    if (dailyRec.Date == DateTime.Today.Date && iColumnIdx == dailyRec.ListRecord.Count - 1)
                    {
                        strStatus = "NO DATA";
                        strBorderColor = SILVER_BORDER;
                        styleBar = this.StyleSilver;
                    }
                    else
                    {
                        strStatus = "VLOSS";
                        strBorderColor = SALMON_BORDER;
                        styleBar = this.StyleSalmon;
                    }
                }

                // Every segment gets a style, but the trailing NO DATA segment gets no tooltip.
                p_innerBorder.Style = styleBar;


                // 放入額外資訊
                if (strStatus != "NO DATA")
                p_innerBorder.ToolTip = new ToolTip()
                {
                    Style = this.StyleToolTip,
                    Content = strStatus + "\n" + Rec.Begin.ToString("HH:mm:ss") + " - " + Rec.End.ToString("HH:mm:ss"),
                    Tag = strBorderColor
                };

                // 加入外層grid
                gridTimeTube.Children.Add(p_innerBorder);
                #endregion

                iColumnIdx++;
            }

            // This is set after the rebuild and read by Border_MouseLeftButtonUp to detect a click
            // on the day already shown.
            DateCurrentDetail = dailyRec.Date;
        }

        /// <summary>
        /// Fills the date tube with one fully rounded silver border showing "NO DATA". It adds no
        /// columns and no handlers, so its string Tag is never cast to DailyRecords.
        /// </summary>
        private void PlaceEmptyTube()
        {
            // 放置"NO DATA" tube
            TextBlock textblock = new TextBlock()
            {
                Text = "NO DATA",
                Foreground = Brushes.Black,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            Border newBorder = new Border()
            {
                CornerRadius = new CornerRadius(6), // 四圓角
                Tag = "silver",     // 設顏色tag備用
                Style = this.StyleSilver,
                Child = textblock
            };
            gridDateTube.Children.Add(newBorder);
        }
        #endregion

        #region Border事件
        // 灰掉Date tube, 開啟detail
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Border border = (Border)sender;
            // The cast holds because these handlers are attached only in ConstructDateTube, which
            // puts a DailyRecords in the Tag.
            DailyRecords dailyRec = (DailyRecords)border.Tag; // 取Border該日資訊

            // 若detail未開啟, 則填入detail內容, 然後開啟detail
            if (gridDetail.Visibility == Visibility.Collapsed)
            {
                ConstructTimeTube(dailyRec);
                gridDetail.Visibility = Visibility.Visible;
                SetSelected(border);
            }
            else // 若detail已開啟, 判斷該日是否為已經開啟的detail
            {
                // A second click on the open day collapses the detail. Passing true re-adds the
                // hover handlers that SetSelected removed.
                if (dailyRec.Date == DateCurrentDetail)    // 同一天, 只關捲
                {
                    gridDetail.Visibility = Visibility.Collapsed;
                    SetNormal(border, true);
                }
                else // 不同天, 清掉舊的detail, 塞入新的detail => 當作重新點
                {
                    ConstructTimeTube(dailyRec);    // 更新detail
                    // ClearSelection must run before SetSelected. SetSelected overwrites
                    // BorderSelected, after which the old border could no longer be restored.
                    ClearSelection();
                    SetSelected(border);        // 更新灰度
                }
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // 關捲, 開舊的border
            gridDetail.Visibility = Visibility.Collapsed;
            // This hides the detail and returns the highlighted day border to its normal look with
            // hover restored.
            ClearSelection();
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            Border border = (Border)sender;
            SetHover(border);
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            Border border = (Border)sender;
            SetNormal(border);
        }

        /// <summary>
        /// Shows the unselected look: a vertical gradient from the Normal colour to the base
        /// colour, top and bottom edges only, and no glow. isAddMouseHandler is used when leaving
        /// the selected state, whose handlers were removed.
        /// </summary>
        private void SetNormal(Border border, bool isAddMouseHandler = false)
        {
            Color colorLG, colorLGA, colorDS;
            DailyRecords dailyRec = (DailyRecords)border.Tag;
            if (dailyRec.Date == DateTime.Today.Date)
            {
                colorLG = ColorBlueNormal;  // 背景色
                colorLGA = ColorBlue;  // 漸層色
                colorDS = Colors.Aqua; // 光暈
            }
            else
            {
                colorLG = ColorGoldNormal;  // 背景色
                colorLGA = ColorGold;  // 漸層色
                colorDS = Colors.Yellow; // 光暈            
            }

            LinearGradientBrush linearGradientBrush = new LinearGradientBrush(
                colorLG, colorLGA,  // 由上到下漸層
                new Point(0.5, 0), new Point(0.5, 1)
            );

            border.Background = linearGradientBrush;
            border.BorderThickness = new Thickness(0, 1, 0, 1); // 上下更改邊框, 強調隔開背景色
            // Clearing Effect removes any glow left by SetHover or SetSelected.
            border.Effect = null;

            if (isAddMouseHandler)
            {
                border.MouseEnter += Border_MouseEnter;
                border.MouseLeave += Border_MouseLeave;
            }
        }

        /// <summary>
        /// Same gradient and edges as SetNormal, plus a glow in aqua for today or yellow for
        /// earlier days.
        /// </summary>
        private void SetHover(Border border)
        {
            Color colorLG, colorLGA, colorDS;
            DailyRecords dailyRec = (DailyRecords)border.Tag;
            if (dailyRec.Date == DateTime.Today.Date)
            {
                colorLG = ColorBlueNormal;  // 背景色
                colorLGA = ColorBlue;  // 漸層色
                colorDS = Colors.Aqua; // 光暈
            }
            else
            {
                colorLG = ColorGoldNormal;  // 背景色
                colorLGA = ColorGold;  // 漸層色
                colorDS = Colors.Yellow; // 光暈            
            }

            LinearGradientBrush linearGradientBrush = new LinearGradientBrush(
                colorLG, colorLGA,  // 由上到下漸層
                new Point(0.5, 0), new Point(0.5, 1)
            );

            // A zero ShadowDepth centres the shadow under the border, so it shows as an even halo
            // instead of an offset shadow.
            System.Windows.Media.Effects.DropShadowEffect shadowDrop = new System.Windows.Media.Effects.DropShadowEffect()
            {
                ShadowDepth = 0,
                Color = colorDS,
                Opacity = 0.67,
                BlurRadius = 20
            };

            border.Background = linearGradientBrush;
            border.BorderThickness = new Thickness(0, 1, 0, 1); // 上下更改邊框, 強調隔開背景色
            border.Effect = shadowDrop;
        }

        /// <summary>
        /// Shows the selected look: a darker gradient top, a border on all four sides and the glow.
        /// It also records the border as BorderSelected.
        /// </summary>
        private void SetSelected(Border border)
        {
            Color colorLG, colorLGA, colorDS;
            DailyRecords dailyRec = (DailyRecords)border.Tag;
            if (dailyRec.Date == DateTime.Today.Date)
            {
                colorLG = ColorBlueSel;  // 背景色
                colorLGA = ColorBlue;  // 漸層色
                colorDS = Colors.Aqua; // 光暈
            }
            else
            {
                colorLG = ColorGoldSel;  // 背景色
                colorLGA = ColorGold;  // 漸層色
                colorDS = Colors.Yellow; // 光暈            
            }

            LinearGradientBrush linearGradientBrush = new LinearGradientBrush(
                colorLG, colorLGA,  // 由上到下漸層
                new Point(0.5, 0), new Point(0.5, 1)
            );

            System.Windows.Media.Effects.DropShadowEffect shadowDrop = new System.Windows.Media.Effects.DropShadowEffect()
            {
                ShadowDepth = 0,
                Color = colorDS,
                Opacity = 0.67,
                BlurRadius = 20
            };

            border.Background = linearGradientBrush;
            border.BorderThickness = new Thickness(1);
            border.Effect = shadowDrop;

            // Without removing these, moving the mouse off a selected border would run SetNormal
            // and drop the selected look.
            border.MouseEnter -= Border_MouseEnter;
            border.MouseLeave -= Border_MouseLeave;

            BorderSelected = border;
        }

        /// <summary>
        /// Restores the stored border and re-subscribes its hover handlers.
        /// </summary>
        private void ClearSelection()
        {
            SetNormal(BorderSelected, true);
        }
        #endregion
    }
}
