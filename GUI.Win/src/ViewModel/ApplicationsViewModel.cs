/*
 * Runs the app-uninstaller page: it asks an out-of-process applications service, over IPC, to scan
 * for installed programs, and collects each item the service reports through callback events. When
 * the scan completes, it publishes a sorted Results collection and moves the navigation item to
 * the results view. Ticked items are copied into a confirmation list, shown in a lightbox, then
 * handed to the service before an elevated helper process is started. The helper's per-item
 * callbacks advance a progress estimator and the "Removed" counter. ProgressState acts as the
 * shared gate: a scan starts only while it is Stopped, and the completion, disconnect and failure
 * paths all set it back to Stopped. The done-screen texts depend on the account type and are
 * re-notified when the account or locale changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Branding.Desktop;
using Engine.Win.ipc;
using Engine.Win.ipc.Applications;
using static Engine.Win.SSApp;
using GetText;
using GUI.Win.Controls;
using GUI.Win.Model;
using GUI.Win.Notifications.LightBox.App;
using GUI.Win.Util;
using GUI.Win.View;
using SharedDesktop;
using SharedDesktop.Model;
using SharedDesktop.Website;
using CyleRia;
using CyleRia.User;
using SystemToolsWindows.Applications;
using Utilizr;
using Utilizr.Extensions;
using Utilizr.Logging;
using Utilizr.Util;
using Utilzr.Wpf.Util;
using Utilzr.WPF;
using Utilzr.WPF.Model;
using Utilzr.WPF.Util;
using Application = System.Windows.Application;

namespace GUI.Win.ViewModel
{
    [SuppressMessage("ReSharper", "ArrangeAccessorOwnerBody")]
    public class ApplicationsViewModel : ParentViewModel, INavigationProvider, IScanIntroViewModel, IScanProgressViewModel, ICleanProgressViewModel, ICleanDoneViewModel, IRestrictedViewModel
    {
        /// <summary>
        /// Assigned only by the Instance getter, so every caller after the first gets the same
        /// object and the same event subscriptions.
        /// </summary>
        private static ApplicationsViewModel _instance;

        /// <summary>
        /// Starts as an empty LightBoxInfo rather than null, so CloseCurrentLightBox has something
        /// to hide even before any lightbox was opened.
        /// </summary>
        private LightBoxInfo currentLightBox = LightBoxInfo.Empty();
        private double progressPercent;
        private OperationControlState progressState;
        private string progressCurrentObject;
        private bool hasScanned;
        private bool hasCleaned;
        /// <summary>
        /// Sorted snapshot built from _rawResults when a scan completes. It stays null until the
        /// first scan finishes, which HasIssues allows for.
        /// </summary>
        private ObservableCollection<ApplicationsEventArgs> results;
        /// <summary>
        /// Items flagged IsPendingUninstall at the moment the confirmation opened.
        /// UninstallSelected works from this list, not from Results, so ticks changed after
        /// confirming are not sent.
        /// </summary>
        private List<ApplicationsEventArgs> confirmUninstallApplications;
        private bool resetScrollViewToTop;

        /// <summary>
        /// Fallback icon, used whenever extraction for a found item yields nothing.
        /// </summary>
        private readonly Uri _defaultIconUri;
        /// <summary>
        /// Drives ProgressPercent through its PercentChanged event. It is re-segmented for each
        /// scan and each uninstall run.
        /// </summary>
        private readonly SSProgressEstimator _progressEstimator;
        /// <summary>
        /// Counts items found during a scan. It is the only entry in ScanProgressDataPoints after
        /// InitText.
        /// </summary>
        private readonly DataPointInfo _installedDataPoint;
        /// <summary>
        /// Counts uninstalls that reported success. It is the only entry in
        /// CleanProgressDataPoints, and it also feeds the done-screen totals.
        /// </summary>
        private readonly DataPointInfo _uninstalledDataPoint;
        /// <summary>
        /// Items in the order the service reported them. ResetValues clears it, and
        /// ResultsHeaderText counts this list rather than Results.
        /// </summary>
        private readonly List<ApplicationsEventArgs> _rawResults;
        /// <summary>
        /// Each page view is created on first access, with this view model as its DataContext, and
        /// is then reused.
        /// </summary>
        private readonly LazyUI _guiScan;
        private readonly LazyUI _guiResults;
        private readonly LazyUI _guiConfirm;
        private readonly LazyUI _guiClean;
        /// <summary>
        /// One Warning view is created once and reused; ShowWarning only swaps its message.
        /// </summary>
        private readonly LazyLoadDispatch<Warning> _guiWarning;

        public static ApplicationsViewModel Instance
        {
            get
            {
                // Creates the instance on first read with no locking; later reads return the
                // stored object.
                return _instance ?? (_instance = new ApplicationsViewModel());
            }
        }

        public NavigationItemViewModel NavItemVm { get; }

        public bool AllowedOnTrial { get; } = true;
        /// <summary>
        /// Free accounts may use the page until their scan grace period has expired.
        /// </summary>
        public bool AllowedOnFree => !Account.Instance.FreeScanGracePeriodExpired;
        public bool AllowedOnExpiredTrial => !Account.Instance.EvaluationTrialGracePeriodExpired;

        public LightBoxInfo CurrentLightBox
        {
            get { return currentLightBox; }
            set
            {
                // Skips notification when the same lightbox is assigned again.
                if (Equals(currentLightBox, value)) return;
                currentLightBox = value;
                OnPropertyChanged(nameof(CurrentLightBox));
            }
        }

        public GetText.ITranslatable ScanIntroTitle { get; } = L._i("Applications");
        public GetText.ITranslatable ScanIntroText { get; } = L._i(@"Use the App Uninstaller to find and remove applications that are either unused or that you just don’t want on your PC anymore.");
        public GetText.ITranslatable ScanIntroButtonText { get; } = L._i("SCAN");
        public string ScanIntroGhostIcon { get; } = IconGlyphs.ApplicationsGhost;
        public string ProgressCircleIcon { get; } = IconGlyphs.ProgressCircle;

        public GetText.ITranslatable ScanProgressTitle { get; } = L._i("Scanning PC for applications...");
        public GetText.ITranslatable ScanProgressNoIssuesTitle { get; } = L._i("You have no applications installed");
        public GetText.ITranslatable ScanProgressNoIssuesText { get; } = L._i("Your PC is already completely clean.");
        public GetText.ITranslatable ScanProgressCurrentLabel { get; } = L._i("Last application found:");

        public ICommand ScanIntroScanCommand { get; }
        public ICommand ScanProgressPauseCommand { get; } // not currently used
        public ICommand ScanProgressResumeCommand { get; } // not currently used
        public ICommand ScanProgressStopCommand { get; } // not currently used
        public ICommand ScanProgressShowIntroCommand { get; }
        public ICommand ScanResultsShowConfirmationCommand { get; }
        public ICommand ScanResultsUninstallCommand { get; }
        public ICommand ScanResultsCancelUninstallCommand { get; }
        public ICommand CleanDoneButtonCommand { get; }
        public ICommand CleanDoneDismissButtonCommand { get; }

        /// <summary>
        /// Built as a lambda-backed translatable, so the button text and brand name are read in the
        /// current locale each time it is translated.
        /// </summary>
        public GetText.ITranslatable ResultsHelpTooltip => L._i("Check the applications you would like to uninstall. {0} may access third-party servers when uninstalling to look for supplemental information about the publisher or version.", () => L.args(ConfirmUninstallButtonText.Translation, Loadable<Config>.Instance.BrandDisplayName));
        /// <summary>
        /// The singular or plural form is chosen from _rawResults.Count; for example, 1 gives the
        /// first sentence and 5 gives "Found 5 applications on your PC." ScanCompleted re-notifies
        /// this property because the count changes without any setter.
        /// </summary>
        public GetText.ITranslatable ResultsHeaderText => L._ip("Found 1 application on your PC.", "Found {0} applications on your PC.", () => _rawResults.Count, () => L.args(_rawResults.Count));

        public GetText.ITranslatable AppColumnHeaderText { get; } = L._i("Application");
        public GetText.ITranslatable PublisherColumnHeaderText { get; } = L._i("Developer");
        public GetText.ITranslatable VersionColumnHeaderText { get; } = L._i("Version");
        public GetText.ITranslatable SelectColumnHeaderText { get; } = L._i("Select");
        public GetText.ITranslatable CleanButtonText { get; } = L._i("START UNINSTALL");
        public GetText.ITranslatable RescanButtonText { get; } = L._i("SCAN AGAIN");
        public GetText.ITranslatable NoResultsButtonText { get; } = L._i("OK");

        public GetText.ITranslatable CleanDoneTitle
        {
            get
            {
                // Free and evaluation accounts see their running removal total as the title; other
                // accounts just see "Done".
                if (Account.Instance.IsFreeOrEvaluation)
                    return L._ip("You have uninstalled a total of 1 application.", "You have uninstalled a total of {0} applications.", () => _uninstalledDataPoint.Total, () => L.args(_uninstalledDataPoint.Total));
                else
                    return L._i("Done");
            }
        }
        public GetText.ITranslatable CleanDoneButtonText
        {
            get
            {
                if (Account.Instance.IsFreeOrEvaluation)
                    return L._i("BUY NOW");
                else
                    return L._i("OK");
            }
        }
        public GetText.ITranslatable CleanDoneText
        {
            get
            {
                // Free-scan trials get the trial explanation. Evaluation trials get the days-left
                // line plus an upgrade line. Every other account gets the removal total.
                if (Account.Instance.IsFreeScanTrial)
                    return L._i("The trial version of {0} scans and removes applications, but will not take actual removal actions on your PC.  You must purchase the full version to stop unused or unnecessary applications from using valuable bandwidth or reappearing", () => L.args(Loadable<Config>.Instance.BrandDisplayName, Loadable<Account>.Instance.FreeScanGracePeriodHours));
                if (Account.Instance.IsEvaluationTrial)
                {
                    var trialMessage = L._ip("You have {0} day left in your trial", "You have {0} days left in your trial", () => Loadable<Account>.Instance.DaysUntilExpiry, () => L.args(Loadable<Account>.Instance.DaysUntilExpiry));
                    var actionMessage = L._i("Upgrade now.");

                    // Both parts are translated now and joined with a newline, so the wrapped text
                    // is only re-translated when CleanDoneText is read again, as InitText and
                    // RefreshCleanDoneView trigger.
                    return (trialMessage.Translation + OS.NewLine + actionMessage.Translation).WrapAsTranslatable();
                }
                return L._ip("You have uninstalled a total of 1 application.", "You have uninstalled a total of {0} applications.", () => _uninstalledDataPoint.Total, () => L.args(_uninstalledDataPoint.Total));
            }
        }

        public string CleanDoneUpgradeIcon { get; } = IconGlyphs.Upgrade;

        /// <summary>
        /// Uses the same condition as CleanDoneButtonText, so the upgrade icon appears exactly when
        /// the button reads BUY NOW.
        /// </summary>
        public bool CleanDoneShowingUpgrade => Account.Instance.IsFreeOrEvaluation;
        public GetText.ITranslatable CleanDoneDismissButtonText { get; } = L._i("Close");

        public GetText.ITranslatable CleanProgressTitle { get; } = L._i("Uninstalling applications...");
        public GetText.ITranslatable CleanProgressCurrentLabel { get; } = L._i("Last application found:");

        public GetText.ITranslatable ConfirmUninstallHeaderText { get; } = L._i("Confirm uninstall");
        public GetText.ITranslatable ConfirmUninstallMessageText { get; } = L._i("Uninstalling removes the applications from your PC. Any related files and settings that remain after uninstalling will be removed the next time you scan.");
        public GetText.ITranslatable ConfirmUninstallWarningText { get; } = L._i("If there are unsaved changes, you must save or close them before the application(s) are uninstalled, otherwise your changes will be permanently lost.");
        public GetText.ITranslatable ConfirmUninstallButtonText { get; } = L._i("UNINSTALL");
        public GetText.ITranslatable ConfirmCancelButtonText { get; } = L._i("CANCEL");

        public ObservableCollection<DataPointInfo> ScanProgressDataPoints { get; }
        public ObservableCollection<DataPointInfo> CleanProgressDataPoints { get; }

        public bool ScanProgressControlsEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// Constant; nothing in this class ever raises a change for it or for
        /// ScanProgressControlsEnabled.
        /// </summary>
        public bool ShowScanProgressControls
        {
            get { return false; }
        }

        public double ProgressPercent
        {
            get { return progressPercent; }
            set
            {
                // Exact comparison is enough here because the value is copied straight from the
                // estimator.
                if (progressPercent == value) return;
                progressPercent = value;
                OnPropertyChanged(nameof(ProgressPercent));
            }
        }

        public OperationControlState ProgressState
        {
            get { return progressState; }
            set
            {
                if (progressState == value) return;
                progressState = value;
                OnPropertyChanged(nameof(ProgressState));
            }
        }

        public string ProgressCurrentObject
        {
            get { return progressCurrentObject; }
            set
            {
                // Ordinal comparison, so only a genuinely different name string raises a
                // notification.
                if (string.Equals(progressCurrentObject, value, StringComparison.Ordinal)) return;
                progressCurrentObject = value;
                OnPropertyChanged(nameof(ProgressCurrentObject));
            }
        }

        public bool HasScanned
        {
            get { return hasScanned; }
            // The derived flags have no setters, so they are notified here along with HasScanned
            // itself.
            set
            {
                if (hasScanned == value) return;
                hasScanned = value;
                OnPropertyChanged(nameof(HasIssues));
                OnPropertyChanged(nameof(HasScannedAndFoundIssues));
                OnPropertyChanged(nameof(HasScannedAndFoundNoIssues));
                OnPropertyChanged(nameof(HasScanned));
            }
        }

        public bool HasIssues
        {
            get
            {
                // Null Results, before the first scan completes, counts as no issues.
                var currentResults = Results;
                return currentResults?.Any() == true;
            }
        }

        public bool HasScannedAndFoundIssues
        {
            get
            {
                return HasScanned && HasIssues;
            }
        }

        public bool HasScannedAndFoundNoIssues
        {
            get
            {
                return HasScanned && !HasIssues;
            }
        }

        public HealthStatus HealthStatus { get; }

        public bool HasCleaned
        {
            get { return hasCleaned; }
            set
            {
                if (hasCleaned == value) return;
                hasCleaned = value;
                OnPropertyChanged(nameof(HasCleaned));
            }
        }

        public ObservableCollection<ApplicationsEventArgs> Results
        {
            get { return results; }
            set
            {
                // ObservableCollection compares by reference, so each new collection from
                // ScanCompleted always counts as a change and re-notifies the derived flags.
                if (Equals(Results, value)) return;
                results = value;
                OnPropertyChanged(nameof(HasIssues));
                OnPropertyChanged(nameof(HasScannedAndFoundIssues));
                OnPropertyChanged(nameof(HasScannedAndFoundNoIssues));
                OnPropertyChanged(nameof(Results));
            }
        }

        public List<ApplicationsEventArgs> ConfirmUninstallApplications
        {
            get { return confirmUninstallApplications; }
            set
            {
                // ShowConfirmUninstallWarning is notified too, because it is computed from this
                // list's count.
                if (Equals(confirmUninstallApplications, value)) return;
                confirmUninstallApplications = value;
                OnPropertyChanged(nameof(ConfirmUninstallApplications));
                OnPropertyChanged(nameof(ShowConfirmUninstallWarning));
            }
        }

        public bool ResetScrollViewToTop
        {
            get { return resetScrollViewToTop; }
            // ResetValues sets this false and ScanCompleted sets it true, so each completed scan
            // raises a fresh false-to-true change.
            set
            {
                if (resetScrollViewToTop == value) return;
                resetScrollViewToTop = value;
                OnPropertyChanged(nameof(ResetScrollViewToTop));
            }
        }

        /// <summary>
        /// Shown only for more than two items: 2 gives false and 3 gives true. A null list makes
        /// the lifted comparison false.
        /// </summary>
        public bool ShowConfirmUninstallWarning => ConfirmUninstallApplications?.Count > 2;

        // ReSharper disable once ArrangeThisQualifier
        // ReSharper disable once InconsistentlySynchronizedField
        protected ApplicationsViewModel()
        {
            _guiScan = new LazyUI(() => new Applications { DataContext = this });
            _guiResults = new LazyUI(() => new ApplicationsResults { DataContext = this });
            _guiConfirm = new LazyUI(() => new ApplicationsConfirm { DataContext = this });
            _guiClean = new LazyUI(() => new ApplicationsRemoval { DataContext = this });
            // The warning's OK button closes whatever lightbox is current.
            _guiWarning = new LazyLoadDispatch<Warning>(() => new Warning
            {
                ButtonCommand = new RelayCommand(CloseCurrentLightBox),
                ButtonMessage = L._i("OK")
            });

            // Pages are switched by assigning NavItemVm.View; the scan view is the starting page.
            NavItemVm = new NavigationItemViewModel(IconGlyphs.Applications, L._i("Applications"), L._i("Scan PC for applications"), NavCategory.Tuneup, true, IconGlyphs.ApplicationsSelected)
            {
                View = _guiScan
            };

            ScanIntroScanCommand = new RelayCommand(StartScan);
            ScanProgressShowIntroCommand = new RelayCommand(ResetValues);
            ScanResultsShowConfirmationCommand = new RelayCommand(ShowConfirmation);
            ScanResultsUninstallCommand = new RelayCommand(UninstallSelected);
            ScanResultsCancelUninstallCommand = new RelayCommand(CloseCurrentLightBox);
            CleanDoneButtonCommand = new RelayCommand(CleanDoneButton);
            CleanDoneDismissButtonCommand = new RelayCommand(CleanDoneDismiss);

            _rawResults = new List<ApplicationsEventArgs>();
            _progressEstimator = new SSProgressEstimator();
            // Copies the estimator's percentage into the bindable property on every change.
            _progressEstimator.PercentChanged += (s, e) =>
                                                    {
                                                        ProgressPercent = _progressEstimator.Percent;
                                                    };

             _defaultIconUri = ResourceHelper.GetImageUri(ImageResources.DefaultApplicationIcon);

            _installedDataPoint = new DataPointInfo(L._i("Scanned"));
            _uninstalledDataPoint = new DataPointInfo(L._i("Removed"));
            ScanProgressDataPoints = new ObservableCollection<DataPointInfo>();
            CleanProgressDataPoints = new ObservableCollection<DataPointInfo>();

            // Subscribed once, in the constructor of what is used as a singleton, and never
            // unsubscribed.
            ApplicationsServiceCallbacks.Instance.ApplicationsScanStarted += ScanStarted;
            ApplicationsServiceCallbacks.Instance.ApplicationsItemFound += ItemFound;
            ApplicationsServiceCallbacks.Instance.ApplicationsScanComplete += ScanCompleted;

            ApplicationsServiceCallbacks.Instance.ApplicationsItemUninstalled += ItemUninstalled;
            ApplicationsServiceCallbacks.Instance.ApplicationsItemStartingUninstall += ItemStartingUninstall;

            // Both completion events lead to the same end state.
            ApplicationsServiceCallbacks.Instance.ApplicationsUninstallWorkerCompleting += FinishingUninstall;
            ApplicationsServiceCallbacks.Instance.ApplicationsUninstallForXpAndLowerComplete += FinishingUninstall;

            // if the service disconnects mid operation, reset
            ApplicationsServiceCallbacks.Instance.Disconnected += (sender, args) =>
                {
                    // If a scan or uninstall was running when the service dropped, ScanCompleted
                    // publishes whatever _rawResults holds and sets ProgressState to Stopped.
                    if (ProgressState != OperationControlState.Stopped)
                        ScanCompleted(this, EventArgs.Empty);
                };

            AppState.LoggedOut += (sender, args) =>
                {
                    // On logout the service is told to abort any scan, then the page is reset and
                    // sent back to the scan view on the UI thread.
                    IpcClients.Invoke<IApplicationsService>(ap =>
                                                            {
                                                                ap.Wrapper().AbortScan();
                                                            });
                    SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                                                                           {
                                                                               ResetValues();
                                                                               NavItemVm.View = _guiScan;
                                                                           });
                };

            // Account type decides the done-screen title, text, button and icon, so those are
            // re-notified.
            AppState.AccountTypeChanged += (s, e) => RefreshCleanDoneView();

            L.LocaleChanged += (s, e) => InitText();
            InitText();
        }

        /// <summary>
        /// Re-raises every text property so bindings fetch the new translations. It also tells each
        /// result row to refresh its own localized text.
        /// </summary>
        private void InitText()
        {
            OnPropertyChanged(nameof(ScanIntroTitle));
            OnPropertyChanged(nameof(ScanIntroText));
            OnPropertyChanged(nameof(ScanIntroButtonText));
            OnPropertyChanged(nameof(ScanProgressTitle));
            OnPropertyChanged(nameof(ScanProgressNoIssuesTitle));
            OnPropertyChanged(nameof(ScanProgressNoIssuesText));
            OnPropertyChanged(nameof(ScanProgressCurrentLabel));
            OnPropertyChanged(nameof(ResultsHelpTooltip));
            OnPropertyChanged(nameof(AppColumnHeaderText));
            OnPropertyChanged(nameof(ResultsHeaderText));
            OnPropertyChanged(nameof(PublisherColumnHeaderText));
            OnPropertyChanged(nameof(VersionColumnHeaderText));
            OnPropertyChanged(nameof(SelectColumnHeaderText));
            OnPropertyChanged(nameof(CleanButtonText));
            OnPropertyChanged(nameof(RescanButtonText));
            OnPropertyChanged(nameof(CleanProgressTitle));
            OnPropertyChanged(nameof(CleanProgressCurrentLabel));
            OnPropertyChanged(nameof(CleanDoneButtonText));
            OnPropertyChanged(nameof(CleanDoneDismissButtonText));
            OnPropertyChanged(nameof(CleanDoneText));
            OnPropertyChanged(nameof(CleanDoneTitle));
            OnPropertyChanged(nameof(ConfirmUninstallHeaderText));
            OnPropertyChanged(nameof(ConfirmUninstallMessageText));
            OnPropertyChanged(nameof(ConfirmUninstallWarningText));
            OnPropertyChanged(nameof(ConfirmUninstallButtonText));
            OnPropertyChanged(nameof(ConfirmCancelButtonText));
            OnPropertyChanged(nameof(NoResultsButtonText));
            Results?.ForEach(p => p.InvalidateLocale());
            // The bound collections are rebuilt on the UI thread, since WPF-bound
            // ObservableCollections must be changed there. Clearing first leaves exactly one data
            // point in each after every call.
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                                                                   {
                                                                       ScanProgressDataPoints.Clear();
                                                                       ScanProgressDataPoints.Add(_installedDataPoint);
                                                                       CleanProgressDataPoints.Clear();
                                                                       CleanProgressDataPoints.Add(_uninstalledDataPoint);
                                                                   });
        }

        /// <summary>
        /// The lock makes the Stopped check and the switch to Started one step, so a second
        /// concurrent call returns without starting another scan. Found items arrive later through
        /// the service events, not from this call.
        /// </summary>
        public void StartScan(object parameter=null)
        {
            lock (this)
            {
                if (ProgressState != OperationControlState.Stopped)
                    return;

                ResetValues();
                ProgressState = OperationControlState.Started;
            }

            // Finishes any earlier run before replacing its segments, then models the whole scan
            // as a single segment.
            _progressEstimator.Finished();
            _progressEstimator.ClearSegments();
            _progressEstimator.AddSegments(new ProgressEstimatorSegment(180000));
            ScannerAnalytics.Starting(ScannerAnalytics.Scanner.ApplicationUninstaller, "Application Uninstaller");

            // The scan view shows progress, so it is selected on the UI thread before the request
            // goes out.
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () => { NavItemVm.View = _guiScan; });

            try
            {
                // The first lambda sends the request with the current user's SID. The second runs
                // when the asynchronous call returns, and EndInvoke rethrows any failure from it.
                IpcClients.Invoke<IApplicationsService>(a =>
                                                        {
                                                            a.Wrapper().StartScan(UserEnvironment.UserSID);
                                                        }, ar =>
                                                           {
                                                               try
                                                               {
                                                                   IpcClients.EndInvoke(ar);
                                                               }
                                                               catch (Exception e)
                                                               {
                                                                   Log.Exception(LogCat, e, "ScanError");
                                                                   // A failed call sets Stopped so the user can scan
                                                                   // again; no results are published on this path.
                                                                   ProgressState = OperationControlState.Stopped;
                                                               }
                                                           });
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e, "ScanError");
                // The synchronous part of Invoke failed, so the state is reset the same way.
                ProgressState = OperationControlState.Stopped;
            }
        }

        /// <summary>
        /// Clears flags, progress, the current-item name and the raw list. It leaves Results and
        /// ConfirmUninstallApplications as they were, but HasScanned becomes false, so both
        /// "scanned" flags read false.
        /// </summary>
        private void ResetValues(object parameter = null)
        {
            HasScanned = false;
            HasCleaned = false;
            ResetScrollViewToTop = false;
            ProgressPercent = 0;
            ProgressCurrentObject = null;
            ScanProgressDataPoints.ClearTotals();
            CleanProgressDataPoints.ClearTotals();
            _rawResults.Clear();
        }

        /// <summary>
        /// The estimator is started only when the service confirms the scan has begun, not when it
        /// is requested.
        /// </summary>
        private void ScanStarted(object sender, EventArgs e)
        {
            _progressEstimator.Start();
        }

        private void ItemFound(object sender, ApplicationsEventArgs e)
        {
            // The display name is resolved before the item is stored, so sorting and the progress
            // label use the resolved name.
            if (!string.IsNullOrEmpty(e.IndirectStringDisplayName))
                e.DisplayName = CliAppxManifest.GetIndirectString(e.IndirectStringDisplayName, e.DisplayName);

            try
            {
                // The item is stored and counted before any icon work, so an icon failure caught
                // below still leaves it listed, just without an icon.
                _rawResults.Add(e);
                _installedDataPoint.Total++;
                ProgressCurrentObject = e.DisplayName;

                // Tries the installer icon first. For packaged apps that result is replaced by one
                // loaded from IconPath as a URI, and a malformed path throws into the catch below.
                byte[] ico = IconExtractor.GetInstallerIcon(e.IconPath, null);
                if(e.IsPackagedApp)
                    ico = IconExtractor.GetIcon(null, new Uri(e.IconPath));
                
                // Null or zero-length data both fall back to the default icon.
                if (ico == null || ico.Length == 0)
                    ico = IconExtractor.GetIcon(null, _defaultIconUri);
                e.Icon = ico;
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, "ItemFoundException");
            }
        }

        private void ScanCompleted(object sender, EventArgs e)
        {
            try
            {
                // Sorts by display name with the default string comparer. A new collection is
                // created, so the Results setter always notifies.
                Results = new ObservableCollection<ApplicationsEventArgs>(_rawResults.OrderBy(p=>p.DisplayName));
                _progressEstimator.FinishedWithAnimation();
                HasScanned = true;
                ProgressState = OperationControlState.Stopped;
                SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                                                                       {
                                                                           OnPropertyChanged(nameof(ResultsHeaderText));
                                                                           ResetScrollViewToTop = true;

                                                                           // Only switches to the results page when items were
                                                                           // found; with none, the page stays on the scan view
                                                                           // where HasScannedAndFoundNoIssues holds.
                                                                           if (HasScannedAndFoundIssues)
                                                                               NavItemVm.View = _guiResults;
                                                                       });
                // Any exception above is logged and swallowed, so the event handler never throws
                // back into the callback source.
                ScannerAnalytics.Finishing(ScannerAnalytics.Scanner.ApplicationUninstaller, "Application Uninstaller");
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, "ScanComplete");
            }
        }

        private void ShowConfirmation(object paramter=null)
        {
            // Returns early when the restriction check fails.
            if (!UserEnvironment.CanPreformRestrictionCheck(this))
                return;

            // Snapshots the ticked rows now; later ticks don't change what will be uninstalled.
            ConfirmUninstallApplications = Results.Where(p => p.IsPendingUninstall).ToList();

            if (!ConfirmUninstallApplications.Any())
            {
                ITranslatable msg = L._i("No applications are selected.");
                ShowWarning(msg);
            }
            else
            {
                // The confirmation lightbox's buttons lead either to UninstallSelected or to
                // CloseCurrentLightBox.
                CurrentLightBox = new LightBoxInfo(_guiConfirm.Value, true);
            }
        }

        private void UninstallSelected(object parameter=null)
        {
            // One segment is added per confirmed item, and ItemUninstalled completes one per
            // callback; for example, 3 selected apps give 3 segments.
            CloseCurrentLightBox();
            _progressEstimator.Finished();
            _progressEstimator.ClearSegments();
            ConfirmUninstallApplications.ForEach(p => _progressEstimator.AddSegments(new ProgressEstimatorSegment(60000)));
            NavItemVm.View = _guiClean;

            ProgressCurrentObject = null;
            ProgressState = OperationControlState.Started;
            _progressEstimator.Start();

	    // If handing off the list throws synchronously, FinishingUninstall still runs, so
	    // ProgressState returns to Stopped and the done view appears.
	    try
	    {
                UninstallForVistaAndHigher(ConfirmUninstallApplications);
	    }
	    catch (Exception e)
	    {
		    Log.Exception(LogCat, e, "UninstallSelectedException");
		    FinishingUninstall(this, EventArgs.Empty);
	    }
        }

        /// <summary>
        /// The brand name is read up front for the helper's name inside the asynchronous callback.
        /// The service first receives the list; only after that call returns is the elevated helper
        /// started.
        /// </summary>
        private void UninstallForVistaAndHigher(List<ApplicationsEventArgs> toUninstall)
        {
            var brandName = Loadable<Config>.Instance.BrandName;

            IpcClients.Invoke<IApplicationsService>(ap =>
            {
                ap.Wrapper().SetProgramsToUninstall(toUninstall);
            }, ar =>
            {
                try
                {
                    IpcClients.EndInvoke(ar);
                    var startedInfo = UninstallHelper.StartElevatedWorker(60 * 60 * 1000, brandName + "Uninstall Helper", null, Switches.IsDebug ? "UpdateHkcu.exe" : "UpdateHkcu.exe");
                    // The helper is started with a wait value. If it never starts, the run is
                    // finished here. If it exits normally, nothing happens here, and completion is
                    // left to the service's completion events.
                    if (startedInfo.Started)
                    {
                        if (startedInfo.TimeoutOnWaitForExit)
                        {
                            // On a wait timeout the run is finished here only if nothing was
                            // removed yet. For example, a Total of 0 finishes now, while a Total
                            // of 2 returns and waits for the completion event.
                            if (_uninstalledDataPoint.Total < 1)
                                FinishingUninstall(this, EventArgs.Empty);

                            return;
                        }
                    }
                    else
                        FinishingUninstall(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    Log.Exception(ex, "UninstallForVistaAndHigherException");

                    // Any failure, including the service call itself, still ends the run so the
                    // page doesn't stay in the Started state.
                    FinishingUninstall(this, EventArgs.Empty);
                }
            });
        }

        private void ItemStartingUninstall(object sender, ApplicationsEventArgs e)
        {
            // Shows the app being removed before its result is known.
            ProgressCurrentObject = e.DisplayName;
        }

        private void ItemUninstalled(object sender, ApplicationsEventArgs e)
        {
            ProgressCurrentObject = e.DisplayName;
            // Every reported item completes a segment, but only successes are counted. With 3
            // items and 2 successes, all three segments complete and Removed shows 2.
            _progressEstimator.SegmentDoneWithAnimation();
            if (e.HasUninstalledSuccessfully)
                _uninstalledDataPoint.Total++;
        }

        /// <summary>
        /// Can be reached from both completion events, the timeout path or the exception paths;
        /// every call sets the same end state and refreshes the done-screen texts.
        /// </summary>
        private void FinishingUninstall(object sender, EventArgs e)
        {
            _progressEstimator.FinishedWithAnimation();
            HasCleaned = true;
            ProgressState = OperationControlState.Stopped;
            RefreshCleanDoneView();
        }

        private void CleanDoneButton(object parameter=null)
        {
            // Free and evaluation accounts are sent to website sign-in, tagged with an origin that
            // depends on whether this is a free-scan trial. Every account then dismisses the done
            // view.
            if (Account.Instance.IsFreeOrEvaluation)
            {
                var source = Account.Instance.IsFreeScanTrial ? SS_URL_ORIGIN.ORIGIN_LEFTNAV_APPINSTALLER : SS_URL_ORIGIN.ORIGIN_UPGRADE_BUTTON;
                AppState.WebsiteLinks.LoginToWebsite(SS_URL.account_signin_index, source);
            }

            CleanDoneDismiss();
        }

        /// <summary>
        /// Resets the page and returns to the scan view, ready for a new StartScan.
        /// </summary>
        private void CleanDoneDismiss(object parameter=null)
        {
            ResetValues();
            NavItemVm.View = _guiScan;
        }

        private void RefreshCleanDoneView()
        {
            OnPropertyChanged(nameof(CleanDoneTitle));
            OnPropertyChanged(nameof(CleanDoneText));
            OnPropertyChanged(nameof(CleanDoneButtonText));
            OnPropertyChanged(nameof(CleanDoneShowingUpgrade));
        }

        /// <summary>
        /// A new LightBoxInfo is created each time, so the CurrentLightBox setter sees a change
        /// even when the same Warning view is reused.
        /// </summary>
        private void ShowWarning(ITranslatable msg)
        {
            _guiWarning.Value.Message = msg;
            CurrentLightBox = new LightBoxInfo(_guiWarning.Value, true);
        }

        public void ShowFreeUserPaywallLightBox(Action closedCallback)
        {
            // Delegates to the main window, passing this feature's images, texts, buy origin and
            // the caller's close callback.
            MainWindowViewModel.Instance.ShowFreeUserPaywallLightBox(ImageResources.AppUninstallerPaywallHeader, L._i("App Uninstaller"), L._i("{brand} can uninstall most applications on your PC automatically.  However, a number of browser extensions, co-installed helper applications, and scheduled tasks may require you to uninstall them manually. You can learn more about the state of uninstalling and managing any remaining applications by visiting", () => L.args(Loadable<Config>.Instance.BrandDisplayName)), L._i("We recommend uninstalling applications on {brand} with {pagename} turned off to ensure uninstalls are performed correctly.", () => L.args(Loadable<Config>.Instance.BrandDisplayName, Environment.NewLine)), L._i("BUY NOW"), SS_URL_ORIGIN.ORIGIN_APPUNINSTALLERPAYWALLBUYNOW, ImageResources.AppUninstallerPaywallImage, closedCallback);
        }

        public void ShowTrialUserPaywallLightBox(Action closedCallback)
        {
        }

        /// <summary>
        /// Hides the lightbox by clearing its Show flag. CurrentLightBox keeps pointing at it until
        /// ShowConfirmation or ShowWarning assigns a new one.
        /// </summary>
        private void CloseCurrentLightBox(object paramter=null)
        {
            if (CurrentLightBox == null)
                return;

            CurrentLightBox.Show = false;
        }
    }
}
