using System.Windows.Controls;

namespace GUI.Win.View.PasswordManager.LightboxContent
{
    /// <summary>
    /// The confirmation of deleting a vault entry; its DataContext is the PasswordVaultDeleteViewModel.
    /// </summary>
    public partial class DeleteView : UserControl
    {
        public DeleteView()
        {
            InitializeComponent();
        }
    }
}
