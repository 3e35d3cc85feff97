using System.Windows.Controls;
using GUI.Win.ViewModel.Settings;

namespace GUI.Win.View.Settings
{
    /// <summary>
    /// The duplicate finder's exclusions page over DuplicatesSettingsViewModel; the path selectors add to and remove from its lists before its commands save them.
    /// </summary>
    public partial class DuplicatesSettings : UserControl
    {
        public DuplicatesSettings()
        {
            InitializeComponent();
            DataContext = DuplicatesSettingsViewModel.Instance;
        }
    }
}
