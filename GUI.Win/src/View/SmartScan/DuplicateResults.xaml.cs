using System.Windows.Controls;

namespace GUI.Win.View.SmartScan
{
    /// <summary>
    /// The duplicate files the smart scan found (DuplicateResultsViewModel).
    /// </summary>
    public partial class DuplicateResults : UserControl
    {
        public DuplicateResults()
        {
            InitializeComponent();
        }
    }
}
