/*
 * Drives a startup-program scan that runs in a separate service reached over IPC, and shows its
 * progress and results. StartScan resets state, marks the scan Started and asks the service to
 * scan for the current user. The service's callbacks then feed the progress estimator, the two
 * data points and the Results list. ScanComplete sorts the list, returns ProgressState to Stopped,
 * switches the navigation view to the results page and reports to the smart scan whether this
 * segment is satisfied. ChangeState flips one program's enabled flag at once, applies it through
 * the service, and reverts it on the UI thread if that fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Branding.Desktop;
using Engine.Win.ipc;
using Engine.Win.ipc.StartupPrograms;
using static Engine.Win.SSApp;
using GetText;
using GUI.Win.Controls;
using GUI.Win.Model;
using GUI.Win.Notifications.LightBox.Marketing;
using GUI.Win.Util;
using GUI.Win.View;
using GUI.Win.View.SmartScan;
using GUI.Win.ViewModel.SmartScan;
using SharedDesktop.Model;
using CyleRia.User;
using SystemToolsWindows.StartupItems;
using Utilizr;
using Utilizr.Logging;
using Utilzr.WPF;
using Utilzr.WPF.Util;

namespace GUI.Win.ViewModel
{

    /// <summary>
    /// Serves as the intro, progress and results view model for the standalone Startup Manager
    /// page, and as the startup segment of the smart scan. ProgressState is the gate between scans:
    /// only the Stopped state lets a new scan begin.
    /// </summary>
    public class StartupManagerViewModel : ParentViewModel, INavigationProvider, Controls.IScanIntroViewModel,
        IScanProgressViewModel, SmartScan.ISmartScanServiceScannerViewModel,
        SmartScan.ISmartScanScannerViewModel, IRestrictedViewModel
    {
        private static StartupManagerViewModel _instance;
        public static StartupManagerViewModel Instance
        {
            // Created on first access. The constructor is protected, so code outside the class
            // hierarchy gets the shared instance through here, and every service subscription made
            // in the constructor belongs to that one object.
            get { return _instance ?? (_instance = new StartupManagerViewModel()); }
        }

        /// <summary>
        /// Produces the percent shown while scanning. It is started by the service's ScanStarted
        /// callback, and each PercentChanged it raises is copied into ProgressPercent.
        /// </summary>
        private readonly SSProgressEstimator _progressEstimator;
        /// <summary>
        /// Its total is overwritten with the service's running count on each location callback, not
        /// incremented.
        /// </summary>
        private readonly DataPointInfo _scannedDataPoint;
        /// <summary>
        /// Incremented once per newly found program; a program reported again replaces its entry
        /// without being counted twice.
        /// </summary>
        private readonly DataPointInfo _foundDataPoint;
        /// <summary>
        /// Scan and results pages are built lazily with this object as DataContext; NavItemVm.View
        /// is switched between the two.
        /// </summary>
        private readonly LazyUI _guiScan;
        private readonly LazyUI _guiResults;

        public NavigationItemViewModel NavItemVm { get; }

        public bool AllowedOnTrial { get; } = true;
        /// <summary>
        /// Free users keep access until the free-scan grace period has expired; expired trials
        /// follow the evaluation grace period the same way.
        /// </summary>
        public bool AllowedOnFree => !Account.Instance.FreeScanGracePeriodExpired;
        public bool AllowedOnExpiredTrial => !Account.Instance.EvaluationTrialGracePeriodExpired;

        #region ---------- IScanIntroViewModel ----------

        public ICommand ScanIntroScanCommand { get; }

        public ITranslatable ScanIntroTitle { get; } = L._i("Speed up boot time with Startup Manager");
        public ITranslatable ScanIntroText { get; } = L._i("Enhance your system boot time by taking control of what software and services are automatically launched when you start up your computer.");
        public ITranslatable ScanIntroButtonText { get; } = L._i("Scan Startup Items");
        public string ScanIntroGhostIcon { get; } = "/iss/images/fpo/startup-ghost.png";

        #endregion

        #region ---------- IScanProgressViewModel ----------

        public ICommand ScanProgressPauseCommand { get; }
        public ICommand ScanProgressResumeCommand { get; }
        public ICommand ScanProgressStopCommand { get; }
        public ICommand ScanProgressShowIntroCommand { get; }

        public ObservableCollection<DataPointInfo> ScanProgressDataPoints { get; }

        public bool ShowScanProgressControls { get; }

        public string ProgressCircleIcon { get; } = "/iss/images/fpo/speed-today@2x.png";

        public ITranslatable ScanProgressTitle { get; } = L._i("Speed Today: {0}");
        public ITranslatable ScanProgressNoIssuesTitle { get; } = L._i("Speed Today: {0}");
        public ITranslatable ScanProgressNoIssuesText { get; } = L._i("Startup Manager is the best way to manage which applications, processes, and documents launch when your PC starts.");
        public ITranslatable ScanProgressCurrentLabel { get; } = L._i("Current file or category:");

        private double _progressPercent;
        /// <summary>
        /// The setter has no equality check, so every assignment, including repeated zeros from
        /// ResetValues, raises both the property notification and ProgressPercentChanged.
        /// </summary>
        public double ProgressPercent
        {
            get { return _progressPercent; }
            set
            {
                _progressPercent = value;
                OnPropertyChanged(nameof(ProgressPercent));
                OnProgressPercentChanged(value);
            }
        }

        private OperationControlState _progressState;
        /// <summary>
        /// Stopped is the idle value: StartScan only proceeds from it, ScanComplete returns to it,
        /// and the Disconnected handler uses it to tell whether a scan was cut off.
        /// </summary>
        public OperationControlState ProgressState
        {
            get { return _progressState; }
            set
            {
                if (_progressState == value)
                    return;

                _progressState = value;
                OnPropertyChanged(nameof(ProgressState));
            }
        }

        private string _progressCurrentObject;
        public string ProgressCurrentObject
        {
            get { return _progressCurrentObject; }
            set
            {
                if (string.Equals(_progressCurrentObject, value, StringComparison.Ordinal))
                    return;

                _progressCurrentObject = value;
                OnPropertyChanged(nameof(ProgressCurrentObject));
            }
        }

        #endregion

        private List<StartupProgramWrapper> _results;

        /// <summary>
        /// Equals on two lists compares references. Assigning a new list, as ScanComplete does with
        /// its sorted copy, raises these notifications. Add, Remove and Clear on the existing list
        /// raise none.
        /// </summary>
        public List<StartupProgramWrapper> Results
        {
            get { return _results; }
            set
            {
                if (Equals(Results, value))
                    return;

                _results = value;

                OnPropertyChanged(nameof(Results));
                OnPropertyChanged(nameof(HasScannedAndFoundIssues));
                OnPropertyChanged(nameof(HasScannedAndFoundNoIssues));
                OnPropertyChanged(nameof(ResultsHeaderText));
                OnPropertyChanged(nameof(HasIssues));
            }
        }

        private bool _hasScanned;
        /// <summary>
        /// Raising Results and the derived flags here lets bindings that depend on HasScanned
        /// re-read them when a scan finishes or is reset.
        /// </summary>
        public bool HasScanned
        {
            get { return _hasScanned; }
            set
            {
                if (_hasScanned == value)
                    return;

                _hasScanned = value;
                OnPropertyChanged(nameof(Results));
                OnPropertyChanged(nameof(HasScannedAndFoundIssues));
                OnPropertyChanged(nameof(HasScannedAndFoundNoIssues));
                OnPropertyChanged(nameof(ResultsHeaderText));
                OnPropertyChanged(nameof(ScanProgressCurrentLabel));
            }
        }

        /// <summary>
        /// Results is given an empty list in the constructor, so this is false before any scan
        /// rather than failing on null.
        /// </summary>
        public bool HasIssues => Results.Any();

        /// <summary>
        /// True once a scan has completed and found at least one program, whether enabled or not;
        /// ScanComplete uses it to pick the results page.
        /// </summary>
        public bool HasScannedAndFoundIssues => HasScanned && HasIssues;
        public bool HasScannedAndFoundNoIssues => HasScanned && !HasIssues;

        private bool _hasScannedAsSegmentInCurrentSmartScan;
        /// <summary>
        /// Set when a scan finishes while the smart scan is running, and cleared by ResetValues.
        /// </summary>
        public bool HasScannedAsSegmentInCurrentSmartScan
        {
            get { return _hasScannedAsSegmentInCurrentSmartScan; }
            set
            {
                if (_hasScannedAsSegmentInCurrentSmartScan == value)
                    return;

                _hasScannedAsSegmentInCurrentSmartScan = value;
                OnPropertyChanged(nameof(HasScannedAsSegmentInCurrentSmartScan));
            }
        }

        private bool _isSmartScanSegmentSatisfied;
        /// <summary>
        /// Set true when a finished scan finds no enabled program, or when a disabling call to the
        /// service returns. ResetValues clears it.
        /// </summary>
        public bool IsSmartScanSegmentSatisfied
        {
            get { return _isSmartScanSegmentSatisfied; }
            set
            {
                if (_isSmartScanSegmentSatisfied == value)
                    return;

                _isSmartScanSegmentSatisfied = value;
                OnPropertyChanged(nameof(IsSmartScanSegmentSatisfied));
            }
        }

        public string ScannerKeyName { get { return BrandingTokenNames.StartupPrograms; } }
        public SharedDesktop.Model.HealthStatus HealthStatus { get; }
        public bool ScanProgressControlsEnabled { get; } = true;

        private bool _cleaningViaSmartScanResults;
        /// <summary>
        /// Read by ShowFreeOrTrialEditionNag, which only shows its nag when this is true; StartScan
        /// clears it.
        /// </summary>
        public bool CleaningViaSmartScanResults
        {
            get { return _cleaningViaSmartScanResults; }
            set
            {
                if (_cleaningViaSmartScanResults == value)
                    return;

                _cleaningViaSmartScanResults = value;
                OnPropertyChanged(nameof(CleaningViaSmartScanResults));
            }
        }

        public int StartupProgramsCurrentlyEnabled
        {
            // Counts enabled programs in the current list, giving 0 when Results is null.
            get { return Results?.Count(p => p.StartupProgram.IsEnabled) ?? 0; }
        }

        public ITranslatable NoResultsButtonText { get; } = L._i("Rescan");
        public ITranslatable ResultsHelpTooltip { get; } = L._i("Unwanted startup programs can certainly slow down the booting process of your PC. To prevent such programs from loading, remove the checkmark to disable them. Disabled programs can still run manually from its respective program location.");
        public ITranslatable ResultsHeaderText { get; } = L._i("Avoid applications from launching at startup. If you want to enable it back on, you can re-launch it by going to its program listing.");
        public ITranslatable AppColumnHeaderText { get; } = L._i("Program");
        public ITranslatable PublisherColumnHeaderText { get; } = L._i("Publisher");
        public ITranslatable EnabledColumnHeaderText { get; } = L._i("Enabled");
        public ITranslatable RescanButtonText { get; } = L._i("Rescan");

        public event EventHandler ScanCompleted;
        public event EventHandler<PercentEventArgs> ProgressPercentChanged;
        public event EventHandler<SmartScanEventArgs> SmartScanError;
        public event EventHandler ServiceFaulted;

        /// <summary>
        /// Results must be created before anything calls ResetValues, because ResetValues clears
        /// that list. The service callbacks subscribed here are what move a scan forward once
        /// StartScan has asked the service to begin.
        /// </summary>
        protected StartupManagerViewModel()
        {
            NavItemVm = new NavigationItemViewModel(BrandingTokenNames.StartupPrograms,
                                                        L._i("Startup Manager"),
                                                        L._i("Customize logic when your PC boots up to make it start faster"),
                                                        NavCategory.Tuneup, false, "startup", null);

            _guiScan = new LazyUI(() => new StartupManager { DataContext = this });
            _guiResults = new LazyUI(() => new StartupManagerResults { DataContext = this });
            // The scan page is the default view until a completed scan with results swaps in the
            // results page.
            NavItemVm.View = _guiScan;

            ScanIntroScanCommand = new RelayCommand(StartScan);
            // Going back to the intro only resets values; it does not stop a scan in progress.
            ScanProgressShowIntroCommand = new RelayCommand(obj => ResetValues());

            Results = new List<StartupProgramWrapper>();
            _progressEstimator = new SSProgressEstimator(new Utilizr.Util.ProgressEstimatorSegment(20000));
            // Percent updates from the estimator flow through ProgressPercent, so they also raise
            // ProgressPercentChanged.
            _progressEstimator.PercentChanged += (s, e) => { ProgressPercent = _progressEstimator.Percent; };

            _scannedDataPoint = new DataPointInfo(L._i("Items scanned"));
            _foundDataPoint = new DataPointInfo(L._i("Issues found"));
            ScanProgressDataPoints = new ObservableCollection<DataPointInfo>();

            StartupProgramsServiceCallbacks.Instance.StartupProgramsScanStarted += ScanStarted;
            StartupProgramsServiceCallbacks.Instance.StartupProgramsLocationScanning += LocationScanning;
            StartupProgramsServiceCallbacks.Instance.StartupProgramsItemFound += ItemFound;
            StartupProgramsServiceCallbacks.Instance.StartupProgramsScanComplete += ScanComplete;

            // When the service disconnects, listeners are told of the fault first. A scan that had
            // not stopped is then finished through ScanComplete, so ProgressState returns to
            // Stopped and the UI leaves the progress display instead of waiting for callbacks that
            // will not come.
            StartupProgramsServiceCallbacks.Instance.Disconnected += (sender, args) =>
                                                                       {
                                                                           OnServiceFaulted();
                                                                           if (ProgressState != OperationControlState.Stopped)
                                                                               ScanComplete(this, EventArgs.Empty);
                                                                       };

            // On logout any scan is stopped and the scan page is restored on the UI thread, so the
            // next user does not see the previous results.
            AppState.LoggedOut += (sender, args) =>
                                    {
                                        StopScan();
                                        SafeInvoker.SafeInvoke(Application.Current.Dispatcher,
                                                               () =>
                                                               {
                                                                   NavItemVm.View = _guiScan;
                                                               });
                                    };

            // Re-raising the text properties makes bindings fetch the translations again in the
            // new language.
            L.LocaleChanged += (s, e) => InitText();

            InitText();
        }

        private void InitText()
        {
            // The properties return the same ITranslatable objects, so these notifications only
            // prompt bindings to read their current translation.
            OnPropertyChanged(
                nameof(ScanIntroTitle),
                nameof(ScanIntroText),
                nameof(ScanIntroButtonText),
                nameof(ScanIntroGhostIcon),
                nameof(ScanProgressTitle),
                nameof(ScanProgressNoIssuesTitle),
                nameof(ScanProgressNoIssuesText),
                nameof(ScanProgressCurrentLabel),
                nameof(NoResultsButtonText),
                nameof(ResultsHelpTooltip),
                nameof(AppColumnHeaderText),
                nameof(PublisherColumnHeaderText),
                nameof(EnabledColumnHeaderText),
                nameof(RescanButtonText));

            // The collection is rebuilt on the dispatcher because it is bound to the UI. After
            // this it holds exactly the scanned and found data points, in that order.
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher,
                                   () =>
                                   {
                                       ScanProgressDataPoints.Clear();
                                       ScanProgressDataPoints.Add(_scannedDataPoint);
                                       ScanProgressDataPoints.Add(_foundDataPoint);
                                   });
        }

        public void StartScanAsSmartScanSegment()
        {
            StartScan();
        }

        /// <summary>
        /// The parameter lets this serve as a RelayCommand target and is ignored. Progress and
        /// results arrive later through the service callbacks, not from this call.
        /// </summary>
        public void StartScan(object parameter = null)
        {
            // The check of ProgressState and the move to Started happen under one lock, so when
            // two calls race, only one starts a scan and the other returns.
            lock (this)
            {
                if (ProgressState != OperationControlState.Stopped)
                    return;

                ResetValues();
                CleaningViaSmartScanResults = false;
                ProgressState = OperationControlState.Started;
                // Results from an earlier smart scan are dismissed, because this scan replaces
                // them.
                ProtectionStatusViewModel.Instance.SmartScanDismissResultsForIndividualScan();
            }

            SafeInvoker.SafeInvoke(Application.Current.Dispatcher,
                                   () =>
                                   {
                                       NavItemVm.View = _guiScan;
                                   });
            ScannerAnalytics.Starting(ScannerAnalytics.Scanner.StartupPrograms, "Startup Manager");

            try
            {
                // The service call is asynchronous. Any failure, whether from starting the call or
                // reported when it ends, is only logged, so callers never see an exception from
                // here.
                IpcClients.Invoke<IStartupProgramService>(s =>
                                                          {
                                                              s.Wrapper().Scan(UserEnvironment.UserSID);
                                                          },
                                                 ar =>
                                                 {
                                                     try
                                                     {
                                                         IpcClients.EndInvoke(ar);
                                                     }
                                                     catch (Exception e)
                                                     {
                                                         Log.Exception(LogCat, e);
                                                     }
                                                 });
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
        }

        /// <summary>
        /// Asks the service to stop and clears displayed values. The parameter lets this serve as a
        /// command target and is ignored.
        /// </summary>
        public void StopScan(object parameter = null)
        {
            IpcClients.StopStartupProgramsScan();
            ResetValues();
        }

        /// <summary>
        /// Results is cleared in place, so its own setter raises nothing. Bindings learn of the
        /// change through the notifications that the HasScanned setter and the explicit
        /// ResultsHeaderText call raise.
        /// </summary>
        public void ResetValues()
        {
            HasScanned = false;
            HasScannedAsSegmentInCurrentSmartScan = false;
            IsSmartScanSegmentSatisfied = false;
            ProgressPercent = 0;
            ProgressCurrentObject = null;
            // Zeros the totals of both data points while keeping them in the collection.
            DataPointInfoEx.ClearTotals(ScanProgressDataPoints);
            Results.Clear();

            OnPropertyChanged(nameof(ResultsHeaderText));
        }

        private void ScanStarted(object sender, EventArgs e)
        {
            // Starting the estimator on the service's signal, rather than in StartScan, keeps the
            // estimate aligned with when the service actually begins work.
            _progressEstimator.Start();
        }

        private void LocationScanning(object sender, StartupProgramLocationScanningEventArgs e)
        {
            // The location being examined is shown as the current object. e.Scanned is the
            // service's cumulative count, so it replaces the total.
            ProgressCurrentObject = e.Location;
            _scannedDataPoint.Total = e.Scanned;
        }

        private void ItemFound(object sender, StartupProgramEventArgs e)
        {
            #region  ---------- Already exists ----------

            try
            {
                // Matching uses the program's own Equals against the incoming event data. A
                // program reported twice is removed here and re-added below with fresh data, so
                // the list holds it once and the found count does not rise again.
                var existing = Results.SingleOrDefault(p => p.StartupProgram.Equals(e));

                if (existing != null)
                {
                    Results.Remove(existing);
                }
                else
                {
                    _foundDataPoint.Total++;
                }

                //Get the installer icon from binary
                e.IconData = Utilzr.Wpf.Util.IconExtractor.GetInstallerIcon(e.IconDataPath, ResourceHelper.GetImageUri("/iss/images/fpo/app-startup.png"));
            }
            catch (Exception ex)
            {
                // A failure in the lookup or icon extraction is logged and the item is still added
                // below.
                Log.Exception(LogCat, ex);
            }
            #endregion

            ProgressPercent = _progressEstimator.Percent;

            // Each row's toggle action calls ChangeState without batch processing, so every single
            // change updates the smart scan view itself.
            Results.Add(new StartupProgramWrapper(e, startupProgram =>
                                                     {
                                                         ChangeState(startupProgram, null, null, batchProcessing: false);
                                                         return false; // always false because we don't need the pane to animate closed
                                                     }
            ));
        }

        private void ScanComplete(object sender, EventArgs e)
        {
            // Any exception is logged and swallowed, because this is also called from the
            // Disconnected handler and from service callbacks.
            try
            {
                ScannerAnalytics.Finishing(ScannerAnalytics.Scanner.StartupPrograms, "Startup Manager");
                // Sorting into a new list, ordered by FriendlyName, makes the Results setter fire,
                // so bindings pick up both the final order and the items added during the scan.
                Results = Results.OrderBy(p => p.StartupProgram.FriendlyName).ToList();
                OnPropertyChanged(nameof(ResultsHeaderText));

                _progressEstimator.FinishedWithAnimation();
                // HasScanned is set before ProgressState becomes Stopped, so when Stopped is
                // observed the finished flags already hold.
                HasScanned = true;
                ProgressState = OperationControlState.Stopped;

                if (SmartScanViewModel.Instance.IsScanning)
                {
                    HasScannedAsSegmentInCurrentSmartScan = true;
                }

                SafeInvoker.SafeInvoke(Application.Current.Dispatcher,
                                       () =>
                                       {
                                           // If a smart scan is running and nothing was found,
                                           // HasScanned is cleared again so the standalone page
                                           // keeps its intro. For example, 3 programs that are all
                                           // disabled still count as issues and open the results
                                           // page, yet also satisfy the segment below.
                                           if (HasScannedAndFoundIssues)
                                           {
                                               NavItemVm.View = _guiResults;
                                           }
                                           else if (HasScannedAndFoundNoIssues && SmartScanViewModel.Instance.IsScanning)
                                           {
                                               HasScanned = false;
                                           }

                                           //if no enabled items found then the segment is satisfied
                                           if (!Results.Any(p => p.StartupProgram.IsEnabled))
                                           {
                                               IsSmartScanSegmentSatisfied = true;
                                               SmartScanViewModel.OnSegmentSatisfied();
                                           }
                                       });

                OnScanCompleted();
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
            }
        }

        /// <summary>
        /// Change a state of a startup program
        /// </summary>
        /// <param name="item">Item to be changed. If no item is passed, nothing is done.</param>
        /// <param name="batchProcessing">Are you batch processing? I.e. you want to call this multiple times
        /// and don't want to reflect UI change for each call</param>
        public void ChangeState(StartupProgramEventArgs item, Action restricted = null, Action<bool> complete = null,
                                  bool batchProcessing = false)
        {
            // Only the item's own state and the service call change here; the row list is not
            // touched.
            if (item == null)
                return;

            // The target state is the opposite of the current one. Restriction checking applies
            // only when this value is false, meaning a disable.
            var changeTo = !item.IsEnabled;

            //Only do restriction checking when disabling the program
            if (!changeTo && !UserEnvironment.CanPreformRestrictionCheck(this))
            {
                if (restricted != null)
                    restricted.Invoke();
                return;
            }

            // The flag is flipped before the service call so the UI shows the change at once.
            // IsBusy marks the row as pending until the dispatcher callback below clears it.
            item.IsBusy = true;
            item.IsEnabled = changeTo;
            var success = false;
            // The smart scan's startup panel, if it exists, is captured once so the same instance
            // is switched to Working now and back after the call.
            var smartVm = SmartScanViewModel.Instance.ResultsViewModel?.StartupViewModel;
            if (smartVm != null && !batchProcessing)
            {
                smartVm.CurrentView = InlineView.Working;
            }
            Engine.Win.ipc.IpcClients.Invoke<Engine.Win.ipc.StartupPrograms.IStartupProgramService>(
                s =>
                {
                    // success is written by the service call and read later in the completion
                    // callback. It stays false if the call never completes.
                    success = s.Wrapper().ApplyStateChange(item, item.IsEnabled, UserEnvironment.UserSID);

                    if (!changeTo)
                    {
                        // This runs whenever a disabling call returns, before the completion
                        // callback checks success.
                        IsSmartScanSegmentSatisfied = true;
                    }
                },
                ar =>
                {
                    try
                    {
                        IpcClients.EndInvoke(ar);
                    }
                    catch (Exception e)
                    {
                        Log.Exception(LogCat, e);
                    }
                    finally
                    {
                        // Placed in finally so the row is always un-busied on the UI thread, even
                        // when EndInvoke throws. In that case success is still false and the flag
                        // is reverted.
                        SafeInvoker.SafeInvoke(Application.Current.Dispatcher,
                                               () =>
                                               {
                                                   if (!success)
                                                   {
                                                       item.RevertEnabledState();
                                                   }

                                                   item.IsBusy = false;

                                                   if (smartVm != null && !batchProcessing)
                                                   {
                                                       // After a failure the panel asks for a rescan,
                                                       // because the shown state may no longer match the
                                                       // system.
                                                       smartVm.CurrentView = success ? InlineView.Manage : InlineView.RescanRequired;
                                                   }

                                                   if (complete != null)
                                                   {
                                                       complete.Invoke(success);
                                                   }

                                                   // The post-clean lightbox appears only after a
                                                   // successful disable, not after enabling a program.
                                                   if (success && !item.IsEnabled)
                                                   {
                                                       MainWindowViewModel.Instance.ShowPostCleanLightbox(true);
                                                   }
                                               });
                    }
                });
        }

        protected virtual void OnScanCompleted()
        {
            // The handler is copied to a local so that a subscriber removed between the null check
            // and the call cannot cause a null invocation.
            var handler = ScanCompleted;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public void ShowFreeUserPaywallLightBox(Action closedCallback)
        {
            // Shows the premium-feature paywall for free users, with branding, a URL origin and an
            // image specific to the startup manager; closedCallback is handed on for when it
            // closes.
            MainWindowViewModel.Instance.ShowFreeUserPaywallLightBox(BrandingTokenNames.StartupPrograms,
                                                                     L._i("Startup Programs Manager"),
                                                                     L._i("To stop applications from automatically starting with computer", () => L.args(Config.Instance.BrandDisplayName)),
                                                                     L._i("{0} Startup Manager lets you avoid certain applications from launching as soon as you turn on your computer.", () => L.args(Config.Instance.BrandDisplayName, Environment.NewLine)),
                                                                     L._i("Upgrade now to access this Premium feature."),
                                                                     CyleRia.SS_URL_ORIGIN.STARTUP_MANAGER_LOCKED,
                                                                     "/iss/images/startup-manager-premium-feature@2x.png",
                                                                     closedCallback);
        }

        public void ShowTrialUserPaywallLightBox(Action closedCallback)
        {
           
        }

        /// <summary>
        /// Shown after a program is changed. It appears only for free or evaluation accounts, and
        /// only when the change came through the smart scan results.
        /// </summary>
        public void ShowFreeOrTrialEditionNag(StartupProgramEventArgs changedProgram)
        {
            if(!Account.Instance.IsFreeOrEvaluation)
                return;

            if (!CleaningViaSmartScanResults)
                return;

            var brandName = Config.Instance.BrandDisplayName;
            // A free-scan trial picks the free-user message and upgrade and buy origins; otherwise
            // the trial-user ones are used.
            var isFreeScan = Account.Instance.IsFreeScanTrial;
            MainWindowViewModel.Instance.ShowFreeOrTrialUserNagLightBox(L._i("Startup Manager"),
                                                                         L._i("To stop applications from automatically starting with computer", () => L.args(brandName)),
                                                                         new List<FreeAndTrialNagDataPoint>
                                                            {
                                                                                new FreeAndTrialNagDataPoint(
                                                                                    changedProgram.FriendlyName.WrapAsTranslatable(),
                                                                                    changedProgram.IsEnabled
                                                                                        ? L._i("Allow to run on startup")
                                                                                        : L._i("Prevent to run on startup"))
                                                            },
                                                                    isFreeScan
                                                                              ? L._i("{0} allows you to disable unnecessary startup applications that consume computer resources and make your computer start faster. You have 5 free changes per day!'", () => L.args(brandName, Account.Instance.FreeScanGracePeriodHours))
                                                                              : L._i("{0} Startup Manager lets you avoid certain applications from launching as soon as you turn on your PC.", () => L.args(Text.SafeBrandedEvaulationTrialMessage.Translation, brandName)),
                                                                    isFreeScan
                                                                        ? CyleRia.SS_URL_ORIGIN.POST_MANAGE_FREE_USER_LIGHTBOX_UPGRADE
                                                                        : CyleRia.SS_URL_ORIGIN.POST_MANAGE_TRIAL_USER_LIGHTBOX_UPGRADE,
                                                                    isFreeScan
                                                                        ? CyleRia.SS_URL_ORIGIN.POST_MANAGE_FREE_USER_LIGHTBOX_BUY
                                                                        : CyleRia.SS_URL_ORIGIN.POST_MANAGE_TRIAL_USER_LIGHTBOX_BUY,
                                                                    BrandingTokenNames.StartupPrograms,
                                                                     string.Format(
                                                                                    "Your startup application has successfully been {0}. Next start-up, this application will no longer launch when your computer startup.",
                                                                                    changedProgram.IsEnabled));

        }


        /// <summary>
        /// Raised on every ProgressPercent assignment, repeats included.
        /// </summary>
        protected virtual void OnProgressPercentChanged(double value)
        {
            var handler = ProgressPercentChanged;
            if (handler != null)
                handler(this, new PercentEventArgs(value));
        }

        /// <summary>
        /// Raised from the Disconnected handler before any unfinished scan is completed.
        /// </summary>
        protected virtual void OnServiceFaulted()
        {
            var handler = ServiceFaulted;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises SmartScanError with an empty message.
        /// </summary>
        protected virtual void OnSmartScanError()
        {
            var handler = SmartScanError;
            if (handler != null)
                handler(this, new SmartScanEventArgs(string.Empty));
        }
    }
}
