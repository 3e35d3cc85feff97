using System.Windows;
using GUI.Win.ViewModel;

namespace GUI.Win.View
{
    /// <summary>
    /// The cloud-check popup of one file; the dashboard makes it visible. Once closed it is not shown again.
    /// </summary>
    public partial class ApcCallbackWindow : Window
    {
        public ApcCallbackWindow(ApcCallbackViewModel vm)
        {
            InitializeComponent();
            Vm = vm;
            DataContext = vm;
            Closed += (s, e) => Vm.WasShown = false;
        }

        public ApcCallbackViewModel Vm { get; }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
