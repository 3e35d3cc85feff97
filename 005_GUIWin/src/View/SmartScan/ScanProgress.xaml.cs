using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using GUI.Win.Model;
using GUI.Win.ViewModel.SmartScan;

namespace GUI.Win.View.SmartScan
{
    /// <summary>
    /// The smart scan's progress. A segment waits for its finish animation before the next starts; there is no
    /// animation here, so a segment's animation counts as finished as soon as its scanner has scanned.
    /// </summary>
    public partial class ScanProgress : UserControl
    {
        public ScanProgress()
        {
            InitializeComponent();
            DataContextChanged += (s, e) =>
            {
                if (e.OldValue is SmartScanViewModel old)
                    old.PropertyChanged -= SmartScanChanged;
                if (e.NewValue is SmartScanViewModel vm)
                {
                    vm.PropertyChanged += SmartScanChanged;
                    WatchSegments(vm);
                }
            };
        }

        private void SmartScanChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SmartScanViewModel.Segments))
                WatchSegments((SmartScanViewModel)sender);
        }

        private void WatchSegments(SmartScanViewModel vm)
        {
            foreach (var segment in vm.Segments ?? new System.Collections.Generic.List<SmartScanSegmentProgressInfo>())
            {
                segment.PropertyChanged -= SegmentChanged;
                segment.PropertyChanged += SegmentChanged;
            }
        }

        private static void SegmentChanged(object sender, PropertyChangedEventArgs e)
        {
            var segment = (SmartScanSegmentProgressInfo)sender;
            if (segment.HasScannedAndAnimationRunning && segment.LinkAnimationCommand?.CanExecute(null) == true)
                segment.LinkAnimationCommand.Execute(null);
        }
    }
}
