using System.Windows.Controls;

namespace GUI.Win.View
{
    public partial class AdBlock : UserControl
    {
        /// <summary>
        /// Loads the markup only; AdBlockViewModel sets the data context when it builds this view.
        /// </summary>
        public AdBlock()
        {
            InitializeComponent();
        }
    }
}
