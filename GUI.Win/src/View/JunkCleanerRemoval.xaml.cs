using System.Windows.Controls;

namespace GUI.Win.View
{
    /// <summary>
    /// The junk clean's progress and its result (JunkCleanerViewModel).
    /// </summary>
    public partial class JunkCleanerRemoval : UserControl
    {
        public JunkCleanerRemoval()
        {
            InitializeComponent();
        }
    }
}
