using System.Windows.Controls;

namespace GUI.Win.View
{
    /// <summary>
    /// The uninstall's progress and its result (ApplicationsViewModel).
    /// </summary>
    public partial class ApplicationsRemoval : UserControl
    {
        public ApplicationsRemoval()
        {
            InitializeComponent();
        }
    }
}
