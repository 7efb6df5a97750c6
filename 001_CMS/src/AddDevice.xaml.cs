/*
 * Shows the add-device window by placing it at the main window's right edge on load and sliding it
 * left over 200 ms to sit inside that edge.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;


namespace VMS
{
    /// <summary>
    /// Interaction logic for AddDevice.xaml
    /// </summary>
    public partial class AddDevice : Window 
    {
        public AddDevice()
        {
            InitializeComponent();
            DwmDropShadow.DropShadowToWindow(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Rect workingArea = SystemParameters.WorkArea;
            this.Left = Application.Current.MainWindow.Left + Application.Current.MainWindow.ActualWidth;
            this.Top = Application.Current.MainWindow.Top + Application.Current.MainWindow.ActualHeight * 0.4;
            Storyboard storyboard = new Storyboard();
            DoubleAnimation animation = new DoubleAnimation();
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            // With main window Left 100, ActualWidth 800 and this Width 300, the window starts at
            // 900 and stops at 560, its right edge 40 pixels inside the main window's.
            animation.To = Application.Current.MainWindow.Left + Application.Current.MainWindow.ActualWidth - this.Width - 40;
            Storyboard.SetTarget(animation, this);
            Storyboard.SetTargetProperty(animation, new PropertyPath(Window.LeftProperty));
            storyboard.Children.Add(animation);
            storyboard.Begin();

        }
    }
}
