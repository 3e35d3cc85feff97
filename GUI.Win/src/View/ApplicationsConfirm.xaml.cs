using System.Windows.Controls;

namespace GUI.Win.View
{
    /// <summary>
    /// The lightbox confirming the applications to uninstall (ApplicationsViewModel).
    /// </summary>
    public partial class ApplicationsConfirm : UserControl
    {
        public ApplicationsConfirm()
        {
            InitializeComponent();
        }
    }
}
