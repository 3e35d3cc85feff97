using System.Windows.Controls;

namespace GUI.Win.View.SmartScan
{
    /// <summary>
    /// The junk found by the smart scan, by cleaner (JunkResultsViewModel).
    /// </summary>
    public partial class JunkResults : UserControl
    {
        public JunkResults()
        {
            InitializeComponent();
        }
    }
}
