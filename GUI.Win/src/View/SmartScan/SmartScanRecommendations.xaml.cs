using System.Windows.Controls;

namespace GUI.Win.View.SmartScan
{
    /// <summary>
    /// The smart scan's recommendations, each with its button (SmartScanRecommendationsViewModel).
    /// </summary>
    public partial class SmartScanRecommendations : UserControl
    {
        public SmartScanRecommendations()
        {
            InitializeComponent();
        }
    }
}
