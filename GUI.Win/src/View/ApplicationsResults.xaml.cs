using System.Windows.Controls;

namespace GUI.Win.View
{
    /// <summary>
    /// The applications found, each selectable for uninstalling (ApplicationsViewModel).
    /// </summary>
    public partial class ApplicationsResults : UserControl
    {
        public ApplicationsResults()
        {
            InitializeComponent();
        }
    }
}
