using System.Windows;
using System.Windows.Controls;
using GUI.Win.ViewModel;
using PWM;
using Utilizr;

namespace GUI.Win.View.PasswordManager.LightboxContent
{
    /// <summary>
    /// Adding or editing a vault entry over PasswordVaultAddEditViewModel. The password boxes are read and set through
    /// the view model's delegates (the generator sets both); an entry edited starts with its password from the vault.
    /// </summary>
    public partial class AddEditView : UserControl
    {
        public AddEditView(PasswordVaultAddEditViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
            vm.PwdDelegate = () => Password.Password;
            vm.PwdConfirmDelegate = () => ConfirmPassword.Password;
            vm.SetPwdDelegate = text =>
            {
                Password.Password = text;
                ConfirmPassword.Password = text;
            };
            if (vm.InEditMode)
                vm.SetPwdDelegate(PwdManager.GetPasswordForEntry(vm.PwdEntry).ToUnsecureString());
        }

        /// <summary>
        /// The password in plain text, shown while the view model's ShowPassword is set.
        /// </summary>
        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ShownPassword.Text = Password.Password;
        }
    }
}
