using System.Windows;
using System.Windows.Controls;
using GUI.Win.Model;

namespace GUI.Win.View
{
    /// <summary>
    /// The startup programs found, each enabled or disabled with its check box (StartupManagerViewModel).
    /// </summary>
    public partial class StartupManagerResults : UserControl
    {
        public StartupManagerResults()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A click asks the page to change the program's state (its check runs the change).
        /// </summary>
        private void Toggle_Click(object sender, RoutedEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as StartupProgramWrapper)?.PreToggledCheck();
        }
    }
}
