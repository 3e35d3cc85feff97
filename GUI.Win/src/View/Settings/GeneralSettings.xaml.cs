using System.Windows.Controls;
using GUI.Win.ViewModel.Settings;

namespace GUI.Win.View.Settings
{
    /// <summary>
    /// The general settings page over GeneralSettingsViewModel.
    /// </summary>
    public partial class GeneralSettings : UserControl
    {
        public GeneralSettings()
        {
            InitializeComponent();
            DataContext = GeneralSettingsViewModel.Instance;
        }
    }
}
