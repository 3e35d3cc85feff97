using System.Windows.Controls;

namespace GUI.Win.View
{
    /// <summary>
    /// The junk found, by cleaner, each selectable for the clean and listing its files (JunkCleanerViewModel).
    /// </summary>
    public partial class JunkCleanerResults : UserControl
    {
        public JunkCleanerResults()
        {
            InitializeComponent();
        }
    }
}
