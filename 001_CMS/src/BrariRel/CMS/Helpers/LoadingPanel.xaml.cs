using System.Windows;
using System.Windows.Controls;

namespace VMS.Helpers
{
    /// <summary>
    /// The panel that covers the main window while it works: a message, a sub-message and a busy bar
    /// that runs while IsLoading.
    /// </summary>
    public partial class LoadingPanel : UserControl
    {
        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register("IsLoading", typeof(bool), typeof(LoadingPanel), new PropertyMetadata(false));

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(LoadingPanel), new PropertyMetadata(""));

        public static readonly DependencyProperty SubMessageProperty =
            DependencyProperty.Register("SubMessage", typeof(string), typeof(LoadingPanel), new PropertyMetadata(""));

        public LoadingPanel()
        {
            InitializeComponent();
            grLoading.DataContext = this;
        }

        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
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
