// Stand-in for the maker's joystick library's monitor panel (JoystickProcess.UI, not served): a plain WPF control
// that the MainWindow places in borderJoystick. SetJoystick lays out MaxTextCount cells of CellWidth, the first
// in FocusColor, for the camera number that the joystick's keypad would enter; no joystick is attached here.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace JoystickProcess.UI
{
    public class JoystickMontior : UserControl
    {
        public string UserName { get; set; }
        public string MySQLIP { get; set; }
        public bool IsEnable583 { get; set; }
        public bool IsEnableKeyboard { get; set; }
        public Brush FocusColor { get; set; }
        public Brush TextColor { get; set; }
        public int MaxTextCount { get; set; }
        public double CellWidth { get; set; }

        public void SetJoystick()
        {
            StackPanel cells = new StackPanel { Orientation = Orientation.Horizontal };
            for (int i = 0; i < MaxTextCount; i++)
            {
                cells.Children.Add(new Border
                {
                    Width = CellWidth,
                    Background = i == 0 ? FocusColor : Brushes.Transparent,
                    Child = new TextBlock { Foreground = TextColor, HorizontalAlignment = HorizontalAlignment.Center }
                });
            }
            Content = cells;
        }
    }
}
