using System.Windows.Controls;

namespace GUI.Win.View.SmartScan
{
    /// <summary>
    /// The smart scan's results, one section a scanner (DataContext: SmartScanResultsViewModel).
    /// </summary>
    public partial class Results : UserControl
    {
        public Results()
        {
            InitializeComponent();
        }
    }
}
