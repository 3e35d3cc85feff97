/*
 * Singleton view model that runs a junk-file scan and clean for the current user and feeds the
 * scan, results and clean views, plus the smart scan results view. A scan is started over IPC on
 * the junk shredder service, while recycle bin items are handled by a local RecycleBinCleaner.
 * Both sources raise callbacks into the same handlers, which write per-cleaner running totals into
 * _rawGroupedResults. Those groups become Items for the results view, and the checked groups are
 * later sent back to the service in chunks for deletion. The usual order is StartScan,
 * ScanStarted, ItemScanned/ItemFound, ScanComplete, DeleteSelected, ItemDeleted, CleanComplete,
 * then CleanDoneDismiss or ResetValues, with ProgressState returning to Stopped between
 * operations.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using Branding.Desktop;
using static Engine.Win.SSApp;
using Engine.Win.ipc;
using Engine.Win.ipc.JunkShredder;
using GUI.Win.Controls;
using GUI.Win.Model;
using GUI.Win.Notifications.LightBox.App;
using GUI.Win.Notifications.LightBox.Marketing;
using GUI.Win.Util;
using GUI.Win.View;
using GUI.Win.View.SmartScan;
using GUI.Win.ViewModel.SmartScan;
using GetText;
using SharedDesktop;
using SharedDesktop.Model;
using SharedDesktop.UI;
using SharedDesktop.Website;
using CyleRia;
using CyleRia.User;
using SystemToolsWindows.DiskCleaner;
using SystemToolsWindows.DiskCleaner.Cleaners;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.Extensions;
using Utilizr.Logging;
using Utilizr.Util;
using Utilzr.WPF;
using Utilzr.WPF.Model;
using Utilzr.WPF.Util;
using DateTime = System.DateTime;
#endregion


namespace GUI.Win.ViewModel
{
    /// <summary>
    /// One instance implements every screen interface, so the same object is the DataContext of the
    /// scan, results and clean views and also serves the smart scan scanner and service-scanner
    /// contracts.
    /// </summary>
    public class JunkCleanerViewModel: ParentViewModel, INavigationProvider, Controls.IScanIntroViewModel, IScanProgressViewModel, ICleanProgressViewModel, ICleanDoneViewModel, IRestrictedViewModel, SmartScan.ISmartScanServiceScannerViewModel, SmartScan.ISmartScanScannerViewModel
    {
        #region Fields
        /// <summary>
        /// Backing field for Instance. It is filled on first access, and the private constructor
        /// then wires every service and recycle bin callback exactly once.
        /// </summary>
        private static JunkCleanerViewModel _instance;
        private ObservableCollection<JunkShredderGroup> _items;
        private double _progressPercent;
        private OperationControlState _progressState;
        private string _progressCurrentObject;
        private bool _hasCleaned;
        private bool _hasScanned;
        /// <summary>
        /// Set by ScanComplete when a scan ends while the smart scan is running, and cleared again
        /// by ResetValues.
        /// </summary>
        private bool _hasScannedAsSegmentInCurrentSmartScan;
        /// <summary>
        /// Found and space-to-be-saved totals shown during scanning. UpdateScanProgressDatapoints
        /// recomputes them from the group totals rather than adding to them.
        /// </summary>
        private readonly DataPointInfo _foundDataPoint;
        private readonly DataPointInfo _foundBytesDataPoint;
        /// <summary>
        /// Removed and space-saved totals shown during cleaning. UpdateCleaningDataPoints fills
        /// them, and ItemDeleted uses the removed count as part of the clean progress fraction.
        /// </summary>
        private readonly DataPointInfo _removedDataPoint;
        private readonly DataPointInfo _removedBytesDataPoint;
        /// <summary>
        /// Recycle bin items are scanned and deleted through this local cleaner instead of the
        /// service. Its events go to the same ItemScanned, ItemFound and ItemDeleted handlers as
        /// the service callbacks.
        /// </summary>
        private readonly RecycleBinCleaner _rbCleaner;
        private readonly DiskCleanerInfo _diskCleanerInfo;
        /// <summary>
        /// Supplies ProgressPercent while scanning, through its PercentChanged event. Cleaning
        /// progress is computed directly in ItemDeleted instead.
        /// </summary>
        private readonly SSProgressEstimator _progressEstimator;
        private LightBoxInfo _currentLightBox = LightBoxInfo.Empty();
        /// <summary>
        /// Holds one group per DiskCleanerType except None, created in the constructor. Entries are
        /// never removed, only reset by ResetValues, so the handlers can index by e.CleanerType for
        /// any non-None type without checking that the key exists.
        /// </summary>
        private readonly Dictionary<DiskCleanerType, JunkShredderGroup> _rawGroupedResults;
        /// <summary>
        /// Scan, found and deleted updates each get their own limiter, so throttling one kind of
        /// callback never delays the others.
        /// </summary>
        private readonly RateLimiter _rateLimiterScan;
        private readonly RateLimiter _rateLimiterFound;
        private readonly RateLimiter _rateLimiterDeleted;
        /// <summary>
        /// Passed as the second argument of the service StartScan call.
        /// </summary>
        private const bool _includeDownloads = false;
        /// <summary>
        /// Sum of Represents over the items handed to the service for deletion. ItemDeleted divides
        /// by it to get the clean progress fraction, and DeleteSelected only continues when it is
        /// above zero.
        /// </summary>
        private long _filesToDelete;
        /// <summary>
        /// Views are built on first use, each with this instance as its DataContext. Switching
        /// NavItemVm.View between them is how the screen changes.
        /// </summary>
        private readonly LazyUI _guiScan, _guiResults, _guiClean;
        private readonly LazyLoadDispatch<Warning> _guiWarning;
        private readonly LazyLoadDispatch<ConfirmList> _guiFileList;
        /// <summary>
        /// Copied from the fromInline argument of DeleteSelected. When true, CleanComplete
        /// dismisses the done screen automatically.
        /// </summary>
        private bool _cleanedFromInlineSmartScanResults;
        /// <summary>
        /// StartScan sets this to false. ShowFreeOrTrialNagLightbox only continues when it is true.
        /// </summary>
        private bool _cleaningViaSmartScanResults;
        #endregion
        #region Public Members
        public event EventHandler ScanCompleted;
        public event EventHandler<PercentEventArgs> ProgressPercentChanged;
        public event EventHandler<SmartScan.SmartScanEventArgs> SmartScanError;
        public event EventHandler ServiceFaulted;
        public static JunkCleanerViewModel Instance
        {
            get
            {
                // Created on first access. The constructor subscribes to service and app events,
                // so a second instance would handle every callback twice.
                return _instance ?? (_instance = new JunkCleanerViewModel());
            }
        }
        public NavigationItemViewModel NavItemVm { get; }
        public LightBoxInfo CurrentLightBox
        {
            get { return _currentLightBox; }

            set
            {
                // The guard stops a repeated assignment of the same lightbox from raising
                // PropertyChanged again.
                if (Equals(_currentLightBox, value))
                    return;

                _currentLightBox = value;
                OnPropertyChanged();
            }
        }
        public bool AllowedOnFree
        {
            get
            {
                // Allowed until the free scan grace period of the account has expired.
                return !Account.Instance.FreeScanGracePeriodExpired;
            }
        }
        public bool AllowedOnExpiredTrial
        {
            get
            {
                // Allowed until the evaluation trial grace period has expired.
                return !Account.Instance.EvaluationTrialGracePeriodExpired;
            }
        }

        #region Scan Intro
        public ICommand ScanIntroScanCommand { get; }
        public bool AllowedOnTrial { get; } = true;
        public ITranslatable ScanIntroTitle { get; } = L._("Scanning...");
        public ITranslatable ScanIntroText { get; } = L._("It’s safe, non-destructive, and only takes a few moments.");
        public ITranslatable ScanIntroButtonText { get; } = L._("Scan");
        public string ScanIntroGhostIcon { get; } = "character/icon_ghost_content_money";
        #endregion

        #region Scan Progress
        public ICommand ScanProgressPauseCommand { get; }
        public ICommand ScanProgressResumeCommand { get; }
        public ICommand ScanProgressStopCommand { get; }
        public ICommand ScanProgressShowIntroCommand { get; }
        public ICommand ScanResultsCleanCommand { get; }
        public ICommand ShowFilesCommand { get; }

        public string ProgressCircleIcon { get; } = "status/cleaning-progress_circle";
        /// <summary>
        /// TotalFiles picks the singular or plural text, and the argument list also carries the
        /// formatted byte total. ScanComplete raises a change for this property once the final
        /// totals are known.
        /// </summary>
        public ITranslatable ResultsHeaderText
        {
            get
            {
                return L._(
                    "We've located {0} potentially unwanted Windows file, which consists of "+
                    "junk files such as cache, history, temporary internet files, temporary files, previews, old files, and more.",
                    "We've located {0} potentially unwanted Windows files, which consists of "+
                    "junk files such as cache, history, temporary internet files, temporary files, previews, old files, and more.",
                    () => TotalFiles,
                    () => L.args(TotalFiles, TotalFilesBytes.ToBytesString(0, false))
                );
            }
        }
        public ITranslatable ScanProgressTitle { get; } = L._("Scanning...");
        public ITranslatable ScanProgressNoIssuesTitle { get; } = L._("Great");
        public ITranslatable ScanProgressNoIssuesText { get; } = L._("Everything is looking good in this area. No issues found.");
        public ITranslatable ScanProgressCurrentLabel { get; } = L._("Currently scanning:");
        public ITranslatable NoResultsButtonText { get; } = L._("OK");
        public ITranslatable ResultsHelpTooltip { get; } = L._("Uncheck files that you do not want removed.");
        public ITranslatable ScanResultsCleanButtonText { get; } = L._("Clean");
        public bool ScanProgressControlsEnabled { get; } = true;
        #endregion

        #region Clean Progress
        public ICommand CleanDoneButtonCommand { get; }
        public ICommand CleanDoneDismissButtonCommand { get; }
        public ICommand CloseLightBoxCommand { get; }

        public ITranslatable CleanProgressTitle { get; } = L._("Cleaning...");
        public ITranslatable CleanProgressCurrentLabel { get; } = L._("Currently scanning:");
        public ITranslatable CleanDoneTitle
        {
            get
            {
                // Free and evaluation accounts get the detailed text with the removed count and
                // the removed bytes at 2 decimal places. Paid accounts get the short text.
                return
                    Account.Instance.IsFreeOrEvaluation
                        ? L._(
                              "Awesome! Windows is Clean and Tidy. We've removed {1} junk file which has been clogging up {0} for {2}.",
                              "Awesome! Windows is Clean and Tidy. We've removed {1} junk files which have been clogging up {0} for {2}.",
                              () => this._removedDataPoint.Total,
                              () =>
                              L.args(
                                  Config.Instance.BrandDisplayName,
                                  this._removedDataPoint.Total,
                                  ByteConverter.ToBytesString(this._removedBytesDataPoint.Total, 2, false)))
                        : L._("Yay! Windows is Clean and Tidy.");
            }
        }
        public ITranslatable CleanDoneButtonText
        {
            get { return Account.Instance.IsFreeOrEvaluation ? L._("Upgrade") : L._("OK"); }
        }
        /// <summary>
        /// The text depends on the account: free scan trial text, evaluation trial text with the
        /// days left, or otherwise the same removed-files message used by CleanDoneTitle.
        /// </summary>
        public ITranslatable CleanDoneText
        {
            get
            {
                if (Account.Instance.IsFreeScanTrial)
                {
                    return L._(
                        "There is a security issue on your computer which you can fix when you upgrade to {0} PRO. Upgrade now for a one-off charge to clean up any past threats and protect from future problems.",
                        () => L.args(
                            Config.Instance.BrandDisplayName,
                            Account.Instance.FreeScanGracePeriodHours));
                }

                if (Account.Instance.IsEvaluationTrial)
                {
                    ITranslatable part1 = L._(
                        "There is a security issue on your computer which you can fix when you upgrade to {0} PRO. Your free trial has {1} day left",
                        "There is a security issue on your computer which you can fix when you upgrade to {0} PRO. Your free trial has {1} days left",
                        () => Account.Instance.DaysUntilExpiry,
                        () =>
                        L.args(Config.Instance.BrandDisplayName, Account.Instance.DaysUntilExpiry));
                    ITranslatable part2 = L._(
                        ". Upgrade now to clean up any past threats and protect from future problems.",
                        () => L.args(Config.Instance.BrandDisplayName));
                    // The two translations are joined with a newline and wrapped again, so the
                    // result is a single translatable.
                    return (part1.Translation + Environment.NewLine + part2.Translation).WrapAsTranslatable();
                }

                return L._(
                    "Awesome! Windows is Clean and Tidy. We've removed {1} junk file which has been clogging up {0} for {2}.",
                    "Awesome! Windows is Clean and Tidy. We've removed {1} junk files which have been clogging up {0} for {2}.",
                    () => this._removedDataPoint.Total,
                    () =>
                    L.args(
                        Config.Instance.BrandDisplayName,
                        this._removedDataPoint.Total,
                        ByteConverter.ToBytesString(this._removedBytesDataPoint.Total, 2, false)));
            }
        }
        public ITranslatable CleanDoneDismissButtonText { get; } = L._("Dismiss");
        public string CleanDoneUpgradeIcon { get; } = "icons/upgrade";
        #endregion

        public ObservableCollection<DataPointInfo> ScanProgressDataPoints { get; }
        public ObservableCollection<DataPointInfo> CleanProgressDataPoints { get; }
        public bool ShowScanProgressControls { get; }
        public ObservableCollection<JunkShredderGroup> Items
        {
            get { return _items; }

            set
            {
                if (Equals(Items, value))
                    return;

                _items = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The setter has no equality guard, so every assignment raises both PropertyChanged and
        /// ProgressPercentChanged. The value is a fraction: 0 at reset, up to 1 when CleanComplete
        /// finishes.
        /// </summary>
        public double ProgressPercent
        {
            get { return _progressPercent; }

            set
            {
                _progressPercent = value;
                OnPropertyChanged();
                OnProgressPercentChanged(value);
            }
        }
        public OperationControlState ProgressState
        {
            get { return _progressState; }

            set
            {
                if (_progressState == value)
                    return;

                _progressState = value;
                OnPropertyChanged();
            }
        }
        public string ProgressCurrentObject
        {
            get { return _progressCurrentObject; }

            set
            {
                if (string.Equals(_progressCurrentObject, value, StringComparison.Ordinal))
                    return;

                _progressCurrentObject = value;
                OnPropertyChanged();
            }
        }

        public bool HasCleaned
        {
            get { return _hasCleaned; }

            set
            {
                if (_hasCleaned == value)
                    return;

                _hasCleaned = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// HasCleanedAfterScan, HasScannedAndFoundIssues, HasScannedAndFoundNoIssues and
        /// IsSmartScanSegmentSatisfied have no backing fields. They are re-announced here so
        /// bindings re-read them whenever the scan flag changes.
        /// </summary>
        public bool HasScanned
        {
            get { return _hasScanned; }

            set
            {
                if (_hasScanned == value)
                    return;

                _hasScanned = value;
                OnPropertyChanged();
                OnPropertyChanged("HasCleanedAfterScan");
                OnPropertyChanged("HasScannedAndFoundIssues");
                OnPropertyChanged("HasScannedAndFoundNoIssues");
                OnPropertyChanged("IsSmartScanSegmentSatisfied");
            }
        }

        /// <summary>
        /// Read from the raw group totals, not from Items, so the value is correct before
        /// ScanComplete has rebuilt Items on the UI thread.
        /// </summary>
        public bool HasIssues
        {
            get { return _rawGroupedResults.Any(p => p.Value.FoundCount > 0); }
        }

        /// <summary>
        /// A smart scan segment counts as satisfied only when no group found anything.
        /// </summary>
        public bool IsSmartScanSegmentSatisfied
        {
            get { return !HasIssues; }
        }

        public bool HasScannedAndFoundIssues
        {
            get { return HasScanned && HasIssues; }
        }

        public bool HasScannedAndFoundNoIssues
        {
            get { return HasScanned && !HasIssues; }
        }

        public bool HasScannedAsSegmentInCurrentSmartScan
        {
            get { return _hasScannedAsSegmentInCurrentSmartScan; }
            set
            {
                if (_hasScannedAsSegmentInCurrentSmartScan == value)
                    return;

                _hasScannedAsSegmentInCurrentSmartScan = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Fixed key that identifies this scanner to the smart scan. The same string is used for
        /// the navigation item and the lightbox calls.
        /// </summary>
        public string ScannerKeyName
        {
            get { return "JunkCleaner"; }
        }

        public HealthStatus HealthStatus { get; }

        public bool CleaningViaSmartScanResults
        {
            get { return _cleaningViaSmartScanResults; }
            set
            {
                if (_cleaningViaSmartScanResults == value)
                    return;

                _cleaningViaSmartScanResults = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Total found item count across all groups. For example, groups with 12, 0 and 3 found
        /// give 15.
        /// </summary>
        public long TotalFiles
        {
            get { return _rawGroupedResults.Sum(p => p.Value.FoundCount); }
        }

        /// <summary>
        /// Total found bytes across all groups, shown formatted in ResultsHeaderText.
        /// </summary>
        public long TotalFilesBytes
        {
            get { return _rawGroupedResults.Sum(p => p.Value.FoundBytes); }
        }

        public bool CleanDoneShowingUpgrade
        {
            get
            {
                // The upgrade action is shown only to free or evaluation accounts, which matches
                // the branch taken in CleanDoneButton.
                return Account.Instance.IsFreeOrEvaluation;
            }
        }
        #endregion


        /// <summary>
        /// Builds the lazy views and commands, creates the data points, fills the group dictionary,
        /// and subscribes to service, recycle bin, app and locale events. InitText runs last so the
        /// data point lists start out filled.
        /// </summary>
        private JunkCleanerViewModel()
        {
            _guiScan = new LazyUI(() => new JunkCleaner { DataContext = this });
            _guiResults = new LazyUI(() => new JunkCleanerResults { DataContext = this });
            _guiClean = new LazyUI(() => new JunkCleanerRemoval { DataContext = this });
            _guiWarning = new LazyLoadDispatch<Warning>(() => new Warning
            {
                ButtonMessage = L._("Close"),
                ButtonCommand = new RelayCommand(CloseCurrentLightBox)
            });
            _guiFileList = new LazyLoadDispatch<ConfirmList>(() => new ConfirmList
            {
                CancelButtonText = L._("Cancel")
            });

            NavItemVm = new NavigationItemViewModel(
                "JunkCleaner", L._("Cleaners"),
                L._("Clean your PC of unused files to free up space and improve speed."),
                NavCategory.Tuneup, false, "Stock_Vacuum_Cleaner", null
            );
            NavItemVm.View = _guiScan;

            ScanIntroScanCommand = new RelayCommand(StartScan);
            // Going back to the intro only clears values. It does not touch ProgressState.
            ScanProgressShowIntroCommand = new RelayCommand(obj => ResetValues());
            ScanResultsCleanCommand = new RelayCommand(obj =>
            {
                // ShowWarning is the error callback, so a missing selection or a failure shows up
                // in the warning lightbox.
                DeleteSelected(ShowWarning);
            });
            ShowFilesCommand = new RelayCommand(ShowFiles);
            CloseLightBoxCommand = new RelayCommand(CloseCurrentLightBox);
            CleanDoneButtonCommand = new RelayCommand(CleanDoneButton);
            CleanDoneDismissButtonCommand = new RelayCommand(CleanDoneDismiss);

            ScanProgressDataPoints = new ObservableCollection<DataPointInfo>();
            _foundDataPoint = new DataPointInfoPlural(L._m("File Found"), L._m("Files Found"));
            _foundBytesDataPoint = new DataPointInfo(L._("Space To Be Saved"), p => p.ToBytesString(2, false));
            CleanProgressDataPoints = new ObservableCollection<DataPointInfo>();
            _removedDataPoint = new DataPointInfoPlural(L._m("File Removed"), L._m("Files Removed"));
            _removedBytesDataPoint = new DataPointInfo(L._("Space Saved"), p => p.ToBytesString(2, false));

            _rateLimiterScan = new RateLimiter(100);
            _rateLimiterFound = new RateLimiter(100);
            _rateLimiterDeleted = new RateLimiter(100);

            // This 2-minute segment is only the starting setup. StartScan clears it and adds a
            // 3-minute segment before each scan.
            _progressEstimator = new SSProgressEstimator(new ProgressEstimatorSegment(2 * 60 * 1000));            
            // Estimator progress is copied into ProgressPercent, which also raises
            // ProgressPercentChanged for listeners.
            _progressEstimator.PercentChanged += (s, e) => { ProgressPercent = _progressEstimator.Percent; };

            _rawGroupedResults = new Dictionary<DiskCleanerType, JunkShredderGroup>();
            // One empty group per enum value, skipping None. This is the invariant that lets the
            // handlers index the dictionary directly.
            foreach (DiskCleanerType enumValue in Enum.GetValues(typeof(DiskCleanerType)))
            {
                if (enumValue == DiskCleanerType.None)
                    continue;
                _rawGroupedResults[enumValue] = new JunkShredderGroup(enumValue, 0, 0);
            }

            // User paths, SID and scan thread count passed to both the service and the recycle bin
            // cleaner for scanning and cleaning.
            _diskCleanerInfo = new DiskCleanerInfo(
                UserEnvironment.UserSID,
                UserEnvironment.UserWindirPath,
                UserEnvironment.UserTempPath,
                UserEnvironment.UserLocalAppData,
                UserEnvironment.UserHomeProfilePath,
                UserEnvironment.UserHomeDrive,
                SSEnvironment.ScanThreadCount);

            JunkShredderServiceCallbacks.Instance.DiskScanStarted += ScanStarted;
            JunkShredderServiceCallbacks.Instance.DiskItemScanned += ItemScanned;
            JunkShredderServiceCallbacks.Instance.DiskItemFound += ItemFound;
            JunkShredderServiceCallbacks.Instance.DiskScanComplete += ScanComplete;
            JunkShredderServiceCallbacks.Instance.DiskItemDeleted += ItemDeleted;
            JunkShredderServiceCallbacks.Instance.DiskCleanComplete += CleanComplete;

            // The recycle bin cleaner reports with CleanerType RecycleBin, so its events land in
            // that group through the shared handlers.
            _rbCleaner = new RecycleBinCleaner();
            _rbCleaner.ItemScanned += ItemScanned;
            _rbCleaner.ItemFound += ItemFound;
            _rbCleaner.ItemDeleted += ItemDeleted;

            // If the service disconnects while ProgressState is not Stopped, ScanComplete runs
            // anyway. This puts the view model back into the Stopped state with whatever totals
            // had arrived.
            JunkShredderServiceCallbacks.Instance.Disconnected += (sender, args) =>
            {
                OnServiceFaulted();
                if (ProgressState != OperationControlState.Stopped)
                    ScanComplete(this, EventArgs.Empty);
            };

            // On logout any scan is stopped and values reset, and the scan view is restored on the
            // UI thread.
            AppState.LoggedOut += (s, e) =>
            {
                StopScan();
                SafeInvoker.SafeInvoke(System.Windows.Application.Current.Dispatcher, () => NavItemVm.View = _guiScan);
            };

            AppState.AccountTypeChanged += (s, e) => RefreshCleanDoneView();

            // On a locale change InitText runs again, so labels and bound data point lists are
            // rebuilt in the new language.
            L.LocaleChanged += (s, e) => InitText();
            InitText();
        }

        private void InitText()
        {
            // Raises changes for the listed property names so bindings re-read their translated
            // text.
            OnPropertyChanged("ScanResultsCleanButtonText", "ScanProgressCircleY", "ScanProgressPercent", "ScanProgressDetection",
                "ScanResultsDataPoints", "ScanResultsCleanCircleY", "CleanProgressDetection", "TrialDaysLeft", "ScanIntroButtonX",
                "ResultsHeaderText", "TrialButtonX", "TrialHeader", "CleanDoneButtonText", "TrialLeftHeader",
                "CleanDoneUpgradeUrl", "CleanDoneTitle");

            // The collections are rebuilt on the dispatcher because they are bound to UI lists.
            // Clearing and re-adding the same data point objects makes bound lists refresh their
            // labels.
            SafeInvoker.SafeInvoke(System.Windows.Application.Current.Dispatcher, () =>
            {
                ScanProgressDataPoints.Clear();
                ScanProgressDataPoints.Add(_foundDataPoint);
                ScanProgressDataPoints.Add(_foundBytesDataPoint);

                CleanProgressDataPoints.Clear();
                CleanProgressDataPoints.Add(_removedDataPoint);
                CleanProgressDataPoints.Add(_removedBytesDataPoint);
            });

            // The file list is only told about the locale if it already exists. Reading Value here
            // would create it.
            if (_guiFileList.IsValueLoaded)
                _guiFileList.Value.InvalidateLocale();
        }

        public void StartScanAsSmartScanSegment()
        {
            StartScan();
        }
        /// <summary>
        /// The check and the switch to Started happen under one lock. A second call made while a
        /// scan or clean is running returns without doing anything, and only a Stopped state lets a
        /// new scan reset the values.
        /// </summary>
        public void StartScan(object parameter = null)
        {
            lock (this)
            {
                if (ProgressState != OperationControlState.Stopped)
                    return;

                ResetValues();
                CleaningViaSmartScanResults = false;
                ProgressState = OperationControlState.Started;

                // Any results shown by the smart scan are dismissed, because this is an individual
                // scan.
                ProtectionStatusViewModel.Instance.SmartScanDismissResultsForIndividualScan();
            }

            // The estimator is reset to a single 3-minute segment for this scan. It is only
            // started later, when ScanStarted arrives from the service.
            _progressEstimator.ClearSegments();
            _progressEstimator.AddSegments(new ProgressEstimatorSegment(3 * 60 * 1000));

            SafeInvoker.SafeInvoke(System.Windows.Application.Current.Dispatcher, () => NavItemVm.View = _guiScan);
            ScannerAnalytics.Starting(ScannerAnalytics.Scanner.JunkCleanup, "Junk cleanup scan");

            try
            {
                // The service call is asynchronous. Failures, whether thrown here or from
                // EndInvoke in the completion callback, are only logged, and ProgressState stays
                // Started.
                IpcClients.Invoke<IJunkShredderService>(
                    j => j.Wrapper().StartScan(_diskCleanerInfo, _includeDownloads),
                    ar =>
                    {
                        try
                        {
                            IpcClients.EndInvoke(ar);
                        }
                        catch (Exception ex)
                        {
                            Log.Exception(LogCat, ex);
                        }
                    }, true);
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
            }            
        }

        /// <summary>
        /// Clears the flags, progress and data point totals, and zeroes every counter in every
        /// group. Each group gets a new Files list instead of clearing the old one. The recycle bin
        /// cleaner also gets fresh running totals so its cumulative counts start again from zero.
        /// </summary>
        public void ResetValues()
        {
            HasScanned = false;
            HasCleaned = false;
            HasScannedAsSegmentInCurrentSmartScan = false;
            ProgressPercent = 0;
            ProgressCurrentObject = null;
            ScanProgressDataPoints.ClearTotals();
            CleanProgressDataPoints.ClearTotals();
            _cleanedFromInlineSmartScanResults = false;
            _progressEstimator.Finished(false);

            foreach (var item in _rawGroupedResults)
            {
                item.Value.ScannedCount = 0;
                item.Value.ScannedBytes = 0;
                item.Value.FoundBytes = 0;
                item.Value.FoundCount = 0;
                item.Value.DeletedCount = 0;
                item.Value.DeletedBytes = 0;
                item.Value.DeleteFailedCount = 0;
                item.Value.DeletedFailedBytes = 0;
                item.Value.Files = new List<DiskItem>();
            }
            _rbCleaner.RunningTotals = new DiskCleanerRunningTotalsInfo();
        }

        /// <summary>
        /// Runs when the service reports that its scan has begun. It starts the estimator, starts
        /// the local recycle bin scan, then reads the recycle bin item names through the native
        /// call on the UI thread. Exceptions from starting the recycle bin scan, or from SafeInvoke
        /// itself, are logged here.
        /// </summary>
        private void ScanStarted(object sender, EventArgs e)
        {
            _progressEstimator.Start();
            try
            {
                _rbCleaner.StartScan(_diskCleanerInfo);
                SafeInvoker.SafeInvoke(System.Windows.Application.Current.Dispatcher, () =>
                {
                    string[] shortNames;
                    string[] longNames;
                    var hresult = NativeGetRecycleBinItemNames(out shortNames, out longNames);
                    // Zero is the success HRESULT. Only on success is the RecycleBin file list
                    // replaced by one DiskItem per native entry.
                    if (hresult == 0)
                    {
                        if(_rawGroupedResults[DiskCleanerType.RecycleBin].Files.Any())
                            _rawGroupedResults[DiskCleanerType.RecycleBin].Files.Clear();
                        var confirmItems = new List<ConfirmItem>();
                        // Short and long names are paired by index: the short name becomes the
                        // display text and the long name the tooltip.
                        for (int i = 0; i < shortNames.Length; i++)
                        {
                            confirmItems.Add(new ConfirmItem
                            {
                                DisplayText = shortNames[i], TipText = longNames[i]
                            });
                        }
                        _rawGroupedResults[DiskCleanerType.RecycleBin].Files.AddRange(confirmItems.Select(s => new DiskItem(s.DisplayText, 0, DiskCleanerType.RecycleBin, 1, s.TipText)));
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
            }
        }

        /// <summary>
        /// The event carries running totals per cleaner, so the values are assigned, not added. A
        /// count of 40 followed by 41 leaves 41, not 81. The current path display goes through the
        /// rate limiter.
        /// </summary>
        private void ItemScanned(object sender, DiskItemScannedEventArgs e)
        {
            _rawGroupedResults[e.CleanerType].ScannedCount = e.ItemCountTotalPerCleaner;
            _rawGroupedResults[e.CleanerType].ScannedBytes = e.ItemByteCountTotalPerCleaner;
            _rateLimiterScan.ExecuteActionDrop(new Utilizr.Async.Action(() => ProgressCurrentObject = e.Item.FilePath));
        }

        /// <summary>
        /// Each found item is appended to its group's file list, and the group counts are
        /// overwritten with the running totals from the event. Data point refreshes are throttled,
        /// so ScanComplete recomputes them once more at the end.
        /// </summary>
        private void ItemFound(object sender, DiskItemFoundEventArgs e)
        {
            _rawGroupedResults[e.CleanerType].Files.Add(e.Item);
            _rawGroupedResults[e.CleanerType].FoundCount = e.ItemCountTotalPerCleaner;
            _rawGroupedResults[e.CleanerType].FoundBytes = e.ItemByteCountTotalPerCleaner;            
            _rateLimiterFound.ExecuteActionDrop(new Utilizr.Async.Action(UpdateScanProgressDatapoints));
        }

        /// <summary>
        /// Sums every group. For example, found counts of 10 and 5 with 1 MB and 2 MB give totals
        /// of 15 and 3 MB.
        /// </summary>
        private void UpdateScanProgressDatapoints()
        {
            _foundDataPoint.Total = _rawGroupedResults.Sum(p => p.Value.FoundCount);
            _foundBytesDataPoint.Total = _rawGroupedResults.Sum(p => p.Value.FoundBytes);
        }

        /// <summary>
        /// Recomputes the totals first, because the last throttled update may not have run. It then
        /// finishes the estimator, marks the scan done and Stopped, and on the UI thread rebuilds
        /// Items and picks the next view. Finally it saves the scan time and raises ScanCompleted.
        /// Exceptions are logged.
        /// </summary>
        private void ScanComplete(object sender, EventArgs e)
        {
            try
            {
                UpdateScanProgressDatapoints();
                _progressEstimator.FinishedWithAnimation();
                this.HasScanned = true;
                ProgressState = OperationControlState.Stopped;
                if (SmartScanViewModel.Instance.IsScanning)
                    HasScannedAsSegmentInCurrentSmartScan = true;

                SafeInvoker.SafeInvoke(
                    System.Windows.Application.Current.Dispatcher,
                    delegate
                    {
                        // A new collection is assigned so the Items setter raises PropertyChanged.
                        // The group objects are the same ones held in _rawGroupedResults, so
                        // checkbox changes made in the results view are visible to DeleteSelected.
                        Items = new ObservableCollection<JunkShredderGroup>();

                        Items.AddRange(_rawGroupedResults.Values);

                        // The results view is shown only when something was found. Otherwise the
                        // current view stays as it is.
                        if (this.HasScannedAndFoundIssues)
                        {
                            NavItemVm.View = _guiResults;
                        }
                        else if (this.HasScannedAndFoundNoIssues && SmartScanViewModel.Instance.IsScanning)
                        {
                            // During a smart scan with nothing found, HasScanned is set back to
                            // false, so HasScannedAndFoundNoIssues also becomes false and
                            // dependent bindings are notified.
                            this.HasScanned = false;
                        }

                        OnPropertyChanged("ResultsHeaderText");
                    });

                // The last scan time is stored as a UTC Unix timestamp in UIState and saved
                // asynchronously.
                UIState.Instance.JunkLastScannedUtc = (long)DateTime.UtcNow.ToUnixTimestamp();
                UIState.Instance.SaveAsync("", null);

                ScannerAnalytics.Finishing(ScannerAnalytics.Scanner.JunkCleanup, "Junk cleanup");
                OnScanCompleted();
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
            }
        }

        /// <summary>
        /// Asks the service to stop the scan, then clears all local totals and flags.
        /// </summary>
        public void StopScan(object parameter = null)
        {
            IpcClients.StopJunkShredderScan();
            ResetValues();
        }

        private void ShowFiles(object parameter)
        {
            // The command parameter must be a group. Any other value is ignored.
            var group = parameter as JunkShredderGroup;
            if (group == null) return;

            var box = GetShowFiles(group, CloseLightBoxCommand);

            if (box != null)
                CurrentLightBox = box;
        }

        /// <summary>
        /// Reuses one ConfirmList instance. Each call reloads its items, sorted by display text,
        /// and resets its scroll position, cancel command, confirm text and header, so nothing from
        /// the previous group carries over.
        /// </summary>
        public LightBoxInfo GetShowFiles(JunkShredderGroup group, ICommand cancelCommand)
        {
            _guiFileList.Value.ConfirmItems = group.Files.Select(p => new ConfirmItem
            {
                DisplayText = p.FilePath, TipText = p.TipText
            }).OrderBy(p => p.DisplayText).ToList();
            _guiFileList.Value.ResetScrollViewer = true;
            _guiFileList.Value.CancelCommand = cancelCommand;
            _guiFileList.Value.ConfirmButtonText = null;
            _guiFileList.Value.HeaderText = group.FriendlyName;
            _guiFileList.Value.MessageText = L._("Below is a list of all the files which belong to the {0} group.", ()=>L.args(group.FriendlyName.Translation));

            return new LightBoxInfo(_guiFileList.Value);
        }

        /// <summary>
        /// Collects the files of every group marked WillBeCleaned and reports an empty or failed
        /// selection through the error callback. It then switches to the clean view and sends the
        /// files to the service. The restriction check runs first, and returning there leaves
        /// everything unchanged.
        /// </summary>
        public void DeleteSelected(Action<ITranslatable> error, bool fromInline = false)
        {
            if (!UserEnvironment.CanPreformRestrictionCheck(this, false))
                return;

            SmartScanViewModel.Instance.ScanNothingActioned = false;
            // Recorded before any validation, so a failed selection still overwrites the flag from
            // a previous clean.
            _cleanedFromInlineSmartScanResults = fromInline;

            _filesToDelete = 0;
            List<DiskItem> toDelete = null;
            List<DiskCleanerType> groupsToClean = null;

            try
            {
                if (Items != null)
                    groupsToClean = Items.Where(p => p != null && p.WillBeCleaned).Select(p => p.Group).ToList();

                // A null Items, or no checked group, produces the no-selection message and no
                // clean starts.
                if (groupsToClean == null || groupsToClean.Count < 1 || Items == null)
                {
                    error(GetNoSelectionMessage());
                    return;
                }

                toDelete = Items.Where(p => p.Files != null).SelectMany(p => p.Files).Where(p => p != null && groupsToClean.Contains(p.CleanerType)).ToList();

                // A selection counts as empty when no file has a positive Represents. For example,
                // checked groups whose files all have Represents 0 still produce the no-selection
                // message.
                if (toDelete == null || !toDelete.Any(p => p.Represents > 0))
                {
                    error(GetNoSelectionMessage());
                    return;
                }

                // For example, files with Represents 1, 1 and 3 give _filesToDelete of 5, the
                // denominator for clean progress.
                _filesToDelete = toDelete.Sum(p => p?.Represents ?? 0);
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
                error(GetErrorMessage(ex));
                return;
            }

            // The state is set to Started here. This blocks StartScan until CleanComplete sets it
            // back to Stopped.
            this.ProgressPercent = 0;
            this.ProgressState = OperationControlState.Started;
            NavItemVm.View = _guiClean;
            // toDelete is a separate list made by ToList, so clearing the group file lists here
            // does not affect what gets deleted. It does empty the lists that Items exposes.
            _rawGroupedResults.ForEach(p=>p.Value.Files.Clear());

            var junkResultsViewModel = SmartScanViewModel.Instance.ResultsViewModel?.JunkViewModel;
            if (junkResultsViewModel != null)
                junkResultsViewModel.CurrentView = InlineView.Working;

            // Inside the service call the items are split into recycle bin items and service
            // items. Recycle bin items go to the local cleaner. The rest are queued in chunks of
            // up to 500, and only then is StartClean called.
            IpcClients.Invoke<IJunkShredderService>(
                junk =>
                {
                    var junkItems = new List<DiskItem>();
                    var recycleBinItems = new List<DiskItem>();
                    // Walking backwards lets RemoveAt take the last element each time. toDelete
                    // ends up empty, and the split lists hold the items in reverse order.
                    for (int i = toDelete.Count - 1; i >= 0; i--)
                    {
                        DiskItem item = toDelete[i];
                        if (item.CleanerType == DiskCleanerType.RecycleBin)
                            recycleBinItems.Add(item);
                        else
                            junkItems.Add(item);
                        toDelete.RemoveAt(i);
                    }

                    try
                    {
                        // A failure in the recycle bin clean is only logged, so the service clean
                        // still runs.
                        if (recycleBinItems.Count > 0)
                        {
                            _rbCleaner.StartClean(_diskCleanerInfo, recycleBinItems);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(LogCat, ex);
                    }

                    var chunk = new List<DiskItem>();
                    // This second backwards walk reverses the order again. toDelete [a,b,c]
                    // becomes junkItems [c,b,a], and the chunks receive a,b,c. With 1,234 items
                    // the chunks hold 500, 500 and 234.
                    for (int i = junkItems.Count - 1; i >= 0; i--)
                    {
                        chunk.Add(junkItems[i]);
                        junkItems.RemoveAt(i);
                        if (chunk.Count >= 500)
                        {
                            // The same list object is reused for the next chunk after Clear.
                            junk.Wrapper().QueueCleanChunk(chunk);
                            chunk.Clear();
                        }
                    }
                    if (chunk.Any())
                    {
                        junk.Wrapper().QueueCleanChunk(chunk);
                        chunk.Clear();
                    }

                    // Starts the clean only after every chunk has been queued.
                    junk.Wrapper().StartClean(_diskCleanerInfo);
                },
                ar =>
                {
                    try
                    {
                        // If the call fails, the error is logged and shown, and
                        // CleanComplete(true) runs so the state returns to Stopped and the inline
                        // smart scan view shows the error state.
                        IpcClients.EndInvoke(ar);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(LogCat, ex);
                        error(GetErrorMessage(ex));
                        CleanComplete(true);
                    }
                }, true);
        }

        /// <summary>
        /// For RecycleBin, a successful delete sets the deleted totals to the group's found totals,
        /// so the whole bin counts as removed at once. Other types take the running totals from the
        /// event. Failed totals are copied for every type.
        /// </summary>
        private void ItemDeleted(object sender, DiskItemDeletedEventArgs e)
        {
            if (e.CleanerType == DiskCleanerType.RecycleBin)
            {
                if (e.ItemDeleted)
                {
                    _rawGroupedResults[e.CleanerType].DeletedCount = _rawGroupedResults[DiskCleanerType.RecycleBin].FoundCount;
                    _rawGroupedResults[e.CleanerType].DeletedBytes = _rawGroupedResults[DiskCleanerType.RecycleBin].FoundBytes;
                }
            }
            else
            {
                _rawGroupedResults[e.CleanerType].DeletedCount = e.ItemCountTotalPerCleaner;
                _rawGroupedResults[e.CleanerType].DeletedBytes = e.ItemByteCountTotalPerCleaner;
            }
            _rawGroupedResults[e.CleanerType].DeleteFailedCount = e.ItemCountFailedTotalPerCleanerType;
            _rawGroupedResults[e.CleanerType].DeletedFailedBytes = e.ItemByteCountFailedTotalPerCleanerType;
            _rateLimiterDeleted.ExecuteActionDrop(new Utilizr.Async.Action(() =>
            {
                UpdateCleaningDataPoints();
                double itemsFailed = _rawGroupedResults.Sum(p => p.Value.DeleteFailedCount);
                // Progress is (removed + failed) / _filesToDelete. For example, 150 removed and 10
                // failed out of 200 gives 0.8. The removed total comes from
                // UpdateCleaningDataPoints on the line before.
                ProgressPercent = (_removedDataPoint.Total + itemsFailed)/_filesToDelete;
                ProgressCurrentObject = e.Item.FilePath;
            }));
        }

        /// <summary>
        /// Sums deleted counts and bytes over all groups into the removed data points.
        /// </summary>
        private void UpdateCleaningDataPoints()
        {
            _removedDataPoint.Total = _rawGroupedResults.Sum(p => p.Value.DeletedCount);
            _removedBytesDataPoint.Total = _rawGroupedResults.Sum(p => p.Value.DeletedBytes);
        }

        /// <summary>
        /// Adapter that lets the service DiskCleanComplete event reach CleanComplete with no error.
        /// </summary>
        private void CleanComplete(object sender, EventArgs e)
        {
            CleanComplete(false);
        }

        /// <summary>
        /// The totals are updated first because the nag lightbox and the done texts read them. It
        /// then sets the done flags and progress to 1 and returns to Stopped, shows the nag and
        /// refreshes the text. It also marks the smart scan segment satisfied, updates the inline
        /// view, and finally shows the post-clean lightbox.
        /// </summary>
        private void CleanComplete(bool errorOccured = false)
        {
            UpdateCleaningDataPoints();
            this.HasCleaned = true;
            this.ProgressPercent = 1;
            this.ProgressState = OperationControlState.Stopped;

            ShowFreeOrTrialNagLightbox();
            RefreshCleanDoneView();

            SmartScanViewModel.OnSegmentSatisfied();

            var junkResultsViewModel = SmartScanViewModel.Instance.ResultsViewModel?.JunkViewModel;
            if (junkResultsViewModel != null)
                junkResultsViewModel.CurrentView = errorOccured ? InlineView.Error : InlineView.Done;

            // An inline clean from smart scan results skips the done screen. The dismiss runs on
            // the dispatcher because it changes NavItemVm.View and resets bound values.
            if (_cleanedFromInlineSmartScanResults)
                SafeInvoker.SafeInvoke(System.Windows.Application.Current.Dispatcher, () => CleanDoneDismiss());

            MainWindowViewModel.Instance.ShowPostCleanLightbox(true);
        }

        /// <summary>
        /// Free and evaluation accounts are sent to the upgrade page, with an origin that depends
        /// on whether the account is a free scan trial. Every account then dismisses the done view.
        /// </summary>
        private void CleanDoneButton(object parameter = null)
        {
            if (Account.Instance.IsFreeOrEvaluation)
            {
                var linkLocation = Account.Instance.IsFreeScanTrial
                    ? SS_URL_ORIGIN.JS_SCAN_AND_CLEAN
                    : SS_URL_ORIGIN.JS_REVO_CLEAN;

                AppState.WebsiteLinks.LoginToWebsite(SS_URL.UPGRADE, linkLocation);
            }

            CleanDoneDismiss();
        }

        private void CleanDoneDismiss(object parameter = null)
        {
            var junkResultsViewModel = SmartScanViewModel.Instance.ResultsViewModel?.JunkViewModel;
            if (junkResultsViewModel != null)
            {
                //do a copy
                var data = CleanProgressDataPoints.Select(p => (DataPointInfo) p.Clone());
                junkResultsViewModel.InlineCompleteDataPoints = data.ToObservableCollection();
            }

            // Resets everything and returns to the scan view.
            ResetValues();
            NavItemVm.View = _guiScan;
        }

        /// <summary>
        /// Re-reads all text that depends on the account type, for example after an upgrade.
        /// </summary>
        private void RefreshCleanDoneView()
        {
            OnPropertyChanged("CleanDoneTitle", "CleanDoneUpgradeUrl", "CleanDoneButtonText", "CleanDoneText");
        }

        /// <summary>
        /// The message includes the placeholder {0} twice, filled with a newline each time, which
        /// separates the example from the instruction.
        /// </summary>
        private ITranslatable GetNoSelectionMessage()
        {
            return L._(
                "Please select at least one main group containing files to be deleted.{0}{0}EXAMPLE: If you wish to delete 'internet temporary files' then you must also select the 'internet cache' group.",
                () => L.args(Environment.NewLine));
        }

        /// <summary>
        /// Shows the exception message after a newline.
        /// </summary>
        private ITranslatable GetErrorMessage(Exception ex)
        {
            return L._("An unexpected error occured.{0}{1}", () => L.args(Environment.NewLine, ex.Message));
        }

        /// <summary>
        /// Reuses the single Warning instance, swapping only its message before showing it as the
        /// current lightbox.
        /// </summary>
        private void ShowWarning(ITranslatable msg)
        {
            _guiWarning.Value.Message = msg;
            CurrentLightBox = new LightBoxInfo(_guiWarning.Value);
        }

        /// <summary>
        /// Passes the scanner key, translated texts, upgrade origin, icon and close callback to the
        /// main window's free-user paywall.
        /// </summary>
        public void ShowFreeUserPaywallLightBox(Action closedCallback)
        {
            MainWindowViewModel.Instance.ShowFreeUserPaywallLightBox(
                "JunkCleaner", 
                L._("Ready to boost {0} speed?"),
                L._("Remove Junk Files To Gain More Space", () => L.args(Config.Instance.BrandDisplayName)),
                L._("Getting rid of junk builds up your PC's space, supercharging its performance. {0} has what it takes to get a speed boost.{1}Become a {0} PREMIUM member and clear these junk files today.", () => L.args(Config.Instance.BrandDisplayName, Environment.NewLine)),
                L._("Upgrade"),
                SS_URL_ORIGIN.JUNK_SHREDDER_LIGHTBOX, 
                "Stock_Vacuum_Cleaner",
                closedCallback
            );
        }

        public void ShowTrialUserPaywallLightBox(Action closedCallback)
        {

        }

        /// <summary>
        /// The nag is shown only after a clean started from smart scan results that removed at
        /// least one item, and only for free scan trial or evaluation trial accounts.
        /// </summary>
        private void ShowFreeOrTrialNagLightbox()
        {
            if (!CleaningViaSmartScanResults)
                return;

            if (_removedDataPoint.Total < 1)
                return;

            if (!Account.Instance.IsFreeScanTrial && !Account.Instance.IsEvaluationTrial)
                return;

            var freeScanTrial = Account.Instance.IsFreeScanTrial;
            var brandName = Config.Instance.BrandDisplayName;

            // The removed byte and item totals are passed as data points, and the text and upgrade
            // origins are chosen by the freeScanTrial flag.
            MainWindowViewModel.Instance.ShowFreeOrTrialUserNagLightBox(
                L._("Your DorlaTor licence will remove these threats today."),
                L._("Every year {0} PC users get infected with malware and damage associated with malware attacks is estimated to be over $5.7 billion! If you want to avoid threat and continue to remove all the security issue on your computer, upgrade to {0} PRO. Upgrade now for a one off charge to clean up any past threats and protect from future problems.",
                    () => L.args(brandName, _removedBytesDataPoint.TotalString)),
                new List<FreeAndTrialNagDataPoint>
                {
                    new FreeAndTrialNagDataPoint(_removedBytesDataPoint.TotalString.WrapAsTranslatable(), L._("of space cleaned")),
                    new FreeAndTrialNagDataPoint(_removedDataPoint.TotalString.WrapAsTranslatable(), L._("items cleaned"))
                },
                freeScanTrial
                    ? L._("There is a security issue on your computer which you can fix when you upgrade to {0} PRO. Upgrade now for a one-off charge to clean up any past threats and protect from future problems.", () => L.args(brandName, Account.Instance.FreeScanGracePeriodHours))
                    : L._("You have {0} days left on your full featured TRIAL.{1}This means you can use all features of {2}.", () => L.args(GUI.Win.Util.Text.SafeBrandedEvaulationTrialMessage.Translation, brandName)),
                freeScanTrial ? SS_URL_ORIGIN.JS_SCAN_AND_CLEAN : SS_URL_ORIGIN.JS_REVO_CLEAN,
                freeScanTrial ? SS_URL_ORIGIN.JS_SCAN_AND_CLEAN_UPGRADE : SS_URL_ORIGIN.JS_REVO_CLEAN_UPGRADE,
                "JunkCleaner",
                new []{
                    string.Format("Clean up {0} items free by upgrading.", _removedDataPoint.Total),
                    string.Format("Not convinced yet? Remember {0} scans for all security issues on your computer including Viruses, Spyware, Malware and more.", _removedBytesDataPoint.Total)
                });
        }

        /// <summary>
        /// Hides the current lightbox by setting Show to false instead of replacing it.
        /// </summary>
        private void CloseCurrentLightBox(object parameter = null)
        {
            if (CurrentLightBox == null)
                return;

            CurrentLightBox.Show = false;
        }

        protected virtual void OnScanCompleted()
        {
            // Raised at the end of ScanComplete, after the results and the saved scan time are
            // updated.
            ScanCompleted?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnProgressPercentChanged(double value)
        {
            // Called from the ProgressPercent setter on every assignment.
            ProgressPercentChanged?.Invoke(this, new PercentEventArgs(value));
        }

        protected virtual void OnServiceFaulted()
        {
            // Raised when the service disconnects, before any running operation is finished
            // through ScanComplete.
            ServiceFaulted?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnSmartScanError()
        {
            // Raises SmartScanError with an empty message.
            SmartScanError?.Invoke(this, new SmartScan.SmartScanEventArgs(""));
        }

        /// <summary>
        /// PreserveSig is false, so the interop marshaler turns a failing HRESULT into a thrown
        /// exception. The two SAFEARRAYs of BSTR are marshaled into managed string arrays of short
        /// and long names.
        /// </summary>
        [DllImport("Utilizr.Native.Win.dll", CallingConvention = CallingConvention.Cdecl, PreserveSig = false)]
        public static extern Int64 NativeGetRecycleBinItemNames(
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] shortNames,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] longNames);
    }
}
