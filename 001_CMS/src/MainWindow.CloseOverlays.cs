/*
 * Builds the invisible close-overlay grid for each live layout, switches the live view to a single
 * device or a group, starts an external process for audio groups, and handles the group list's
 * context menu and member editing. Both AddSingleToLive and AddGroupToLive follow the same path:
 * leave any map or custom view, uncheck every layout button, reset IActiveLayoutId, and rebuild
 * Controller.ListLive and ListLiveId. They then rebind lbLive and the full-screen channel list and
 * finally call InitLive. The group path also rebuilds ListTextBlock and calls OpenCloseOverlays
 * with the group's layout number before InitLive. The group handlers read the group from
 * lbGroup.SelectedItem, so a group must be selected when they run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using VMS.CustomMessageBox.WPFControls;
using Microsoft.Win32;
using Xceed.Wpf.Toolkit;

namespace VMS
{
    public partial class MainWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        #region Init Layout and Groups

        /// <summary>
        /// Wraps each close panel in a borderless Border and places it in grClose at the row,
        /// column and span the layout calls for. Each layout has its own branch; ids 1, 4, 9, 16,
        /// 25, 64 and any other unlisted id fall through to a square grid.
        /// </summary>
        private void PrepareCloseOverlays(int layoutId)
        {
            List<Border> ListBorder;
            int count = layoutId, counter;

            // Most ids equal their cell count, but these five ids are the count times ten, so they
            // differ from plain grids with the same count: 40 gives 4, 60 gives 6, 90 gives 9, 160
            // gives 16 and 240 gives 24.
            if (layoutId == 40 || layoutId == 60 || layoutId == 90 || layoutId == 160 || layoutId == 240)
                count = layoutId / 10;

            ListBorder = new List<Border>();

            // One Border is made per cell and takes ListClosePanel at the same index, so
            // ListClosePanel needs at least count entries. WPF lets an element have only one
            // parent, so each panel must be free of any earlier Border before it is set as Child
            // here.
            for (int cBorder = 0; cBorder < count; cBorder++)
            {
                ListBorder.Add(new Border());
                // The brush is parsed from the hex string, but with a thickness of 0 the border
                // draws nothing and only hosts its panel.
                ListBorder[cBorder].BorderBrush = (Brush)BrushConvert.ConvertFrom("#FF5B6168");
                ListBorder[cBorder].BorderThickness = new Thickness(0);
                ListBorder[cBorder].HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                ListBorder[cBorder].VerticalAlignment = VerticalAlignment.Stretch;
                ListBorder[cBorder].Child = ListClosePanel[cBorder];
            }

            // Each patterned branch places exactly count borders in one pass of its while loop, so
            // the loop body runs once. Where counter++ appears inside a SetColumnSpan argument,
            // the following counter - 1 refers to the same border.
            counter = 0;
            // Layout 13 uses a 4 by 4 arrangement: one large cell at row 1, column 1 spanning 2 by
            // 2, four cells across row 0, two down column 0, two down column 3, and four across
            // row 3, which gives 1 + 4 + 2 + 2 + 4 = 13.
            if (layoutId == 13)
            {
                while (counter < count)
                {
                    Grid.SetRow(ListBorder[counter], 1);
                    Grid.SetColumn(ListBorder[counter], 1);
                    Grid.SetRowSpan(ListBorder[counter], 2);
                    Grid.SetColumnSpan(ListBorder[counter++], 2);
                    grClose.Children.Add(ListBorder[counter - 1]);

                    for (int cClose = 0; cClose < 4; cClose++)
                    {
                        Grid.SetRow(ListBorder[counter], 0);
                        Grid.SetColumn(ListBorder[counter], cClose);
                        grClose.Children.Add(ListBorder[counter++]);
                    }

                    Grid.SetRow(ListBorder[counter], 1);
                    Grid.SetColumn(ListBorder[counter], 0);
                    grClose.Children.Add(ListBorder[counter++]);

                    Grid.SetRow(ListBorder[counter], 2);
                    Grid.SetColumn(ListBorder[counter], 0);
                    grClose.Children.Add(ListBorder[counter++]);

                    Grid.SetRow(ListBorder[counter], 1);
                    Grid.SetColumn(ListBorder[counter], 3);
                    grClose.Children.Add(ListBorder[counter++]);

                    Grid.SetRow(ListBorder[counter], 2);
                    Grid.SetColumn(ListBorder[counter], 3);
                    grClose.Children.Add(ListBorder[counter++]);

                    for (int cClose = 0; cClose < 4; cClose++)
                    {
                        Grid.SetRow(ListBorder[counter], 3);
                        Grid.SetColumn(ListBorder[counter], cClose);
                        grClose.Children.Add(ListBorder[counter++]);
                    }
                }
            }
            else if (layoutId == 8)
            {
                // Layout 8 has one large cell at the top left spanning 3 rows and 3 columns, three
                // cells down column 3 in rows 0 to 2, and four across row 3, which gives 1 + 3 + 4
                // = 8.
                while (counter < count)
                {
                    Grid.SetRow(ListBorder[counter], 0);
                    Grid.SetColumn(ListBorder[counter], 0);
                    Grid.SetRowSpan(ListBorder[counter], 3);
                    Grid.SetColumnSpan(ListBorder[counter++], 3);
                    grClose.Children.Add(ListBorder[counter - 1]);

                    for (int cClose8 = 0; cClose8 < 3; cClose8++)
                    {
                        Grid.SetRow(ListBorder[counter], cClose8);
                        Grid.SetColumn(ListBorder[counter], 3);
                        grClose.Children.Add(ListBorder[counter++]);
                    }

                    for (int cClose8 = 0; cClose8 < 4; cClose8++)
                    {
                        Grid.SetRow(ListBorder[counter], 3);
                        Grid.SetColumn(ListBorder[counter], cClose8);
                        grClose.Children.Add(ListBorder[counter++]);
                    }
                }
            }
            else if (layoutId == 6)
            {
                // Layout 6 is a plain 2 by 3 grid filled row by row, so index 4 lands at row 1,
                // column 1.
                int counterLive = 0;
                for (int iClose = 0; iClose < 2; iClose++)
                {
                    for (int jClose = 0; jClose < 3; jClose++)
                    {
                        Grid.SetRow(ListBorder[counterLive], iClose);
                        Grid.SetColumn(ListBorder[counterLive], jClose);
                        grClose.Children.Add(ListBorder[counterLive++]);
                    }
                }
            }
            else if (layoutId == 12)
            {
                // Layout 12 is 3 rows by 4 columns filled row by row, so the index is row times 4
                // plus column; row 1, column 2 takes border 6.
                int count12 = 0;

                for (int iClose = 0; iClose < 3; iClose++)
                {
                    for (int jClose = 0; jClose < 4; jClose++)
                    {
                        Grid.SetRow(ListBorder[count12], iClose);
                        Grid.SetColumn(ListBorder[count12], jClose);
                        grClose.Children.Add(ListBorder[count12]);

                        count12++;
                    }
                }
            }
            else if (layoutId == 20)
            {
                // Layout 20 is 4 rows by 5 columns filled row by row; the last border, 19, lands
                // at row 3, column 4.
                int count20 = 0;
                for (int iClose = 0; iClose < 4; iClose++)
                {
                    for (int jClose = 0; jClose < 5; jClose++)
                    {
                        Grid.SetRow(ListBorder[count20], iClose);
                        Grid.SetColumn(ListBorder[count20], jClose);
                        grClose.Children.Add(ListBorder[count20]);

                        count20++;
                    }
                }
            }
            else if (layoutId == 24)
            {
                // Layout 24 is a plain 4 rows by 6 columns, unlike id 240, which also has 24 cells
                // but uses mixed sizes.
                int count24 = 0;
                for (int iClose = 0; iClose < 4; iClose++)
                {
                    for (int jClose = 0; jClose < 6; jClose++)
                    {
                        Grid.SetRow(ListBorder[count24], iClose);
                        Grid.SetColumn(ListBorder[count24], jClose);
                        grClose.Children.Add(ListBorder[count24]);

                        count24++;
                    }
                }
            }
            else if (layoutId == 32)
            {
                // Layout 32 is 4 rows by 8 columns filled row by row.
                int count32 = 0;
                for (int iClose = 0; iClose < 4; iClose++)
                {
                    for (int jClose = 0; jClose < 8; jClose++)
                    {
                        Grid.SetRow(ListBorder[count32], iClose);
                        Grid.SetColumn(ListBorder[count32], jClose);
                        grClose.Children.Add(ListBorder[count32]);

                        count32++;
                    }
                }
            }
            else if (layoutId == 40)
            {
                // Id 40 gives 4 cells: one large cell spanning 3 rows and 2 columns at the top
                // left, and three single cells down column 2.
                while (counter < count)
                {
                    Grid.SetRow(ListBorder[counter], 0);
                    Grid.SetColumn(ListBorder[counter], 0);
                    Grid.SetRowSpan(ListBorder[counter], 3);
                    Grid.SetColumnSpan(ListBorder[counter++], 2);
                    grClose.Children.Add(ListBorder[counter - 1]);

                    for (int cClose6 = 0; cClose6 < 3; cClose6++)
                    {
                        Grid.SetRow(ListBorder[counter], cClose6);
                        Grid.SetColumn(ListBorder[counter], 2);
                        grClose.Children.Add(ListBorder[counter++]);
                    }
                }
            }
            else if (layoutId == 60)
            {
                // Id 60 gives 6 cells: two 2 by 2 cells side by side at columns 0 and 2 over rows
                // 0 and 1, then four single cells across row 2.
                while (counter < count)
                {
                    for (int cClose = 0; cClose < 4; cClose += 2)
                    {
                        Grid.SetRow(ListBorder[counter], 0);
                        Grid.SetColumn(ListBorder[counter], cClose);
                        Grid.SetRowSpan(ListBorder[counter], 2);
                        Grid.SetColumnSpan(ListBorder[counter++], 2);
                        grClose.Children.Add(ListBorder[counter - 1]);
                    }

                    for (int cClose = 0; cClose < 4; cClose++)
                    {
                        Grid.SetRow(ListBorder[counter], 2);
                        Grid.SetColumn(ListBorder[counter], cClose);
                        grClose.Children.Add(ListBorder[counter++]);
                    }
                }
            }
            else if (layoutId == 90)
            {
                // Id 90 gives 9 cells: a 2 by 2 cell at the top left, four single cells in columns
                // 2 and 3 of rows 0 and 1, then four across row 2, which gives 1 + 4 + 4 = 9.
                while (counter < count)
                {
                    Grid.SetRow(ListBorder[counter], 0);
                    Grid.SetColumn(ListBorder[counter], 0);
                    Grid.SetRowSpan(ListBorder[counter], 2);
                    Grid.SetColumnSpan(ListBorder[counter++], 2);
                    grClose.Children.Add(ListBorder[counter - 1]);

                    for (int cClose = 0; cClose < 2; cClose++)
                    {
                        for (int jClose = 2; jClose < 4; jClose++)
                        {
                            Grid.SetRow(ListBorder[counter], cClose);
                            Grid.SetColumn(ListBorder[counter], jClose);
                            grClose.Children.Add(ListBorder[counter++]);
                        }
                    }

                    for (int cClose = 0; cClose < 4; cClose++)
                    {
                        Grid.SetRow(ListBorder[counter], 2);
                        Grid.SetColumn(ListBorder[counter], cClose);
                        grClose.Children.Add(ListBorder[counter++]);
                    }
                }
            }
            else if (layoutId == 160)
            {
                // Id 160 gives 16 cells: four tiles of 3 rows by 2 columns, starting at rows 0 and
                // 3 and columns 0 and 2, cover the left block, then columns 4 and 5 of rows 0 to 5
                // add 12 single cells.
                while (counter < count)
                {
                    for (int iClose = 0; iClose < 6; iClose += 3)
                    {
                        for (int jClose = 0; jClose < 4; jClose += 2)
                        {
                            Grid.SetRow(ListBorder[counter], iClose);
                            Grid.SetColumn(ListBorder[counter], jClose);
                            Grid.SetRowSpan(ListBorder[counter], 3);
                            Grid.SetColumnSpan(ListBorder[counter++], 2);
                            grClose.Children.Add(ListBorder[counter - 1]);
                        }
                    }

                    for (int iClose = 0; iClose < 6; iClose++)
                    {
                        for (int jClose = 4; jClose < 6; jClose++)
                        {
                            Grid.SetRow(ListBorder[counter], iClose);
                            Grid.SetColumn(ListBorder[counter], jClose);
                            grClose.Children.Add(ListBorder[counter++]);
                        }
                    }
                }
            }
            else if (layoutId == 240)
            {
                // Id 240 gives 24 cells: eight 2 by 2 tiles, starting at rows 0 and 2 and columns
                // 0, 2, 4 and 6, fill rows 0 to 3, then rows 4 and 5 add 16 single cells across 8
                // columns.
                while (counter < count)
                {
                    for (int iClose240 = 0; iClose240 < 4; iClose240 += 2)
                    {
                        for (int jClose = 0; jClose < 8; jClose += 2)
                        {
                            Grid.SetRow(ListBorder[counter], iClose240);
                            Grid.SetColumn(ListBorder[counter], jClose);
                            Grid.SetRowSpan(ListBorder[counter], 2);
                            Grid.SetColumnSpan(ListBorder[counter++], 2);
                            grClose.Children.Add(ListBorder[counter - 1]);
                        }
                    }

                    for (int iClose240 = 4; iClose240 < 6; iClose240++)
                    {
                        for (int jClose = 0; jClose < 8; jClose++)
                        {
                            Grid.SetRow(ListBorder[counter], iClose240);
                            Grid.SetColumn(ListBorder[counter], jClose);
                            grClose.Children.Add(ListBorder[counter++]);
                        }
                    }
                }
            }
            else if (layoutId == 36)
            {
                // Layout 36 has four 2 by 2 tiles across rows 0 and 1 at columns 0, 2, 4 and 6,
                // then 32 single cells in rows 2 to 5 across 8 columns, which gives 4 + 32 = 36.
                while (counter < count)
                {
                    for (int cClose = 0; cClose < 8; cClose += 2)
                    {
                        Grid.SetRow(ListBorder[counter], 0);
                        Grid.SetColumn(ListBorder[counter], cClose);
                        Grid.SetRowSpan(ListBorder[counter], 2);
                        Grid.SetColumnSpan(ListBorder[counter++], 2);
                        grClose.Children.Add(ListBorder[counter - 1]);
                    }

                    for (int cClose = 2; cClose < 6; cClose++)
                    {
                        for (int jClose = 0; jClose < 8; jClose++)
                        {
                            Grid.SetRow(ListBorder[counter], cClose);
                            Grid.SetColumn(ListBorder[counter], jClose);
                            grClose.Children.Add(ListBorder[counter++]);
                        }
                    }
                }
            }
            else if (layoutId == 48)
            {
                // Layout 48 is a plain 6 rows by 8 columns filled row by row.
                int counter48 = 0;
                for (int iClose = 0; iClose < 6; iClose++)
                {
                    for (int jClose = 0; jClose < 8; jClose++)
                    {
                        Grid.SetRow(ListBorder[counter48], iClose);
                        Grid.SetColumn(ListBorder[counter48], jClose);
                        grClose.Children.Add(ListBorder[counter48]);

                        counter48++;
                    }
                }
            }
            else
            {
                // Square layouts use the rounded square root for both rows and columns, filled row
                // by row: 9 gives 3, 16 gives 4, 25 gives 5 and 64 gives 8. The loops place
                // nRowCol times nRowCol borders.
                int nRowCol = Convert.ToInt32(Math.Sqrt(Convert.ToDouble(count))), counterClose = 0;
                for (int cClose = 0; cClose < nRowCol; cClose++)
                {
                    for (int jClose = 0; jClose < nRowCol; jClose++)
                    {
                        Grid.SetRow(ListBorder[counterClose], cClose);
                        Grid.SetColumn(ListBorder[counterClose], jClose);
                        grClose.Children.Add(ListBorder[counterClose]);

                        counterClose++;
                    }
                }
            }
        }
        
        /// <summary>
        /// Makes the chosen device the current one and then decides which live channel the PTZ
        /// controls should act on.
        /// </summary>
        private void SetSelectedToLive(Device selectedDevice)
        {
            ResetAudio();

            CurrentLiveDevice = selectedDevice;

            // The DPTZ toggle is unchecked only while a DPTZ player exists.
            if ( DPTZPlayer != null )
            {
                btnDPTZ.IsChecked = false;
            }

            bool hasControl = false;
            // This reads ListLive[0] before any check, so ListLive must hold at least one device
            // or the indexer throws.
            Device liveDevice = this.Controller.ListLive[0];

            // With a single live channel, control goes to it. With several, control goes only to
            // the channel selected in lbLive. Otherwise hasControl stays false and the first
            // device is passed.
            if (this.Controller.ListLive.Count == 1)
            {
                hasControl = true;
            }
            else if (lbLive.SelectedItem != null)
            {
                hasControl = true;
                liveDevice = (Device)lbLive.SelectedItem;
            }

            // The controls follow the live list, not the selectedDevice argument, which only sets
            // CurrentLiveDevice.
            EnableDisablePTZControls(hasControl, liveDevice, true, false, false);
        }

        /// <summary>
        /// Replaces whatever is live with one device and starts it through InitLive with type "1".
        /// </summary>
        private void AddSingleToLive(Device singleLiveDevice)
        {
            // Layouts 48 and 64 host maps and embedded apps, so those are detached and the live
            // grid cleared before switching.
            if (IActiveLayoutId == 48 || IActiveLayoutId == 64)
            {
                ReAttachMaps();
                KillEmbeddedApps();
                txtBlockCurrentLive.Foreground = Brushes.White;
                ClearLiveGrid(IActiveLayoutId);
            }

            // A custom view is detected by its label text; its embedded apps are ended and grLive
            // is put back as the live border's content.
            if (txtBlockCurrentLive.Text.Contains("Custom"))
            {
                KillEmbeddedApps();
                liveBorder.Child = grLive;
                txtBlockCurrentLive.Foreground = Brushes.White;
            }

            // Type "0" with a scaled device calls SetMedResByDeviceId for that device before the
            // view changes.
            if (StrCurrentLiveType == "0" && ScaledDevice != null)
            {
                SetMedResByDeviceId(ScaledDevice.DeviceId);
            }

            dgDeviceTable.UnselectAll();

            // No layout button stays checked, because a single device is not a layout.
            btnLayout1.IsChecked = false;
            btnLayout4.IsChecked = false;
            btnLayout6.IsChecked = false;
            btnLayout9.IsChecked = false;
            btnLayout12.IsChecked = false;
            btnLayout16.IsChecked = false;
            btnLayout20.IsChecked = false;
            btnLayout24.IsChecked = false;
            btnLayout25.IsChecked = false;
            btnLayout32.IsChecked = false;
            btnLayout13.IsChecked = false;
            btnLayout8.IsChecked = false;

            btnLayout40.IsChecked = false;
            btnLayout60.IsChecked = false;
            btnLayout90.IsChecked = false;
            btnLayout160.IsChecked = false;
            btnLayout240.IsChecked = false;
            btnLayout36.IsChecked = false;
            btnLayout48.IsChecked = false;
            btnLayout64.IsChecked = false;

            // ReSortCurrentLayout runs while IActiveLayoutId still holds the old layout, before it
            // is reset to 0 below.
            ReSortCurrentLayout();

            // An IActiveLayoutId of 0 is what popupLiveOverlay_MouseLeftButtonDown tests to choose
            // between reloading a layout and reloading a group.
            IActiveLayoutId = 0;
            IActiveLayoutCh = 0;
            ICurrentLayoutPage = 1;

            // ResetLiveStatus comes before UpdateLiveStatus, so only the new device is marked
            // live; ListLive and ListLiveId are kept in step with one entry each.
            this.Controller.ListLive.Clear();
            this.Controller.ResetLiveStatus();
            this.Controller.ListLive.Add(singleLiveDevice);
            this.Controller.UpdateLiveStatus(singleLiveDevice.DeviceId, true);
            this.Controller.ListLiveId.Clear();
            this.Controller.ListLiveId.Add(singleLiveDevice.DeviceId);

            // The list is reassigned and refreshed, so lbLive and the full-screen channel list
            // show the new contents of the same ListLive object.
            lbLive.ItemsSource = this.Controller.ListLive;
            lbLive.Items.Refresh();

            DialogFullScreen.lbLiveChannel.ItemsSource = this.Controller.ListLive;
            DialogFullScreen.lbLiveChannel.Items.Refresh();

            CurrentLiveDevice = singleLiveDevice;
            // InitLive runs last because it works from the lists and state set above.
            InitLive("1", singleLiveDevice.DeviceId, false);
        }

        /// <summary>
        /// Puts every member of the selected group live, unless the user may view none of its
        /// devices, a DPTZ view is open, or the group is empty.
        /// </summary>
        private void AddGroupToLive()
        {
            Group selectedGroup = (Group)lbGroup.SelectedItem;

            // The guards are checked in order: permission first, then an open DPTZ view (found by
            // the "[DPTZ]" label text), then the group's DeviceIds, where "" or "0" counts as
            // empty.
            if (this.Controller.IsThisUserNotAllowedAnyDeviceInGroup(this.StrCurrentUserId, selectedGroup))
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgNoLivePerm"].ToString(), global::VMS.CustomMessageBox.WPFControls.WPFMessageBoxButtons.OK, WPFMessageBoxImage.Information);
            }
            else if (txtBlockCurrentLive.Text.Contains("[DPTZ]"))
            {
                WPFMessageBox.Show("Message", "Please close DPTZ.", WPFMessageBoxButtons.OK, WPFMessageBoxImage.Information);                              
            }
            else if (selectedGroup.DeviceIds != "" && selectedGroup.DeviceIds != "0")
            {
                // The same map and custom-view teardown and layout reset as in AddSingleToLive
                // happen here before the group is loaded.
                if (IActiveLayoutId == 48 || IActiveLayoutId == 64)
                {
                    ReAttachMaps();
                    KillEmbeddedApps();
                    txtBlockCurrentLive.Foreground = Brushes.White;
                    ClearLiveGrid(IActiveLayoutId);
                }

                if (txtBlockCurrentLive.Text.Contains("Custom"))
                {
                    KillEmbeddedApps();
                    liveBorder.Child = grLive;
                    txtBlockCurrentLive.Foreground = Brushes.White;
                }

                dgDeviceTable.UnselectAll();

                btnLayout1.IsChecked = false;
                btnLayout4.IsChecked = false;
                btnLayout6.IsChecked = false;
                btnLayout9.IsChecked = false;
                btnLayout12.IsChecked = false;
                btnLayout16.IsChecked = false;
                btnLayout20.IsChecked = false;
                btnLayout24.IsChecked = false;
                btnLayout25.IsChecked = false;
                btnLayout32.IsChecked = false;
                btnLayout13.IsChecked = false;
                btnLayout8.IsChecked = false;

                btnLayout40.IsChecked = false;
                btnLayout60.IsChecked = false;
                btnLayout90.IsChecked = false;
                btnLayout160.IsChecked = false;
                btnLayout240.IsChecked = false;
                btnLayout36.IsChecked = false;
                btnLayout48.IsChecked = false;
                btnLayout64.IsChecked = false;

                ReSortCurrentLayout();

                IActiveLayoutId = 0;
                IActiveLayoutCh = 0;
                ICurrentLayoutPage = 1;

                this.Controller.ListLive.Clear();
                this.Controller.ResetLiveStatus();
                this.Controller.ListLiveId.Clear();
                // LoadGroupMembers takes the user id and fills Controller.ListGroupMember, which
                // the loop below copies into the live lists.
                this.Controller.LoadGroupMembers(selectedGroup, this.StrCurrentUserId);

                // Each member is added to ListLive, marked live and added to ListLiveId, so both
                // lists keep the group's member order.
                for (int cElement = 0; cElement < this.Controller.ListGroupMember.Count; cElement++)
                {
                    this.Controller.ListLive.Add(this.Controller.ListGroupMember[cElement]);
                    this.Controller.UpdateLiveStatus(this.Controller.ListGroupMember[cElement].DeviceId, true);

                    this.Controller.ListLiveId.Add(this.Controller.ListGroupMember[cElement].DeviceId);
                }

                lbLive.ItemsSource = this.Controller.ListLive;
                lbLive.Items.Refresh();

                DialogFullScreen.lbLiveChannel.ItemsSource = this.Controller.ListLive;
                DialogFullScreen.lbLiveChannel.Items.Refresh();

                CurrentLiveGroup = selectedGroup;
                // One TextBlock per live device id is rebuilt in the same order. Foreground and
                // background are both black, so the id text does not show.
                ListTextBlock.Clear();
                for (int i = 0; i < this.Controller.ListLiveId.Count; i++)
                {
                    ListTextBlock.Add(new TextBlock());
                    ListTextBlock[i].Text = this.Controller.ListLiveId[i];
                    ListTextBlock[i].Background = Brushes.Black;
                    ListTextBlock[i].Foreground = Brushes.Black;
                }

                // GroupLayout must parse as an integer or int.Parse throws. The overlays are set
                // up before InitLive starts the group with type "2".
                OpenCloseOverlays(int.Parse(selectedGroup.GroupLayout));
                InitLive("2", selectedGroup.GroupId, false);
            }
            else
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgEmptyGroup"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// For a non-empty group, starts AudioGroupProcess with the group, user, database settings
        /// and language as arguments; an empty group gets the same warning as AddGroupToLive.
        /// </summary>
        private void OpenAudioGroup()
        {
            Group selectedGroup = (Group)lbGroup.SelectedItem;

            if (selectedGroup.DeviceIds != "" && selectedGroup.DeviceIds != "0")
            {
                // By default the database file in the application directory is passed. When the
                // database class names MySQL, the application's config file name is passed
                // instead.
                string cfgfilename = AppDomain.CurrentDomain.BaseDirectory + @"avm600system.db3";
                if (StrDBClass.Contains("MySQL")) cfgfilename = @"CMS.exe.config";

                // Arguments are: group id, user id, the literal "lite", database class, the quoted
                // config path (quoted so a path with spaces stays one argument), and language.
                AudioGroupProcess.StartInfo.Arguments = string.Format("{0} {1} lite {2} \"{3}\" {4}", selectedGroup.GroupId, this.StrCurrentUserId, this.StrDBClass, cfgfilename, this.StrLang);
                AudioGroupProcess.Start();
            }
            else
            {
                WPFMessageBox.Show("Message", HtLang["MW:msgEmptyGroup"].ToString(), WPFMessageBoxButtons.OK, WPFMessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Returns the smallest of 1, 4, 6, 9, 12 and 16 that holds liveCount: 7 gives 9 and 13
        /// gives 16. Zero, negative counts and counts above 16 all return 1.
        /// </summary>
        private int GetLayoutSize(int liveCount)
        {
            int layoutSize = 1;

            if (liveCount > 12 && liveCount <= 16)
            {
                layoutSize = 16;
            }
            else if (liveCount > 9 && liveCount <= 12)
            {
                layoutSize = 12;
            }
            else if (liveCount > 6 && liveCount <= 9)
            {
                layoutSize = 9;
            }
            else if (liveCount > 4 && liveCount <= 6)
            {
                layoutSize = 6;
            }
            else if (liveCount > 1 && liveCount <= 4)
            {
                layoutSize = 4;
            }
            else if (liveCount == 1)
            {
                layoutSize = 1;
            }

            return layoutSize;
        }

        #endregion

        #region Button Handlers

        /// <summary>
        /// A double-click on the live overlay reloads the current view, but only when
        /// StrCurrentLiveType is "-1" and no preset work is running.
        /// </summary>
        private void popupLiveOverlay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                if (this.StrCurrentLiveType == "-1")
                {
                    // While WorkerPreset is busy the reload is refused with a message rather than
                    // queued.
                    if (WorkerPreset.IsBusy)
                    {
                        WPFMessageBox.Show("Message", HtLang["MW:msgWaitPreset"].ToString(), global::VMS.CustomMessageBox.WPFControls.WPFMessageBoxButtons.OK, WPFMessageBoxImage.Information);
                    }
                    else
                    {
                        this.lbLive.UnselectAll();

                        // A nonzero IActiveLayoutId reloads the layout with "0", "0". Otherwise
                        // the last group is reloaded by id, so CurrentLiveGroup must be set on
                        // that path.
                        if (IActiveLayoutId != 0)
                        {
                            InitLive("0", "0", false);
                        }
                        else
                        {
                            InitLive("2", this.CurrentLiveGroup.GroupId, false);
                        }
                    }
                }
            }
        }

        private void contextGroupLive_Click(object sender, RoutedEventArgs e)
        {
            // A non-audio group goes to AddGroupToLive, which also parses GroupLayout as the
            // overlay layout id.
            Group selectedGroup = (Group)lbGroup.SelectedItem;

            if (selectedGroup.GroupLayout == "0") //audio group
                OpenAudioGroup();
            else
                AddGroupToLive();
        }

        // The group's members (lbGroupMember), each with its delete button
        private void contextEditGroup_Click(object sender, RoutedEventArgs e)
        {
            // Loads the members for this user and gives each one the localized tooltip for its
            // delete button before binding them.
            Group selectedGroup = (Group)lbGroup.SelectedItem;
            this.Controller.LoadGroupMembers(selectedGroup, this.StrCurrentUserId);

            foreach (Device d in this.Controller.ListGroupMember)
            {
                d.TooltipBtnDeleteMember = HtLang["MW:btnDeleteMember"].ToString();
            }
            lbGroupMember.ItemsSource = this.Controller.ListGroupMember;
            lbGroupMember.Items.Refresh();

            // lbGroup is only hidden, so its selection stays in place; btnDeleteMember_Click reads
            // that selection to know which group is being edited.
            lbGroup.Visibility = Visibility.Hidden;
            lbGroupMember.Visibility = Visibility.Visible;
            btnGroupBack.Visibility = Visibility.Visible;
            txtBlockGroupName.Text = selectedGroup.GroupName;
        }

        // Back from a group's members (contextEditGroup_Click) to the groups
        private void btnGroupBack_Click(object sender, RoutedEventArgs e)
        {
            // Restores the group list and replaces the group name in the heading with "Groups".
            lbGroup.Visibility = Visibility.Visible;
            lbGroupMember.Visibility = Visibility.Hidden;
            btnGroupBack.Visibility = Visibility.Collapsed;
            txtBlockGroupName.Text = "Groups";
        }

        private void btnDeleteMember_Click(object sender, RoutedEventArgs e)
        {
            // The group comes from lbGroup's kept selection, and the device from the DataContext
            // of the clicked button's list item.
            Group selectedGroup = (Group)lbGroup.SelectedItem;
            Device selectedDevice = (Device)((FrameworkElement)sender).DataContext;

            this.Controller.DeleteGroupMember(selectedGroup, selectedDevice);
            // After the member is deleted, the same device is looked up in the live list by id,
            // since ListLive may hold a different object for it.
            Device liveDevice = this.Controller.ListLive.Find(d => d.DeviceId == selectedDevice.DeviceId);
            // CurrentLiveGroup is read only when the live type is "2", because && stops at the
            // first false test.
            if (StrCurrentLiveType == "2" && CurrentLiveGroup.GroupId == selectedGroup.GroupId && liveDevice != null)
            {
                RemoveFromLive(liveDevice); //closes its channel in the group's live
            }
            lbGroupMember.Items.Refresh();
        }

        private void contextRenameGroup_Click(object sender, RoutedEventArgs e)
        {
            // Fills the rename box with the current name, opens the popup and puts focus in the
            // box.
            Group selectedGroup = (Group)lbGroup.SelectedItem;
            txtRenameGroup.Text = selectedGroup.GroupName;
            popupRenameGroup.IsOpen = true;
            txtRenameGroup.Focus();
        }

        private void contextDeleteGroup_Click(object sender, RoutedEventArgs e)
        {
            Group selectedGroup = (Group)lbGroup.SelectedItem;

            // The group is deleted and the list refreshed only when the user answers Yes; No
            // leaves everything unchanged.
            WPFMessageBoxResult Result = WPFMessageBox.Show("Confirmation", HtLang["MW:msgDelGroup"].ToString(), WPFMessageBoxButtons.YesNo, WPFMessageBoxImage.Question);
            if (Result == WPFMessageBoxResult.Yes)
            {
                this.Controller.DeleteDeviceGroup(selectedGroup);
                lbGroup.Items.Refresh();
            }
        }

        #endregion
    }
}
