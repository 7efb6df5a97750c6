using System.Windows;
using System.Windows.Input;

namespace VMS
{
    /// <summary>
    /// The toolbar of the full-screen live view, shown at the top of the MainWindow (its owner and DataContext):
    /// the layout buttons, the list of the live channels, and the button back to the normal view.
    /// </summary>
    public partial class FullScreenControl : Window
    {
        public delegate void FullScreenEventHandler(object sender, object data);
        public event FullScreenEventHandler OnLBLiveChannelClick;

        public FullScreenControl()
        {
            InitializeComponent();
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible && Owner != null)
            {
                // Without this, ActualWidth is still 0 on the first show. For example, an owner
                // 1920 wide and a toolbar 600 wide give Left = Owner.Left + 660.
                UpdateLayout();
                Left = Owner.Left + (Owner.ActualWidth - ActualWidth) / 2;
                Top = Owner.Top;
            }
        }

        private void Window_Deactivated(object sender, System.EventArgs e)
        {
            // The toolbar hides as soon as focus leaves it, for example on a click back in the
            // MainWindow.
            Hide();
        }

        private void btnLayout_Click(object sender, RoutedEventArgs e)
        {
            // The two button groups exclude each other: opening one closes the other, and a second
            // click closes it again.
            ShowButtons(gridLayoutBtns.Visibility != Visibility.Visible, false);
        }

        private void btnChannel_Click(object sender, RoutedEventArgs e)
        {
            ShowButtons(false, gridChannelBtns.Visibility != Visibility.Visible);
        }

        private void ShowButtons(bool showLayouts, bool showChannels)
        {
            gridLayoutBtns.Visibility = showLayouts ? Visibility.Visible : Visibility.Collapsed;
            gridChannelBtns.Visibility = showChannels ? Visibility.Visible : Visibility.Collapsed;
            // The separator shows only when one of the groups is open.
            separator.Visibility = showLayouts || showChannels ? Visibility.Visible : Visibility.Collapsed;
        }

        private void lbLiveChannel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // SelectedItem is null when the click did not land on an item.
            if (OnLBLiveChannelClick != null && lbLiveChannel.SelectedItem != null)
                OnLBLiveChannelClick(this, lbLiveChannel.SelectedItem);
        }
    }
}
