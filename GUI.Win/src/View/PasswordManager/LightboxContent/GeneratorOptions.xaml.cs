using System.Windows.Controls;

namespace GUI.Win.View.PasswordManager.LightboxContent
{
    /// <summary>
    /// The password generator's options; its DataContext is the PasswordVaultGeneratorViewModel of the add/edit
    /// lightbox that opened it.
    /// </summary>
    public partial class GeneratorOptions : UserControl
    {
        public GeneratorOptions()
        {
            InitializeComponent();
        }
    }
}
