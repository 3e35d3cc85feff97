using System.Windows.Controls;

namespace GUI.Win.View
{
    /// <summary>
    /// The duplicate file finder: the folders to scan, the scan's progress, the groups of identical files to pick copies from, the deletion's progress and result (DuplicatesViewModel).
    /// </summary>
    public partial class Duplicates : UserControl
    {
        public Duplicates()
        {
            InitializeComponent();
        }
    }
}
