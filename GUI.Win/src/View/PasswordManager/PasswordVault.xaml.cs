using System.Windows.Controls;
using GUI.Win.ViewModel;

namespace GUI.Win.View.PasswordManager
{
    /// <summary>
    /// The vault's page over PasswordVaultViewModel: its introduction, unlock and list, and its lightboxes. The master
    /// password typed to unlock is handed to the view model through its delegate, and cleared when the page changes.
    /// </summary>
    public partial class PasswordVault : UserControl
    {
        public PasswordVault()
        {
            InitializeComponent();
            DataContextChanged += (s, e) =>
            {
                if (!(e.NewValue is PasswordVaultViewModel vm))
                    return;
                vm.UnlockPwdDelegate = () => UnlockPassword.Password;
                // The master password typed is not kept once the vault is unlocked.
                vm.PropertyChanged += (o, p) =>
                {
                    if (p.PropertyName == nameof(PasswordVaultViewModel.ShowUnlock))
                        UnlockPassword.Clear();
                };
            };
        }
    }
}
