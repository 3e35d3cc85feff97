using System.Windows.Controls;

namespace GUI.Win.View.SmartScan
{
    /// <summary>
    /// The totals of a smart scan section's finished action (its InlineCompleteDataPoints).
    /// </summary>
    public partial class DataPointsComplete : UserControl
    {
        public DataPointsComplete()
        {
            InitializeComponent();
        }
    }
}
