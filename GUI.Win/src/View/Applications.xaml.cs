using System.Windows.Controls;

namespace GUI.Win.View
{
    /// <summary>
    /// The app uninstaller's scan page: its intro, the scan's progress and the no-issues result (ApplicationsViewModel).
    /// </summary>
    public partial class Applications : UserControl
    {
        public Applications()
        {
            InitializeComponent();
        }
    }
}
