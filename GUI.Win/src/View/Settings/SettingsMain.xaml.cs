using System.Windows.Controls;
using GUI.Win.ViewModel.Settings;

namespace GUI.Win.View.Settings
{
    /// <summary>
    /// The settings: the list of pages, the page selected and the settings' error lightbox, over SettingsViewModel. A
    /// page selected starts at its top.
    /// </summary>
    public partial class SettingsMain : UserControl
    {
        public SettingsMain(SettingsViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
            vm.ResetScrollView += (s, e) => PageScrollViewer.ScrollToTop();
        }
    }
}
