using System.Windows;
using System.Windows.Controls;
using GUI.Win.ViewModel.Settings;

namespace GUI.Win.View.Settings
{
    /// <summary>
    /// The real-time protection settings page over ProtectionSettingsViewModel. Turning realtime protection on or off
    /// first passes the view model's check; the box shows the view model's value either way.
    /// </summary>
    public partial class ProtectionSettings : UserControl
    {
        public ProtectionSettings()
        {
            InitializeComponent();
            DataContext = ProtectionSettingsViewModel.Instance;
        }

        private void Realtime_Click(object sender, RoutedEventArgs e)
        {
            var vm = ProtectionSettingsViewModel.Instance;
            var wanted = !vm.RealtimeEnabled;
            ((CheckBox)sender).SetCurrentValue(CheckBox.IsCheckedProperty, vm.RealtimeEnabled);
            if (vm.PreEnableRealtimeToggledCheck())
                vm.RealtimeEnabled = wanted;
        }
    }
}
