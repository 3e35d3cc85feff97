using System.Windows.Controls;

namespace GUI.Win.View.SmartScan
{
    /// <summary>
    /// The enabled startup programs the smart scan found, each selectable for disabling (StartupResultsViewModel).
    /// </summary>
    public partial class StartupResults : UserControl
    {
        public StartupResults()
        {
            InitializeComponent();
        }
    }
}
