using System.Windows.Controls;
using GUI.Win.ViewModel.Settings;

namespace GUI.Win.View.Settings
{
    /// <summary>
    /// The VPN settings page over VpnSettingsViewModel.
    /// </summary>
    public partial class VpnSettings : UserControl
    {
        public VpnSettings()
        {
            InitializeComponent();
            DataContext = VpnSettingsViewModel.Instance;
        }
    }
}
