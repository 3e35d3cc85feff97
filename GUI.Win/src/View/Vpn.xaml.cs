using System.Windows;
using System.Windows.Controls;
using GUI.Win.ViewModel;

namespace GUI.Win.View
{
    public partial class Vpn : UserControl
    {
        public Vpn()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Connects or disconnects as the connection's state is at the click (the command changes with it unannounced).
        /// </summary>
        private void MainButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as VpnViewModel)?.ButtonCommand?.Execute(null);
        }

        /// <summary>
        /// The kill switch is turned on or off through the service; the box shows the state the page holds.
        /// </summary>
        private void Killswitch_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as VpnViewModel)?.PreKillswitchToggle();
        }
    }
}
