using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Branding.Desktop;
using CyleRia;
using CyleRia.User;
using Engine.Win;
using Engine.Win.ipc;
using Engine.Win.ipc.Antivirus;
using Engine.Win.ipc.PwdExt;
using Engine.Win.ipc.SSApp;
using GetText;
using GUI.Win.Notifications.LightBox.Account;
using GUI.Win.Notifications.LightBox.App;
using GUI.Win.Notifications.LightBox.Marketing;
using GUI.Win.Notifications.Tray;
using GUI.Win.Util;
using GUI.Win.ViewModel.Settings;
using SharedDesktop.UI;
using SharedDesktop.Website;
using Utilizr;
using Utilizr.Async;
using Utilizr.Conversion;
using Utilizr.Logging;
using Utilzr.WPF;
using Utilzr.WPF.Model;
using Action = System.Action;

namespace GUI.Win.ViewModel
{
    /// <summary>
    /// The main window: its menu and the page shown (CurrentView), the lightbox over it (CurrentLightBox) and the error
    /// or message box over that (ErrorLightBox), the tray's toasts, and the app's readiness: signed in (through the
    /// login lightbox when signed out) and the antivirus initialised, when AppReady is raised.
    /// </summary>
    public class MainWindowViewModel : ParentViewModel
    {
        private static readonly Lazy<MainWindowViewModel> _instance = new Lazy<MainWindowViewModel>(() => new MainWindowViewModel());
        private readonly ManualResetEvent _appReady = new ManualResetEvent(false);
        private NavigationItemViewModel _currentView;
        private LightBoxInfo _currentLightBox = LightBoxInfo.Empty();
        private LightBoxInfo _errorLightBox = LightBoxInfo.Empty();
        private bool _isAppReady;
        private bool _startSmartScanWhenReady;

        public static MainWindowViewModel Instance => _instance.Value;

        /// <summary>
        /// Raised once the user is signed in and the antivirus has been initialised.
        /// </summary>
        public static event EventHandler AppReady;

        private MainWindowViewModel()
        {
            TrayIcon = new TrayIcon();
            NavigateCommand = new RelayCommand(o => Navigate(o as INavigationProvider));
            CloseLightBoxCommand = new RelayCommand(o => CloseCurrentLightBox());
            SSApp.AppState.AccountTypeChanged += (s, e) => OnPropertyChanged(nameof(ShowRevertTrial));
            LoginViewModel.Complete += (s, e) => SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () => LoggedIn(e.CanStartSmartScan));
            SSApp.AppState.LoggedOut += (s, e) => SafeInvoker.SafeInvoke(Application.Current.Dispatcher, ShowLogin);
            ListenForHandOff(Mutexes.ShowApp, () => OpenMainWindowAndBringIntoFocus(true));
            ListenForHandOff(Mutexes.PwdVaultView, () =>
            {
                CurrentView = PasswordVaultViewModel.Instance.NavGroupVm.NavItemVm;
                OpenMainWindowAndBringIntoFocus(true);
            });
            Mutexes.Listen(Mutexes.PwdVaultServer, PwdExtService.Start);
            Mutexes.Listen(Mutexes.GenerateTroubleshootingData, TroubleshootingData.Generate);
            Mutexes.Listen(Mutexes.WSCUpdate, () => IpcClients.Invoke<IAntivirusService>(av => av.Wrapper().RefreshWscState(), logErrors: true));
        }

        #region Menu and pages

        /// <summary>
        /// The menu: the dashboard, the scans and quarantine, the internet security and tune-up groups, the vault and
        /// the settings.
        /// </summary>
        public List<INavigationProvider> MenuItems { get; } = new List<INavigationProvider>
        {
            ProtectionStatusViewModel.Instance,
            MalwareScanViewModel.Instance,
            QuarantineViewModel.Instance,
            InternetSecurityViewModel.Instance.NavGroupVm,
            SystemTuneupViewModel.Instance.NavGroupVm,
            PasswordVaultViewModel.Instance.NavGroupVm,
            SettingsViewModel.Instance.NavGroupVm,
        };

        public ICommand NavigateCommand { get; }

        /// <summary>
        /// The page shown; the page left and the page shown are told first.
        /// </summary>
        public NavigationItemViewModel CurrentView
        {
            get => _currentView;
            set
            {
                if (Equals(_currentView, value))
                    return;
                _currentView?.PreNavItemUnshown?.Invoke();
                value?.PreNavItemShown?.Invoke();
                _currentView = value;
                OnPropertyChanged(nameof(CurrentView));
            }
        }

        /// <summary>
        /// A group opens its own page when it has one, else its selected item's, and its side panel when it has items.
        /// </summary>
        private void Navigate(INavigationProvider provider)
        {
            if (provider is NavigationGroupViewModel group)
            {
                group.PreLightboxShown?.Invoke();
                group.UpdateSelectedMenuItem();
                group.HasPanelOpen = group.CanOpenSidePanel;
                CurrentView = group.HasRootGroupView ? group.NavItemVm : group.SelectedMenuItem?.NavItemVm;
            }
            else if (provider != null && provider.NavItemVm.MenuItemEnabled)
            {
                CurrentView = provider.NavItemVm;
            }
        }

        public void ShowSettingsPage(ISettingsMenuViewModel page)
        {
            SettingsViewModel.Instance.SelectedMenu = page;
            CurrentView = SettingsViewModel.Instance.NavGroupVm.NavItemVm;
        }

        #endregion

        #region Lightboxes

        public LightBoxInfo CurrentLightBox
        {
            get => _currentLightBox;
            set
            {
                _currentLightBox = value ?? LightBoxInfo.Empty();
                OnPropertyChanged(nameof(CurrentLightBox));
            }
        }

        /// <summary>
        /// Errors and message boxes, shown above CurrentLightBox.
        /// </summary>
        public LightBoxInfo ErrorLightBox
        {
            get => _errorLightBox;
            private set
            {
                _errorLightBox = value ?? LightBoxInfo.Empty();
                OnPropertyChanged(nameof(ErrorLightBox));
            }
        }

        public ICommand CloseLightBoxCommand { get; }

        public void CloseCurrentLightBox()
        {
            CurrentLightBox.Show = false;
        }

        public void CloseErrorLightBox(object parameter = null)
        {
            ErrorLightBox.Show = false;
        }

        /// <summary>
        /// An error with an OK button (with url, a button that opens the page too). With terminateCallback the error
        /// can only be acknowledged, which runs it (e.g. ends the program); onClosed runs when it closes.
        /// </summary>
        public void ShowErrorLightbox(ITranslatable message, string url = null, Action terminateCallback = null, Action onClosed = null)
        {
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
            {
                var warning = new Warning { Message = message, ButtonMessage = url == null ? L._i("OK") : L._i("More information") };
                warning.ButtonCommand = new RelayCommand(o =>
                {
                    if (url != null)
                        SSApp.AppState.WebsiteLinks.OpenBrowser(url);
                    CloseErrorLightBox();
                });
                Log.Info(LogCat, "Error shown: " + message?.English);
                ErrorLightBox = new LightBoxInfo(warning, terminateCallback == null, terminateCallback == null, true, () =>
                {
                    onClosed?.Invoke();
                    terminateCallback?.Invoke();
                });
            });
        }

        public void ShowMessageBoxLightbox(ITranslatable title, ITranslatable message, List<SSMessageBoxButton> buttons)
        {
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () => ErrorLightBox = new LightBoxInfo(new SSMessageBox(title, message, buttons), false, false, true));
        }

        /// <summary>
        /// The antivirus could not turn realtime protection on after its first start.
        /// </summary>
        public void ShowSdkInitislationErrorLightbox(AvOperationResult result)
        {
            ShowErrorLightbox(L._i("Realtime protection could not be turned on.{0}{1}", () => L.args(Environment.NewLine, result?.ErrorFromFlags?.Translation)));
        }

        /// <summary>
        /// The paywall of a feature (keyName) for a free user; see FreeEditionPaywall.
        /// </summary>
        public void ShowFreeUserPaywallLightBox(string keyName, ITranslatable title, ITranslatable heading, ITranslatable text, ITranslatable buttonText,
                                                SS_URL_ORIGIN origin, string image, Action closedCallback)
        {
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
            {
                var paywall = new FreeEditionPaywall(keyName, title, heading, text, buttonText, origin, image, CloseCurrentLightBox);
                CurrentLightBox = new LightBoxInfo(paywall, true, true, true, closedCallback);
                AppCenterHelper.TrackEvent(keyName + " paywall shown");
            });
        }

        /// <summary>
        /// What a feature did for a free or trial user, with the offer to upgrade; see FreeAndTrialNag.
        /// </summary>
        public void ShowFreeOrTrialUserNagLightBox(ITranslatable title, ITranslatable heading, List<FreeAndTrialNagDataPoint> dataPoints, ITranslatable bodyText,
                                                   SS_URL_ORIGIN origin, SS_URL_ORIGIN secondaryOrigin, string keyName, params string[] args)
        {
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
            {
                var nag = new FreeAndTrialNag(title, heading, dataPoints, bodyText, origin, secondaryOrigin, keyName, args, CloseCurrentLightBox);
                CurrentLightBox = new LightBoxInfo(nag, true, true, true);
                AppCenterHelper.TrackEvent(keyName + " nag shown");
            });
        }

        /// <summary>
        /// The offer of a paid feature (keyName) that the plan lacks: its page at url, tagged with origin. A child
        /// account is told to ask the account's owner instead.
        /// </summary>
        public void ShowPremiumFeatureUpgradeLightbox(string keyName, ITranslatable title, ITranslatable description, string icon, SS_URL url,
                                                      SS_URL_ORIGIN origin, bool isChildAccount, Action closedCallback)
        {
            var confirm = isChildAccount
                ? new Confirm(title, description, L._i("OK"), L._i("Close"), CloseCurrentLightBox, CloseCurrentLightBox)
                : new Confirm(title, description, L._i("Upgrade now"), L._i("Not now"), () =>
                {
                    SSApp.AppState.WebsiteLinks.LoginToWebsite(url, origin);
                    CloseCurrentLightBox();
                }, CloseCurrentLightBox);
            CurrentLightBox = new LightBoxInfo(confirm, true, true, true, closedCallback);
            AppCenterHelper.TrackEvent(keyName + " upgrade shown");
        }

        /// <summary>
        /// An add-on (keyName) has expired: the heading and text, and the page at url (tagged with origin) to restore it.
        /// </summary>
        public void ShowAddonExpiredLightbox(string keyName, ITranslatable title, ITranslatable heading, ITranslatable text, string icon, SS_URL url,
                                             SS_URL_ORIGIN origin, Action closedCallback)
        {
            var confirm = new Confirm(heading, text, L._i("Restore {0}", () => L.args(title.Translation)), L._i("Not now"), () =>
            {
                SSApp.AppState.WebsiteLinks.LoginToWebsite(url, origin);
                CloseCurrentLightBox();
            }, CloseCurrentLightBox);
            CurrentLightBox = new LightBoxInfo(confirm, true, true, true, closedCallback);
            AppCenterHelper.TrackEvent(keyName + " expired shown");
        }

        /// <summary>
        /// The purchase of an add-on in the app; the purchase closes it through its CloseAction.
        /// </summary>
        public void ShowInAppPurchaseLightbox(InAppPurchaseViewModel vm, Action closedCallback)
        {
            vm.CloseAction = CloseCurrentLightBox;
            CurrentLightBox = new LightBoxInfo(new InAppPurchase { DataContext = vm }, true, false, true, closedCallback);
        }

        /// <summary>
        /// After a feature (featureName, else the product) did its work: the invitation to review the product.
        /// </summary>
        public void ShowPostCleanLightbox(bool cleaned, string featureName = null)
        {
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
            {
                if (!cleaned || CurrentLightBox.Show)
                    return;
                var name = featureName ?? Loadable<Config>.Instance.BrandDisplayName;
                var confirm = new Confirm(L._i("{0} did its job", () => L.args(name)), L._i("Tell others what you think of {0}.", () => L.args(Loadable<Config>.Instance.BrandDisplayName)),
                                          L._i("Write a review"), L._i("Not now"), () =>
                                          {
                                              SSApp.AppState.WebsiteLinks.GoToWebsite(SS_URL.EmbedContentReview);
                                              CloseCurrentLightBox();
                                          }, CloseCurrentLightBox);
                CurrentLightBox = new LightBoxInfo(confirm, true, true, true);
            });
        }

        /// <summary>
        /// What the latest version brings, for users of the free plan; the time it was shown is kept.
        /// </summary>
        public void ShowWhatsNewLightbox()
        {
            var brand = Loadable<Config>.Instance.BrandDisplayName;
            var confirm = new Confirm(L._i("What's new in {0}", () => L.args(brand)),
                                      L._i("{0} {1} is here, with the latest protection. Upgrade to use all of it.", () => L.args(brand, SSApp.VERSION_STRING)),
                                      L._i("See what's new"), L._i("Not now"), () =>
                                      {
                                          SSApp.AppState.WebsiteLinks.LoginToWebsite(SS_URL.PRODUCTS);
                                          CloseCurrentLightBox();
                                      }, CloseCurrentLightBox);
            CurrentLightBox = new LightBoxInfo(confirm, true, true, true);
            UIState.Instance.WhatsNewLightboxShownUtc = DateTime.UtcNow.ToUnixTimestamp();
            UIState.SaveInstanceAsync();
        }

        #endregion

        #region Start and readiness

        public TrayIcon TrayIcon { get; }

        public bool IsAppReady
        {
            get => _isAppReady;
            private set
            {
                _isAppReady = value;
                OnPropertyChanged(nameof(IsAppReady));
            }
        }

        /// <summary>
        /// Set once the app is ready.
        /// </summary>
        public WaitHandle AppReadyWaitHandle => _appReady;

        /// <summary>
        /// Shows the dashboard, and the login over it while signed out; signed in, readies the app.
        /// </summary>
        public void Start()
        {
            CurrentView = ProtectionStatusViewModel.Instance.NavItemVm;
            ProtectionStatusViewModel.Instance.ListenForScanComplete();
            if (SSApp.AppState.IsLoggedIn)
                LoggedIn(false);
            else
            {
                ShowLogin();
                if (!LoginViewModel.Instance.DoTokenSignup())
                    LoginViewModel.Instance.DoAutoSignup();
            }
        }

        private void ShowLogin()
        {
            IsAppReady = false;
            _appReady.Reset();
            CurrentLightBox = new LightBoxInfo(new Login(), false, false, true);
            LoginViewModel.Instance.SetLightBoxInfo(CurrentLightBox);
        }

        /// <summary>
        /// Initialises the antivirus for the account, then the app is ready (and the smart scan started when the login
        /// asked for it).
        /// </summary>
        private void LoggedIn(bool startSmartScan)
        {
            if (CurrentLightBox.Content is Login)
                CloseCurrentLightBox();
            _startSmartScanWhenReady = startSmartScan;
            if (Loadable<Account>.Instance.IsPaid && !Loadable<Account>.Instance.DeviceIsLicenced)
                ShowOutOfDevicesLightbox();
            ProtectionStatusViewModel.Instance.Initialise(this, _ => Ready());
        }

        private void Ready()
        {
            IsAppReady = true;
            _appReady.Set();
            Log.Info(LogCat, "App ready");
            AppReady?.Invoke(this, EventArgs.Empty);
            if (_startSmartScanWhenReady)
            {
                _startSmartScanWhenReady = false;
                ProtectionStatusViewModel.Instance.StartSmartScan();
            }
        }

        /// <summary>
        /// Runs action on the UI thread each time another copy of the program sets the event (see Switches).
        /// </summary>
        private static void ListenForHandOff(Utilizr.Threading.GlobalEventWaitHandle handle, Action action)
        {
            Mutexes.Listen(handle, () => SafeInvoker.SafeInvoke(Application.Current.Dispatcher, action));
        }

        /// <summary>
        /// Shows the main window (restored when minimised) and, with activate, brings it to the front.
        /// </summary>
        public static void OpenMainWindowAndBringIntoFocus(bool activate)
        {
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
            {
                var window = Application.Current.MainWindow;
                if (window == null)
                    return;
                window.Show();
                if (window.WindowState == WindowState.Minimized)
                    window.WindowState = WindowState.Normal;
                if (!activate)
                    return;
                window.Activate();
                window.Topmost = true;
                window.Topmost = false;
                window.Focus();
            });
        }

        #endregion

        #region Game mode

        /// <summary>
        /// Whether game mode holds popups back now: it is on and a program runs full screen.
        /// </summary>
        public static bool InGameMode => Loadable<SharedDesktop.Settings>.Instance.EnableGameMode && HasDetectedFullScreenApp();

        /// <summary>
        /// Whether Windows reports a full-screen program (a game, a presentation or a busy full-screen window).
        /// </summary>
        public static bool HasDetectedFullScreenApp()
        {
            try
            {
                if (SHQueryUserNotificationState(out var state) != 0)
                    return false;
                return state == QUNS_BUSY || state == QUNS_RUNNING_D3D_FULL_SCREEN || state == QUNS_PRESENTATION_MODE;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return false;
            }
        }

        private const int QUNS_BUSY = 2;
        private const int QUNS_RUNNING_D3D_FULL_SCREEN = 3;
        private const int QUNS_PRESENTATION_MODE = 4;

        [DllImport("shell32.dll")]
        private static extern int SHQueryUserNotificationState(out int state);

        #endregion

        #region Account and app lightboxes

        public ICommand AboutCommand => new RelayCommand(o => ShowAboutLightbox());
        public ICommand CheckForUpdatesCommand => new RelayCommand(o => ShowAutoUpdateLightbox(true));
        public ICommand RevertTrialCommand => new RelayCommand(o => ShowRevertTrialLightbox());

        /// <summary>
        /// Revert trial returns an evaluation trial to the free account, so only such an account is offered it.
        /// </summary>
        public bool ShowRevertTrial => Account.Instance.IsEvaluationTrial;

        public void ShowAboutLightbox()
        {
            CurrentLightBox = new LightBoxInfo(new About(), true, true, true);
        }

        /// <summary>
        /// Asks the service for a newer version (userInitiated: the user asked) and shows the check's and the update's
        /// progress, which the service reports through its callbacks.
        /// </summary>
        public void ShowAutoUpdateLightbox(bool userInitiated)
        {
            var vm = new AutoUpdateViewModel(userInitiated, CloseCurrentLightBox);
            var lightBox = new LightBoxInfo(new AutoUpdate { DataContext = vm }, true, false, true, vm.Dispose);
            vm.UpdateLightBoxCloseButton(lightBox);
            CurrentLightBox = lightBox;
            IpcClients.Invoke<ISSAppService>(app => app.Wrapper().CheckForUpdates("gui", userInitiated, false), logErrors: true);
        }

        /// <summary>
        /// Returns an evaluation trial to the free account; its close button is hidden while the request runs.
        /// </summary>
        public void ShowRevertTrialLightbox()
        {
            LightBoxInfo lightBox = null;
            lightBox = new LightBoxInfo(new RevertTrial(CloseCurrentLightBox, hasClose => lightBox.HasClose = hasClose), true, true, true);
            CurrentLightBox = lightBox;
        }

        /// <summary>
        /// The paid plan's devices are all in use: the page where another one can be revoked.
        /// </summary>
        public void ShowOutOfDevicesLightbox()
        {
            CurrentLightBox = new LightBoxInfo(new OutOfDevices(CloseCurrentLightBox), true, true, true);
        }

        #endregion
    }
}
