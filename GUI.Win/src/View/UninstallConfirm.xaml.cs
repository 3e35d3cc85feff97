using System.Windows.Controls;

namespace GUI.Win.View
{
    /// <summary>
    /// The uninstall retention offer over UninstallConfirmViewModel (the DataContext): keep the program for the offer, or
    /// go on with the removal.
    /// </summary>
    public partial class UninstallConfirm : UserControl
    {
        public UninstallConfirm()
        {
            InitializeComponent();
        }
    }
}
