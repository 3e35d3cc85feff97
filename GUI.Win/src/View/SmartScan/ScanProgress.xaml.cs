using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using GUI.Win.Model;
using GUI.Win.ViewModel.SmartScan;

namespace GUI.Win.View.SmartScan
{
    /// <summary>
    /// The smart scan's progress: its overall progress, each segment ticked once scanned, and its stop button
    /// (SmartScanViewModel). A segment that waits for the view's finish animation is released once its scan is done:
    /// this view has no animation to play.
    /// </summary>
    public partial class ScanProgress : UserControl
    {
        public ScanProgress()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is SmartScanViewModel vm)
            {
                foreach (var segment in vm.Segments)
                {
                    segment.HasAnimationView = true;
                    segment.PropertyChanged += Segment_PropertyChanged;
                }
            }
        }

        private static void Segment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var segment = (SmartScanSegmentProgressInfo)sender;
            if (segment.HasScannedAndAnimationRunning)
                segment.LinkAnimationCommand?.Execute(null);
        }
    }
}
