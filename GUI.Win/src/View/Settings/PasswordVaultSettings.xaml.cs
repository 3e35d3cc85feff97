using System.Windows.Controls;
using GUI.Win.ViewModel.Settings;

namespace GUI.Win.View.Settings
{
    /// <summary>
    /// The password manager settings page over PasswordVaultSettingsViewModel.
    /// </summary>
    public partial class PasswordVaultSettings : UserControl
    {
        public PasswordVaultSettings()
        {
            InitializeComponent();
            DataContext = PasswordVaultSettingsViewModel.Instance;
        }
    }
}
