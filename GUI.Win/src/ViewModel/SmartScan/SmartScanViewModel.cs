/*
 * Runs an ordered list of scan segments one after another on a background operation and exposes
 * their combined state to bound views through one shared instance. Property setters raise change
 * notifications for every derived value that reads them, such as the title, the issue flags and
 * the overall progress. StartScan checks and claims the scanning state under a lock, then walks
 * the segments in order, waiting on each one and leaving early when Stopped is set or a segment
 * reports an error. The completion callback records analytics and then does one of three things:
 * shows an error lightbox, resets after a stop, or builds the results and a post-scan summary
 * lightbox. StopAnyScan, which also runs on logout, stops every segment scanner and resets state
 * on the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Engine.Win;
using GetText;
using GUI.Win.Model;
using GUI.Win.Notifications;
using GUI.Win.Notifications.LightBox.Marketing;
using GUI.Win.Util;
using GUI.Win.View.SmartScan;
using SharedDesktop.Model;
using SharedDesktop.UI;
using CyleRia.User;
using Utilizr;
using Utilizr.Async;
using Utilizr.Conversion;
using Utilzr.WPF;
using Utilzr.WPF.Model;

namespace GUI.Win.ViewModel.SmartScan
{
    public class SmartScanViewModel : ParentViewModel
    {
        /// <summary>
        /// Created lazily on first access of Instance; the constructor is protected, so other code
        /// reaches the view model only through this property.
        /// </summary>
        private static SmartScanViewModel _instance;
        public static SmartScanViewModel Instance => _instance ?? (_instance = new SmartScanViewModel());

        /// <summary>
        /// Shows the protected message only after a scan has finished and found nothing. Before any
        /// scan, during a scan, and after issues were found, it shows "In Progress".
        /// </summary>
        public ITranslatable ScanProgressTitle
        {
            get
            {
                if (HasScannedAndFoundNoIssues)
                {
                    return new L("Your computer is protected");
                }
                return new L("In Progress");
            }
        }
        
        public ITranslatable ScanProgressButtonText { get; } = new L("Stop scan");

        public ICommand ScanProgressButtonCommand { get; }
        
        /// <summary>
        /// Replacing the list notifies every property computed from it, so bindings re-read
        /// progress, title and issue flags against the new segments.
        /// </summary>
        private List<SmartScanSegmentProgressInfo> _segments;
        public List<SmartScanSegmentProgressInfo> Segments
        {
            get { return _segments; }
            set
            {
                if (Equals(Segments, value)) return;
                _segments = value;
                OnPropertyChanged(nameof(Segments));
                OnPropertyChanged(nameof(OverallProgress));
                OnPropertyChanged(nameof(ScanProgressTitle));
                OnPropertyChanged(nameof(HasScannedAndFoundIssues));
                OnPropertyChanged(nameof(HasScannedAndFoundNoIssues));
                OnPropertyChanged(nameof(HasFoundIssues));
            }
        }

        /// <summary>
        /// OverallProgress is notified here too, because it is computed from the current segment's
        /// index and progress.
        /// </summary>
        private SmartScanSegmentProgressInfo _currentSegment;
        public SmartScanSegmentProgressInfo CurrentSegment
        {
            get { return _currentSegment; }
            set
            {
                if (Equals(_currentSegment, value)) return;
                _currentSegment = value;
                OnPropertyChanged("CurrentSegment");
                OnPropertyChanged("OverallProgress");
            }
        }

        private bool _isScanning;
        public bool IsScanning
        {
            get { return _isScanning; }
            set
            {
                if (_isScanning == value) return;
                _isScanning = value;
                OnPropertyChanged(nameof(IsScanning));
            }
        }

        /// <summary>
        /// Set only by the completion callback and by Reset. Its changes feed the title and all
        /// three issue-derived flags.
        /// </summary>
        private bool _hasScanned;
        public bool HasScanned
        {
            get { return _hasScanned; }
            set
            {
                if (_hasScanned == value) return;
                _hasScanned = value;
                OnPropertyChanged(nameof(ScanProgressTitle));
                OnPropertyChanged(nameof(HasFoundIssues));
                OnPropertyChanged(nameof(HasScannedAndFoundIssues));
                OnPropertyChanged(nameof(HasScannedAndFoundNoIssues));
                OnPropertyChanged(nameof(HasScanned));
            }
        }

        /// <summary>
        /// True when any segment's scanner says its smart scan condition is not satisfied, or when
        /// the results view model's recommendations have results. Before ResultsViewModel is built,
        /// only the segments decide.
        /// </summary>
        public bool HasFoundIssues
        {
            get
            {
                if (Segments.Any(p => !p.ScannerViewModel.IsSmartScanSegmentSatisfied) || ResultsViewModel?.RecommendationViewModel?.HasResults == true)
                {
                    return true;
                }

                return false;
            }
        }

        public bool HasScannedAndFoundIssues
        {
            get
            {
                return HasScanned && HasFoundIssues;
            }
        }

        public bool HasScannedAndFoundNoIssues
        {
            get
            {
                return HasScanned && !HasFoundIssues;
            }
        }

        /// <summary>
        /// Static, so listeners need no instance; the sender is always null.
        /// </summary>
        public static event EventHandler ScanStateChanged;
        private static void OnScanStateChanged()
        {
            ScanStateChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Public, so segment code can raise it without holding this instance.
        /// </summary>
        public static event EventHandler SegmentSatisfied;
        public static void OnSegmentSatisfied()
        {
            SegmentSatisfied?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Set to a new instance on successful completion and cleared by Reset; its recommendations
        /// take part in HasFoundIssues.
        /// </summary>
        private SmartScanResultsViewModel _resultsViewModel;
        public SmartScanResultsViewModel ResultsViewModel
        {
            get { return _resultsViewModel; }
            set
            {
                if (Equals(_resultsViewModel, value)) return;
                _resultsViewModel = value;
                OnPropertyChanged(nameof(ScanProgressTitle));
                OnPropertyChanged(nameof(HasScannedAndFoundIssues));
                OnPropertyChanged(nameof(HasScannedAndFoundNoIssues));
                OnPropertyChanged(nameof(HasFoundIssues));
                OnPropertyChanged(nameof(ResultsViewModel));
            }
        }

        /// <summary>
        /// Combines the finished segments with the current segment's share. Each non-initialising
        /// segment is worth 1/numberOfSegments. With the six constructor segments, numberOfSegments
        /// is 5. If JunkClean (ScanIndex 4) is current, the previous segments give max(3,0)/5 =
        /// 0.6, and the current one adds its ProgressPercent divided by 5. ScanIndex comes from
        /// list position, assigned in StartScan.
        /// </summary>
        public double OverallProgress
        {
            get
            {
                var currentSegment = CurrentSegment;
                
                // Returns 0 until a segment is current and while the initialising segment runs, so
                // initialising does not move the bar.
                if (currentSegment == null || currentSegment.ScannerViewModel.GetType() == typeof(SmartScanInitialisingViewModel))
                {
                    return 0;
                }

                // This relies on the initialising segment being part of the list. With the
                // constructor's list the divisor is 5.
                double numberOfSegments = Segments.Count - 1;  //Remove Initialising Segment

                double fromPreviousSegments = (Math.Max(currentSegment.ScanIndex - 1, 0)) / numberOfSegments;

                double currentSegmentProgress = currentSegment.ScannerViewModel.ProgressPercent / numberOfSegments;

                return fromPreviousSegments + currentSegmentProgress;
            }
        }

        /// <summary>
        /// Set true at the end of every scan that was not refused, and cleared by Reset.
        /// </summary>
        private bool _scanNothingActioned;
        public bool ScanNothingActioned
        {
            get { return _scanNothingActioned; }
            set
            {
                if (_scanNothingActioned == value) return;
                _scanNothingActioned = value;
                OnPropertyChanged(nameof(ScanNothingActioned));
            }
        }

        /// <summary>
        /// Set true when results are opened after a scan with issues, or when the progress view is
        /// on screen at completion. Cleared by Reset.
        /// </summary>
        private bool _viewedOnce;
        public bool ViewedOnce
        {
            get { return _viewedOnce; }
            set
            {
                if (_viewedOnce == value) return;
                _viewedOnce = value;
                OnPropertyChanged(nameof(ViewedOnce));
            }
        }

        
        /// <summary>
        /// Set by StopAnyScan and cleared at the start of StartScan. The worker loop checks it
        /// after each segment, and the completion callback checks it to take the reset path.
        /// </summary>
        private bool _stopped;
        public bool Stopped
        {
            get { return _stopped; }
            set
            {
                if (_stopped == value) return;
                _stopped = value;
                OnPropertyChanged(nameof(Stopped));
            }
        }

        /// <summary>
        /// List order is run order. The initialising segment is first so it gets ScanIndex 0, which
        /// OverallProgress skips. The init and malware segments are also kept in fields so
        /// StartScan can choose which one to show first. The handlers attached here are never
        /// removed, and they live as long as the singleton.
        /// </summary>
        protected SmartScanViewModel()
        {
            _initSegment = new SmartScanSegmentProgressInfo("Init", new SmartScanInitialisingViewModel(), nameof(GUI.Win.Util.ScannerAnalytics.Scanner.MalwareCookie), "SmartScanMalwareCookie", new L("Initializing..."), "icon-magnifier".WrapAsTranslatable(), false);

            _malwareSegment = new SmartScanSegmentProgressInfo("Malware", MalwareScanViewModel.Instance, nameof(GUI.Win.Util.ScannerAnalytics.Scanner.MalwareCookie), "SmartScanMalwareCookie", new L("Threat Scanner"), new L("Scans for malicious software and tracking cookies."), true);

            Segments = new List<SmartScanSegmentProgressInfo>
            {
                _initSegment,
                _malwareSegment,
                new SmartScanSegmentProgressInfo("StartupManager", StartupManagerViewModel.Instance, nameof(GUI.Win.Util.ScannerAnalytics.Scanner.Startup), "SmartScanStartup",  new L("Startup Manager"), new L("Checks your startup programs to see what slows down the speed of your computer."), true),
                new SmartScanSegmentProgressInfo("Browsers", BrowsersViewModel.Instance, nameof(GUI.Win.Util.ScannerAnalytics.Scanner.PrivacyAdvisor), "SmartScanPrivacyAdvisor",  new L("Privacy Advisor"), new L("Scans your browsers for tracking cookies and history entries."), true),
                new SmartScanSegmentProgressInfo("JunkClean", JunkCleanerViewModel.Instance, nameof(GUI.Win.Util.ScannerAnalytics.Scanner.JunkCleaner), "SmartScanJunkCleaner", new L("Junk Cleaner"), new L("Scans your computer to find junk files."), true),
                new SmartScanSegmentProgressInfo("Duplicates", DuplicatesViewModel.Instance, nameof(GUI.Win.Util.ScannerAnalytics.Scanner.DuplicateFileFinder), "SmartScanDuplicateFileFinder",  new L("Duplicate File Finder"), new L("Locates duplicate data on your computer to free extra storage space."), false)
            };

            ScanProgressButtonCommand = new RelayCommand(ProtectionStatusViewModel.Instance.DismissSmartScanResults);

            // A logout stops whatever scan is running and resets the view model.
            Engine.Win.SSApp.AppState.LoggedOut += (s, e) => StopAnyScan();

            foreach (SmartScanSegmentProgressInfo segment in Segments)
            {
                // Any segment's progress change recomputes the overall bar.
                segment.ProgressPercentChanged += (s, e) => { OnPropertyChanged(nameof(OverallProgress)); };
            }

            L.LocaleChanged += (s, e) => InitText();
        }

        /// <summary>
        /// Raises notifications for the localized text properties, then asks each segment, on the
        /// UI dispatcher, to refresh its own translated strings.
        /// </summary>
        private void InitText()
        {
            OnPropertyChanged(nameof(ScanProgressTitle), nameof(ScanProgressButtonText));
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
            {
                foreach (var item in Segments)
                {
                    item.InvalidateLocale();
                }
            });
        }

        /// <summary>
        /// Guards only the check-and-claim of the scanning state in StartScan. The segment loop
        /// runs outside the lock.
        /// </summary>
        private readonly object LOCK = new object();
        private readonly SmartScanSegmentProgressInfo _initSegment;
        private readonly SmartScanSegmentProgressInfo _malwareSegment;

        /// <summary>
        /// Returns false when a scan is refused and true once the background run has started, not
        /// when it finishes.
        /// </summary>
        public bool StartScan(object parameter = null)
        {
            lock (LOCK)
            {
                if (IsScanning == true)
                {
                    this.Info("already scanning... doing nothing");
                    MainWindowViewModel.Instance.ShowErrorLightbox(new L("There is a scanner currently in progress in the Full Scan area. Exit Scan and cancel that scan to continue running a Smart Scan."));
                    return false;
                }

                // Cleared first, so that a stop from an earlier run cannot end this new run at its
                // first check.
                Stopped = false;

                // Refuses to start if a segment's own scanner is already busy, for example one
                // started on its own elsewhere. Names are logged in English and listed translated
                // in the lightbox.
                var scannersRunning = Segments.Where(p => p.IsScanning && p.ScannerViewModel.GetType() != typeof(SmartScanInitialisingViewModel)).Select(p => p.ScannerName).ToList();
                if (scannersRunning.Any())
                {
                    this.Info("scanner(s) currently running: " + String.Join(", ", scannersRunning.Select(p => p.English).ToArray()) + "... doing nothing");
                    MainWindowViewModel.Instance.ShowErrorLightbox(new L("There is a scanner currently in progress in the Full Scan area. \n\n{0} must be cancelled to continue running a Smart Scan.", String.Join(Environment.NewLine, scannersRunning.Select(p => "- " + p.Translation).ToArray())));
                    return false;
                }
                
                NotificationHelper.Instance.ResetFirstThreatCategories();

                // State change is suppressed here because it is raised just below, after
                // IsScanning is true, so listeners get one event that already shows the scanning
                // state.
                Reset(true);
                IsScanning = true;
                OnScanStateChanged();
            }
         
            // Runs outside the lock. It gives each segment its list position as ScanIndex for
            // OverallProgress and clears that segment's previous values.
            for (var i = 0; i < Segments.Count; i++)
            {
                SmartScanSegmentProgressInfo segment = Segments[i];
                segment.ScanIndex = i;
                segment.ResetValues();
            }

            // Captured by both lambdas. The worker sets it on a segment error, and the callback
            // sets it on an exception.
            var showError = false;

            // Resets state, which raises ScanStateChanged, and tells the protection status view
            // that the run failed. It runs either at once or when the error lightbox closes.
            void ErrorWhileRunning()
            {
                Reset();
                ProtectionStatusViewModel.Instance.SmartScanErrorWhileRunning();
            }

            ScannerAnalytics.Starting(ScannerAnalytics.Scanner.SmartAggregate, "SmartAggregate");

            // Only sets what is shown until the worker starts. The loop below makes each segment
            // current in turn, beginning with the initialising one.
            CurrentSegment = MainWindowViewModel.Instance.IsAppReady ? _malwareSegment : _initSegment;

            AsyncHelper.BeginExecute(
                execute: () =>
                {
                    // Runs on the background operation. ScanAndWait blocks until the segment
                    // finishes, so segments never overlap. A stop takes effect only after the
                    // current segment's wait returns.
                    foreach (SmartScanSegmentProgressInfo segment in Segments)
                    {
                        CurrentSegment = segment;
                        this.Info("Beginning scan for [" + CurrentSegment.ScannerName.English + "]");
                        segment.ScanAndWait();
                        this.Info("ended scan for [" + CurrentSegment.ScannerName.English + "]");

                        if (Stopped)
                        {
                            this.Info("Stopping");
                            return;
                        }

                        // A segment error marks the run as failed and skips the remaining
                        // segments.
                        if (segment.HasError)
                        {
                            this.Info("[" + CurrentSegment.ScannerName.English + "] has error. Stopping");
                            showError = true;
                            break;
                        }
                    }
                },
                asyncCallback: (ar) =>
                {
                    // An exception from EndExecute skips the analytics, marks the run as failed,
                    // and keeps its message for the error lightbox.
                    string exceptionMessage = null;
                    try
                    {
                        AsyncHelper.EndExecute(ar);
                        ScanCompleteAnalytics();
                    }
                    catch (Exception ex)
                    {
                        showError = true;
                        this.Exception(ex);
                        exceptionMessage = ex.Message;
                    }
                    finally
                    {
                        // Set whichever way the run ends, before the outcome is handled.
                        ScanNothingActioned = true;

                        // A stopped run only resets. It sets no HasScanned and shows no lightbox,
                        // and Reset raises ScanStateChanged itself.
                        if (Stopped)
                        {
                            Reset();
                        }
                        else
                        {
                            // HasScanned becomes true only for an error-free run, while IsScanning
                            // is cleared either way.
                            HasScanned = !showError;
                            IsScanning = false;

                            if (showError)
                            {
                                // If an error lightbox is already open, for instance from a
                                // segment, the reset happens at once instead of opening a second
                                // box. Otherwise the reset waits until the new box is closed.
                                if (MainWindowViewModel.Instance.ErrorLightBox.Show)
                                {
                                    ErrorWhileRunning();
                                }
                                else
                                {
                                    // When there is no exception, as after a segment error, the
                                    // generic text is shown. Otherwise the exception message
                                    // follows two line breaks.
                                    ITranslatable msg = exceptionMessage == null
                                        ? new L("Scan did not complete successfully, scanner encountered an unknown error.")
                                        : new L("Scan did not complete successfully, scanner encountered an unknown error.{0}{0}{1}", Environment.NewLine, exceptionMessage);
                                    MainWindowViewModel.Instance.ShowErrorLightbox(msg, onClosed: ErrorWhileRunning);
                                }
                            }
                            else
                            {
                                // The results view model is built on the UI dispatcher before
                                // HasFoundIssues is read, so its recommendations count. With
                                // issues, the results are opened; without them, ViewedOnce is set
                                // only if the progress view is showing.
                                SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                                {
                                    ResultsViewModel = new SmartScanResultsViewModel();
                                    ResultsViewModel.ResetScrollViewToTop = true;
                                    if (HasFoundIssues)
                                    {
                                        ProtectionStatusViewModel.Instance.SmartScanRunOrViewResults();
                                        ViewedOnce = true;
                                    }
                                    else if (MainWindowViewModel.Instance.CurrentView?.View?.Value is ScanProgress)
                                    {
                                        ViewedOnce = true;
                                    }
                                });

                                // Called on the callback's thread, where it can block for a second
                                // before dispatching. The completion time is then stored as a Unix
                                // timestamp and saved asynchronously.
                                ShowSmartScanCompleteLightbox();
                                Loadable<UIState>.Instance.LastSmartScanCompletedUtc = (long)DateTime.UtcNow.ToUnixTimestamp();
                                Loadable<UIState>.SaveInstanceAsync();
                            }

                            // Raised after a successful or a failed run; the stop path relies on
                            // Reset instead.
                            OnScanStateChanged();
                        }
                    }
                },
                ignoreMultiContext: true);

            return true;
        }

        /// <summary>
        /// Stopped is set before anything else so the worker loop and completion callback see it.
        /// Each segment scanner is then told to stop, and Reset raises ScanStateChanged, all on the
        /// UI dispatcher. Exceptions are logged and not rethrown. It also runs on logout when no
        /// scan is active.
        /// </summary>
        public void StopAnyScan()
        {
            try
            {
                Stopped = true;

                SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                {
                    foreach (SmartScanSegmentProgressInfo segment in Segments)
                    {
                        segment.ScannerViewModel.StopScan();
                    }

                    Reset(false);
                });
                
            }
            catch (Exception ex)
            {
                this.Exception(ex, "Uncaught Exception");
            }
        }
        
        /// <summary>
        /// Clears every outcome flag and disposes the old results before dropping them. Passing
        /// true skips ScanStateChanged for callers that raise it themselves.
        /// </summary>
        public void Reset(bool suppressStateChange = false)
        {
            ScanNothingActioned = false; 
            HasScanned = false;
            IsScanning = false;
            ViewedOnce = false;

            // Reset results model - ensure some garbage doesn't hang around in the results
            ResultsViewModel?.Dispose();
            ResultsViewModel = null;

            if (suppressStateChange == true)
            {
                return;
            }

            OnScanStateChanged();
        }

        /// <summary>
        /// Sends one true/false entry per segment. The malware segment adds three keys for cookies,
        /// malware and unwanted apps, and every other segment, the initialising one included, uses
        /// its ScannerKeyName. Failures are logged here, so the completion callback's catch never
        /// turns a finished scan into an error.
        /// </summary>
        private void ScanCompleteAnalytics()
        {
            try
            {
                var dict = new Dictionary<string, string>();

                foreach (SmartScanSegmentProgressInfo segment in Segments)
                {
                    if (segment.ScannerViewModel is MalwareScanViewModel mv)
                    {
                        dict["Malware_Cookies"] = mv.HasCookieResults ? "true" : "false";
                        dict["Malware"] = mv.HasMalwareResults ? "true" : "false";
                        dict["Malware_Pups"] = mv.HasPUAResults ? "true" : "false";
                    }
                    else
                    {
                        dict[segment.ScannerViewModel.ScannerKeyName] = segment.ScannerViewModel.HasScannedAndFoundIssues ? "true" : "false";
                    }
                }

                ScannerAnalytics.Finishing(ScannerAnalytics.Scanner.SmartAggregate, "SmartScan", dict);
            }
            catch (Exception ex)
            {
                this.Exception(ex);
            }
        }

        /// <summary>
        /// Shows only for free-scan or evaluation trial accounts when the split-test flag is on and
        /// the install is not OEM.
        /// </summary>
        private void ShowSmartScanCompleteLightbox()
        {
            if (!Loadable<Account>.Instance.IsFreeScanTrial &&
                !Loadable<Account>.Instance.IsEvaluationTrial)
            {
                return;
            }

            if (!Loadable<UIState>.Instance.SplitTestInfo.ShowPostSmartScanLightbox)
            {
                return;
            }

            if (Loadable<SharedDesktop.InstallOptions>.Instance.OEM)
            {
                return;
            }

            //Collect things to display on Smart scan complete lightbox
            long avPuas = MalwareScanViewModel.Instance.PUAResultsTotal;
            // All counts are read on the calling thread before the delay. The lambdas below
            // capture them, so the messages show values from scan completion.
            long avThreats = MalwareScanViewModel.Instance.MalwareResultsTotal;

            long trackingCookies = MalwareScanViewModel.Instance.CookieResultsTotal;

            long startupsEnabled = StartupManagerViewModel.Instance.StartupProgramsCurrentlyEnabled;
            
            long historyEntries = BrowsersViewModel.Instance.HistoryEntries;
            long cookieEntries = BrowsersViewModel.Instance.Cookies;

            long duplicateCount = DuplicatesViewModel.Instance.FilesScannedDataPoint.Total;
            long duplicateBytes = DuplicatesViewModel.Instance.SpaceScannedDataPoint.Total;

            long junkCount = JunkCleanerViewModel.Instance.TotalFiles;
            long junkBytes = JunkCleanerViewModel.Instance.TotalFilesBytes;

            //Lightbox comes up straight after the scan - give it some breathing room. 
            Sleeper.Sleep(1000);
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
            {
                // Each message names its placeholder and supplies the value through a lambda, and
                // the plural forms are chosen from that count when the text is formatted.
                var threatMessages = new List<ITranslatable>
                {
                    new L("We found <b>{avThreats}</b> potential malware {avThreats, plural, one {threat} other {threats}} on your PC. These {avThreats, plural, one {was} other {were}} investigated by multiple virus scanners. All investigations returned no risk. It is a good sign, but bear in mind not all virus scanners recognise or detect all strains of malware.", "avThreats", () => GetText.L.args(avThreats)),
                    new L("We also found <b>{avPuas}</b> Potentially Unwanted {avPuas, plural, one {Application} other {Applications}} of some kind. These {avPuas, plural, one {was} other {were}} also investigated by multiple virus scanners; some of which provide a specific risk category for PUAs. Multiple virus scanners were checked to confirm the actions taken.", "avPuas", () => GetText.L.args(avPuas)),
                    new L("You are currently protected by SpyHunter 5."),
                };

                var cookieMessages = new List<ITranslatable>
                {
                    new L("Tracking cookies provide websites a way to track and identify you from site to site by storing information in a nondescript file on your computer. These cookies are not deemed malware by SpyHunter 5, but some users may consider them privacy invasive and wish to delete them.", "trackingCookies", () => GetText.L.args(trackingCookies)),
                    WebShieldViewModel.Instance.IsEnabled ? new L("Don’t forget to clear these cookies from your preferred browser. Just by removing tracking cookies with SpyHunter 5, they can still potentially be tracked by your IP Address.") : new L("WebShield can help you browse more safely online by marking insecure websites as 'Risky'. It will ask you to visit these sites manually and is able to access any malicious content."),
                    new L("Keep in mind, that we do not recommend blocking all tracking cookies. Some tracking cookies are used by websites to provide the most up-to-date and relevant services to your account."),
                };

                var startupMessages = new List<ITranslatable>
                {
                    new L("For optimal performance, your computer should have no more than five to ten startup programs. You can reduce the number of startup programs on your computer by clicking on the Disable button.", "startupsEnabled", () => GetText.L.args(startupsEnabled)),
                    new L("We found <b>{historyEntries}</b> Browser History entries on your computer. You can delete these selections from each individual browser. Currently supported browsers: Chrome, Firefox, Internet Explorer and Edge.", "historyEntries", () => GetText.L.args(historyEntries)),
                    new L("We found <b>{cookieEntries}</b> Browser Cookies on your computer. You can also delete these from each individual browser.", "cookieEntries", () => GetText.L.args(cookieEntries)),
                };

                // The size line adds junk and duplicate bytes before formatting, e.g. 300 junk
                // bytes and 700 duplicate bytes give 1000 bytes.
                var junkMessages = new List<ITranslatable>
                {
                    new L("We found <b>{duplicateCount}</b> duplicate files on your computer. You can safely delete these files if you need more storage space.", "duplicateCount", () => GetText.L.args(duplicateCount)),
                    new L("We also found <b>{junkCount}</b> junk files on your computer. You can safely delete these files if you need more storage space.", "junkCount", () => GetText.L.args(junkCount)),
                    new L("This totals <b>{size}</b> of unneeded space taken up on your computer.", "size", () => GetText.L.args(((junkBytes + duplicateBytes)).ToBytesString())),
                };

                // The earlier check ensures one of the two trials applies, so false here means the
                // evaluation trial.
                bool free = Loadable<Account>.Instance.IsFreeScanTrial;
                var items = new List<PostSmartScanItem> 
                {
                    new PostSmartScanItem
                    {
                        // Only the antivirus card is marked red, and only when the malware scan
                        // has malware results.
                        Category = new L("ANTIVIRUS"), 
                        Icon = "icon-virus",
                        Message = threatMessages.Merge(Environment.NewLine),
                        IsRedEllipse = MalwareScanViewModel.Instance.HasMalwareResults
                    },  

                    new PostSmartScanItem
                    {
                        Category = new L("PRIVACY"),
                        Icon = "icon-eye-invisible",
                        Message = cookieMessages.Merge(Environment.NewLine),
                    },

                    new PostSmartScanItem
                    {
                        Category = new L("PRIVACY ADVISOR"),
                        Message = startupMessages.Merge(Environment.NewLine),
                        Icon = "icon-rocket"
                    },

                    new PostSmartScanItem
                    {
                        Category = new L("JUNK CLEANER"),
                        Message = junkMessages.Merge(Environment.NewLine),
                        Icon = "icon-trash",
                    }
                };

                // Takes the malware total and the main window's close action, so its own buttons
                // can dismiss it.
                var lb = new SmartScanCompleteLightbox(free, items, MalwareScanViewModel.Instance.MalwareResultsTotal, MainWindowViewModel.Instance.CloseCurrentLightBox);
                // Set directly, so this lightbox replaces whatever lightbox is currently open.
                MainWindowViewModel.Instance.CurrentLightBox = new LightBoxInfo(lb, cancelIsClickable: true, backgroundIsClickable: true, contentHasOwnButtons: true);

                // The event is masked to free accounts, so other account types do not record it.
                AppCenterHelper.TrackEvent("AdvertismentTriggers", null, mask: AccountTypeFilter.Free, eventMayTakeLongTime: true);
            });
        }
    }
}
