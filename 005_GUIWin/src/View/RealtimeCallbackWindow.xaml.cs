using System.Windows;
using System.Windows.Input;
using GUI.Win.ViewModel;

namespace GUI.Win.View
{
    /// <summary>
    /// The popup of the threats realtime protection blocked (DataContext: RealtimeBlockedViewModel); its header drags it.
    /// </summary>
    public partial class RealtimeCallbackWindow : Window
    {
        public RealtimeCallbackWindow()
        {
            InitializeComponent();
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (DataContext as RealtimeBlockedViewModel)?.TrayHeaderMouseLeftDownCommand.Execute(null);
        }
    }
}
