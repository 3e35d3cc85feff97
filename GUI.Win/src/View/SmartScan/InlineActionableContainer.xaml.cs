using System.Windows.Controls;

namespace GUI.Win.View.SmartScan
{
    /// <summary>
    /// One section of the smart scan's results: its intro, its results, working or complete view and its button (an ISmartScanActionableResultsViewModel).
    /// </summary>
    public partial class InlineActionableContainer : UserControl
    {
        public InlineActionableContainer()
        {
            InitializeComponent();
        }
    }
}
