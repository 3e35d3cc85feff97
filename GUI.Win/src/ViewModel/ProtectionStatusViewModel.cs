/*
 * Runs the protection status page as a single shared view model. It reports whether realtime
 * antivirus scanning is busy, on or off, switches it through IPC calls to the antivirus service,
 * and sends SmartScan runs, scheduled scans, realtime detections and APC upload progress to views,
 * windows and lightboxes. The constructor wires callbacks from the antivirus service, account
 * events, the scan scheduler, IPC connect and disconnect, and a WSC wait loop; many of these end
 * in SetRealtimeStatus or in property-change notifications. ProtectionState is derived from
 * IsUpdatingRealtimeState, IsInitialised and HasRealtimeEnabled, and most text and visibility
 * properties follow from those three flags. Work arriving on background threads is moved to the UI
 * dispatcher with SafeInvoker, and shared state is guarded by two lock objects and by the APC
 * window dictionary itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Threading;
using JalleLix;
using JalleLix.RemediationSDK;
using Dalrotia.SavapiNET;
using Branding.Desktop;
using Engine.Win;
using Engine.Win.ipc;
using Engine.Win.ipc.Antivirus;
using static Engine.Win.SSApp;
using GetText;
using GUI.Win.Model;
using GUI.Win.Notifications;
using GUI.Win.Notifications.LightBox;
using GUI.Win.Notifications.LightBox.App;
using GUI.Win.Notifications.LightBox.Marketing;
using GUI.Win.Util;
using GUI.Win.View;
using GUI.Win.View.SmartScan;
using GUI.Win.ViewModel.SmartScan;
using GUI.Win.ViewModel.Settings;
using SharedDesktop;
using SharedDesktop.Notifications;
using SharedDesktop.UI;
using SharedDesktop.Website;
using CyleRia;
using CyleRia.Api;
using CyleRia.Api.Requests;
using CyleRia.User;
using Utilizr;
using Utilizr.Async;
using Utilizr.Conversion;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Rest;
using Utilzr.WPF;
using Utilzr.WPF.Model;
using Utilzr.WPF.Util;
using Utilizr.Windows;
using Action = System.Action;
using EventArgs = System.EventArgs;
using Application = System.Windows.Application;
using Environment = System.Environment;
using Seed = aga;



namespace GUI.Win.ViewModel
{
    public class ProtectionStatusViewModel : ParentViewModel, INavigationProvider, IRestrictedViewModel
    {
        /// <summary>
        /// Backing field for Instance, created on the first read of Instance.
        /// </summary>
        private static ProtectionStatusViewModel _instance;

        /// <summary>
        /// True while a realtime enable or pause is in progress; while set, ProtectionState reports
        /// BUSY.
        /// </summary>
        private bool _isUpdatingRealtimeState;

        /// <summary>
        /// Last known realtime state. It is set from IPC results, service broadcasts, and AV
        /// connect and disconnect events.
        /// </summary>
        private bool _hasRealtimeEnabled;

        /// <summary>
        /// Stays false until an initialisation or realtime change completes; while false,
        /// ProtectionState reports BUSY.
        /// </summary>
        private bool _isInitialised;

        /// <summary>
        /// Non-null while a blocked-threats window is open, so later detections are appended to it
        /// rather than opening a second window.
        /// </summary>
        private RealtimeBlockedViewModel _realtimeBlockedViewModel;

        private SmartScanViewModel _smartScanViewModel;

        /// <summary>
        /// The default status view; the navigation item is reset to it before each show and after
        /// logout.
        /// </summary>
        private readonly LazyUI _guiStatus;

        private readonly LazyUI _guiSmartScanProgress;

        /// <summary>
        /// Replaced with a new LazyUI on each successful SmartScan start, so the next results view
        /// is a fresh instance.
        /// </summary>
        private LazyUI _guiSmartScanResults;

        private readonly LazyUI _guiRealtimeExpired;

        /// <summary>
        /// Set by ShowRealtimeExpired so that later calls without forceShow return at once.
        /// </summary>
        private bool _realtimeExpiredShown;

        /// <summary>
        /// Makes admin checks in SetRealtimeStatus run one at a time when several disable requests
        /// arrive together.
        /// </summary>
        private readonly object REALTIME_UAC_LOCK = new object();

        /// <summary>
        /// Guards creation and clearing of RealtimeBlockedViewModel between detection callbacks and
        /// RealtimeThreatsDismissed.
        /// </summary>
        private readonly object REALTIME_VM_LOCK = new object();

        /// <summary>
        /// Throttles quarantine list reloads triggered by detections; it is created in the
        /// constructor.
        /// </summary>
        private RateLimiter _quarantineReloadLimiter;

        /// <summary>
        /// APC callback windows keyed by file path; the dictionary also serves as its own lock
        /// object.
        /// </summary>
        private readonly Dictionary<string, ApcCallbackWindow> _apcUploads;

        /// <summary>
        /// Set by the public Initialise; ShowRestartRequiredMessageBox does nothing while it is
        /// null.
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;

        /// <summary>
        /// Keeping the System.Threading.Timer in a field keeps it reachable. An unreferenced timer
        /// can be garbage collected and would stop firing.
        /// </summary>
        private Timer _trialTimer;

        public static ProtectionStatusViewModel Instance
        {
            // Lazy creation; the constructor runs on the first read and wires every event
            // subscription.
            get { return _instance ?? (_instance = new ProtectionStatusViewModel()); }
        }

        public NavigationItemViewModel NavItemVm { get; }

        /// <summary>
        /// Left at false, like AllowedOnExpiredTrial; of the three restriction flags, only
        /// AllowedOnTrial is true.
        /// </summary>
        public bool AllowedOnFree { get; }

        public bool AllowedOnTrial { get; } = true;

        public bool AllowedOnExpiredTrial { get; }

        /// <summary>
        /// Heading chosen from ProtectionState. Both disabled states share one text, and BUSY
        /// shares its text with any other value.
        /// </summary>
        public ITranslatable TopHeader
        {
            get
            {
                switch (ProtectionState)
                {
                    case ProtectionViewState.PROTECTED:
                        return L._i(Seed.ati.Ti());
                    case ProtectionViewState.DISABLED_FREE:
                    case ProtectionViewState.DISABLED:
                        return L._i(Seed.ati.TJ());
                    case ProtectionViewState.BUSY:
                    return L._i(Seed.ati.Tj());
                    default:
                    return L._i(Seed.ati.Tj());
                }
            }
        }

        /// <summary>
        /// For a protected evaluation trial, the branded trial text, a separator and a translated
        /// suffix are joined and wrapped as one translatable. In BUSY, a scan-specific message is
        /// used only while a malware scan is in the Started state.
        /// </summary>
        public ITranslatable TopMessage
        {
            get
            {
                switch (ProtectionState)
                {
                    case ProtectionViewState.PROTECTED:
                        if (Account.Instance.IsEvaluationTrial)
                        {
                            return (Text.SafeBrandedEvaulationTrialMessage.Translation + Seed.ati.d() +  L.@_(Seed.ati.TK()))
                                .WrapAsTranslatable();
                        }
                        else return L._i(Seed.ati.Tk(), () => L.args(Config.Instance.BrandDisplayName));
                    case ProtectionViewState.DISABLED_FREE:
                        return L._i(Seed.ati.TL(), () => L.args(Config.Instance.BrandDisplayName));
                    case ProtectionViewState.DISABLED:
                        return L._i(Seed.ati.Tl());
                    case ProtectionViewState.BUSY:
                        if (MalwareScanViewModel.Instance.ProgressState == Controls.OperationControlState.Started)
                        {
                            return L._i(Seed.ati.TM());
                        }
                        return L._i(Seed.ati.Tm()); 
                    default:
                        return L._i(Seed.ati.Tm());
                }
            }
        }

        public ITranslatable RealtimeSettingsButtonText
        {
            get { return L._i(Seed.ati.TN()); }
        }

        /// <summary>
        /// A protected evaluation-trial user gets a different label. This matches EnableProtection,
        /// which sends that user to the website instead of toggling realtime.
        /// </summary>
        public ITranslatable RealtimeEnableButtonText
        {
            get
            {
                if (Account.Instance.IsEvaluationTrial && ProtectionState == ProtectionViewState.PROTECTED)
                {
                    return L._i(Seed.ati.FL());
                }
                else
                {
                    return L._i(Seed.ati.MX());
                }
            }
        }

        /// <summary>
        /// Running takes priority over results, and results over idle; BottomMessage and
        /// SmartScanButtonText use the same order.
        /// </summary>
        public ITranslatable BottomHeader
        {
            get
            {
                if (IsSmartScanRunning)
                {
                    return L._i(Seed.ati.Tn());
                }
                else if (HasSmartScanResults)
                {
                    return L._i(Seed.ati.TO());
                }
                else
                {
                    return L._i(Seed.ati.To());
                }
            }
        }

        public ITranslatable BottomMessage
        {
            get
            {
                if (IsSmartScanRunning)
                {
                    return L._i(Seed.ati.TP());
                }
                else if (HasSmartScanResults)
                {
                    return L._i(Seed.ati.Tp());
                }
                else
                {
                    return L._i(Seed.ati.TQ());
                }
            }
        }

        public ITranslatable SmartScanButtonText
        {
            get
            {
                if (IsSmartScanRunning)
                {
                    return L._i(Seed.ati.Tq());
                }
                else if (HasSmartScanResults)
                {
                    return L._i(Seed.ati.kd());
                }
                else
                {
                    return L._i(Seed.ati.TR());
                }
            }
        }

        /// <summary>
        /// These fixed texts are built once per instance; only the expired message takes the brand
        /// name as an argument.
        /// </summary>
        public ITranslatable NewSmartScanButtonText { get; } = L._i(Seed.ati.Tz());

        public ITranslatable RealtimeExpiredTitle { get; } = L._i(Seed.ati.tA());
        public ITranslatable RealtimeExpiredMessage { get; } = L._i(Seed.ati.ta(), () => L.args(Config.Instance.BrandDisplayName));
        public ITranslatable RealtimeExpiredButtonText { get; } = L._i(Seed.ati.Kg());

        public bool IsUpdatingRealtimeState
        {
            get { return _isUpdatingRealtimeState; }
            // Notifies only on a real change. ProtectionState and every property derived from it
            // depend on this flag, so they are all raised together.
            private set
            {
                if (_isUpdatingRealtimeState == value) return;
                _isUpdatingRealtimeState = value;
                OnPropertyChanged(Seed.ati.Tr());
                OnPropertyChanged(Seed.ati.TS());
                OnPropertyChanged(Seed.ati.Ts());
                OnPropertyChanged(Seed.ati.TT());
                OnPropertyChanged(Seed.ati.Tt());
                OnPropertyChanged(Seed.ati.TU());
                OnPropertyChanged(Seed.ati.Tu());
                OnPropertyChanged(Seed.ati.TV());
                OnPropertyChanged(Seed.ati.Tv());
                OnPropertyChanged(Seed.ati.TW());
            }
        }

        public bool HasRealtimeEnabled
        {
            get { return _hasRealtimeEnabled; }
            // Has no equality check. Every assignment re-raises the dependent properties, sends
            // the enabled stat when true, and pushes the value to the settings page.
            private set
            {
                _hasRealtimeEnabled = value;
                
                if(_hasRealtimeEnabled) SendRealtimeEnabledStat();
                
                OnPropertyChanged(Seed.ati.Tw(), Seed.ati.Tt(), Seed.ati.TU(), Seed.ati.Tu(), Seed.ati.TV(), Seed.ati.Ts(), Seed.ati.TS(), Seed.ati.TT(), Seed.ati.Tv());
                // Keeps the realtime toggle on the protection settings page in step with this
                // page.
                ProtectionSettingsViewModel.Instance.SyncRealtimeValue(value);
            }
        }

        /// <summary>
        /// Reports realtime being enabled, once per installation. It posts a datastore entry
        /// holding the current Unix timestamp, and the sent flag is saved only inside the response
        /// callback.
        /// </summary>
        private void SendRealtimeEnabledStat()
        {
            // Once the flag has been saved after an earlier response, every later enable returns
            // here without sending.
            if (SharedDesktop.Settings.Instance.RealtimeEnabledStatSent)
            {
                return;
            }

            try
            {
                var request = new DatastoreRequest(Seed.ati.TX(), DateTime.UtcNow.ToUnixTimestamp().ToString(), true);
                
                AppState.APIClient.BeginExecuteRequest<BaseResponse<DataStoreReponse>>(request, (ar) =>
                {
                    try
                    {
                        // If reading the response throws, the catch below logs it and the flag
                        // stays unset, so a later enable sends the stat again.
                        AppState.APIClient.EndExecuteRequest<BaseResponse<DataStoreReponse>>(ar, request);

                        SharedDesktop.Settings.Instance.RealtimeEnabledStatSent = true;
                        SharedDesktop.Settings.SaveInstance();
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex);
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        public bool ShowLaptopAnimation
        {
            get { return ProtectionState == ProtectionViewState.BUSY; }
        }

        /// <summary>
        /// The SmartScan button stays usable before initialisation only when a scan is running or
        /// there are results to view.
        /// </summary>
        public bool EnableSmartScanButton
        {
            get
            {
                return IsInitialised || IsSmartScanRunningOrHasResults;
            }
        }

        public bool ShowRealtimeSettingsLink
        {
            // The settings link is reserved for paid users whose realtime is on; all others see
            // the enable button instead.
            get { return ProtectionState == ProtectionViewState.PROTECTED && Account.Instance.IsPaid; }
        }

        public bool ShowRealtimeEnableButton
        {
            // True for everyone except protected paid users. BUSY is not PROTECTED, so the
            // settings link is hidden then too.
            get { return !ShowRealtimeSettingsLink || ProtectionState == ProtectionViewState.BUSY; }
        }

        public bool IsProtectedPaidUser
        {
            get { return ProtectionState == ProtectionViewState.PROTECTED && Account.Instance.IsPaid; }
        }

        public ProtectionViewState ProtectionState
        {
            // Checks run in order: busy or uninitialised comes first, then realtime on gives
            // PROTECTED, then realtime off splits on IsFreeScanTrial. Example: initialised, not
            // updating, realtime off, free-scan trial gives DISABLED_FREE; the same state on a
            // paid account gives DISABLED.
            get
            {
                if (IsUpdatingRealtimeState || !IsInitialised)
                {
                    return ProtectionViewState.BUSY;
                }

                if (HasRealtimeEnabled)
                {
                    return ProtectionViewState.PROTECTED;
                }
                if (!HasRealtimeEnabled && !Account.Instance.IsFreeScanTrial)
                {
                    return ProtectionViewState.DISABLED;
                }

                return ProtectionViewState.DISABLED_FREE;
            }
        }

        /// <summary>
        /// The same value as ProtectionState, exposed under a second name for bindings.
        /// </summary>
        public ProtectionViewState TopHeaderState
        {
            get { return ProtectionState; }
        }

        public bool IsInitialised
        {

            get { return _isInitialised; }
            // Public setter; it notifies the dependent properties only when the value actually
            // changes.
            set
            {
                if (_isInitialised == value)
                    return;

                _isInitialised = value;

                OnPropertyChanged(Seed.ati.Tr());
                OnPropertyChanged(Seed.ati.TU());
                OnPropertyChanged(Seed.ati.Tu());
                OnPropertyChanged(Seed.ati.TV());
                OnPropertyChanged(Seed.ati.Ts());
                OnPropertyChanged(Seed.ati.TS());
                OnPropertyChanged(Seed.ati.TT());
                OnPropertyChanged(Seed.ati.Tv());
                OnPropertyChanged(Seed.ati.Tx());
                OnPropertyChanged(Seed.ati.Tt());
                OnPropertyChanged(Seed.ati.TY());
            }
        }

        #region SmartScan

        public bool IsSmartScanRunning
        {
            get
            {
                // Reads the shared SmartScan instance rather than the SmartScanViewModel property,
                // which stays null until StartSmartScan first runs.
                return SmartScanViewModel.Instance.IsScanning;
            }
        }

        public bool HasSmartScanResults
        {
            // A scan that found issues counts as results until it is reset. A clean scan counts
            // only until it has been viewed once.
            get
            {
                return SmartScanViewModel.Instance.HasScannedAndFoundIssues ||
                       (SmartScanViewModel.Instance.HasScannedAndFoundNoIssues && !SmartScanViewModel.Instance.ViewedOnce);
            }
        }

        public bool IsSmartScanRunningOrHasResults
        {
            get { return IsSmartScanRunning || HasSmartScanResults; }
        }

        public ICommand StartSmartScanCommand { get; }
        public ICommand SmartScanRunOrViewResultsCommand { get; }
        public ICommand ProtectionSettingsCommand { get; }
        public ICommand EnableProtectionCommand { get; }
        public ICommand RealtimeExpiredReactivateCommand { get; }

        #endregion

        public RealtimeBlockedViewModel RealtimeBlockedViewModel
        {
            get { return _realtimeBlockedViewModel; }
            private set
            {
                // Skips the notification when the same instance or null is assigned again.
                if (Equals(_realtimeBlockedViewModel, value))
                    return;

                _realtimeBlockedViewModel = value;
                OnPropertyChanged(Seed.ati.Ty());
            }
        }

        #region SmartScan API

        public SmartScanViewModel SmartScanViewModel
        {
            get { return _smartScanViewModel; }
            // Assigned only in StartSmartScan; other members use SmartScanViewModel.Instance
            // directly.
            private set
            {
                if (Equals(_smartScanViewModel, value))
                    return;

                _smartScanViewModel = value;
                OnPropertyChanged(Seed.ati.TZ());
            }
        }

        #endregion

        /// <summary>
        /// Protected, so other classes get the shared object through Instance.
        /// </summary>
        protected ProtectionStatusViewModel()
        {
            NavItemVm = new NavigationItemViewModel(Seed.ati.tB(),
                L._i(Seed.ati.tb()),
                L._i(Seed.ati.tC()), 
                NavCategory.Security,
                true,
                Seed.ati.tc());
            // The status view is both the navigation item's first view and the view it returns to;
            // LazyUI builds it with this object as DataContext on first use.
            _guiStatus = NavItemVm.View = new LazyUI(() => new View.ProtectionStatus {DataContext = this});
            // The progress view binds to the shared SmartScan view model, not to this one.
            _guiSmartScanProgress = new LazyUI(() => new ScanProgress {DataContext = SmartScanViewModel.Instance});
            _guiRealtimeExpired = new LazyUI(() => new RealtimeExpired {DataContext = this});

            StartSmartScanCommand = new RelayCommand(StartSmartScan);
            SmartScanRunOrViewResultsCommand = new RelayCommand(SmartScanRunOrViewResults);
            ProtectionSettingsCommand = new RelayCommand(ShowProtectionSettings);
            EnableProtectionCommand = new RelayCommand(EnableProtection);
            RealtimeExpiredReactivateCommand = new RelayCommand(RealtimeExpiredReactivate);

            // Each time the navigation item is shown, it goes back to the status view, so
            // progress, results or expired views do not persist across navigation.
            NavItemVm.PreNavItemShown = () =>
            {
                NavItemVm.View = _guiStatus;
            };

            _quarantineReloadLimiter = new RateLimiter(5000);
            _apcUploads = new Dictionary<string, ApcCallbackWindow>();

            // The four handlers are assigned with =, replacing any earlier handler; the two events
            // below are added with +=.
            AntivirusServiceCallbacks.Instance.RealtimeVirusFoundAutoHandled = RealtimeScannerAutoHandled;
            AntivirusServiceCallbacks.Instance.RemediationQuarantinedHandled = RemedationQuarantinedAdditionalFile;
            AntivirusServiceCallbacks.Instance.SafeFileScannedHandler = SafeFileScannedHandler;
            AntivirusServiceCallbacks.Instance.ApcActionHandler = ApcActionHandler;
            AntivirusServiceCallbacks.Instance.TestModeDidActivate += TestModeActivatedHandler;
            AntivirusServiceCallbacks.Instance.BroadcastRealtimeState += BroadcastRealtimeState;

            //Schedule
            AppState.ScanScheduler.ScanDue += scanType =>
            {
                StartScanForSchedule(scanType);
            };

            // Any SmartScan state or segment change re-raises the SmartScan header, message and
            // button properties.
            SmartScanViewModel.ScanStateChanged += (_, __) => InvalidateSmartScanProperties();
            SmartScanViewModel.SegmentSatisfied += (object _, EventArgs __) => InvalidateSmartScanProperties();

            // Ignored while login is busy. Otherwise the page is marked uninitialised (BUSY) on
            // the UI thread, the service reloads the SDK with a driver install, and realtime is
            // enabled with a notification. Account-dependent texts are refreshed whether or not
            // the reload succeeded.
            AppState.AccountSwitchedFreeToTrial += (s, e) =>
            {
                if (LoginViewModel.Instance.IsBusy)
                {
                    return;
                }

                Log.Info(LogCat, Seed.ati.tT());
                SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () => { IsInitialised = false; });
                IpcClients.Invoke<IAntivirusService>(av => av.Wrapper().ReloadAntivirusSDKWithDriverInstall(), ar =>
                {
                    try
                    {
                        AsyncHelper.EndExecute(ar);
                        SetRealtimeStatus(true, false, true);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(LogCat, ex, "Ipc call to re-initialise AV Failed.");
                    }

                    InvalidateAccountChangeProperties();
                });
            };

            // Follows the same reload-and-enable sequence as the free-to-trial switch. It then
            // shows the payment confirmation at most once and resets UI state for a paid account.
            AppState.AccountUpgradedToPaid += (s, e) =>
            {
                if (LoginViewModel.Instance.IsBusy)
                {
                    return;
                }

                Log.Info(LogCat, Seed.ati.tT());
                SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () => { IsInitialised = false; });
                IpcClients.Invoke<IAntivirusService>(av => av.Wrapper().ReloadAntivirusSDKWithDriverInstall(), ar =>
                {
                    try
                    {
                        AsyncHelper.EndExecute(ar);
                        SetRealtimeStatus(true, false, true);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(LogCat, ex, "Ipc call to re-initialise AV Failed.");
                    }

                    var loadable = UIState.Instance;
                    // Either flag means a confirmation has already been shown. The value returned
                    // by ShowActiviationComplete is stored as the paid flag and saved.
                    bool alreadyShown = loadable.PaymentConfirmationShownPaid || loadable.PaymentConfirmationShownTemporary;
                    if (Account.Instance.IsPaid && !alreadyShown)
                    {
                        var val = NotificationHelper.Instance.ShowActiviationComplete(true);
                        loadable.PaymentConfirmationShownPaid = val;
                        loadable.SaveAsync(Seed.ati.i());
                    }

                    UIState.ResetForNowPaidAccount();

                    InvalidateAccountChangeProperties();
                });
            };

            // Texts are refreshed first. If realtime is already DISABLED nothing more happens.
            // Otherwise the account is reloaded, and expired or free-scan-trial accounts get a
            // forced pause that skips the admin and restriction checks, with a notification and
            // ipcWaitForUnlock set.
            AppState.AccountTypeChanged += (sender, args) =>
            {
                InvalidateAccountChangeProperties();
                if (ProtectionState == ProtectionViewState.DISABLED) return;

                Account.ReloadInstance();

                if (Account.Instance.IsExpiredPaidUser || Account.Instance.IsExpiredEvaluation || Account.Instance.IsFreeScanTrial)
                {
                    SetRealtimeStatusAsync(false, false, true, true, true);
                }
            };

            // A reactivated account gets a forced enable with a notification, bypassing the
            // restriction check.
            AppState.AccountReactivated += (sender, args) =>
            {
                InvalidateAccountChangeProperties();

                SetRealtimeStatusAsync(true, false, true, true, true);
            };

            // The view is reset on the UI thread, then realtime is force-paused without a
            // notification.
            AppState.LoggedOut += (s, e) =>
            {
                SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                {
                    NavItemVm.View = _guiStatus;
                    MainWindowViewModel.Instance.CurrentView = NavItemVm;
                });

                try
                {
                    SetRealtimeStatus(false, false, false, true);
                    // Must come after SetRealtimeStatus, whose finally block sets IsInitialised to
                    // true. Clearing it here leaves the page BUSY until the next Initialise.
                    IsInitialised = false;
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex);
                }
            };

            AppState.ApcKeyChanged += (sender, args) =>
            {
                // Changes to both the APC key and the APC maximum ask the service to refresh its
                // APC key.
                IpcClients.Invoke<IAntivirusService>(av => av.Wrapper().RefreshApcKey());
            };

            AppState.ApcMaxChanged += (sender, args) =>
            {
                IpcClients.Invoke<IAntivirusService>(av => av.Wrapper().RefreshApcKey());
            };

            Account.Instance.Saved += (s, e) =>
            {
                InvalidateAccountChangeProperties();
            };

            AppState.DeviceLicenced += (s, e) =>
            {
                // Skipped before the app is ready, when Initialise handles realtime, and while
                // another change is in flight.
                if (MainWindowViewModel.Instance.IsAppReady && !IsUpdatingRealtimeState)
                {
                    SetRealtimeStatusAsync(true, false, true);
                }
            };

            // The first tick comes one hour after construction and then one every hour; each tick
            // re-raises a single property. Exceptions are swallowed so a failing handler does not
            // escape the timer callback.
            _trialTimer = new Timer(state =>
            {
                try
                {
                    OnPropertyChanged(Seed.ati.Tu());
                }
                catch (Exception) { }
            }, null, TimeSpan.FromHours(1), TimeSpan.FromHours(1));

            // Starts the background loop that reacts to the WSC enable and disable handles.
            StartWaitingOnWSC();

            // Also runs on every AV connect, so the filter is re-sent when the service reconnects.
            if (AppState.IsLoggedIn)
            {
                SetSafeFileNotifyFilters();
            }

            IpcClients.AVConnected += (sender, args) =>
            {
                Log.Info(LogCat, Seed.ati.tU());
                IpcClients.Invoke<IAntivirusService>(av =>
                {
                    // The realtime state is read straight from the service on connect; the
                    // HasRealtimeEnabled setter also syncs the settings page.
                    HasRealtimeEnabled = av.Wrapper().IsRealtimeEnabled();
                    Log.Info(LogCat, $"Realtime enabled = {HasRealtimeEnabled}");
                });

                SetSafeFileNotifyFilters();
            };

            // Losing the service connection is shown as realtime off.
            IpcClients.AVDisconnected += (sender, args) => { HasRealtimeEnabled = false; };

            AntivirusServiceCallbacks.Instance.RebootRequested += (sender, args) =>
            {
                ShowRestartRequiredMessageBox();
            };

            MainWindowViewModel.AppReady += (sender, args) =>
            {
                IpcClients.Invoke<IAntivirusService>(av => av.Wrapper().RefreshWscState());
            };

            // A locale change re-raises every property that produces translated text.
            L.LocaleChanged += (s, e) => InitText();
        }

        /// <summary>
        /// The constructor does not subscribe to ScanCompleted, so this must be called separately.
        /// Each call adds another handler.
        /// </summary>
        public void ListenForScanComplete()
        {
            MalwareScanViewModel.Instance.ScanCompleted += (s, e) => OnPropertyChanged(Seed.ati.Tu());
        }

        private void InitText()
        {
            OnPropertyChanged(
                Seed.ati.TU(),
                Seed.ati.Tv(),
                Seed.ati.Tu(),
                Seed.ati.TV(),
                Seed.ati.tD(),
                Seed.ati.td(),
                Seed.ati.tE(),
                Seed.ati.te(),
                Seed.ati.tF(),
                Seed.ati.tf(),
                Seed.ati.tG(),
                Seed.ati.tg(),
                Seed.ati.Tt(),
                Seed.ati.Ts(),
                Seed.ati.TS(),
                Seed.ati.TT());
        }

        /// <summary>
        /// Marshalled to the dispatcher because account events arrive on other threads.
        /// </summary>
        private void InvalidateAccountChangeProperties()
        {
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
            {
                OnPropertyChanged(Seed.ati.Tu(), Seed.ati.TV(), Seed.ati.Tt(), Seed.ati.Ts(), Seed.ati.TS(), Seed.ati.TT());
            });
        }

        /// <summary>
        /// Raised on the calling thread, unlike InvalidateAccountChangeProperties.
        /// </summary>
        private void InvalidateSmartScanProperties()
        {
            OnPropertyChanged(Seed.ati.tH(), Seed.ati.th(), Seed.ati.tI(), Seed.ati.td(), Seed.ati.tE(), Seed.ati.te());
        }

        /// <summary>
        /// Stores the main window model before the login check, so the restart prompt can use it.
        /// The callback is invoked only through the private Initialise; it is not called when
        /// logged out or when a reboot lock exists.
        /// </summary>
        public void Initialise(MainWindowViewModel vm, Action<bool> callback)
        {
            _mainWindowViewModel = vm;

            if (!AppState.IsLoggedIn)
            {
                return;
            }

            if (RebootUtil.RebootLockExists())
            {
                ShowRestartRequiredMessageBox();
            }
            else
            {
                Initialise(callback);
            }
        }

        /// <summary>
        /// Shows a two-button restart prompt. The first button asks for the reboot lock to be
        /// deleted on reboot, runs a command through Shell.Exec from the Windows folder, then
        /// exits; if the command fails, an error lightbox exits the app when it closes. The second
        /// button just exits.
        /// </summary>
        private void ShowRestartRequiredMessageBox()
        {
            if (_mainWindowViewModel == null) return;
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
            {
                _mainWindowViewModel.ShowMessageBoxLightbox(
                    L._i(Seed.ati.tV()),
                    L._i(Seed.ati.tv(), () => L.args(Config.Instance.BrandDisplayName)),
                    new List<SSMessageBoxButton>
                    {
                        new SSMessageBoxButton(L._i(Seed.ati.T()),
                            new RelayCommand(o =>
                            {
                                _mainWindowViewModel.CloseErrorLightBox(null);
                                // The deletion is requested before the command runs, so it is in
                                // place before the app exits.
                                RebootUtil.RequestLockFileDeleteOnReboot();
                                try
                                {
                                    Shell.Exec(Seed.ati.tW(), Environment.GetFolderPath(Environment.SpecialFolder.Windows), true,
                                        Seed.ati.tw());
                                    Environment.Exit(0);
                                }
                                catch (Exception ex)
                                {
                                    Log.Exception(ex, Seed.ati.tX());
                                    MainWindowViewModel.Instance.ShowErrorLightbox(L._i(Seed.ati.tx()), terminateCallback: () =>
                                    {
                                        Environment.Exit(0);
                                    });
                                }
                            }), SSMessageBoxButtonColour.Green),
                        new SSMessageBoxButton(L._i(Seed.ati.t()),
                            new RelayCommand(o => { Environment.Exit(0); }), SSMessageBoxButtonColour.Green)
                    });
            });
        }

        #region AV Initialisation

        /// <summary>
        /// enableRealtimeNow needs an active paid or trial account plus a licenced device or an
        /// active evaluation. A first-time SDK initialisation passes that flag and then pauses
        /// realtime for expired accounts. An SDK that is already initialised is only asked to
        /// enable realtime when the flag is set; otherwise it is left as it is.
        /// </summary>
        void Initialise(Action<bool> callback)
        {
            bool enableRealtimeNow = Account.Instance.IsActivePaidOrTrial && Account.Instance.DeviceIsLicencedOrEvaluationActive;

            Log.Info(LogCat, $"{Seed.ati.tJ()} {enableRealtimeNow} {DalrotiaSDK.IsInitialised}");

            IpcClients.Invoke<IAntivirusService>(
                av =>
                {
                    if (!DalrotiaSDK.IsInitialised)
                    {
                        var info = new InitAvSdkInfo

                        {
                            EnableRealtime = enableRealtimeNow,
                            HideRealtimeTrayNotification = true
                        };

                        av.Wrapper().InitializeAntivirusSDK(info);

                        if (Account.Instance.IsExpiredPaidUser || Account.Instance.IsExpiredEvaluation)
                        {
                            av.Wrapper().PauseRealtimeScanner(true, false, false);
                        }
                    }
                    else if (enableRealtimeNow)
                    {
                        av.Wrapper().EnableRealtimeScanner(true, true, true);
                    }
                },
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
                    finally
                    {
                        // Set in finally, so the page leaves BUSY even when the IPC call failed.
                        IsInitialised = true;
                    }

                    Log.Info(LogCat, Seed.ati.aDQ());

                    // The callback always receives false, on the UI thread.
                    SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () => callback(false));
                });
        }

        #endregion

        #region SmartScan API

        public void StartSmartScan(object parameter = null)
        {
            // The property setter notifies only on a new instance, so the name is raised again
            // explicitly for repeat starts.
            SmartScanViewModel = SmartScanViewModel.Instance;
            OnPropertyChanged(Seed.ati.TZ());

            // When StartScan returns false, the view is left unchanged and the previous results
            // LazyUI is kept.
            if (SmartScanViewModel.Instance.StartScan())
            {
                NavItemVm.View = _guiSmartScanProgress;
                _guiSmartScanResults = new LazyUI(() => new Results());
            }
        }

        public void SmartScanRunOrViewResults(object parameter = null)
        {
            var vm = SmartScanViewModel.Instance;
            // Example: a clean scan not yet viewed counts as results, so the first click shows the
            // progress view and sets ViewedOnce. HasSmartScanResults is then false, so the next
            // click starts a new scan.
            if (IsSmartScanRunning || (vm.HasScannedAndFoundNoIssues && !vm.ViewedOnce))
            {
                NavItemVm.View = _guiSmartScanProgress;
                vm.ViewedOnce = true;
            }
            else if (!HasSmartScanResults)
            {
                StartSmartScan();
            }
            else
            {
                SmartScanViewResults();
            }
        }

        public void SmartScanErrorWhileRunning()
        {
            NavItemVm.View = _guiStatus;
        }

        public void SmartScanViewResults(object parameter = null)
        {
            // Switches the main window to this page before checking for results, so the page is
            // shown even when there are none.
            MainWindowViewModel.Instance.CurrentView = NavItemVm;

            if (SmartScanViewModel.Instance.ResultsViewModel == null)
            {
                Log.Info(LogCat, Seed.ati.tj());
                return;
            }

            if (_guiSmartScanResults == null)
            {
                _guiSmartScanResults = new LazyUI(() => new Results());
            }

            // The DataContext is reassigned on every call because the LazyUI factory builds the
            // results view without one.
            var resultsView = _guiSmartScanResults.Value as Results;

            if (resultsView != null)
            {
                resultsView.DataContext = SmartScanViewModel.Instance.ResultsViewModel;
            }
            NavItemVm.View = _guiSmartScanResults;
        }

        public void DismissSmartScanResults(object parameter = null)
        {
            // Resets with state-change events enabled, so the SmartScan texts refresh through
            // InvalidateSmartScanProperties.
            SmartScanViewModel.Instance.Reset(suppressStateChange: false);
            MainWindowViewModel.Instance.CurrentView = NavItemVm;
        }

        public void SmartScanDismissResultsForIndividualScan()
        {
            // Results are kept while a SmartScan is running.
            if (IsSmartScanRunning)
                return;
            
            SmartScanViewModel.Instance.Reset(false);
        }

        #endregion

        #region Schedule

        /// <summary>
        /// Each guard returns quietly: app not ready, malware scan not Stopped, logged out, unpaid,
        /// or SmartScan running. Pending SmartScan results or malware issues lead to a countdown
        /// lightbox instead of starting at once. The try only covers dispatching the work to the UI
        /// thread.
        /// </summary>
        private void StartScanForSchedule(ScheduledScanType scanType)
        {
            try
            {
                SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                {
                    Log.Info(LogCat, string.Format(Seed.ati.aDq(), Seed.ati.aDR(), scanType));

                    if (!MainWindowViewModel.Instance.IsAppReady)
                    {
                        return;
                    }
                    if (MalwareScanViewModel.Instance.ProgressState != Controls.OperationControlState.Stopped)
                    {
                        return;
                    }
                    if (!AppState.IsLoggedIn)
                    {
                        return;
                    }
                    if (!Account.Instance.IsPaid)
                    {
                        return;
                    }
                    if (IsSmartScanRunning)
                    {
                        return;
                    }

                    bool showScanCompleteResultsFirst = SmartScanViewModel.Instance.ResultsViewModel != null;

                    if (showScanCompleteResultsFirst || MalwareScanViewModel.Instance.HasIssues)
                    {
                        ShowScheduledScanCountDownLightbox(scanType, showScanCompleteResultsFirst);
                    }
                    else
                    {
                        MalwareScanViewModel.Instance.StartScanForSchedule(scanType);
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
            }
        }

        #endregion

        private void ShowProtectionSettings(object parameter = null)
        {
            MainWindowViewModel.Instance.ShowSettingsPage (ProtectionSettingsViewModel.Instance);
        }

        private void EnableProtection(object paramter = null)
        {
            // A protected evaluation-trial user is sent to the purchase page; everyone else gets
            // an async enable, subject to the usual checks.
            if (ProtectionState == ProtectionViewState.PROTECTED && Account.Instance.IsEvaluationTrial)
            {
                AppState.WebsiteLinks.LoginToWebsite(SS_URL.SSCUI,
                    SS_URL_ORIGIN.DASHBOARD, SS_URL_ACTION.PAYNEW);
            }
            else
            {
                SetRealtimeStatusAsync(true);
            }
        }

        private void RealtimeExpiredReactivate(object parameter = null)
        {
            // Resets to the status view before opening the renewal page, so the expired view is
            // gone when the user returns.
            NavItemVm.View = _guiStatus;
            AppState.WebsiteLinks.LoginToWebsite(SS_URL.REALTIME_PROTECTION, Account.Instance.IsEvaluationTrial ? SS_URL_ORIGIN.SUBSCRIPTION_ACTIVATION : SS_URL_ORIGIN.SUBSCRIPTION, SS_URL_ACTION.PAYRENEW);
        }

        public void ShowRealtimeExpired(bool forceShow = false)
        {
            // Shown at most once per session unless forceShow is set.
            if (_realtimeExpiredShown && !forceShow)
            {
                return;
            }

            _realtimeExpiredShown = true;
            MainWindowViewModel.Instance.CurrentView = NavItemVm;
            NavItemVm.View = _guiRealtimeExpired;
        }

        /// <summary>
        /// BUSY is set on the caller's thread before the background work starts, so bindings update
        /// at once. The callback receives success after SetRealtimeStatus returns.
        /// </summary>
        public IAsyncResult SetRealtimeStatusAsync(bool newIsEnabledState, bool isInitializing = false,
            bool showNotification = false, bool force = false, bool ipcWaitForUnlock = false, Action<bool> callback = null)
        {
            bool success = false;

            IsUpdatingRealtimeState = true;

            return AsyncHelper.BeginExecute(() =>
                {
                    success = SetRealtimeStatus(newIsEnabledState, isInitializing, showNotification, force, ipcWaitForUnlock); 
                }, ar =>
                {
                    callback?.Invoke(success);
                });
        }

        public bool SetRealtimeStatus(bool newIsEnabledState, bool isInitializing = false, bool showNotification = false, bool force = false, bool ipcWaitForUnlock = false)
        {
            IsUpdatingRealtimeState = true;
            // Disabling without force on Vista or later needs the admin check. A failed check
            // clears BUSY and returns false; IsInitialised is not touched on this path.
            if (Platform.IsVistaAndHigher && !newIsEnabledState && !force)
            {
                lock (REALTIME_UAC_LOCK)
                {
                    bool perfomCheck = false;
                    try
                    {
                        perfomCheck = UserEnvironment.PerformAdminCheck();
                    }
                    catch (Exception e)
                    {
                        Log.Exception(LogCat, e);
                    }

                    if (!perfomCheck)
                    {
                        IsUpdatingRealtimeState = false;
                        return false;
                    }
                }
            }

            // canModify starts as force. When the call is neither initialising nor forced, the
            // restriction check runs on the dispatcher against this view model.
            var canModify = force;
            bool currentState = HasRealtimeEnabled;
            AvOperationResult result = null;

            if (!isInitializing && !force)
            {
                SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                {
                    canModify = UserEnvironment.CanPreformRestrictionCheck(this);
                });
            }

            try
            {
                // When neither is true, no IPC call is made and result stays null. Example: a
                // restricted account presses enable, canModify is false, finally clears BUSY and
                // sets IsInitialised, and the method returns false.
                if (isInitializing || canModify)
                {
                    IAsyncResult invokeResult;
                    if (newIsEnabledState)
                    {
                        invokeResult = IpcClients.Invoke<IAntivirusService>(av =>
                        {
                            result = av.Wrapper().EnableRealtimeScanner(silent: false, unpause: true);
                        }, null, true, ipcWaitForUnlock);
                    }
                    else
                    {
                        invokeResult = IpcClients.Invoke<IAntivirusService>(av =>
                        {
                            result = av.Wrapper().PauseRealtimeScanner(false, false, false);
                        }, null, true, ipcWaitForUnlock);
                    }

                    // Blocks until the IPC call completes, so result has been assigned before it
                    // is read below.
                    AsyncHelper.EndExecute(invokeResult);
                    
                    if (result.Successful)
                    {
                        HasRealtimeEnabled = newIsEnabledState;
                    }
                    // Error lightboxes appear only for calls that are not initialising and ask for
                    // no notification. Callers that ask for notifications, such as account events
                    // and the WSC loop, get no error dialog from this path.
                    if (!result.Successful && !isInitializing && !showNotification)
                    {
                        ITranslatable feedback;
                        if (newIsEnabledState == false)
                        {
                            feedback = L._i(Seed.ati.tl(), () => L.args(Environment.NewLine, result.ErrorFromFlags.Translation));
                        }
                        else
                        {
                            // The flags are tested in order, so when both driver flags are set,
                            // the broken-driver message wins over not-running.
                            if ((result.ErrorFlags & AvOperationError.AV_REALTIME_ACTIVATION_FAIL_DRIVER_BROKEN) ==
                                AvOperationError.AV_REALTIME_ACTIVATION_FAIL_DRIVER_BROKEN)
                            {
                                feedback = L._i(Seed.ati.tK(),
                                    () => L.args(Environment.NewLine, result.ErrorFromFlags.Translation));
                            }
                            else if ((result.ErrorFlags & AvOperationError.AV_REALTIME_ACTIVATION_FAIL_DRIVER_NOT_RUNNING) ==
                                AvOperationError.AV_REALTIME_ACTIVATION_FAIL_DRIVER_NOT_RUNNING)
                            {
                                feedback = L._i(Seed.ati.tk(),
                                    () => L.args(Environment.NewLine, result.ErrorFromFlags.Translation));
                            }
                            else
                            {
                                feedback = L._i(Seed.ati.tL(),
                                    () => L.args(Environment.NewLine, result.ErrorFromFlags.Translation));
                            }
                        }
                        // The help link is built by putting the brand URL between two fixed parts.
                        MainWindowViewModel.Instance.ShowErrorLightbox(feedback, Seed.ati.tM() + Config.Instance.BrandUrl + Seed.ati.tm());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
                // Any exception, including one from reading result, is logged and shown with the
                // enable or the disable text, depending on the requested direction.
                var feedback = L._i(newIsEnabledState ? L._m(Seed.ati.tL()) : L._m(Seed.ati.tN()), () => L.args(Environment.NewLine, ex.Message));
                MainWindowViewModel.Instance.ShowErrorLightbox(feedback);
            }
            finally
            {
                // Runs on success, failure and exception alike, so BUSY is cleared and the page
                // counts as initialised after any attempt that passes the admin check.
                IsUpdatingRealtimeState = false;
                IsInitialised = true;
            }

            // Null when no IPC call was made or its action did not run.
            if (result == null)
            {
                return false;
            }

            // Compares against the state captured before the call, so a notification appears only
            // when the realtime state actually changed.
            if (!isInitializing && showNotification && currentState != HasRealtimeEnabled)
            {
                NotificationHelper.Instance.ShowRealtimeProtectionStateChanged(HasRealtimeEnabled);
            }

            return result.Successful;
        }

        /// <summary>
        /// Starts a background loop that never returns and waits on both WSC handles. Index 0
        /// enables realtime and index 1 pauses it, each with a notification. An abandoned mutex is
        /// ignored and the wait starts again.
        /// </summary>
        private void StartWaitingOnWSC()
        {
            AsyncHelper.BeginExecute(() =>
            {
                var waitHandles = new []
                {
                    Mutexes.WSCEnable.WaitHandle, Mutexes.WSCDisable.WaitHandle
                };

                while(true)
                {
                    try
                    {
                        switch (WaitHandle.WaitAny(waitHandles))
                        {
                            case 0:
                                Log.Info(LogCat, Seed.ati.tY());
                                SetRealtimeStatus(true, false, true);
                                break;
                            case 1:
                                Log.Info(LogCat, Seed.ati.ty());
                                SetRealtimeStatus(false, false, true);
                                break;
                        }
                    }
                    catch (AbandonedMutexException)
                    { }
                }
            }, null, false);
        }

        public void SetSafeFileNotifyFilters()
        {
            // Asks the service to report completed scans for the Downloads folder, using a single
            // filter.
            IpcClients.Invoke<IAntivirusService>(av => av.Wrapper().SetScanCompleteNotifyFilter(new[]{KnownFolders.SafeGetDownloadsFolder()}, new[] { Seed.ati.aDp()}));
        }

        private void RealtimeScannerAutoHandled(ScanItemFoundArgs args, JDIScanAction action)
        {
            var wrapped = new RealtimeArgsWrapper(args);
            // The quarantine view is reloaded only when the automatic action was quarantine.
            ShowBlockedCallbackWindow(wrapped, action == JDIScanAction.Quarntine, Seed.ati.tn());
        }

        private void RemedationQuarantinedAdditionalFile(RemediationQuarantinedArgs args)
        {
            var wrapped = new RemediationArgsWrapper(args);
            // A remediation quarantine changes the quarantine list, so the view is reloaded.
            ShowBlockedCallbackWindow(wrapped, true, Seed.ati.tO());
        }

        /// <summary>
        /// Any APC window for the same file is closed in the background. Under REALTIME_VM_LOCK the
        /// blocked-threats window is created or extended. Silent or game mode with a full-screen
        /// app suppresses the window, and the detection is not added to it. The quarantine reload
        /// then goes through the rate limiter.
        /// </summary>
        private void ShowBlockedCallbackWindow(IBlockedFile blockedFile, bool reloadQuarantineView, string appCenterTracking)
        {
            AsyncHelper.BeginExecute(() =>
            {
                CloseApcWindow(blockedFile.FilePath);
            });

            lock (REALTIME_VM_LOCK)
            {
                SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                {
                    if (SharedDesktop.Settings.Instance.EnableSilentMode || SharedDesktop.Settings.Instance.EnableGameMode)
                    {
                        if (MainWindowViewModel.HasDetectedFullScreenApp())
                        {
                            string what = MainWindowViewModel.InGameMode ? Seed.ati.aDS() : Seed.ati.aDr();
                            Log.Info(LogCat,Seed.ati.aDs() + what + Seed.ati.aDT());
                            return;
                        }
                    }

                    if (RealtimeBlockedViewModel == null)
                    {
                        RealtimeBlockedViewModel = new RealtimeBlockedViewModel(blockedFile);
                        // When the window cannot be shown, the model is cleared so the next
                        // detection tries to open a new window.
                        if (!RealtimeBlockedViewModel.ShowWindow(appCenterTracking))
                        {
                            RealtimeBlockedViewModel = null;
                        }
                    }
                    else
                    {
                        // While a window is open, later detections are appended to its list.
                        RealtimeBlockedViewModel.ThreatsBlocked.Add(blockedFile);
                    }
                });
            }

            if (!reloadQuarantineView)
            {
                return;
            }

            _quarantineReloadLimiter.ExecuteActionDropGuarantee(() =>
            {
                QuarantineViewModel.Instance.ReloadQuarantineItems(true);
            });
        }

        /// <summary>
        /// Clears the model on a background thread under the same lock, so the next detection opens
        /// a new window.
        /// </summary>
        public void RealtimeThreatsDismissed()
        {
            AsyncHelper.BeginExecute(() =>
            {
                lock (REALTIME_VM_LOCK)
                {
                    RealtimeBlockedViewModel = null;
                }
            });
        }

        private void SafeFileScannedHandler(SafeFileNotificationArgs args)
        {
            AppState.NotificationManager.ShowNotification(new SafeFileScannedNotificationViewModel(args));
        }

        private void TestModeActivatedHandler(object sender, EventArgs e)
        {
            // Reports activation to the datastore without a completion callback.
            AppState.APIClient.BeginExecuteRequest<BaseResponse<DataStoreReponse>>(
                new DatastoreRequest(Seed.ati.to(), Seed.ati.tP(), false), null);

            // The warning notification, which times out after 20000 ms, is shown only when the
            // install options ask for test-mode notices.
            if (!InstallOptions.Instance.NotifyTestMode)
            {
                return;
            }

            NotificationHelper.Instance.ShowDefaultAdhocNotification(
                Seed.ati.tp(), 
                L._i(Seed.ati.tQ()), 
                L._i(Seed.ati.tq()),
                notificationType: SharedDesktop.Notifications.NotificationType.Warning,
                timeoutMs: 20000);
        }
       

        /// <summary>
        /// Tracks one window per file name. An untracked file starts tracking only at
        /// upload_started, and its window is created on the UI thread. A new window is made visible
        /// in the background while fewer than 5 are visible. download_completed marks the window
        /// clean and drops it from the map. Other updates re-show a window that has already been
        /// shown.
        /// </summary>
        private void ApcActionHandler(ApcScanData apcScanData)
        {
            Log.Info(LogCat, string.Format(Seed.ati.tR(), apcScanData.FileDetails.Name, apcScanData.Stage, apcScanData.RiskRatingLevel, apcScanData.Hash));
            bool windowCreated = false;
            ApcCallbackWindow associatedWindow = null;
            lock (_apcUploads)
            {
                if (!_apcUploads.TryGetValue(apcScanData.FileDetails.Name, out associatedWindow))
                {
                    // Updates for a file with no window are ignored unless they start an upload.
                    if (apcScanData.Stage != ApcScanStage.upload_started)
                    {
                        return;
                    }

                    SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                    {
                        associatedWindow = new ApcCallbackWindow(new ApcCallbackViewModel(apcScanData.FileDetails.Name));
                        // Stored under the view model's FilePath, the key that CloseApcWindow
                        // later removes.
                        _apcUploads[associatedWindow.Vm.FilePath] = associatedWindow;
                    });

                    windowCreated = true;
                }
            }

            if (windowCreated)
            {
                AsyncHelper.BeginExecute(()=>
                {
                    ApcCallbackWindow[] windows;
                    lock (_apcUploads)
                    {
                        windows = _apcUploads.Values.ToArray();
                    }

                    var windowCount = 0;
                    SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                    {
                        // Visibility is read on the dispatcher because the windows are WPF
                        // objects.
                        windowCount = (from i in windows where i?.Visibility == Visibility.Visible select i).Count();
                    });

                    // Example: with 4 visible windows the new one is shown; with 5 it is only
                    // logged.
                    if (windowCount < 5)
                    {
                        SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                        {
                            if (associatedWindow.Vm.WasShown)
                            {
                                associatedWindow.Visibility = Visibility.Visible;
                            }
                        });
                    }
                    else
                    {
                        Log.Info(LogCat, Seed.ati.tr() + associatedWindow.Vm.FilePath);
                    }
                }, null, false);
            }

            if (apcScanData.Stage == ApcScanStage.download_completed)
            {
                if (associatedWindow != null)
                {
                    associatedWindow.Vm.ScanComplete = true;
                    associatedWindow.Vm.IsClean = true;

                    lock (_apcUploads)
                    {
                        // Removed after being marked clean, so a later upload of the same name
                        // creates a new window.
                        _apcUploads.Remove(apcScanData.FileDetails.Name);
                    }
                }
            }

            if (associatedWindow == null)
            {
                return;
            }

            // Windows that already existed are made visible again, but only if they were shown
            // before.
            if (!windowCreated && associatedWindow.Vm.WasShown)
            {
                SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                {
                    associatedWindow.Visibility = Visibility.Visible;
                });
            }
        }

        /// <summary>
        /// Removes the entry under the lock and closes the window on the UI thread. An unknown path
        /// leaves callbackWindow null, and Close is skipped.
        /// </summary>
        private void CloseApcWindow(string forFilePath)
        {
            ApcCallbackWindow callbackWindow = null;
            lock (_apcUploads)
            {
                _apcUploads.TryGetValue(forFilePath, out callbackWindow);
                _apcUploads.Remove(forFilePath);
            }
            
            Log.Debug(LogCat, Seed.ati.tr() + forFilePath);
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
            {
                callbackWindow?.Close();
            });
        }

        private void BroadcastRealtimeState(object sender, RealtimeBroadcastEventArgs e)
        {
            Log.Info(LogCat, string.Format(Seed.ati.tS(), e.IsRealtimeEnabled));

            // Compares the old and new states before assigning. Example: on an initialised page
            // with realtime on, a broadcast of off without HideNotification triggers a
            // notification.
            bool shouldNotify = IsInitialised && !e.HideNotification && HasRealtimeEnabled != e.IsRealtimeEnabled;
            HasRealtimeEnabled = e.IsRealtimeEnabled;
            if (!shouldNotify)
            {
                return;
            }
            NotificationHelper.Instance.ShowRealtimeProtectionStateChanged(e.IsRealtimeEnabled);
        }

        #region PaywallLightbox
        /// <summary>
        /// Built on the UI thread; closing the lightbox runs StopCountdown on the element.
        /// </summary>
        public void ShowScheduledScanCountDownLightbox(ScheduledScanType scanType, bool hasSmartScanResults)
        {
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
            {
                var element = new ScheduledScan(scanType, hasSmartScanResults, MainWindowViewModel.Instance.CloseCurrentLightBox);
                // The countdown cannot be cancelled by its cancel control, but a background click
                // closes it and stops the countdown.
                MainWindowViewModel.Instance.CurrentLightBox = new LightBoxInfo(element, cancelIsClickable: false, backgroundIsClickable:true, onClosed: element.StopCountdown);
            });
        }

        /// <summary>
        /// The paywall lightbox is built on the UI thread, and closedCallback runs when it closes.
        /// The tracking event is sent when this is called, not when the lightbox closes.
        /// </summary>
        public void ShowFreeUserPaywallLightBox(Action closedCallback)
        {
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
            {
                var lightBoxView = new FreeEditionPaywall(Seed.ati.aDt(),
                    L._i(Seed.ati.aDU()),
                    L._i(Seed.ati.zL(), () => L.args(Config.Instance.BrandDisplayName)),
                    L._i(Seed.ati.aDu(), () => L.args(Config.Instance.BrandDisplayName)),
                    L._i(Seed.ati.eJ()),
                    SS_URL_ORIGIN.WIN_PROTECT_SMARTSCAN,
                    Seed.ati.aDV(),
                    MainWindowViewModel.Instance.CloseCurrentLightBox
                );
                MainWindowViewModel.Instance.CurrentLightBox = new LightBoxInfo(lightBoxView, cancelIsClickable: true, backgroundIsClickable: true, onClosed: closedCallback);
            });

            AppCenterHelper.TrackEvent(Seed.ati.ts());
        }

        public void ShowTrialUserPaywallLightBox(Action closedCallback)
        {
        }
        #endregion
    }
}
