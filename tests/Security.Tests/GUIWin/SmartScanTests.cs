using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Engine.Win.ipc;
using Engine.Win.ipc.JunkShredder;
using Engine.Win.ipc.StartupPrograms;
using GetText;
using GUI.Win.Controls;
using GUI.Win.Model;
using GUI.Win.ViewModel.SmartScan;
using Localization;
using Microsoft.Win32;
using Security.Tests.SystemToolsWindows;
using SharedDesktop.Model;
using SystemToolsWindows.DiskCleaner;
using Xunit;

namespace Security.Tests.GUIWin
{
    /// <summary>
    /// The smart scan runs each page's scan as a segment (SmartScanSegmentProgressInfo), which waits for the page's scan
    /// in the service and then for the progress view's finish animation. The pages' view models (JunkCleanerViewModel,
    /// StartupManagerViewModel) are WPF and can't load under Mono, so here each segment's scanner does what those pages
    /// do for it: it starts its scan in the real service over IPC (as the service host starts it) and ends on the
    /// service's scan-complete callback.
    /// </summary>
    public class SmartScanTests
    {
        /// <summary>
        /// A segment's scanner with no view: it starts its service's scan over IPC and completes on
        /// that service's scan-complete callback.
        /// </summary>
        private sealed class ServiceScanner<TSvc> : ISmartScanServiceScannerViewModel where TSvc : class
        {
            private readonly Action<TSvc> _start;
            private OperationControlState _state;
            private bool _scanned;

            public ServiceScanner(Action<TSvc> start, Action<EventHandler> onScanComplete)
            {
                _start = start;
                // The handler stays on the shared callbacks for the scanner's lifetime; it is
                // never removed.
                onScanComplete((s, e) => Complete());
            }

            public event PropertyChangedEventHandler PropertyChanged;
            public event EventHandler ScanCompleted;
            /// <summary>
            /// These events are never raised here, so their accessors do nothing.
            /// </summary>
            public event EventHandler ServiceFaulted { add { } remove { } }
            public event EventHandler<SmartScanEventArgs> SmartScanError { add { } remove { } }
            public event EventHandler<PercentEventArgs> ProgressPercentChanged { add { } remove { } }

            public string ScannerKeyName => typeof(TSvc).Name;
            public HealthStatus HealthStatus => default;
            public bool HasScanned => _scanned;
            public bool HasScannedAndFoundIssues => false;
            public bool HasScannedAndFoundNoIssues => _scanned;
            public bool HasScannedAsSegmentInCurrentSmartScan => _scanned;
            /// <summary>
            /// Always satisfied, so the segment never reports an unmet scan as an error.
            /// </summary>
            public bool IsSmartScanSegmentSatisfied => true;
            public double ProgressPercent => 0;
            public OperationControlState ProgressState => _state;
            public ObservableCollection<DataPointInfo> ScanProgressDataPoints { get; } = new ObservableCollection<DataPointInfo>();

            public void ResetValues()
            {
                _scanned = false;
                Changed(nameof(HasScannedAsSegmentInCurrentSmartScan));
            }

            public void StartScanAsSmartScanSegment()
            {
                _state = OperationControlState.Started;
                Changed(nameof(ProgressState));
                // Not ended here. Completion comes only through the service's callback.
                IpcClients.Invoke(_start);
            }

            public void StopScan(object parameter = null) { }

            private void Complete()
            {
                // Once stopped, further callbacks are ignored, so ScanCompleted is raised at most
                // once per scan.
                if (_state == OperationControlState.Stopped)
                    return;
                // Scanned is set before ScanCompleted is raised, so the segment sees the scan done
                // when it handles the event.
                _scanned = true;
                Changed(nameof(HasScannedAsSegmentInCurrentSmartScan));
                _state = OperationControlState.Stopped;
                Changed(nameof(ProgressState));
                ScanCompleted?.Invoke(this, EventArgs.Empty);
            }

            private void Changed(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Every path sits under root, so the junk scan only sees the test's folder.
        /// </summary>
        private static DiskCleanerInfo JunkIn(string root) =>
            new DiskCleanerInfo("S-1-5-21-1500", Path.Combine(root, "Windows"), Path.Combine(root, "U", "Temp"), Path.Combine(root, "U", "Local"), Path.Combine(root, "U"), root, 2);

        private static ServiceScanner<IJunkShredderService> JunkScanner(DiskCleanerInfo info) =>
            new ServiceScanner<IJunkShredderService>(j => j.Wrapper().StartScan(info, false),
                h => JunkShredderServiceCallbacks.Instance.DiskScanComplete += h);

        private static Thread ScanAndWait(SmartScanSegmentProgressInfo segment)
        {
            // Background, so a segment that never finishes can't keep the test process alive.
            var thread = new Thread(segment.ScanAndWait) { IsBackground = true };
            thread.Start();
            return thread;
        }

        private static SmartScanSegmentProgressInfo Segment(string key, ISmartScanScannerViewModel scanner) =>
            new SmartScanSegmentProgressInfo(key, scanner, "", "", new L(key), new L(key), true);

        [Fact]
        public void JunkAndStartupSegments_WaitForTheirScansInTheServices_ThenForTheFinishAnimation()
        {
            TestEnvironment.CleanSlate();
            // Both scanners subscribe to their callbacks here, before either service is started or
            // asked to scan.
            var startup = new ServiceScanner<IStartupProgramService>(s => s.Wrapper().Scan("S-1-5-21-1501"),
                h => StartupProgramsServiceCallbacks.Instance.StartupProgramsScanComplete += h);
            var segments = new[] { Segment("JunkClean", JunkScanner(JunkIn(TestEnvironment.NewFolder("smartscan-junk")))), Segment("StartupManager", startup) };
            var completed = new List<int>();
            SingletonServiceHelper<JunkShredderService, IJunkShredderService, IJunkShredderServiceCallbacks>.StartServer(StringResources.Text145());
            SingletonServiceHelper<StartupProgramsService, IStartupProgramService, IStartupProgramServiceCallbacks>.StartServer(StringResources.Text146());
            try
            {
                // As the smart scan runs them: one after another, each from its place in the list.
                for (var i = 0; i < segments.Length; i++)
                {
                    var segment = segments[i];
                    // The index comes back as e.Index in ScanComplete; the expected order is 0
                    // then 1.
                    segment.ScanIndex = i;
                    segment.ResetValues();
                    segment.ScanComplete += (s, e) => completed.Add(e.Index);
                    // The dashboard's progress view is there to play the finish animation.
                    segment.HasAnimationView = true;
                    var run = ScanAndWait(segment);

                    // The scan is done and the animation runs, but the segment must not count as
                    // scanned until the animation is linked.
                    Assert.True(SpinWait.SpinUntil(() => segment.HasScannedAndAnimationRunning, 30000));
                    Assert.False(segment.IsScanning || segment.HasScanned);
                    // Linking the animation is what releases ScanAndWait.
                    segment.LinkAnimationCommand.Execute(null);
                    // Once linked, the wait ends promptly: within 5 s.
                    Assert.True(run.Join(5000));
                    Assert.True(segment.HasScanned);
                    Assert.False(segment.HasError);
                }
                // Each segment completed once, in list order.
                Assert.Equal(new[] { 0, 1 }, completed);
            }
            finally
            {
                SingletonServiceHelper<JunkShredderService, IJunkShredderService, IJunkShredderServiceCallbacks>.StopServer();
                SingletonServiceHelper<StartupProgramsService, IStartupProgramService, IStartupProgramServiceCallbacks>.StopServer();
            }
        }

        [Fact]
        public void ASmartScanStartedAwayFromTheDashboard_EndsEachSegmentWithItsScan()
        {
            TestEnvironment.CleanSlate();
            var root = TestEnvironment.NewFolder("smartscan-away");
            // Some junk to find, so the scan has work to do.
            DiskCleanerTests.Put(root, "U/Temp/old.tmp", 100, 30);
            var segment = Segment("JunkClean", JunkScanner(JunkIn(root)));
            SingletonServiceHelper<JunkShredderService, IJunkShredderService, IJunkShredderServiceCallbacks>.StartServer(StringResources.Text145());
            try
            {
                // No progress view was built, so none plays the finish animation.
                Assert.True(ScanAndWait(segment).Join(30000));
                Assert.True(segment.HasScanned);
                Assert.False(segment.HasError);
            }
            finally { SingletonServiceHelper<JunkShredderService, IJunkShredderService, IJunkShredderServiceCallbacks>.StopServer(); }
        }
    }
}
