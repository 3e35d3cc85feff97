using System.Windows.Controls;
using GUI.Win.ViewModel;

namespace GUI.Win.View.PasswordManager.LightboxContent
{
    /// <summary>
    /// The vault's setup over PasswordVaultSetupViewModel: the master password and its confirmation (handed to the view
    /// model through its delegates), the import from Chrome, and the end.
    /// </summary>
    public partial class SetupView : UserControl
    {
        public SetupView(PasswordVaultSetupViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
            vm.PwdDelegate = () => MasterPassword.Password;
            vm.PwdConfirmDelegate = () => ConfirmPassword.Password;
        }
    }
}
