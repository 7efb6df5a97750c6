using System.Windows;
using System.Windows.Controls;

namespace VMS.Helpers
{
    /// <summary>
    /// The panel that covers the main window while it works: a message, a sub-message and a busy bar.
    /// </summary>
    public partial class LoadingPanel : UserControl
    {
        /// <summary>
        /// The default "" keeps the bound texts empty instead of null.
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(LoadingPanel), new PropertyMetadata(""));

        public static readonly DependencyProperty SubMessageProperty =
            DependencyProperty.Register("SubMessage", typeof(string), typeof(LoadingPanel), new PropertyMetadata(""));

        public LoadingPanel()
        {
            InitializeComponent();
            // The DataContext is set on the inner grid only, so the control's own DataContext is
            // still inherited from its parent.
            grLoading.DataContext = this;
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public string SubMessage
        {
            get { return (string)GetValue(SubMessageProperty); }
            set { SetValue(SubMessageProperty, value); }
        }
    }
}
