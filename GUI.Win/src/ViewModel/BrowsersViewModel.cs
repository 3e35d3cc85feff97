using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Branding.Desktop;
using static Engine.Win.SSApp;
using GetText;
using GUI.Win.Controls;
using GUI.Win.Model;
using GUI.Win.Notifications.LightBox.App;
using GUI.Win.Util;
using GUI.Win.View;
using GUI.Win.View.SmartScan;
using GUI.Win.ViewModel.SmartScan;
using CyleRia;
using CyleRia.User;
using SharedDesktop.Model;
using SharedDesktop.Website;
using SystemToolsWindows.WebData;
using SystemToolsWindows.WebData.Implementation;
using Utilizr.Async;
using Action = System.Action;
using Utilizr.Extensions;
using Utilizr.Logging;
using Utilizr.Util;
using Utilzr.WPF;
using Utilzr.WPF.Model;
using Utilzr.WPF.Util;

namespace GUI.Win.ViewModel
{
    /// <summary>
    /// Single shared view model for the browsers page (privacy advisor). The installed browsers' history, cookies,
    /// cache, download history and saved logins are read and cleared in this process by SystemToolsWindows' BrowserManagement, for
    /// the user the GUI runs as. It is also a smart-scan segment, whose results the smart scan's browser and cookie
    /// panels act on.
    /// </summary>
    public class BrowsersViewModel : ParentViewModel, INavigationProvider, IScanIntroViewModel, IScanProgressViewModel, ICleanProgressViewModel, ICleanDoneViewModel, IRestrictedViewModel, ISmartScanScannerViewModel
    {
        private static BrowsersViewModel _instance;
        /// <summary>
        /// Made on first read and reused, so every page and smart-scan panel works on this
        /// instance.
        /// </summary>
        public static BrowsersViewModel Instance => _instance ?? (_instance = new BrowsersViewModel());

        private readonly BrowserManagement _management;
        private readonly SSProgressEstimator _progressEstimator;
        private readonly DataPointInfo _foundDataPoint;
        private readonly DataPointInfo _removedDataPoint;
        private readonly LazyLoadDispatch<Warning> _guiWarning;
        private readonly LazyLoadDispatch<ConfirmList> _guiList;
        private LightBoxInfo _currentLightBox = LightBoxInfo.Empty();
        private double _progressPercent;
        private OperationControlState _progressState;
        private string _progressCurrentObject;
        private bool _hasScanned;
        private bool _hasCleaned;
        private bool _isCleaning;
        private bool _hasScannedAsSegmentInCurrentSmartScan;
        private bool _cleaningViaSmartScanResults;

        public event EventHandler ScanCompleted;
        public event EventHandler<PercentEventArgs> ProgressPercentChanged;
        public event EventHandler<SmartScanEventArgs> SmartScanError;

        public NavigationItemViewModel NavItemVm { get; }

        /// <summary>
        /// Read on every check, so it turns false once the account's free scan grace period ends.
        /// </summary>
        public bool AllowedOnFree => !Account.Instance.FreeScanGracePeriodExpired;
        public bool AllowedOnTrial { get; } = true;
        public bool AllowedOnExpiredTrial => !Account.Instance.EvaluationTrialGracePeriodExpired;

        public LightBoxInfo CurrentLightBox
        {
            get => _currentLightBox;
            set
            {
                if (Equals(_currentLightBox, value))
                    return;
                _currentLightBox = value;
                OnPropertyChanged(nameof(CurrentLightBox));
            }
        }

        public ICommand ScanIntroScanCommand { get; }
        public ITranslatable ScanIntroTitle { get; } = L._i("Privacy Advisor");
        public ITranslatable ScanIntroText { get; } = L._i("Find the history, cookies, cache, download history and saved logins your browsers keep, and clean what you no longer want kept.");
        public ITranslatable ScanIntroButtonText { get; } = L._i("Scan Browsers");
        public string ScanIntroGhostIcon { get; } = "History";

        public ICommand ScanProgressPauseCommand { get; }
        public ICommand ScanProgressResumeCommand { get; }
        public ICommand ScanProgressStopCommand { get; }
        public ICommand ScanProgressShowIntroCommand { get; }
        public ICommand ScanResultsCleanCommand { get; }
        public ICommand ShowListCommand { get; }
        public ICommand CleanDoneButtonCommand { get; }
        public ICommand CleanDoneDismissButtonCommand { get; }
        public ICommand CloseLightBoxCommand { get; }

        public bool ScanProgressControlsEnabled { get; } = true;
        public bool ShowScanProgressControls => false;
        public string ProgressCircleIcon { get; } = "status/cleaning-progress_circle";
        public ITranslatable ScanProgressTitle { get; } = L._i("Scanning your browsers...");
        public ITranslatable ScanProgressNoIssuesTitle { get; } = L._i("Great");
        public ITranslatable ScanProgressNoIssuesText { get; } = L._i("Your browsers keep no data to clean.");
        public ITranslatable ScanProgressCurrentLabel { get; } = L._i("Currently scanning:");
        public ITranslatable NoResultsButtonText { get; } = L._i("OK");
        /// <summary>
        /// The count picks the form: 1 gives the singular text, 7 gives "We found 7 items your
        /// browsers keep."
        /// </summary>
        public ITranslatable ResultsHeaderText => L._ip("We found 1 item your browsers keep.", "We found {0} items your browsers keep.", () => TotalItems, () => L.args(TotalItems));
        public ITranslatable CleanButtonText { get; } = L._i("Clean Selected");

        public ITranslatable CleanProgressTitle { get; } = L._i("Cleaning...");
        public ITranslatable CleanProgressCurrentLabel { get; } = L._i("Currently cleaning:");
        /// <summary>
        /// Counts what the last clean removed, summed in CategoryCleared.
        /// </summary>
        public ITranslatable CleanDoneTitle => L._ip("1 item was cleaned from your browsers.", "{0} items were cleaned from your browsers.", () => _removedDataPoint.Total, () => L.args(_removedDataPoint.Total));
        public ITranslatable CleanDoneText => Account.Instance.IsFreeOrEvaluation
            ? L._i("Upgrade to {0} PRO to keep your browsing private.", () => L.args(Config.Instance.BrandDisplayName))
            : L._i("Your browsers are clean.");
        public ITranslatable CleanDoneButtonText => Account.Instance.IsFreeOrEvaluation ? L._i("Upgrade") : L._i("OK");
        public ITranslatable CleanDoneDismissButtonText { get; } = L._i("Dismiss");
        public bool CleanDoneShowingUpgrade => Account.Instance.IsFreeOrEvaluation;
        public string CleanDoneUpgradeIcon { get; } = IconGlyphs.Upgrade;

        public ObservableCollection<DataPointInfo> ScanProgressDataPoints { get; }
        public ObservableCollection<DataPointInfo> CleanProgressDataPoints { get; }

        /// <summary>
        /// The browsers found by the last scan. The smart scan's browser panel shares this collection, so it is changed
        /// in place, never replaced.
        /// </summary>
        public ObservableCollection<BrowserManagerItem> WebBrowsers { get; }

        /// <summary>
        /// A null count, a category that was not read, adds 0.
        /// </summary>
        public long HistoryEntries => WebBrowsers.Sum(p => p.BrowserData.HistoryCount ?? 0);
        public long Cookies => WebBrowsers.Sum(p => p.BrowserData.CookieCount ?? 0);
        public long TotalItems => WebBrowsers.Sum(p => p.BrowserData.TotalItemCount);

        public string ScannerKeyName => "Browsers";
        public HealthStatus HealthStatus { get; }

        public double ProgressPercent
        {
            get => _progressPercent;
            set
            {
                _progressPercent = value;
                OnPropertyChanged(nameof(ProgressPercent));
                // Raised on every set, the same value included, so listeners outside the page see
                // each step.
                ProgressPercentChanged?.Invoke(this, new PercentEventArgs(value));
            }
        }

        public OperationControlState ProgressState
        {
            get => _progressState;
            set
            {
                if (_progressState == value)
                    return;
                _progressState = value;
                // The Show flags derive from the state, so they are raised with it.
                OnPropertyChanged(nameof(ProgressState), nameof(ShowScanIntro), nameof(ShowScanProgress), nameof(ShowResults), nameof(ShowCleanProgress));
            }
        }

        public string ProgressCurrentObject
        {
            get => _progressCurrentObject;
            set
            {
                if (string.Equals(_progressCurrentObject, value, StringComparison.Ordinal))
                    return;
                _progressCurrentObject = value;
                OnPropertyChanged(nameof(ProgressCurrentObject));
            }
        }

        public bool HasScanned
        {
            get => _hasScanned;
            set
            {
                if (_hasScanned == value)
                    return;
                _hasScanned = value;
                OnPropertyChanged(nameof(HasScanned), nameof(HasScannedAndFoundIssues), nameof(HasScannedAndFoundNoIssues), nameof(IsSmartScanSegmentSatisfied),
                    nameof(ShowScanIntro), nameof(ShowResults), nameof(ResultsHeaderText));
            }
        }

        public bool HasCleaned
        {
            get => _hasCleaned;
            set
            {
                if (_hasCleaned == value)
                    return;
                _hasCleaned = value;
                OnPropertyChanged(nameof(HasCleaned), nameof(ShowResults), nameof(ShowCleanDone));
            }
        }

        public bool HasIssues => WebBrowsers.Any(p => p.BrowserData.TotalItemCount > 0);
        public bool HasScannedAndFoundIssues => HasScanned && HasIssues;
        public bool HasScannedAndFoundNoIssues => HasScanned && !HasIssues;
        /// <summary>
        /// True whenever no browser holds items, including before any scan, when the list is empty.
        /// </summary>
        public bool IsSmartScanSegmentSatisfied => !HasIssues;

        public bool HasScannedAsSegmentInCurrentSmartScan
        {
            get => _hasScannedAsSegmentInCurrentSmartScan;
            set
            {
                if (_hasScannedAsSegmentInCurrentSmartScan == value)
                    return;
                _hasScannedAsSegmentInCurrentSmartScan = value;
                OnPropertyChanged(nameof(HasScannedAsSegmentInCurrentSmartScan));
            }
        }

        /// <summary>
        /// Set when the clean was asked for from the smart scan's results.
        /// </summary>
        public bool CleaningViaSmartScanResults
        {
            get => _cleaningViaSmartScanResults;
            set
            {
                if (_cleaningViaSmartScanResults == value)
                    return;
                _cleaningViaSmartScanResults = value;
                OnPropertyChanged(nameof(CleaningViaSmartScanResults));
            }
        }

        // Which part of the page shows: the intro (or the no-issues text), the scan progress, the browsers found, the
        // clean progress or the clean's result.
        public bool ShowScanIntro => ProgressState == OperationControlState.Stopped && !HasScanned;
        /// <summary>
        /// _isCleaning raises no change of its own and is all that tells scan progress from clean
        /// progress, so whoever changes it must raise these flags.
        /// </summary>
        public bool ShowScanProgress => ProgressState != OperationControlState.Stopped && !_isCleaning;
        public bool ShowResults => ProgressState == OperationControlState.Stopped && HasScanned && !HasCleaned;
        public bool ShowCleanProgress => ProgressState != OperationControlState.Stopped && _isCleaning;
        public bool ShowCleanDone => HasCleaned;

        protected BrowsersViewModel()
        {
            NavItemVm = new NavigationItemViewModel("Browsers", L._i("Browsers"), L._i("Clean what your browsers keep about you."), NavCategory.Tuneup, false, "BrowserSettings", null);
            NavItemVm.View = new LazyUI(() => new Browsers { DataContext = this });
            // Both lightboxes are built on first use and then reused.
            _guiWarning = new LazyLoadDispatch<Warning>(() => new Warning { ButtonMessage = L._i("Close"), ButtonCommand = new RelayCommand(CloseCurrentLightBox) });
            _guiList = new LazyLoadDispatch<ConfirmList>(() => new ConfirmList { CancelButtonText = L._i("Close") });

            ScanIntroScanCommand = new RelayCommand(StartScan);
            ScanProgressShowIntroCommand = new RelayCommand(o => ResetValues());
            ScanProgressStopCommand = new RelayCommand(StopScan);
            CloseLightBoxCommand = new RelayCommand(CloseCurrentLightBox);
            // The first pass: nothing is answered yet, so each check can stop the clean and ask.
            ScanResultsCleanCommand = new RelayCommand(o => ClearSelected(ShowWarning, ShowConfirm, ShowCloseAndClean));
            ShowListCommand = new RelayCommand(o =>
            {
                if (o is BrowserManagerItemCategory category)
                    CurrentLightBox = GetShowList(category, CloseLightBoxCommand);
            });
            CleanDoneButtonCommand = new RelayCommand(CleanDoneButton);
            CleanDoneDismissButtonCommand = new RelayCommand(o => ResetValues());

            WebBrowsers = new ObservableCollection<BrowserManagerItem>();
            _foundDataPoint = new DataPointInfoPlural(L._m("Item Found"), L._m("Items Found"));
            _removedDataPoint = new DataPointInfoPlural(L._m("Item Removed"), L._m("Items Removed"));
            ScanProgressDataPoints = new ObservableCollection<DataPointInfo> { _foundDataPoint };
            CleanProgressDataPoints = new ObservableCollection<DataPointInfo> { _removedDataPoint };

            _progressEstimator = new SSProgressEstimator();
            _progressEstimator.PercentChanged += (s, e) => ProgressPercent = _progressEstimator.Percent;

            _management = new BrowserManagement();
            _management.ScanStarted += count => _progressEstimator.Start();
            // Shows as "browser: category", both in the current language.
            _management.PreCategoryScanned += (category, data) => ProgressCurrentObject = data.FriendlyName.Translation + ": " + category.ToFriendlyName().Translation;
            _management.PostCategoryScanned += (category, data) =>
            {
                // A running count while scanning; ScanFinished overwrites it with the final total.
                _foundDataPoint.Total += CountOf(data, category) ?? 0;
                _progressEstimator.SegmentDoneWithAnimation();
            };
            _management.ScanFinished += ScanFinished;
            _management.ClearStarted += ClearStarted;
            _management.PreCategoryCleared += (category, data) => ProgressCurrentObject = data.FriendlyName.Translation + ": " + category.ToFriendlyName().Translation;
            _management.PostCategoryCleared += CategoryCleared;
            _management.ClearFinished += ClearFinished;

            // Signing out stops any scan and clears the page.
            AppState.LoggedOut += (s, e) => StopScan();
            AppState.AccountTypeChanged += (s, e) => OnPropertyChanged(nameof(CleanDoneText), nameof(CleanDoneButtonText), nameof(CleanDoneShowingUpgrade));
            L.LocaleChanged += (s, e) => InitText();
        }

        private void InitText()
        {
            OnPropertyChanged(nameof(ScanIntroTitle), nameof(ScanIntroText), nameof(ScanIntroButtonText), nameof(ScanProgressTitle), nameof(ScanProgressNoIssuesTitle),
                nameof(ScanProgressNoIssuesText), nameof(ScanProgressCurrentLabel), nameof(ResultsHeaderText), nameof(CleanButtonText), nameof(CleanProgressTitle),
                nameof(CleanProgressCurrentLabel), nameof(CleanDoneTitle), nameof(CleanDoneText), nameof(CleanDoneButtonText), nameof(CleanDoneDismissButtonText));
            _foundDataPoint.InvalidateLocale();
            _removedDataPoint.InvalidateLocale();
            // The list is touched only if already built, so a language change does not create it.
            if (_guiList.IsValueLoaded)
                _guiList.Value.InvalidateLocale();
        }

        public void StartScanAsSmartScanSegment()
        {
            StartScan();
        }

        public void StartScan(object parameter = null)
        {
            // The lock makes the state check and the move to Started one step: a second start
            // while one runs returns.
            lock (this)
            {
                if (ProgressState != OperationControlState.Stopped)
                    return;

                ResetValues();
                CleaningViaSmartScanResults = false;
                ProgressState = OperationControlState.Started;
                // A page scan of its own dismisses the smart scan's results.
                ProtectionStatusViewModel.Instance.SmartScanDismissResultsForIndividualScan();
            }

            // Starting is reported before the try, so a failed start is still followed by
            // Finishing from ScanFinished.
            ScannerAnalytics.Starting(ScannerAnalytics.Scanner.BrowserCleanup, "Browser cleanup scan");
            try
            {
                var browsers = WebDataManagement.Create(UserEnvironment.UserSID).Browsers;
                // Each browser is read category by category: history and cookies, and cache, logins and downloads
                // where the browser has extended support.
                _progressEstimator.ClearSegments();
                // One 1500 segment per category read: five for a browser with extended support,
                // two otherwise. One browser of each kind gives 5 + 2 = 7 segments.
                _progressEstimator.AddSegments(browsers.SelectMany(b => Enumerable.Range(0, b.HasExtendedSupport ? 5 : 2)).Select(i => new ProgressEstimatorSegment(1500)));
                // StopScan leaves the flag set, so it is cleared before each new scan.
                _management.StopWork = false;
                _management.ScanAsync(browsers);
            }
            catch (Exception ex)
            {
                // No scan runs, so nothing else ends this one.
                Log.Exception(LogCat, ex);
                SmartScanError?.Invoke(this, new SmartScanEventArgs(ex.Message));
                // With a null result, ScanFinished lists no browsers, sets the state to Stopped
                // and raises ScanCompleted, so a smart scan hears that this segment ended.
                ScanFinished(null);
            }
        }

        public void StopScan(object parameter = null)
        {
            // Asks the running scan to stop; the values are reset at once, without waiting for it.
            _management.StopWork = true;
            ResetValues();
        }

        public void ResetValues()
        {
            HasScanned = false;
            HasCleaned = false;
            HasScannedAsSegmentInCurrentSmartScan = false;
            _isCleaning = false;
            ProgressPercent = 0;
            ProgressCurrentObject = null;
            ScanProgressDataPoints.ClearTotals();
            CleanProgressDataPoints.ClearTotals();
            _progressEstimator.Finished(false);
            // _isCleaning raises no change, so the view flags are raised here.
            OnPropertyChanged(nameof(ShowScanIntro), nameof(ShowScanProgress), nameof(ShowResults), nameof(ShowCleanProgress), nameof(ShowCleanDone));
        }

        private void ScanFinished(IAsyncResult result)
        {
            List<BrowserManagerItem> found = null;
            try
            {
                // A null result means no scan ran; found stays null and the page lists no
                // browsers.
                if (result != null)
                    found = AsyncHelper<List<BrowserManagerItem>>.EndExecute(result);
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
            }

            try
            {
                SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                {
                    // The old items are disposed before the list is changed in place, since the
                    // smart scan's panel holds the same collection.
                    WebBrowsers.ForEach(p => p.Dispose());
                    WebBrowsers.Clear();
                    WebBrowsers.AddRange(found ?? new List<BrowserManagerItem>());
                });
                // Replaces the per-category running sum with the total of what was found.
                _foundDataPoint.Total = TotalItems;

                _progressEstimator.FinishedWithAnimation();
                // HasScanned goes first: moving to Stopped while it is still false would show the
                // intro for a moment.
                HasScanned = true;
                ProgressState = OperationControlState.Stopped;
                if (SmartScanViewModel.Instance.IsScanning)
                {
                    HasScannedAsSegmentInCurrentSmartScan = true;
                    // Within a smart scan, a page that found nothing does not keep its results.
                    if (HasScannedAndFoundNoIssues)
                        HasScanned = false;
                }
                // These derive from WebBrowsers, whose changes do not raise them.
                OnPropertyChanged(nameof(ResultsHeaderText), nameof(HasIssues), nameof(IsSmartScanSegmentSatisfied));

                ScannerAnalytics.Finishing(ScannerAnalytics.Scanner.BrowserCleanup, "Browser cleanup");
                // Raised only once all flags are set; an exception before it is logged and
                // ScanCompleted is not raised.
                ScanCompleted?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
            }
        }

        /// <summary>
        /// Clears the selected categories of the browsers found. Each check that stops the clean hands its question to
        /// a callback and returns; the caller asks again, with the flag of each check already answered: cleaned when
        /// the selection was accepted, closing when the saved logins were confirmed. Browsers still running go to
        /// action, which asks whether to close them (GetBrowsersCloseAndClean).
        /// </summary>
        public void ClearSelected(Action<ITranslatable, ITranslatable> warning = null, Action<ITranslatable, ITranslatable, ITranslatable, ITranslatable> confirm = null,
            Action<ObservableCollection<BrowserManagerItem>> action = null, bool cleaned = false, bool closing = false)
        {
            if (!UserEnvironment.CanPreformRestrictionCheck(this, false))
                return;

            SmartScanViewModel.Instance.ScanNothingActioned = false;
            // Only browsers with something selected are passed on.
            var toClean = WebBrowsers.Where(p => p.ItemsToClearCount > 0).ToList();
            // These lambdas are never null; with a null warning or confirm, that question is
            // simply not shown.
            _management.ClearSelected(toClean,
                () => warning?.Invoke(L._i("Nothing to clean"), L._i("Please select at least one category with items to clean.")),
                cleaned,
                () => confirm?.Invoke(L._i("Delete saved logins?"),
                    L._i("The usernames and passwords your browsers saved will be deleted, and you will need to type them again."),
                    L._i("Delete"), L._i("Cancel")),
                closing,
                action);
        }

        private void ClearStarted(List<BrowserManagerItem> browsers)
        {
            _isCleaning = true;
            HasCleaned = false;
            // The clean counts from zero, and its progress restarts with segments of its own.
            CleanProgressDataPoints.ClearTotals();
            _progressEstimator.Finished(false);
            _progressEstimator.ClearSegments();
            // One segment per category marked for deletion that holds items.
            _progressEstimator.AddSegments(browsers.SelectMany(b => b.AllCategories).Where(c => c.IsPendingDeleteAndHasItems).Select(c => new ProgressEstimatorSegment(1500)));
            ProgressPercent = 0;
            ProgressState = OperationControlState.Started;
            _progressEstimator.Start();

            // The smart scan's inline browser panel, when its results are open, shows its working
            // view too.
            var inline = SmartScanViewModel.Instance.ResultsViewModel?.BrowserViewModel;
            if (inline != null)
                inline.CurrentView = InlineView.Working;
        }

        private void CategoryCleared(BrowserCategory category, long before, AbstractWebData data)
        {
            // The category is read again after clearing, so what is left is its count now.
            var left = CountOf(data, category) ?? 0;
            // Removed is the count before minus what is left, never below zero: 120 and 5 add 115;
            // 10 and 12, a category that grew, add 0.
            _removedDataPoint.Total += Math.Max(0, before - left);
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
            {
                // Found by reference to the same web data object; nothing changes if that browser
                // is no longer listed.
                var item = WebBrowsers.FirstOrDefault(p => p.BrowserData == data)?.AllCategories.FirstOrDefault(c => c.Category == category);
                if (item != null)
                    item.Count = left;
            });
            // Each cleared category completes one of the segments added in ClearStarted.
            _progressEstimator.SegmentDoneWithAnimation();
        }

        private void ClearFinished()
        {
            _isCleaning = false;
            _progressEstimator.FinishedWithAnimation();
            HasCleaned = true;
            ProgressState = OperationControlState.Stopped;
            // _isCleaning changed without notice, so the flags that read it are raised here.
            OnPropertyChanged(nameof(CleanDoneTitle), nameof(HasIssues), nameof(IsSmartScanSegmentSatisfied), nameof(ShowScanProgress), nameof(ShowCleanProgress));

            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
            {
                // A later clean asks again which running browsers to close.
                WebBrowsers.ForEach(p => p.BrowserData.ProcessTerminateRequested = ProcessTerminationSetting.Undefined);
                var inline = SmartScanViewModel.Instance.ResultsViewModel?.BrowserViewModel;
                if (inline != null)
                {
                    // The inline panel gets clones, so a later ResetValues clearing this page's
                    // totals leaves its numbers as they were.
                    inline.InlineCompleteDataPoints = CleanProgressDataPoints.Select(p => (DataPointInfo)p.Clone()).ToObservableCollection();
                    inline.CurrentView = InlineView.Complete;
                    inline.ReloadCookieCount();
                }
            });
            SmartScanViewModel.OnSegmentSatisfied();
            MainWindowViewModel.Instance.ShowPostCleanLightbox(true);
        }

        /// <summary>
        /// Notes a tracking cookie removed elsewhere (the smart scan's cookie results), so this page's count of the
        /// browser's cookies follows.
        /// </summary>
        public void UpdateTrackingCookieRemoval(Browser browser, CookieInfo cookie)
        {
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
            {
                var item = WebBrowsers.FirstOrDefault(p => p.BrowserData.WebBrowser == browser);
                // Nothing changes when the cookies were not loaded or this cookie is not among
                // them.
                if (item?.BrowserData.Cookies == null || !item.BrowserData.Cookies.Remove(cookie))
                    return;
                item.Cookies.Count = item.BrowserData.CookieCount;
                OnPropertyChanged(nameof(Cookies));
            });
        }

        /// <summary>
        /// A lightbox naming the browsers that are still running: close them and clean, clean without them, or cancel.
        /// retry runs the clean again once the choice is made.
        /// </summary>
        public LightBoxInfo GetBrowsersCloseAndClean(ObservableCollection<BrowserManagerItem> openBrowsers, Action retry, Action cancel)
        {
            void choose(ProcessTerminationSetting setting)
            {
                // Only browsers still running get the choice; the rest keep their setting.
                foreach (var browser in openBrowsers.Where(p => p.BrowserData.IsCurrentlyRunning))
                    browser.BrowserData.ProcessTerminateRequested = setting;
                // Retry runs after the setting is stored, so the next pass sees it.
                retry?.Invoke();
            }

            var names = string.Join(", ", openBrowsers.Select(p => p.BrowserData.FriendlyName.Translation));
            var box = new SSMessageBox(L._i("Close your browsers?"),
                L._i("{0} must be closed to be cleaned. Unsaved work in them will be lost.", () => L.args(names)),
                new List<SSMessageBoxButton>
                {
                    new SSMessageBoxButton(L._i("Close and Clean"), new RelayCommand(o => choose(ProcessTerminationSetting.Terminate)), SSMessageBoxButtonColour.Green),
                    new SSMessageBoxButton(L._i("Skip Them"), new RelayCommand(o => choose(ProcessTerminationSetting.Skip)), SSMessageBoxButtonColour.Blue),
                    new SSMessageBoxButton(L._i("Cancel"), new RelayCommand(o => cancel?.Invoke()), SSMessageBoxButtonColour.Red),
                });
            return new LightBoxInfo(box, true, true, true);
        }

        /// <summary>
        /// All five share one list builder.
        /// </summary>
        public LightBoxInfo GetShowHistory(BrowserManagerItemCategory category, ICommand closeCommand) => GetShowList(category, closeCommand);
        public LightBoxInfo GetShowCookies(BrowserManagerItemCategory category, ICommand closeCommand) => GetShowList(category, closeCommand);
        public LightBoxInfo GetShowCache(BrowserManagerItemCategory category, ICommand closeCommand) => GetShowList(category, closeCommand);
        public LightBoxInfo GetShowDownloadedItems(BrowserManagerItemCategory category, ICommand closeCommand) => GetShowList(category, closeCommand);
        public LightBoxInfo GetShowLogins(BrowserManagerItemCategory category, ICommand closeCommand) => GetShowList(category, closeCommand);

        /// <summary>
        /// The entries of one category of a browser, listed in a lightbox; null when the category holds none.
        /// </summary>
        private LightBoxInfo GetShowList(BrowserManagerItemCategory category, ICommand closeCommand)
        {
            var data = category.BrowserManagerItem.BrowserData;
            IEnumerable<ConfirmItem> items;
            switch (category.Category)
            {
                case BrowserCategory.HistoryEntries:
                    // A null visit count shows as 0.
                    items = data.History?.Select(p => new ConfirmItem { DisplayText = p.Url, TipText = L._i("Visited {0} times", () => L.args(p.VisitCount ?? 0)).Translation });
                    break;
                case BrowserCategory.Cookies:
                    items = data.Cookies?.Select(p => new ConfirmItem { DisplayText = p.Host + p.Path, TipText = p.Name });
                    break;
                case BrowserCategory.CachedItems:
                    items = data.CachedItems?.Select(p => new ConfirmItem { DisplayText = p, TipText = p });
                    break;
                case BrowserCategory.DownloadEntries:
                    items = data.DownloadedItems?.Select(p => new ConfirmItem { DisplayText = p, TipText = p });
                    break;
                // Any category not named above is read as logins, as in CountOf.
                default:
                    items = data.Logins?.Select(p => new ConfirmItem { DisplayText = p.Website, TipText = p.Username });
                    break;
            }
            // Null when the category's data was not read; ShowListCommand then sets
            // CurrentLightBox to null.
            if (items == null)
                return null;

            // One list control is reused, so every field is set each time; entries are sorted by
            // display text.
            _guiList.Value.ConfirmItems = items.OrderBy(p => p.DisplayText).ToList();
            _guiList.Value.ResetScrollViewer = true;
            _guiList.Value.CancelCommand = closeCommand;
            _guiList.Value.ConfirmButtonText = null;
            _guiList.Value.HeaderText = L._i("{0}: {1}", () => L.args(data.FriendlyName.Translation, category.CategoryText.Translation));
            _guiList.Value.MessageText = L._i("Below is what {0} keeps in this category.", () => L.args(data.FriendlyName.Translation));
            return new LightBoxInfo(_guiList.Value);
        }

        private static long? CountOf(AbstractWebData data, BrowserCategory category)
        {
            switch (category)
            {
                case BrowserCategory.HistoryEntries: return data.HistoryCount;
                case BrowserCategory.Cookies: return data.CookieCount;
                case BrowserCategory.CachedItems: return data.CachedItemsCount;
                case BrowserCategory.DownloadEntries: return data.DownloadedItemsCount;
                // Anything but the four named categories counts as logins.
                default: return data.LoginCount;
            }
        }

        private void ShowWarning(ITranslatable title, ITranslatable message)
        {
            _guiWarning.Value.Message = message;
            CurrentLightBox = new LightBoxInfo(_guiWarning.Value);
        }

        private void ShowConfirm(ITranslatable title, ITranslatable message, ITranslatable affirm, ITranslatable negative)
        {
            CurrentLightBox = new LightBoxInfo(new Confirm(title, message, affirm, negative, () =>
            {
                CloseCurrentLightBox();
                // Accepting reruns the clean with both checks answered and no warning or confirm
                // callback, so only the running-browsers question can still come.
                ClearSelected(cleaned: true, closing: true, action: ShowCloseAndClean);
            }, () => CloseCurrentLightBox()), true, true, true);
        }

        private void ShowCloseAndClean(ObservableCollection<BrowserManagerItem> openBrowsers)
        {
            CloseCurrentLightBox();
            // The retry also passes both checks as answered; only running browsers can stop it
            // again.
            CurrentLightBox = GetBrowsersCloseAndClean(openBrowsers, () =>
            {
                CloseCurrentLightBox();
                ClearSelected(cleaned: true, closing: true, action: ShowCloseAndClean);
            }, () => CloseCurrentLightBox());
        }

        private void CleanDoneButton(object parameter = null)
        {
            // The origin tells a free scan trial from an evaluation account.
            if (Account.Instance.IsFreeOrEvaluation)
                AppState.WebsiteLinks.LoginToWebsite(SS_URL.UPGRADE, Account.Instance.IsFreeScanTrial ? SS_URL_ORIGIN.WIN_GUIV2_FREE_EDITION_BROWSERS_CLEANED : SS_URL_ORIGIN.WIN_GUIV2_TRIAL_EDITION_BROWSERS_CLEANED);
            ResetValues();
        }

        public void ShowFreeUserPaywallLightBox(Action closedCallback)
        {
            MainWindowViewModel.Instance.ShowFreeUserPaywallLightBox("Browsers", L._i("Privacy Advisor"),
                L._i("Clean what your browsers keep about you"),
                L._i("Become a {0} PREMIUM member to clean your browsers' history, cookies and cache.", () => L.args(Config.Instance.BrandDisplayName)),
                L._i("Upgrade"), SS_URL_ORIGIN.WIN_GUIV2_FREE_EDITION_BROWSERS_ATTEMPT, "BrowserSettings", closedCallback);
        }

        public void ShowTrialUserPaywallLightBox(Action closedCallback)
        {
        }

        private void CloseCurrentLightBox(object parameter = null)
        {
            // The box is hidden, not removed; the next CurrentLightBox set replaces it.
            if (CurrentLightBox != null)
                CurrentLightBox.Show = false;
        }
    }
}
