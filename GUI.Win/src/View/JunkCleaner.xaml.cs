using System.Windows.Controls;

namespace GUI.Win.View
{
    /// <summary>
    /// The junk cleaner's scan page: its intro, the scan's progress and the no-issues result (JunkCleanerViewModel).
    /// </summary>
    public partial class JunkCleaner : UserControl
    {
        public JunkCleaner()
        {
            InitializeComponent();
        }
    }
}
