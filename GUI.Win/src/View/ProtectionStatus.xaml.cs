using System.Windows.Controls;

namespace GUI.Win.View
{
    public partial class ProtectionStatus : UserControl
    {
        /// <summary>
        /// Loads the markup only; the data context is set by whoever creates the control.
        /// </summary>
        public ProtectionStatus()
        {
            InitializeComponent();
        }
    }
}
