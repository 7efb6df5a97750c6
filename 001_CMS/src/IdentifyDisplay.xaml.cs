/*
 * Shows a full-screen window on the monitor chosen by a zero-based index, labelled with that index
 * plus one, and fades it out until it closes. The constructor stores the index and prepares a
 * timer; Loaded sets the label, sizes the window to that monitor's working area and starts the
 * timer, whose ticks lower the opacity and finally close the window.
 */
using System;
using System.Windows;

namespace VMS
{
    /// <summary>
    /// IdentifyDisplay.xaml 的互動邏輯
    /// </summary>
    public partial class IdentifyDisplay : Window
    {
        /// <summary>
        /// Zero-based index into Screen.AllScreens.
        /// </summary>
        private int IScreen = 0;
        private System.Windows.Threading.DispatcherTimer TimerDisplay;

        public IdentifyDisplay(int iScreen)
        {
            InitializeComponent();
            IScreen = iScreen;
            TimerDisplay = new System.Windows.Threading.DispatcherTimer();
            // Ten ticks of 0.1 each fade from full opacity to zero in about one second.
            TimerDisplay.Interval = TimeSpan.FromMilliseconds(100);
            TimerDisplay.Tick += new EventHandler(TimerDisplay_Tick);            
        }

        private void IdentifyDisplay_Loaded(object sender, RoutedEventArgs e)
        {
            // Index 0 displays "1".
            lblDisplay.Content = IScreen +1;
            MovetoAssignScreen(IScreen);            
            TimerDisplay.Start();
        }

        void MovetoAssignScreen(int iScreen)
        {
            System.Windows.Forms.Screen[] sc;
            sc = System.Windows.Forms.Screen.AllScreens;
            
            // Working-area values are device pixels, so they are converted to WPF units: at 150%
            // scaling, 1920 pixels become 1280. This needs a presentation source, which exists
            // once the window has loaded.
            System.Windows.Media.Matrix m = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
            Point tl = m.Transform(new Point(sc[iScreen].WorkingArea.Left, sc[iScreen].WorkingArea.Top));
            Point br = m.Transform(new Point(sc[iScreen].WorkingArea.Right, sc[iScreen].WorkingArea.Bottom));
            Left = tl.X;
            Top = tl.Y;
            this.Width = br.X - tl.X;
            this.Height = br.Y - tl.Y;
        }

        void TimerDisplay_Tick(object sender, EventArgs e)
        {            
            this.Opacity -= 0.1;

            // Repeated subtraction of 0.1 may not land exactly on zero, so the check uses <=.
            if (this.Opacity <= 0)
            {
                TimerDisplay.Stop();
                this.Close();
            }
            
        }
    }
}
