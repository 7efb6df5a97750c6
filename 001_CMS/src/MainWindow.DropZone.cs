/*
 * Builds the cells of a multi-view layout chosen by a numeric layout id, and a small maximize and
 * close button overlay for each cell. PrepareDropZone wraps each entry of ListTextBlock in a thin
 * bordered Border and places it in grDrop, either as a plain grid or as a mix of large and small
 * cells. OpenCloseOverlays rebuilds the ListClosePanel, ListMaximImage and ListCloseImage lists
 * and reshapes grClose to the same cell grid, then calls PrepareCloseOverlays. Both methods map a
 * layout id to a cell count in the same way, so entry i of every list refers to the same cell. The
 * overlay handlers read a device id back out of the clicked image's name, look it up in
 * Controller.ListLive, and close popupCloseLive before acting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VMS
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// 准备拖放区
        /// </summary>
        private void PrepareDropZone(int layoutId)
        {
            // The layout id doubles as the cell count, except for 40, 60, 90, 160 and 240, which
            // are ten times the cell count of a mixed-size layout. For example, id 60 yields 6
            // cells and stays distinct from id 6, a plain 2-by-3 grid with the same count;
            // likewise 240 (24 cells) differs from the plain 4-by-6 grid of id 24.
            int iItemCount = layoutId;
            if (layoutId == 40 ||
                layoutId == 60 ||
                layoutId == 90 ||
                layoutId == 160 ||
                layoutId == 240)
            {
                iItemCount = (layoutId / 10);
            }

            // One border per cell. ListTextBlock must hold at least iItemCount entries, because
            // entry i is read for border i and a shorter list throws when indexed.
            List<Border> ListBorderDrop = new List<Border>();
            for (int i = 0; i < iItemCount; i++)
            {
                ListBorderDrop.Add(new Border());
                // The same outline colour and half-pixel thickness are used for every cell, so the
                // grid lines look uniform whatever the layout.
                ListBorderDrop[i].BorderBrush = (Brush)BrushConvert.ConvertFrom("#FF5B6168");
                ListBorderDrop[i].BorderThickness = new Thickness(0.5);
                ListBorderDrop[i].HorizontalAlignment = HorizontalAlignment.Stretch;
                ListBorderDrop[i].VerticalAlignment = VerticalAlignment.Stretch;
                // Border i wraps text block i, so the position given to border i below decides
                // where that text block appears in grDrop.
                ListBorderDrop[i].Child = ListTextBlock[i];
            }

            // For the mixed layouts, iDropIndex walks the borders in placement order. Each of
            // their while bodies places exactly iItemCount borders, so the loop condition is false
            // after the first pass.
            int iDropIndex = 0;
            // 根据iItemCount的数量来决定如何绘边
            if (layoutId == 13)
            {
                // Layout 13 uses a 4-by-4 cell grid. Border 0 covers the centre 2-by-2 block (rows
                // 1-2, columns 1-2).
                while (iDropIndex < iItemCount)
                {
                    Grid.SetRow(ListBorderDrop[iDropIndex], 1);
                    Grid.SetColumn(ListBorderDrop[iDropIndex], 1);
                    Grid.SetRowSpan(ListBorderDrop[iDropIndex], 2);
                    Grid.SetColumnSpan(ListBorderDrop[iDropIndex], 2);
                    this.grDrop.Children.Add(ListBorderDrop[iDropIndex]);
                    ++iDropIndex;

                    // Borders 1-4 fill the top row. The next four fill columns 0 and 3 of rows 1
                    // and 2, and borders 9-12 fill the bottom row, giving 1+4+4+4 = 13.
                    for (int i = 0; i < 4; i++)
                    {
                        Grid.SetRow(ListBorderDrop[iDropIndex], 0);
                        Grid.SetColumn(ListBorderDrop[iDropIndex], i);
                        this.grDrop.Children.Add(ListBorderDrop[iDropIndex]);
                        ++iDropIndex;
                    }

                    Grid.SetRow(ListBorderDrop[iDropIndex], 1);
                    Grid.SetColumn(ListBorderDrop[iDropIndex], 0);
                    this.grDrop.Children.Add(ListBorderDrop[iDropIndex]);
                    ++iDropIndex;

                    Grid.SetRow(ListBorderDrop[iDropIndex], 2);
                    Grid.SetColumn(ListBorderDrop[iDropIndex], 0);
                    this.grDrop.Children.Add(ListBorderDrop[iDropIndex]);
                    ++iDropIndex;

                    Grid.SetRow(ListBorderDrop[iDropIndex], 1);
                    Grid.SetColumn(ListBorderDrop[iDropIndex], 3);
                    this.grDrop.Children.Add(ListBorderDrop[iDropIndex]);
                    ++iDropIndex;

                    Grid.SetRow(ListBorderDrop[iDropIndex], 2);
                    Grid.SetColumn(ListBorderDrop[iDropIndex], 3);
                    this.grDrop.Children.Add(ListBorderDrop[iDropIndex]);
                    ++iDropIndex;

                    for (int i = 0; i < 4; i++)
                    {
                        Grid.SetRow(ListBorderDrop[iDropIndex], 3);
                        Grid.SetColumn(ListBorderDrop[iDropIndex], i);
                        this.grDrop.Children.Add(ListBorderDrop[iDropIndex]);
                        ++iDropIndex;
                    }
                }
            }
            else if (layoutId == 8)
            {
                // Layout 8 uses a 4-by-4 grid. Border 0 spans rows 0-2 and columns 0-2.
                while (iDropIndex < iItemCount)
                {
                    Grid.SetRow(ListBorderDrop[iDropIndex], 0);
                    Grid.SetColumn(ListBorderDrop[iDropIndex], 0);
                    Grid.SetRowSpan(ListBorderDrop[iDropIndex], 3);
                    Grid.SetColumnSpan(ListBorderDrop[iDropIndex], 3);
                    this.grDrop.Children.Add(ListBorderDrop[iDropIndex]);
                    ++iDropIndex;

                    // Borders 1-3 fill column 3 of rows 0-2, then borders 4-7 fill row 3, giving
                    // 1+3+4 = 8.
                    for (int i = 0; i < 3; i++)
                    {
                        Grid.SetRow(ListBorderDrop[iDropIndex], i);
                        Grid.SetColumn(ListBorderDrop[iDropIndex], 3);
                        this.grDrop.Children.Add(ListBorderDrop[iDropIndex]);
                        ++iDropIndex;
                    }

                    for (int i = 0; i < 4; i++)
                    {
                        Grid.SetRow(ListBorderDrop[iDropIndex], 3);
                        Grid.SetColumn(ListBorderDrop[iDropIndex], i);
                        this.grDrop.Children.Add(ListBorderDrop[iDropIndex]);
                        ++iDropIndex;
                    }
                }
            }
            else if (layoutId == 6)
            {
                // Plain grids place borders row by row, so index = row × columns + column. In this
                // 2-row, 3-column case border 4 lands at row 1, column 1.
                int idrop = 0;
                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        Grid.SetRow(ListBorderDrop[idrop], i);
                        Grid.SetColumn(ListBorderDrop[idrop], j);
                        this.grDrop.Children.Add(ListBorderDrop[idrop]);
                        ++idrop;
                    }
                }
            }
            else if (layoutId == 12)
            {
                // 3 rows by 4 columns = 12 cells; border 5 lands at row 1, column 1.
                int idrop = 0;
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        Grid.SetRow(ListBorderDrop[idrop], i);
                        Grid.SetColumn(ListBorderDrop[idrop], j);
                        this.grDrop.Children.Add(ListBorderDrop[idrop]);
                        ++idrop;
                    }
                }
            }
            else if (layoutId == 20)
            {
                // 4 rows by 5 columns = 20 cells.
                int idrop = 0;
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 5; j++)
                    {
                        Grid.SetRow(ListBorderDrop[idrop], i);
                        Grid.SetColumn(ListBorderDrop[idrop], j);
                        this.grDrop.Children.Add(ListBorderDrop[idrop]);
                        ++idrop;
                    }
                }
            }
            else if (layoutId == 24)
            {
                // 4 rows by 6 columns = 24 cells, unlike id 240, which also has 24 cells but in
                // mixed sizes.
                int idrop = 0;
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 6; j++)
                    {
                        Grid.SetRow(ListBorderDrop[idrop], i);
                        Grid.SetColumn(ListBorderDrop[idrop], j);
                        this.grDrop.Children.Add(ListBorderDrop[idrop]);
                        ++idrop;
                    }
                }
            }
            else if (layoutId == 32)
            {
                // 4 rows by 8 columns = 32 cells.
                int idrop = 0;
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        Grid.SetRow(ListBorderDrop[idrop], i);
                        Grid.SetColumn(ListBorderDrop[idrop], j);
                        this.grDrop.Children.Add(ListBorderDrop[idrop]);
                        ++idrop;
                    }
                }
            }
            else if (layoutId == 40)
            {
                // Layout 40 has 4 cells on a 3-by-3 grid. Border 0 spans all three rows and
                // columns 0-1.
                while (iDropIndex < iItemCount)
                {
                    Grid.SetRow(ListBorderDrop[iDropIndex], 0);
                    Grid.SetColumn(ListBorderDrop[iDropIndex], 0);
                    Grid.SetRowSpan(ListBorderDrop[iDropIndex], 3);
                    Grid.SetColumnSpan(ListBorderDrop[iDropIndex], 2);
                    this.grDrop.Children.Add(ListBorderDrop[iDropIndex]);
                    ++iDropIndex;

                    // Borders 1-3 stack in column 2, one per row, giving 1+3 = 4.
                    for (int i = 0; i < 3; i++)
                    {
                        Grid.SetRow(ListBorderDrop[iDropIndex], i);
                        Grid.SetColumn(ListBorderDrop[iDropIndex], 2);
                        this.grDrop.Children.Add(ListBorderDrop[iDropIndex]);
                        ++iDropIndex;
                    }
                }
            }
            else if (layoutId == 60)
            {
                // Layout 60 has 6 cells on a 3-row, 4-column grid. Borders 0 and 1 are 2-by-2
                // blocks starting at columns 0 and 2 of rows 0-1, and borders 2-5 fill row 2.
                while (iDropIndex < iItemCount)
                {
                    for (int i = 0; i < 4; i += 2)
                    {
                        Grid.SetRow(ListBorderDrop[iDropIndex], 0);
                        Grid.SetColumn(ListBorderDrop[iDropIndex], i);
                        Grid.SetRowSpan(ListBorderDrop[iDropIndex], 2);
                        Grid.SetColumnSpan(ListBorderDrop[iDropIndex], 2);
                        this.grDrop.Children.Add(ListBorderDrop[iDropIndex]);
                        ++iDropIndex;
                    }

                    for (int i = 0; i < 4; i++)
                    {
                        Grid.SetRow(ListBorderDrop[iDropIndex], 2);
                        Grid.SetColumn(ListBorderDrop[iDropIndex], i);
                        this.grDrop.Children.Add(ListBorderDrop[iDropIndex]);
                        ++iDropIndex;
                    }
                }
            }
            else if (layoutId == 90)
            {
                // Layout 90 has 9 cells on a 3-row, 4-column grid. Border 0 is a 2-by-2 block at
                // the top left.
                while (iDropIndex < iItemCount)
                {
                    Grid.SetRow(ListBorderDrop[iDropIndex], 0);
                    Grid.SetColumn(ListBorderDrop[iDropIndex], 0);
                    Grid.SetRowSpan(ListBorderDrop[iDropIndex], 2);
                    Grid.SetColumnSpan(ListBorderDrop[iDropIndex], 2);
                    this.grDrop.Children.Add(ListBorderDrop[iDropIndex]);
                    ++iDropIndex;

                    // Borders 1-4 fill columns 2-3 of rows 0-1, then borders 5-8 fill row 2,
                    // giving 1+4+4 = 9.
                    for (int i = 0; i < 2; i++)
                    {
                        for (int j = 2; j < 4; j++)
                        {
                            Grid.SetRow(ListBorderDrop[iDropIndex], i);
                            Grid.SetColumn(ListBorderDrop[iDropIndex], j);
                            this.grDrop.Children.Add(ListBorderDrop[iDropIndex]);
                            ++iDropIndex;
                        }
                    }

                    for (int i = 0; i < 4; i++)
                    {
                        Grid.SetRow(ListBorderDrop[iDropIndex], 2);
                        Grid.SetColumn(ListBorderDrop[iDropIndex], i);
                        this.grDrop.Children.Add(ListBorderDrop[iDropIndex]);
                        ++iDropIndex;
                    }
                }
            }
            else if (layoutId == 160)
            {
                // Layout 160 has 16 cells on a 6-by-6 grid. Borders 0-3 are blocks three rows high
                // and two columns wide, with tops at rows 0 and 3 and left edges at columns 0 and
                // 2.
                while (iDropIndex < iItemCount)
                {
                    for (int i = 0; i < 6; i += 3)
                    {
                        for (int j = 0; j < 4; j += 2)
                        {
                            Grid.SetRow(ListBorderDrop[iDropIndex], i);
                            Grid.SetColumn(ListBorderDrop[iDropIndex], j);
                            Grid.SetRowSpan(ListBorderDrop[iDropIndex], 3);
                            Grid.SetColumnSpan(ListBorderDrop[iDropIndex], 2);
                            this.grDrop.Children.Add(ListBorderDrop[iDropIndex]);
                            ++iDropIndex;
                        }
                    }

                    // Borders 4-15 fill columns 4-5 of all six rows, two per row, giving 4+12 =
                    // 16.
                    for (int i = 0; i < 6; i++)
                    {
                        for (int j = 4; j < 6; j++)
                        {
                            Grid.SetRow(ListBorderDrop[iDropIndex], i);
                            Grid.SetColumn(ListBorderDrop[iDropIndex], j);
                            this.grDrop.Children.Add(ListBorderDrop[iDropIndex]);
                            ++iDropIndex;
                        }
                    }
                }
            }
            else if (layoutId == 240)
            {
                // Layout 240 has 24 cells on a 6-row, 8-column grid. Borders 0-7 are 2-by-2 blocks
                // tiling rows 0-3, four per band.
                while (iDropIndex < iItemCount)
                {
                    for (int i = 0; i < 4; i += 2)
                    {
                        for (int j = 0; j < 8; j += 2)
                        {
                            Grid.SetRow(ListBorderDrop[iDropIndex], i);
                            Grid.SetColumn(ListBorderDrop[iDropIndex], j);
                            Grid.SetRowSpan(ListBorderDrop[iDropIndex], 2);
                            Grid.SetColumnSpan(ListBorderDrop[iDropIndex], 2);
                            this.grDrop.Children.Add(ListBorderDrop[iDropIndex]);
                            ++iDropIndex;
                        }
                    }

                    // Borders 8-23 fill rows 4-5 one cell each, giving 8+16 = 24.
                    for (int i = 4; i < 6; i++)
                    {
                        for (int j = 0; j < 8; j++)
                        {
                            Grid.SetRow(ListBorderDrop[iDropIndex], i);
                            Grid.SetColumn(ListBorderDrop[iDropIndex], j);
                            this.grDrop.Children.Add(ListBorderDrop[iDropIndex]);
                            ++iDropIndex;
                        }
                    }
                }
            }
            else if (layoutId == 36)
            {
                // Layout 36 uses a 6-row, 8-column grid. Borders 0-3 are 2-by-2 blocks across rows
                // 0-1.
                while (iDropIndex < iItemCount)
                {
                    for (int i = 0; i < 8; i += 2)
                    {
                        Grid.SetRow(ListBorderDrop[iDropIndex], 0);
                        Grid.SetColumn(ListBorderDrop[iDropIndex], i);
                        Grid.SetRowSpan(ListBorderDrop[iDropIndex], 2);
                        Grid.SetColumnSpan(ListBorderDrop[iDropIndex], 2);
                        this.grDrop.Children.Add(ListBorderDrop[iDropIndex]);
                        ++iDropIndex;
                    }

                    // Borders 4-35 fill rows 2-5 as single cells, giving 4 + 4×8 = 36.
                    for (int i = 2; i < 6; i++)
                    {
                        for (int j = 0; j < 8; j++)
                        {
                            Grid.SetRow(ListBorderDrop[iDropIndex], i);
                            Grid.SetColumn(ListBorderDrop[iDropIndex], j);
                            this.grDrop.Children.Add(ListBorderDrop[iDropIndex]);
                            ++iDropIndex;
                        }
                    }
                }
            }
            else if (layoutId == 48)
            {
                // 6 rows by 8 columns = 48 cells.
                int idrop = 0;
                for (int i = 0; i < 6; i++)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        Grid.SetRow(ListBorderDrop[idrop], i);
                        Grid.SetColumn(ListBorderDrop[idrop], j);
                        this.grDrop.Children.Add(ListBorderDrop[idrop]);
                        ++idrop;
                    }
                }
            }
            else
            {
                // Any other id is laid out as a square. The side is the square root of the count
                // rounded to an integer: 16 gives 4 and 25 gives 5. Borders then fill the square
                // row by row, and exactly side × side borders are indexed.
                int iColumns = Convert.ToInt32(Math.Sqrt(Convert.ToDouble(iItemCount)));
                int idrop = 0;
                for (int i = 0; i < iColumns; i++)
                {
                    for (int j = 0; j < iColumns; j++)
                    {
                        Grid.SetRow(ListBorderDrop[idrop], i);
                        Grid.SetColumn(ListBorderDrop[idrop], j);
                        this.grDrop.Children.Add(ListBorderDrop[idrop]);
                        ++idrop;
                    }
                }
            }

        }

        /// <summary>
        /// 准备每个窗口的放大和关闭按钮覆盖层
        /// </summary>
        private void OpenCloseOverlays(int layoutId)
        {
            // Uses the same id-to-count mapping as PrepareDropZone, so overlay i belongs to the
            // same cell as drop border i.
            int iItemCount = layoutId;
            if (layoutId == 40 ||
                layoutId == 60 ||
                layoutId == 90 ||
                layoutId == 160 ||
                layoutId == 240)
            {
                iItemCount = (layoutId / 10);
            }

            // The three lists are rebuilt from empty on each call, which keeps their indexes in
            // step: panel i holds maximize image i and close image i.
            ListClosePanel.Clear();
            ListMaximImage.Clear();
            ListCloseImage.Clear();

            for (int i = 0; i < iItemCount; i++)
            {
                ListMaximImage.Add(new Image());
                // The pack URI loads the icon as a resource compiled into the CMS assembly.
                ListMaximImage[i].Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/live-max.png"));
                ListMaximImage[i].Width = 20;
                ListMaximImage[i].Height = 20;
                ListMaximImage[i].Margin = new Thickness(0, 0, 0, 0);
                ListMaximImage[i].HorizontalAlignment = HorizontalAlignment.Right;
                ListMaximImage[i].VerticalAlignment = VerticalAlignment.Top;
                ListMaximImage[i].ToolTip = TooltipBtnHighRes;
                ListMaximImage[i].Cursor = System.Windows.Input.Cursors.Hand;

                ListCloseImage.Add(new Image());
                ListCloseImage[i].Source = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/live-close.png"));
                ListCloseImage[i].Width = 20;
                ListCloseImage[i].Height = 20;
                ListCloseImage[i].Margin = new Thickness(0, 0, 0, 0);
                ListCloseImage[i].HorizontalAlignment = HorizontalAlignment.Right;
                ListCloseImage[i].VerticalAlignment = VerticalAlignment.Top;
                ListCloseImage[i].ToolTip = TooltipBtnRemoveLive;
                ListCloseImage[i].Cursor = System.Windows.Input.Cursors.Hand;

                // The horizontal panel puts the maximize icon left of the close icon, anchored to
                // the top-right corner of its cell.
                ListClosePanel.Add(new StackPanel());
                ListClosePanel[i].Orientation = System.Windows.Controls.Orientation.Horizontal;
                ListClosePanel[i].HorizontalAlignment = HorizontalAlignment.Right;
                ListClosePanel[i].VerticalAlignment = VerticalAlignment.Top;
                ListClosePanel[i].Children.Add(ListMaximImage[i]);  // maxim video in play window
                ListClosePanel[i].Children.Add(ListCloseImage[i]);

                //当有设备通道的时候
                if (i < ListTextBlock.Count && ListTextBlock[i].Text != "0" && ListTextBlock[i].Text != "-1")
                {
                    // Names carry the matching text block's text between underscores. Text "1001"
                    // in slot 2 gives "maxim_1001_2", and the click handlers split on '_' and take
                    // the second piece, "1001", as the device id.
                    ListClosePanel[i].Name = "panel_" + ListTextBlock[i].Text + "_" + i;
                    ListMaximImage[i].Name = "maxim_" + ListTextBlock[i].Text + "_" + i;
                    ListCloseImage[i].Name = "close_" + ListTextBlock[i].Text + "_" + i;
                }
                else
                {
                    // Slots past the end of ListTextBlock, or whose text is "0" or "-1", all share
                    // names ending in "_0", so a click on them searches ListLive for the id "0".
                    ListClosePanel[i].Name = "panel_" + "0";
                    ListMaximImage[i].Name = "maxim_" + "0";
                    ListCloseImage[i].Name = "close_" + "0";
                }

                // Handlers are attached to the freshly created images. The images from the
                // previous call were dropped from the lists by the Clear calls above.
                ListMaximImage[i].MouseLeave += new MouseEventHandler(maxim_MouseLeave);
                ListCloseImage[i].MouseLeave += new MouseEventHandler(close_MouseLeave);
                ListMaximImage[i].MouseLeftButtonUp += new MouseButtonEventHandler(maxim_MouseLeftButtonUp);
                ListCloseImage[i].MouseLeftButtonUp += new MouseButtonEventHandler(close_MouseLeftButtonUp);

            }

            // Old overlays and all row and column definitions are removed first, so nothing from
            // the previous layout's grid survives into the new one.
            grClose.Children.Clear();            // 清空grClose中的所有元素
            grClose.RowDefinitions.Clear();      // 清空grClose中的所有行
            grClose.ColumnDefinitions.Clear();   // 清空grClose中的所有列

            // iOverlayCount only sizes grClose's grid; the overlay lists keep iItemCount entries.
            int iOverlayCount = iItemCount;
            // Non-square layouts get explicit counts matching the grids used in PrepareDropZone,
            // for example 6 gives 2 rows by 3 columns. Ids 60 and 90 share the 3-row, 4-column
            // grid of 12, and 240 and 36 share the 6-row, 8-column grid also used by 48.
            if (layoutId == 6)
            {
                for (int i = 0; i < 3; i++)
                {
                    grClose.ColumnDefinitions.Add(new ColumnDefinition());
                }

                for (int i = 0; i < 2; i++)
                {
                    grClose.RowDefinitions.Add(new RowDefinition());
                }
            }
            else if (layoutId == 12 ||
                     layoutId == 60 ||
                     layoutId == 90)
            {
                for (int i = 0; i < 4; i++)
                {
                    grClose.ColumnDefinitions.Add(new ColumnDefinition());
                }

                for (int i = 0; i < 3; i++)
                {
                    grClose.RowDefinitions.Add(new RowDefinition());
                }
            }
            else if (layoutId == 20)
            {
                for (int i = 0; i < 5; i++)
                {
                    grClose.ColumnDefinitions.Add(new ColumnDefinition());
                }

                for (int i = 0; i < 4; i++)
                {
                    grClose.RowDefinitions.Add(new RowDefinition());
                }
            }
            else if (layoutId == 24)
            {
                for (int i = 0; i < 6; i++)
                {
                    grClose.ColumnDefinitions.Add(new ColumnDefinition());
                }

                for (int i = 0; i < 4; i++)
                {
                    grClose.RowDefinitions.Add(new RowDefinition());
                }
            }
            else if (layoutId == 32)
            {
                for (int i = 0; i < 8; i++)
                {
                    grClose.ColumnDefinitions.Add(new ColumnDefinition());
                }

                for (int i = 0; i < 4; i++)
                {
                    grClose.RowDefinitions.Add(new RowDefinition());
                }
            }
            else if (layoutId == 240 ||
                     layoutId == 36)
            {
                for (int i = 0; i < 8; i++)
                {
                    grClose.ColumnDefinitions.Add(new ColumnDefinition());
                }

                for (int i = 0; i < 6; i++)
                {
                    grClose.RowDefinitions.Add(new RowDefinition());
                }
            }
            else if (layoutId == 48)
            {
                for (int i = 0; i < 8; i++)
                {
                    grClose.ColumnDefinitions.Add(new ColumnDefinition());
                }

                for (int i = 0; i < 6; i++)
                {
                    grClose.RowDefinitions.Add(new RowDefinition());
                }
            }
            else
            {
                // Mixed layouts on a square grid swap their cell count for the grid's cell total:
                // 13 and 8 become 16 (4 by 4), 40 becomes 9 (3 by 3), and 160 becomes 36 (6 by 6).
                // Plain square ids keep their own count, so 9 stays 9.
                if (layoutId == 13 || layoutId == 8)
                {
                    iOverlayCount = 16;
                }
                else if (layoutId == 40)
                {
                    iOverlayCount = 9;
                }
                else if (layoutId == 160)
                {
                    iOverlayCount = 36;
                }

                // Each step adds one row and one column, so a total of 16 produces a 4-by-4 grid.
                int iColumns = Convert.ToInt32(Math.Sqrt(Convert.ToDouble(iOverlayCount)));
                for (int i = 0; i < iColumns; i++)
                {
                    grClose.RowDefinitions.Add(new RowDefinition());
                    grClose.ColumnDefinitions.Add(new ColumnDefinition());
                }
            }

            // Called last, after the overlay lists for this layout are filled and grClose has its
            // new rows and columns.
            PrepareCloseOverlays(layoutId);
        }

        /// <summary>
        /// Closes the popup, then takes the device id from the second '_' piece of the clicked
        /// image's name. When Controller.ListLive holds a device with that DeviceId, it is passed
        /// to SetLiveViewSelection; an id with no match does nothing.
        /// </summary>
        private void maxim_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            popupCloseLive.IsOpen = false;
            Device device = Controller.ListLive.Find(d => d.DeviceId == (sender as Image).Name.Split('_')[1]);
            if (device != null) SetLiveViewSelection(device);
        }

        /// <summary>
        /// Uses the same name-based lookup as the maximize handler, but hands a matched device to
        /// RemoveFromLive with 0 as its second argument.
        /// </summary>
        private void close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            popupCloseLive.IsOpen = false;
            Device device = Controller.ListLive.Find(d => d.DeviceId == (sender as Image).Name.Split('_')[1]);
            if (device != null) RemoveFromLive(device, 0);
        }

        /// <summary>
        /// Leaving the icon closes popupCloseLive only when the pointer is no longer over grClose,
        /// so moving elsewhere inside grClose keeps the popup open.
        /// </summary>
        private void maxim_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!grClose.IsMouseOver) popupCloseLive.IsOpen = false;
        }

        /// <summary>
        /// Applies the same rule as for the maximize icon, so leaving either icon behaves alike.
        /// </summary>
        private void close_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!grClose.IsMouseOver) popupCloseLive.IsOpen = false;
        }
        #endregion
    }
}
