using System.Windows.Controls;

namespace GUI.Win.View.SmartScan
{
    /// <summary>
    /// The browsers' data the smart scan found, by browser and category (BrowserResultsViewModel).
    /// </summary>
    public partial class BrowsersResults : UserControl
    {
        public BrowsersResults()
        {
            InitializeComponent();
        }
    }
}
