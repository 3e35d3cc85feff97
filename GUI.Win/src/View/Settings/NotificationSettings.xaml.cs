using System.Windows.Controls;
using GUI.Win.ViewModel.Settings;

namespace GUI.Win.View.Settings
{
    /// <summary>
    /// The notification settings page over NotificationSettingsViewModel.
    /// </summary>
    public partial class NotificationSettings : UserControl
    {
        public NotificationSettings()
        {
            InitializeComponent();
            DataContext = NotificationSettingsViewModel.Instance;
        }
    }
}
