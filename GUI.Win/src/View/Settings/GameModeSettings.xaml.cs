using System.Windows.Controls;
using GUI.Win.ViewModel.Settings;

namespace GUI.Win.View.Settings
{
    /// <summary>
    /// The game mode settings page over GameModeSettingsViewModel.
    /// </summary>
    public partial class GameModeSettings : UserControl
    {
        public GameModeSettings()
        {
            InitializeComponent();
            DataContext = GameModeSettingsViewModel.Instance;
        }
    }
}
