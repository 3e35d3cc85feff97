using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Branding.Desktop;
using static Engine.Win.SSApp;
using Engine.Win;
using GetText;
using GUI.Win.Controls;
using GUI.Win.Model;
using GUI.Win.Notifications.LightBox.App;
using GUI.Win.Util;
using GUI.Win.View;
using GUI.Win.ViewModel.SmartScan;
using CyleRia;
using CyleRia.User;
using SharedDesktop;
using SharedDesktop.Model;
using SharedDesktop.Website;
using SystemToolsWindows.DuplicateFiles;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.Extensions;
using Utilizr.Logging;
using Utilizr.Util;
using Utilzr.WPF;
using Utilzr.WPF.Model;
using Utilzr.WPF.Util;

namespace GUI.Win.ViewModel
{
    /// <summary>
    /// Single shared view model for the duplicate file finder. Files with the same content are found and the copies
    /// the user picks deleted in this process by SystemToolsWindows' WinFileDuplicatesManagement, over the folders chosen (the
    /// user's profile unless others are added), leaving out the files and folders excluded in the duplicates
    /// settings. It is also the smart scan's last segment, whose results lead here.
    /// </summary>
    public class DuplicatesViewModel : ParentViewModel, INavigationProvider, IScanIntroViewModel, IScanProgressViewModel, ICleanProgressViewModel, ICleanDoneViewModel,
        IRestrictedViewModel, ISmartScanScannerViewModel, ISmartScanResultsNavReturnableViewModel
    {
        private static DuplicatesViewModel _instance;
        /// <summary>
        /// The constructor is protected, so the page, the smart scan and the navigation share this
        /// one instance and its scan state.
        /// </summary>
        public static DuplicatesViewModel Instance => _instance ?? (_instance = new DuplicatesViewModel());

        private readonly WinFileDuplicatesManagement _management;
        private readonly SSProgressEstimator _progressEstimator;
        private readonly DataPointInfo _removedDataPoint;
        private readonly DataPointInfo _removedBytesDataPoint;
        private readonly LazyLoadDispatch<Warning> _guiWarning;
        private LightBoxInfo _currentLightBox = LightBoxInfo.Empty();
        private double _progressPercent;
        private OperationControlState _progressState;
        private string _progressCurrentObject;
        private bool _hasScanned;
        private bool _hasCleaned;
        private bool _isCleaning;
        private bool _hasScannedAsSegmentInCurrentSmartScan;
        private bool _cleaningViaSmartScanResults;
        private bool _showSmartScanResultsNavButton;
        private long _filesToDelete;
        private DuplicatesSortOrder _sortOrder;

        public event EventHandler ScanCompleted;
        public event EventHandler<PercentEventArgs> ProgressPercentChanged;
        public event EventHandler<SmartScanEventArgs> SmartScanError;

        public NavigationItemViewModel NavItemVm { get; }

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
        public ITranslatable ScanIntroTitle { get; } = L._i("Duplicate File Finder");
        public ITranslatable ScanIntroText { get; } = L._i("Find the files stored more than once on your computer, and free the space their copies take.");
        public ITranslatable ScanIntroButtonText { get; } = L._i("Scan");
        public string ScanIntroGhostIcon { get; } = "DuplicateFiles";
        public ITranslatable ScanFoldersHeader { get; } = L._i("Folders to scan");
        public ITranslatable ScanFoldersEmptyText { get; } = L._i("Your profile folder is scanned unless you add others.");

        public ICommand ScanProgressPauseCommand { get; }
        public ICommand ScanProgressResumeCommand { get; }
        public ICommand ScanProgressStopCommand { get; }
        public ICommand ScanProgressShowIntroCommand { get; }
        public ICommand AutoSelectCommand { get; }
        public ICommand ScanResultsCleanCommand { get; }
        public ICommand CleanDoneButtonCommand { get; }
        public ICommand CleanDoneDismissButtonCommand { get; }
        public ICommand CloseLightBoxCommand { get; }

        public bool ScanProgressControlsEnabled { get; } = true;
        public bool ShowScanProgressControls => true;
        public string ProgressCircleIcon { get; } = "status/cleaning-progress_circle";
        public ITranslatable ScanProgressTitle { get; } = L._i("Looking for duplicate files...");
        public ITranslatable ScanProgressNoIssuesTitle { get; } = L._i("Great");
        public ITranslatable ScanProgressNoIssuesText { get; } = L._i("No duplicate files were found.");
        public ITranslatable ScanProgressCurrentLabel { get; } = L._i("Currently scanning:");
        public ITranslatable NoResultsButtonText { get; } = L._i("OK");
        /// <summary>
        /// Both the plural form and the count come from FilesScannedDataPoint.Total, so this is
        /// raised again whenever that total is final, as in ScanComplete.
        /// </summary>
        public ITranslatable ResultsHeaderText => L._ip("We found 1 duplicate file taking up {1}.", "We found {0} duplicate files taking up {1}.", () => FilesScannedDataPoint.Total,
            () => L.args(FilesScannedDataPoint.Total, SpaceScannedDataPoint.TotalString));
        public ITranslatable ResultsHelpTooltip { get; } = L._i("Tick the copies you want deleted. Auto select keeps one copy of each file, as the criterion says.");
        public ITranslatable AutoSelectButtonText { get; } = L._i("Auto Select");
        public ITranslatable CleanButtonText { get; } = L._i("Delete Selected");

        public ITranslatable CleanProgressTitle { get; } = L._i("Deleting...");
        public ITranslatable CleanProgressCurrentLabel { get; } = L._i("Currently deleting:");
        public ITranslatable CleanDoneTitle => L._ip("1 duplicate file was deleted, freeing {1}.", "{0} duplicate files were deleted, freeing {1}.", () => _removedDataPoint.Total,
            () => L.args(_removedDataPoint.Total, _removedBytesDataPoint.TotalString));
        public ITranslatable CleanDoneText => Account.Instance.IsFreeOrEvaluation
            ? L._i("Upgrade to {0} PRO to keep your computer tidy.", () => L.args(Config.Instance.BrandDisplayName))
            : L._i("Your computer is tidier.");
        public ITranslatable CleanDoneButtonText => Account.Instance.IsFreeOrEvaluation ? L._i("Upgrade") : L._i("OK");
        public ITranslatable CleanDoneDismissButtonText { get; } = L._i("Dismiss");
        public bool CleanDoneShowingUpgrade => Account.Instance.IsFreeOrEvaluation;
        public string CleanDoneUpgradeIcon { get; } = IconGlyphs.Upgrade;

        public ITranslatable SmartScanResultsNavBackToolTip { get; } = L._i("Back to the Smart Scan results");
        public ICommand SmartScanResultsNavBackCommand { get; }

        /// <summary>
        /// Shown on this page only while it was reached from the smart scan's results.
        /// </summary>
        public bool ShowSmartScanResultsNavButton
        {
            get => _showSmartScanResultsNavButton;
            set
            {
                if (_showSmartScanResultsNavButton == value)
                    return;
                _showSmartScanResultsNavButton = value;
                OnPropertyChanged(nameof(ShowSmartScanResultsNavButton));
            }
        }

        /// <summary>
        /// The duplicate files found (each file's copies beyond the first) and the space they take.
        /// </summary>
        public DataPointInfo FilesScannedDataPoint { get; }
        public DataPointInfo SpaceScannedDataPoint { get; }
        public ObservableCollection<DataPointInfo> ScanProgressDataPoints { get; }
        public ObservableCollection<DataPointInfo> CleanProgressDataPoints { get; }

        public ObservableCollection<string> ScanFolders { get; }

        /// <summary>
        /// The groups of files with the same content, in SortOrder.
        /// </summary>
        public ObservableCollection<WinFileDuplicateGroup> Groups { get; }

        public IEnumerable<DuplicatesSortOrder> SortOrders { get; } = Enum.GetValues(typeof(DuplicatesSortOrder)).Cast<DuplicatesSortOrder>().ToList();
        public IEnumerable<DuplicatesAutoSelectCriteria> AutoSelectCriteria { get; } = Enum.GetValues(typeof(DuplicatesAutoSelectCriteria)).Cast<DuplicatesAutoSelectCriteria>().ToList();

        public DuplicatesSortOrder SortOrder
        {
            get => _sortOrder;
            set
            {
                if (_sortOrder == value)
                    return;
                _sortOrder = value;
                OnPropertyChanged(nameof(SortOrder));
                // ShowGroups clears Groups before refilling it, so the groups are copied out
                // first; sorting straight from Groups would leave an empty page.
                ShowGroups(Groups.ToList());
            }
        }

        /// <summary>
        /// Which copy of each file AutoSelectCommand keeps.
        /// </summary>
        public DuplicatesAutoSelectCriteria SelectedAutoSelectCriteria { get; set; }

        public string ScannerKeyName => "Duplicates";
        public HealthStatus HealthStatus { get; }

        public double ProgressPercent
        {
            get => _progressPercent;
            set
            {
                _progressPercent = value;
                OnPropertyChanged(nameof(ProgressPercent));
                // Raised on every set, even for an equal value. Scan steps come from the
                // estimator. Deletion steps are a fraction from 0 to 1.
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
                // The Show properties read ProgressState, so they are raised with it.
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
                OnPropertyChanged(nameof(HasScanned), nameof(HasScannedAndFoundIssues), nameof(HasScannedAndFoundNoIssues), nameof(ShowScanIntro), nameof(ShowResults),
                    nameof(ResultsHeaderText));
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

        public bool HasIssues => FilesScannedDataPoint.Total > 0;
        public bool HasScannedAndFoundIssues => HasScanned && HasIssues;
        public bool HasScannedAndFoundNoIssues => HasScanned && !HasIssues;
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

        // Which part of the page shows, as on the browsers page.
        public bool ShowScanIntro => ProgressState == OperationControlState.Stopped && !HasScanned;
        /// <summary>
        /// Paused is not Stopped, so a paused scan keeps its progress view. _isCleaning raises
        /// nothing itself, so every change to it is followed by a ProgressState change or an
        /// explicit raise.
        /// </summary>
        public bool ShowScanProgress => ProgressState != OperationControlState.Stopped && !_isCleaning;
        public bool ShowResults => ProgressState == OperationControlState.Stopped && HasScanned && !HasCleaned;
        public bool ShowCleanProgress => ProgressState != OperationControlState.Stopped && _isCleaning;
        public bool ShowCleanDone => HasCleaned;

        protected DuplicatesViewModel()
        {
            NavItemVm = new NavigationItemViewModel("Duplicates", L._i("Duplicates"), L._i("Find duplicate files and free up space."), NavCategory.Tuneup, false, "DuplicateFiles", null);
            NavItemVm.View = new LazyUI(() => new Duplicates { DataContext = this });
            _guiWarning = new LazyLoadDispatch<Warning>(() => new Warning { ButtonMessage = L._i("Close"), ButtonCommand = new RelayCommand(CloseCurrentLightBox) });

            ScanIntroScanCommand = new RelayCommand(StartScan);
            ScanProgressShowIntroCommand = new RelayCommand(o => ResetValues());
            ScanProgressStopCommand = new RelayCommand(StopScan);
            // The finder and the estimator are paused together, so the estimated percent does not
            // run on while nothing is scanned.
            ScanProgressPauseCommand = new RelayCommand(o => { _management.IsPaused = true; ProgressState = OperationControlState.Paused; _progressEstimator.Pause(); });
            ScanProgressResumeCommand = new RelayCommand(o => { _management.IsPaused = false; ProgressState = OperationControlState.Started; _progressEstimator.Resume(); });
            AutoSelectCommand = new RelayCommand(o => AutoSelect(SelectedAutoSelectCriteria));
            ScanResultsCleanCommand = new RelayCommand(o => DeleteSelected());
            CleanDoneButtonCommand = new RelayCommand(CleanDoneButton);
            CleanDoneDismissButtonCommand = new RelayCommand(o => ResetValues());
            CloseLightBoxCommand = new RelayCommand(CloseCurrentLightBox);
            SmartScanResultsNavBackCommand = new RelayCommand(o =>
            {
                ShowSmartScanResultsNavButton = false;
                ProtectionStatusViewModel.Instance.SmartScanViewResults();
            });

            // The profile folder is listed at first; the user may remove it or add others.
            ScanFolders = new ObservableCollection<string> { UserEnvironment.UserHomeProfilePath };
            Groups = new ObservableCollection<WinFileDuplicateGroup>();
            FilesScannedDataPoint = new DataPointInfoPlural(L._m("Duplicate File Found"), L._m("Duplicate Files Found"));
            SpaceScannedDataPoint = new DataPointInfo(L._i("Space Taken"), p => p.ToBytesString(2, false));
            _removedDataPoint = new DataPointInfoPlural(L._m("File Removed"), L._m("Files Removed"));
            _removedBytesDataPoint = new DataPointInfo(L._i("Space Saved"), p => p.ToBytesString(2, false));
            ScanProgressDataPoints = new ObservableCollection<DataPointInfo> { FilesScannedDataPoint, SpaceScannedDataPoint };
            CleanProgressDataPoints = new ObservableCollection<DataPointInfo> { _removedDataPoint, _removedBytesDataPoint };

            // One segment of 3 × 60 × 1000 = 180,000, three minutes in milliseconds. The scan's
            // percent is estimated from it.
            _progressEstimator = new SSProgressEstimator(new ProgressEstimatorSegment(3 * 60 * 1000));
            _progressEstimator.PercentChanged += (s, e) =>
            {
                // While deleting, ProgressPercent is the share of files done, and the estimator's
                // value would overwrite it.
                if (!_isCleaning)
                    ProgressPercent = _progressEstimator.Percent;
            };

            _management = new WinFileDuplicatesManagement(true, SSEnvironment.ScanThreadCount);
            _management.ScanStarted += (s, e) => _progressEstimator.Start();
            _management.ItemScanned += (s, e) => ProgressCurrentObject = e.Item?.FilePath;
            // These totals may lag behind the finder; ScanComplete sets the final ones.
            _management.ItemFound += (s, e) =>
            {
                FilesScannedDataPoint.Total = e.Total;
                SpaceScannedDataPoint.Total = e.TotalBytes;
            };
            _management.ScanCompleted += ScanComplete;
            _management.ItemDeleted += ItemDeleted;
            _management.CleanCompleted += CleanComplete;

            // Logging out stops any running scan and clears the previous account's results.
            AppState.LoggedOut += (s, e) => StopScan();
            AppState.AccountTypeChanged += (s, e) => OnPropertyChanged(nameof(CleanDoneText), nameof(CleanDoneButtonText), nameof(CleanDoneShowingUpgrade));
            L.LocaleChanged += (s, e) => InitText();
        }

        private void InitText()
        {
            OnPropertyChanged(nameof(ScanIntroTitle), nameof(ScanIntroText), nameof(ScanIntroButtonText), nameof(ScanFoldersHeader), nameof(ScanFoldersEmptyText),
                nameof(ScanProgressTitle), nameof(ScanProgressNoIssuesTitle), nameof(ScanProgressNoIssuesText), nameof(ScanProgressCurrentLabel), nameof(ResultsHeaderText),
                nameof(ResultsHelpTooltip), nameof(AutoSelectButtonText), nameof(CleanButtonText), nameof(CleanProgressTitle), nameof(CleanProgressCurrentLabel),
                nameof(CleanDoneTitle), nameof(CleanDoneText), nameof(CleanDoneButtonText), nameof(CleanDoneDismissButtonText), nameof(SmartScanResultsNavBackToolTip));
            // Data points and groups hold their own translated text, which the property raises
            // above would not refresh.
            ScanProgressDataPoints.ForEach(p => p.InvalidateLocale());
            CleanProgressDataPoints.ForEach(p => p.InvalidateLocale());
            Groups.ForEach(p => p.InvalidateLocale());
        }

        public void StartScanAsSmartScanSegment()
        {
            StartScan();
        }

        /// <summary>
        /// Starts a scan over ScanFolders unless one is running or paused. ScanComplete ends it,
        /// whether it is raised by the finder or called after a failed start.
        /// </summary>
        public void StartScan(object parameter = null)
        {
            // The check for Stopped and the switch to Started happen under one lock, so of two
            // starts at once only one goes on.
            lock (this)
            {
                if (ProgressState != OperationControlState.Stopped)
                    return;

                ResetValues();
                CleaningViaSmartScanResults = false;
                ShowSmartScanResultsNavButton = false;
                ProgressState = OperationControlState.Started;
                ProtectionStatusViewModel.Instance.SmartScanDismissResultsForIndividualScan();
            }

            // With every folder removed, the user's profile is scanned.
            var folders = ScanFolders.Any() ? ScanFolders.ToList() : new List<string> { UserEnvironment.UserHomeProfilePath };
            // Anything but exactly the profile folder counts as custom, compared ignoring case.
            // Two examples are the profile plus one more folder, or one other folder alone.
            var custom = folders.Count != 1 || !string.Equals(folders[0], UserEnvironment.UserHomeProfilePath, StringComparison.OrdinalIgnoreCase);
            ScannerAnalytics.Starting(custom ? ScannerAnalytics.Scanner.DuplicateFinderCustom : ScannerAnalytics.Scanner.DuplicateFinder, "Duplicate finder scan");
            try
            {
                var settings = Loadable<SharedDesktop.Settings>.Instance;
                // A pause left from an earlier scan is cleared, so the new scan does not start
                // paused.
                _management.IsPaused = false;
                _management.StartScanAsync(folders, null, settings.GetExcludedDuplicateFolders(), settings.GetExcludedDuplicateFiles());
            }
            catch (Exception ex)
            {
                // No scan runs, so nothing else ends this one.
                Log.Exception(LogCat, ex);
                SmartScanError?.Invoke(this, new SmartScanEventArgs(ex.Message));
                // ScanComplete returns ProgressState to Stopped. Without it the page would stay on
                // progress, and every later StartScan would return at its first check.
                ScanComplete(this, EventArgs.Empty);
            }
        }

        public void StopScan(object parameter = null)
        {
            _management.StopWork = true;
            _management.IsPaused = false;
            ResetValues();
        }

        /// <summary>
        /// Returns the page to its intro by clearing the flags, totals, percent and groups.
        /// ProgressState is left as it is.
        /// </summary>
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
            // Groups is bound to the view, so it is cleared on the UI thread; ResetValues is also
            // called from account events.
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () => Groups.Clear());
            OnPropertyChanged(nameof(ShowScanIntro), nameof(ShowScanProgress), nameof(ShowResults), nameof(ShowCleanProgress), nameof(ShowCleanDone));
        }

        private void ScanComplete(object sender, EventArgs e)
        {
            try
            {
                // The found events are rate limited, so the last totals are read from the finder itself.
                FilesScannedDataPoint.Total = _management.TotalFoundCount;
                SpaceScannedDataPoint.Total = _management.TotalFoundByteCount;
                // The groups are copied out here and sorted into Groups on the UI thread.
                var groups = _management.DuplicateGroups.OfType<WinFileDuplicateGroup>().ToList();
                SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () => ShowGroups(groups));

                _progressEstimator.FinishedWithAnimation();
                HasScanned = true;
                ProgressState = OperationControlState.Stopped;
                // During a smart scan, a segment that found nothing goes back to its intro rather
                // than to an empty results page. HasScannedAndFoundNoIssues needs HasScanned to be
                // true, so it is set first and cleared after.
                if (SmartScanViewModel.Instance.IsScanning)
                {
                    HasScannedAsSegmentInCurrentSmartScan = true;
                    if (HasScannedAndFoundNoIssues)
                        HasScanned = false;
                }
                // These read the totals set above, which raise nothing for them.
                OnPropertyChanged(nameof(ResultsHeaderText), nameof(HasIssues), nameof(IsSmartScanSegmentSatisfied));

                ScannerAnalytics.Finishing(ScannerAnalytics.Scanner.DuplicateFinder, "Duplicate finder");
                ScanCompleted?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
            }
        }

        private void ShowGroups(List<WinFileDuplicateGroup> groups)
        {
            IEnumerable<WinFileDuplicateGroup> sorted;
            // Every copy in a group holds the same content, so the first item's size stands for
            // the whole group. The default, and any order not listed, puts the largest first.
            switch (SortOrder)
            {
                case DuplicatesSortOrder.SizeAscending:
                    sorted = groups.OrderBy(p => p.OriginalItem.Size);
                    break;
                case DuplicatesSortOrder.ModifiedDescending:
                    sorted = groups.OrderByDescending(p => p.LastModifiedItem.ModifiedTimestampUtc);
                    break;
                case DuplicatesSortOrder.ModifiedAscending:
                    sorted = groups.OrderBy(p => p.OldestModifiedItem.ModifiedTimestampUtc);
                    break;
                case DuplicatesSortOrder.FileType:
                    // Files without an extension give an empty string and come first; ".JPG" and
                    // ".jpg" sort together.
                    sorted = groups.OrderBy(p => System.IO.Path.GetExtension(p.OriginalItem.FilePath), StringComparer.OrdinalIgnoreCase);
                    break;
                default:
                    sorted = groups.OrderByDescending(p => p.OriginalItem.Size);
                    break;
            }
            // LINQ ordering is stable, so groups that tie keep the finder's order. The sort is
            // finished before Groups is cleared.
            var list = sorted.ToList();
            Groups.Clear();
            Groups.AddRange(list);
        }

        /// <summary>
        /// Marks every copy of each file for deletion but the one the criterion keeps.
        /// </summary>
        public void AutoSelect(DuplicatesAutoSelectCriteria criteria)
        {
            foreach (var group in Groups)
            {
                // NewestCreated keeps LatestItem, and any criterion not listed keeps OriginalItem.
                // Only the groups in Groups are marked.
                switch (criteria)
                {
                    case DuplicatesAutoSelectCriteria.NewestCreated:
                        group.SelectAllForDelete(group.LatestItem);
                        break;
                    case DuplicatesAutoSelectCriteria.OldestModified:
                        group.SelectAllForDelete(group.OldestModifiedItem);
                        break;
                    case DuplicatesAutoSelectCriteria.NewestModified:
                        group.SelectAllForDelete(group.LastModifiedItem);
                        break;
                    default:
                        group.SelectAllForDelete(group.OriginalItem);
                        break;
                }
            }
        }

        /// <summary>
        /// Asks to confirm, then deletes the copies marked; every copy of a file being marked is said in the question.
        /// </summary>
        public void DeleteSelected()
        {
            // A restricted account stops here, before anything is counted or asked.
            if (!UserEnvironment.CanPreformRestrictionCheck(this, false))
                return;

            SmartScanViewModel.Instance.ScanNothingActioned = false;
            // The files are fixed now, so ticks changed while the question is shown do not change
            // what is deleted.
            var toDelete = Groups.SelectMany(p => p.AllItems).Where(p => p.IsDeletePending).ToList();
            if (!toDelete.Any())
            {
                ShowWarning(L._i("Please select at least one file to delete."));
                return;
            }

            // Counts the groups with every copy marked. Two such groups make the second line say
            // "Every copy of 2 files".
            var allCopies = Groups.Count(p => p.DeletingAllCopies);
            var message = L._ip("1 file will be deleted.", "{0} files will be deleted.", () => toDelete.Count, () => L.args(toDelete.Count));
            if (allCopies > 0)
                message = (message.Translation + Environment.NewLine + L._ip("Every copy of 1 file is selected, so it will be gone for good.",
                    "Every copy of {0} files is selected, so they will be gone for good.", () => allCopies, () => L.args(allCopies)).Translation).WrapAsTranslatable();

            CurrentLightBox = new LightBoxInfo(new Confirm(L._i("Delete the selected files?"), message, L._i("Delete"), L._i("Cancel"), () =>
            {
                CloseCurrentLightBox();
                // The question is closed before deleting starts.
                StartClean(toDelete);
            }, () => CloseCurrentLightBox(), ConfirmButtonColour.Red, ConfirmButtonColour.Green), true, true, true);
        }

        private void StartClean(List<IFileDuplicateItem> toDelete)
        {
            // This is the divisor for ItemDeleted's percent. It is never zero here, since
            // DeleteSelected returns when nothing is marked.
            _filesToDelete = toDelete.Count;
            // _isCleaning is set before ProgressState, so the raise from that change shows the
            // delete progress, not the scan progress.
            _isCleaning = true;
            CleanProgressDataPoints.ClearTotals();
            ProgressPercent = 0;
            ProgressState = OperationControlState.Started;
            try
            {
                _management.StartCleanAsync(toDelete);
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
                ShowWarning(L._i("An unexpected error occured.{0}{1}", () => L.args(Environment.NewLine, ex.Message)));
                // As with the scan, this returns the page to Stopped, which no finder event would
                // do now.
                CleanComplete(this, EventArgs.Empty);
            }
        }

        private void ItemDeleted(object sender, FileDuplicateItemDeletedEventArgs e)
        {
            _removedDataPoint.Total = e.Total;
            _removedBytesDataPoint.Total = e.TotalBytes;
            ProgressCurrentObject = e.Item?.FilePath;
            // Failed files count as handled, e.g. 6 deleted and 2 failed of 10 give 0.8. The cast
            // keeps integer division from giving 0.
            ProgressPercent = (double)(e.Total + e.TotalFailed) / _filesToDelete;
        }

        /// <summary>
        /// Runs on the finder's event or after a failed start. It also fills the smart scan's
        /// inline view and lets the smart scan go on.
        /// </summary>
        private void CleanComplete(object sender, EventArgs e)
        {
            // The final totals come from the manager, as after a scan.
            _removedDataPoint.Total = _management.TotalDeletedCount;
            _removedBytesDataPoint.Total = _management.TotalDeletedByteCount;
            _isCleaning = false;
            HasCleaned = true;
            ProgressPercent = 1;
            ProgressState = OperationControlState.Stopped;
            // _isCleaning raises nothing itself, so the views that read it are raised here.
            OnPropertyChanged(nameof(CleanDoneTitle), nameof(ShowScanProgress), nameof(ShowCleanProgress));
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
            {
                // Only done when the smart scan's results have a duplicates part. Clones are
                // handed over because ResetValues clears these data points' totals.
                var inline = SmartScanViewModel.Instance.ResultsViewModel?.DuplicateViewModel;
                if (inline != null)
                {
                    inline.InlineCompleteDataPoints = CleanProgressDataPoints.Select(p => (DataPointInfo)p.Clone()).ToObservableCollection();
                    inline.CurrentView = View.SmartScan.InlineView.Complete;
                }
            });
            SmartScanViewModel.OnSegmentSatisfied();
            MainWindowViewModel.Instance.ShowPostCleanLightbox(true);
        }

        private void CleanDoneButton(object parameter = null)
        {
            // Free and trial accounts are sent to upgrade, with the origin telling the two apart.
            // Every account then gets the page reset.
            if (Account.Instance.IsFreeOrEvaluation)
                AppState.WebsiteLinks.LoginToWebsite(SS_URL.UPGRADE, Account.Instance.IsFreeScanTrial
                    ? SS_URL_ORIGIN.WIN_GUIV2_FREE_EDITION_DUPLICATES_CLEANED
                    : SS_URL_ORIGIN.WIN_GUIV2_TRIAL_EDITION_DUPLICATES_CLEANED);
            ResetValues();
        }

        private void ShowWarning(ITranslatable message)
        {
            // One Warning control, made on first use, is shared, and each message replaces the
            // last.
            _guiWarning.Value.Message = message;
            CurrentLightBox = new LightBoxInfo(_guiWarning.Value);
        }

        public void ShowFreeUserPaywallLightBox(Action closedCallback)
        {
            MainWindowViewModel.Instance.ShowFreeUserPaywallLightBox("Duplicates", L._i("Duplicate File Finder"),
                L._i("Free the space your duplicate files take"),
                L._i("Become a {0} PREMIUM member to delete duplicate files.", () => L.args(Config.Instance.BrandDisplayName)),
                L._i("Upgrade"), SS_URL_ORIGIN.WIN_GUIV2_FREE_EDITION_DUPLICATES_ATTEMPT, "DuplicateFiles", closedCallback);
        }

        public void ShowTrialUserPaywallLightBox(Action closedCallback)
        {
        }

        private void CloseCurrentLightBox(object parameter = null)
        {
            // A light box is hidden by clearing Show; the object stays as CurrentLightBox.
            if (CurrentLightBox != null)
                CurrentLightBox.Show = false;
        }
    }
}
