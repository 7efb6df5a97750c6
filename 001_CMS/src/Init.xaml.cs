using System.Windows;

namespace VMS
{
    /// <summary>
    /// The busy window shown, on its own thread, while the MainWindow does a long job.
    /// </summary>
    public partial class Init : Window
    {
        public Init(string message)
        {
            InitializeComponent();
            // The text is set once, when the window is created.
            txtInit.Text = message;
        }
    }
}
