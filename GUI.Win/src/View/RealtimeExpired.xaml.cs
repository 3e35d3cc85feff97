using System.Windows.Controls;

namespace GUI.Win.View
{
    public partial class RealtimeExpired : UserControl
    {
        /// <summary>
        /// Loads the markup only; the data context is set by whoever creates the control.
        /// </summary>
        public RealtimeExpired()
        {
            InitializeComponent();
        }
    }
}
