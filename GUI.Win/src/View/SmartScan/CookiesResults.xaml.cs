using System.Windows.Controls;

namespace GUI.Win.View.SmartScan
{
    /// <summary>
    /// The tracking cookies the smart scan found, by browser (CookieResultsViewModel).
    /// </summary>
    public partial class CookiesResults : UserControl
    {
        public CookiesResults()
        {
            InitializeComponent();
        }
    }
}
