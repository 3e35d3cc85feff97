/*
 * Drives one segment of a smart scan and exposes its state for binding. ScanAndWait subscribes to
 * the scanner view model's events, raises ScanStarting, starts the scanner and blocks until
 * ScanCompleted arrives. When the segment waits for an animation, it then blocks again until
 * LinkAnimationCommand signals that the storyboard has finished, and it raises ScanComplete last.
 * Derived flags such as IsScanning, HasScanned and HasScannedAndAnimationRunning combine the
 * scanner's state with whether that animation is done. The constructor relays the scanner's
 * property changes so bindings recompute these flags, and ResetValues readies the segment and its
 * scanner for another run.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows.Input;
using Engine.Win;
using GetText;
using GUI.Win.ViewModel.SmartScan;
using Utilizr.Logging;
using Utilzr.WPF;

namespace GUI.Win.Model
{
    [DebuggerDisplay("ScannerName={ScannerName.English}, IsScanning={IsScanning}, HasScanned={HasScanned}, IsScanningOrFinishAnimationRunning={IsScanningOrFinishAnimationRunning}")]
    public class SmartScanSegmentProgressInfo: INotifyPropertyChanged
    {
        private string _keyName;
        private bool _storyboardFinished;
        private bool _hasError;
        private int _scanIndex;

        /// <inheritdoc/>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Forwarded from the scanner only while ScanAndWait is running.
        /// </summary>
        public event EventHandler<PercentEventArgs>? ProgressPercentChanged;
        /// <summary>
        /// Both carry ScanIndex. ScanComplete is raised even when the scan throws.
        /// </summary>
        public event EventHandler<IndexEventArgs>? ScanStarting;
        public event EventHandler<IndexEventArgs>? ScanComplete;

        public string KeyName 
        {
            get => _keyName;
            set
            {
                if(string.Equals(_keyName, value, System.StringComparison.Ordinal)) return;
                _keyName = value;
                OnPropertyChanged(nameof(KeyName));
            }
        }

        /// <summary>
        /// Null when the segment was built with waitForAnimation set to false.
        /// </summary>
        public ICommand LinkAnimationCommand { get; }
        public string SegmentIcon { get; }
        public string MainIcon { get; }
        public ITranslatable Text { get; }
        public ITranslatable ScannerName { get; }
        public ISmartScanScannerViewModel ScannerViewModel { get; }
        /// <summary>
        /// Any state other than Stopped counts as scanning.
        /// </summary>
        public bool IsScanning => ScannerViewModel.ProgressState != GUI.Win.Controls.OperationControlState.Stopped;
        /// <summary>
        /// With waitForAnimation false, AnimationComplete is always true, so this equals
        /// IsScanning. Otherwise it stays true after the scan until the storyboard finishes.
        /// </summary>
        public bool IsScanningOrFinishAnimationRunning => IsScanning || HasScannedAndAnimationRunning;
        /// <summary>
        /// True for this scan segment has run and the animation (if any) has finished
        /// </summary>
        public bool HasScanned => ScannerViewModel.HasScannedAsSegmentInCurrentSmartScan && AnimationComplete;

        /// <summary>
        /// True for this scan segment has been run and the animation is still running
        /// </summary>
        public bool HasScannedAndAnimationRunning => ScannerViewModel.HasScannedAsSegmentInCurrentSmartScan && !AnimationComplete;

        /// <summary>
        /// Set to true by LinkAnimationCommand. ResetValues clears the field directly.
        /// </summary>
        private bool StoryboardFinished
        {
            get => _storyboardFinished;
            set
            {
                if(_storyboardFinished == value) return;
                _storyboardFinished = value;
                // AnimationComplete and HasScanned derive from this flag, so they are notified
                // with it.
                OnPropertyChanged(nameof(StoryboardFinished), nameof(AnimationComplete), nameof(HasScanned));
            }
        }

        public bool HasError
        {
            get => _hasError;
            set
            {
                if(_hasError == value) return;
                _hasError = value;
                OnPropertyChanged(nameof(HasError));
            }
        }

        public int ScanIndex
        {
            get => _scanIndex;
            set
            {
                if(_scanIndex == value) return;
                _scanIndex = value;
                OnPropertyChanged(nameof(ScanIndex));
            }
        }

        /// <summary>
        /// Set by the view that runs LinkAnimationCommand once the segment is scanned (ScanProgress, built once the
        /// dashboard shows the smart scan; it has no animation to play). Without it, the segment releases itself, so a
        /// smart scan started elsewhere doesn't wait for a view that isn't there.
        /// </summary>
        public bool HasAnimationView { get; set; }

        /// <summary>
        /// Example: built with waitForAnimation false, this is always true, so HasScanned follows
        /// the scanner alone. Otherwise it waits for StoryboardFinished.
        /// </summary>
        private bool AnimationComplete => !_waitForAnimation || StoryboardFinished;

        private string LogCat => "SmartScanSegmentProgressInfo";

        private readonly bool _waitForAnimation;
        /// <summary>
        /// Created only when waiting for animation. Every use is guarded by _waitForAnimation
        /// because it is null otherwise.
        /// </summary>
        private readonly ManualResetEvent _animationBlocker;

        public SmartScanSegmentProgressInfo(string keyName, ISmartScanScannerViewModel scannerViewModel, string segmentIcon, string mainIcon, ITranslatable text, ITranslatable scannerName, bool waitForAnimation = true)
        {
            KeyName = keyName;
            SegmentIcon = segmentIcon;
            MainIcon = mainIcon;
            Text = text;
            ScannerName = scannerName;
            ScannerViewModel = scannerViewModel;
            // Relays the scanner's changes as changes of the properties derived from it, so
            // bindings re-read them. The handler stays attached for this object's lifetime.
            ScannerViewModel.PropertyChanged += (s, e) =>
            {
                switch(e.PropertyName)
                {
                    case nameof(ScannerViewModel.ProgressState):
                        OnPropertyChanged(nameof(IsScanning), nameof(IsScanningOrFinishAnimationRunning), nameof(StoryboardFinished), nameof(AnimationComplete), nameof(HasScanned));
                        break;
                    case nameof(ScannerViewModel.HasScannedAsSegmentInCurrentSmartScan):
                        OnPropertyChanged(nameof(IsScanning), nameof(StoryboardFinished), nameof(AnimationComplete), nameof(HasScanned));
                        break;
                }
            };

            _waitForAnimation = waitForAnimation;
            if(_waitForAnimation)
            {
                // Starts signaled, so a wait before any scan would not block. ScanAndWait resets
                // it before each scan.
                _animationBlocker = new ManualResetEvent(true);
                LinkAnimationCommand = new RelayCommand(o =>
                {
                    // Both steps matter: the flag updates the bindable state, and Set releases the
                    // thread blocked in ScanAndWait.
                    StoryboardFinished = true;
                    _animationBlocker.Set();
                });
            }
        }

        public void InvalidateLocale()
        {
            OnPropertyChanged(nameof(Text));
        }

        /// <summary>
        /// Clears the error flag, the animation flag and the scanner's values. The field write
        /// bypasses the setter, so HasScanned is raised explicitly here.
        /// </summary>
        public void ResetValues()
        {
            HasError = false;
            _storyboardFinished = false;
            ScannerViewModel.ResetValues();
            OnPropertyChanged(nameof(HasScanned));
        }

        /// <summary>
        /// Blocks the calling thread until ScanCompleted fires. If an animation is awaited, it then
        /// blocks until LinkAnimationCommand executes, either from another thread or through the
        /// self-release below.
        /// </summary>
        public void ScanAndWait()
        {
            // Signaled by the scanner's ScanCompleted and disposed by the using block once the
            // wait ends.
            var mre = new ManualResetEvent(false);
            void scanComplete(object s, EventArgs e) => mre.Set();
            void scanProgressHandler(object s, PercentEventArgs e) => OnProgressPercentChanged(e);
            // Errors only set HasError. The wait still ends on ScanCompleted, and the error later
            // skips the animation wait.
            void serviceFaultedHandler(object sender, EventArgs e) => HasError = true;
            void scanError(object sender, SmartScanEventArgs e)
            {
                HasError = true;
                AppCenterHelper.TrackEvent($"SmartScanSegment{ScannerViewModel.ScannerKeyName}", "error", e.Message);
            }

            try
            {
                // Reset before starting, so the later WaitOne waits for this run's storyboard
                // instead of passing on a signal left from a previous run.
                if(_waitForAnimation) _animationBlocker.Reset();

                using(mre)
                {
                    var serviceVm = ScannerViewModel as ISmartScanServiceScannerViewModel;

                    try
                    {
                        // Handlers are attached before the scan starts so no early event is
                        // missed. They are removed in finally so repeated runs don't stack them.
                        ScannerViewModel.ScanCompleted += scanComplete;
                        ScannerViewModel.ProgressPercentChanged += scanProgressHandler;
                        if(serviceVm != null) serviceVm.ServiceFaulted += serviceFaultedHandler;
                        ScannerViewModel.SmartScanError += scanError;
                        OnScanStarting(ScanIndex);
                        ScannerViewModel.StartScanAsSmartScanSegment();
                        mre.WaitOne();
                    }
                    finally
                    {
                        ScannerViewModel.ScanCompleted -= scanComplete;
                        ScannerViewModel.ProgressPercentChanged -= scanProgressHandler;
                        if(serviceVm != null) serviceVm.ServiceFaulted -= serviceFaultedHandler;
                        ScannerViewModel.SmartScanError -= scanError;
                    }
                }

                // After an error the animation wait is skipped, so a failed segment does not block
                // on a storyboard; with no view to play it, the segment releases itself.
                if(_waitForAnimation && !HasError && !HasAnimationView) LinkAnimationCommand.Execute(null);
                // Waits until LinkAnimationCommand sets the blocker, whether from the view or from
                // the self-release above.
                if(_waitForAnimation && !HasError) _animationBlocker.WaitOne();
            }
            catch(Exception ex)
            {
                // Exceptions are logged, not rethrown, so callers learn of the end of the segment
                // through ScanComplete.
                Log.Exception(LogCat, ex, "cannotFixLocalProblem");
            }
            finally
            {
                // Raised from finally, so it also follows errors and exceptions, and listeners can
                // move to the next segment.
                OnScanComplete(ScanIndex);
            }
        }

        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnProgressPercentChanged(PercentEventArgs args)
        {
            ProgressPercentChanged?.Invoke(this, args);
        }

        protected virtual void OnScanStarting(int scanIndex)
        {
            ScanStarting?.Invoke(this, new IndexEventArgs(scanIndex));
        }

        protected virtual void OnScanComplete(int scanIndex)
        {
            ScanComplete?.Invoke(this, new IndexEventArgs(scanIndex));
        }
    }
}
