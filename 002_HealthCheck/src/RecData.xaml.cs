/*
 * Shows one Bar per channel for a single device, in ascending channel order. Refresh clears the
 * bars, shows the loading panel and raises OnRefresh with the device ID. RefreshRecData then
 * rebuilds the bars from the new data and re-enables the button. The disabled button also marks a
 * refresh in progress, so it blocks closing the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace HealthCheck
{
    /// <summary>
    /// RecData.xaml 的交互逻辑
    /// </summary>
    public partial class RecData : Window
    {
        #region 欄位宣告
        int IDeviceID;
        SortedDictionary<int, SortedDictionary<DateTime, DailyRecords>> ChannelRecords;
        #endregion

        #region 建構與載入
        public RecData(SortedDictionary<int, SortedDictionary<DateTime, DailyRecords>> channelRecords, 
                       int iDeviceID, string strDeviceName)
        {
            InitializeComponent(); // 建構元件
            IDeviceID = iDeviceID;
            Title = strDeviceName + " Record Data";
            ChannelRecords = channelRecords;
        }

        // 載入視窗
        private void RecData_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (KeyValuePair<int, SortedDictionary<DateTime, DailyRecords>> kvpair in ChannelRecords)
            {
                Bar CHbar = new Bar(kvpair.Key, kvpair.Value); // 設定單個bar
                panel.Children.Add(CHbar);  // 把bar塞進去stackpanel
            }
            panelLoading.Visibility = Visibility.Collapsed;
        }

        private void RecData_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The window cannot be closed between btnRefresh_Click and RefreshRecData, so the
            // refreshed data always has an open window to fill.
            if (btnRefresh.IsEnabled == false)
                e.Cancel = true;            
        }

        public delegate void RecDataEventHandler(object sender, object data);
        public event RecDataEventHandler OnRefresh;

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            btnRefresh.IsEnabled = false;
            panel.Children.Clear();
            panelLoading.Visibility = Visibility.Visible;
            // Only the device ID goes to the subscriber, which must call RefreshRecData. Until
            // then the bars stay cleared and the button stays disabled.
            this.OnRefresh(this, IDeviceID);
        }

        public void RefreshRecData( SortedDictionary<int, SortedDictionary<DateTime, DailyRecords>> channelRecords)
        {
            panelLoading.Visibility = Visibility.Collapsed;
            ChannelRecords = channelRecords;
            foreach (KeyValuePair<int, SortedDictionary<DateTime, DailyRecords>> kvpair in ChannelRecords)
            {
                Bar CHbar = new Bar(kvpair.Key, kvpair.Value); // 設定單個bar
                panel.Children.Add(CHbar);  // 把bar塞進去stackpanel
            }

            btnRefresh.IsEnabled = true;
        }
        #endregion
    }
}
