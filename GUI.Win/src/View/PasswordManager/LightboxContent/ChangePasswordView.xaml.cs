using System.Windows.Controls;
using GUI.Win.ViewModel;

namespace GUI.Win.View.PasswordManager.LightboxContent
{
    /// <summary>
    /// Changing the master password over PasswordVaultChangeMasterPassword; the three boxes are read through its
    /// delegates.
    /// </summary>
    public partial class ChangePasswordView : UserControl
    {
        public ChangePasswordView(PasswordVaultChangeMasterPassword vm)
        {
            InitializeComponent();
            DataContext = vm;
            vm.PwdOldDelegate = () => OldPassword.Password;
            vm.PwdNewDelegate = () => NewPassword.Password;
            vm.PwdConfirmDelegate = () => ConfirmPassword.Password;
        }
    }
}
