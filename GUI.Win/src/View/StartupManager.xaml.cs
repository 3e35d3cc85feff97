using System.Windows.Controls;

namespace GUI.Win.View
{
    /// <summary>
    /// The startup manager's scan page: its intro, the scan's progress and the no-issues result (StartupManagerViewModel).
    /// </summary>
    public partial class StartupManager : UserControl
    {
        public StartupManager()
        {
            InitializeComponent();
        }
    }
}
