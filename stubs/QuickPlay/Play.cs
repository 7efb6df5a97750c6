// Stand-in for the maker's quick playback control QuickPlay (not served): a plain WPF control that the MainWindow
// would lay over a live tile to play a device's recording with its timeline. It plays nothing; its close button
// raises OnCloseTimeline and a mouse press raises OnQuickPlayMosueDown, the two events the MainWindow handles.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace QuickPlay
{
    public class Play : UserControl
    {
        public event EventHandler OnCloseTimeline;
        public event EventHandler OnQuickPlayMosueDown;

        public Play()
        {
            Button btnClose = new Button { Content = "✕", Width = 20, Height = 20, HorizontalAlignment = HorizontalAlignment.Right };
            btnClose.Click += (s, e) => { if (OnCloseTimeline != null) OnCloseTimeline(this, EventArgs.Empty); };
            DockPanel timeline = new DockPanel { Background = Brushes.DimGray };
            timeline.Children.Add(btnClose);
            DockPanel.SetDock(timeline, Dock.Bottom);
            DockPanel panel = new DockPanel { Background = Brushes.Black };
            panel.Children.Add(timeline);
            Content = panel;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (OnQuickPlayMosueDown != null) OnQuickPlayMosueDown(this, EventArgs.Empty);
        }
    }
}
