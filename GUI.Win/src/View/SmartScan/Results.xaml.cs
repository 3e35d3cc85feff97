using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using GUI.Win.ViewModel.SmartScan;

namespace GUI.Win.View.SmartScan
{
    /// <summary>
    /// The smart scan's results: a section per scanner that found something, each acting in place, and the lightbox
    /// they show their lists and questions in (SmartScanResultsViewModel). The list goes back to its top when the
    /// results ask it to.
    /// </summary>
    public partial class Results : UserControl
    {
        public Results()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is SmartScanResultsViewModel old)
                old.PropertyChanged -= Results_PropertyChanged;
            if (e.NewValue is SmartScanResultsViewModel vm)
            {
                vm.PropertyChanged += Results_PropertyChanged;
                if (vm.ResetScrollViewToTop)
                    ResultsScrollViewer.ScrollToTop();
            }
        }

        private void Results_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SmartScanResultsViewModel.ResetScrollViewToTop) && ((SmartScanResultsViewModel)sender).ResetScrollViewToTop)
                Dispatcher.Invoke(() => ResultsScrollViewer.ScrollToTop());
        }
    }
}
