using System.Windows.Controls;

namespace GUI.Win.View
{
    /// <summary>
    /// The browsers page: its intro, the scan's progress, the browsers' data by category to select for cleaning, the clean's progress and result (BrowsersViewModel).
    /// </summary>
    public partial class Browsers : UserControl
    {
        public Browsers()
        {
            InitializeComponent();
        }
    }
}
