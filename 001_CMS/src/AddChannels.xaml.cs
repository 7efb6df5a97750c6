using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace VMS
{
    /// <summary>
    /// Picks the channels of an NVR or DVR to add as devices: a check box a channel, enabled only for the channels
    /// not added yet (listChannel), and no more checked than the devices that the CMS can still take.
    /// The MainWindow reads the checked boxes when btnContinue is clicked.
    /// </summary>
    public partial class AddChannels : Window
    {
        private const int MAX_DEVICES = 256;

        private int IFreeDevices;

        public AddChannels(string dvrnvr, string name, string ip, string port, int totalChannels, int totalDeviceCount, List<int> listChannel)
        {
            InitializeComponent();
            DwmDropShadow.DropShadowToWindow(this);
            IFreeDevices = MAX_DEVICES - totalDeviceCount;
            txtBlockTitle.Text = dvrnvr + " " + name;
            txtBlockDevice.Text = string.Format("{0}:{1}", ip, port);

            for (int i = 1; i <= totalChannels; i++)
            {
                // Tag: whether the channel is still free to add
                CheckBox chkChannel = new CheckBox { Content = string.Format("CH{0}", i), Margin = new Thickness(10, 2, 0, 2), Tag = listChannel.Contains(i) };
                chkChannel.Click += chkChannel_Click;
                stackPanelCB.Children.Add(chkChannel);
            }
            chkAll.IsEnabled = listChannel.Count > 0 && IFreeDevices > 0;
            LimitChecked();
        }

        private void chkAll_Click(object sender, RoutedEventArgs e)
        {
            int count = 0;
            for (int i = 1; i < stackPanelCB.Children.Count; i++)
            {
                CheckBox chkChannel = (CheckBox)stackPanelCB.Children[i];
                if ((bool)chkChannel.Tag)
                    chkChannel.IsChecked = chkAll.IsChecked == true && count++ < IFreeDevices;
            }
            LimitChecked();
        }

        private void chkChannel_Click(object sender, RoutedEventArgs e)
        {
            LimitChecked();
        }

        // Once as many channels are checked as the CMS can still take, the others can't be checked.
        private void LimitChecked()
        {
            int count = 0;
            for (int i = 1; i < stackPanelCB.Children.Count; i++)
                if (((CheckBox)stackPanelCB.Children[i]).IsChecked == true) count++;

            for (int i = 1; i < stackPanelCB.Children.Count; i++)
            {
                CheckBox chkChannel = (CheckBox)stackPanelCB.Children[i];
                if (chkChannel.IsChecked != true)
                    chkChannel.IsEnabled = count < IFreeDevices && (bool)chkChannel.Tag;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
