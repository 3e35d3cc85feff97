using System.Windows;
using System.Windows.Controls;
using GUI.Win.Model;
using GUI.Win.ViewModel.Settings;

namespace GUI.Win.View.Settings
{
    /// <summary>
    /// The web shield settings page over WebShieldSettingsViewModel. Turning the shield on or off goes through the view
    /// model's check, which does the change itself. A site typed in joins the whitelist as a new item and is kept once
    /// the service has it; removing one that is kept asks the service.
    /// </summary>
    public partial class WebShieldSettings : UserControl
    {
        public WebShieldSettings()
        {
            InitializeComponent();
            DataContext = WebShieldSettingsViewModel.Instance;
        }

        private void Enable_Click(object sender, RoutedEventArgs e)
        {
            var vm = WebShieldSettingsViewModel.Instance;
            ((CheckBox)sender).SetCurrentValue(CheckBox.IsCheckedProperty, vm.IsEnabled);
            vm.PreToggleCheck();
        }

        private void AddDomain_Click(object sender, RoutedEventArgs e)
        {
            var domain = NewDomain.Text.Trim();
            if (domain.Length == 0)
                return;
            var item = new DomainListItem(domain, true, true);
            WebShieldSettingsViewModel.Instance.Domains.Add(item);
            NewDomain.Clear();
            WebShieldSettingsViewModel.Instance.AddDomain(item, (added, alreadyExists) =>
            {
                if (added)
                    item.IsNew = false;
            });
        }

        private void RemoveDomain_Click(object sender, RoutedEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is DomainListItem item && !item.IsBusy)
                WebShieldSettingsViewModel.Instance.RemoveDomain(item, item.IsNew);
        }
    }
}
