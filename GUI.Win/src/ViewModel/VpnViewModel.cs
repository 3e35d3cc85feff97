/*
 * Drives the VPN page: it turns the app-wide VPN controller's state into bindable text, commands
 * and notifications, and starts connections on a background task. The private constructor wires
 * controller events (connecting, connected, disconnecting, disconnected, errors, bandwidth and
 * duration) into property-change notifications, which keeps every derived property in step. The
 * server list is rebuilt from the VPN service provider when locations or the provider change, and
 * the selection is kept by Id where possible. A WiFi watcher can trigger an automatic connection
 * on insecure networks. Kill switch changes go over IPC to a service; IsUpdatingKillswitchState is
 * raised before each call and cleared in its completion callback, which keeps the toggle disabled
 * while a change is in flight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Branding.Desktop;
using Engine.Win;
using Engine.Win.ipc;
using Engine.Win.ipc.VPN;
using static Engine.Win.SSApp;
using Engine.Win.WIFIWatcher;
using GetText;
using GUI.Win.Notifications;
using GUI.Win.Notifications.LightBox.Account;
using GUI.Win.Notifications.LightBox.App;
using GUI.Win.Util;
using GUI.Win.View;
using GUI.Win.ViewModel.Settings;
using LightBoxInfo = Utilzr.WPF.Model.LightBoxInfo;
using Action = System.Action;
using SharedDesktop;
using SharedDesktop.UI;
using SharedDesktop.Vpn;
using SharedDesktop.Website;
using CyleRia;
using CyleRia.Api.Requests;
using CyleRia.User;
using Utilizr;
using Utilizr.Async;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.VPN;
using Utilzr.WPF;
using Utilzr.WPF.Model;
using Utilzr.WPF.Util;
using Utilizr.Extensions;
using Utilizr.Conversion;

namespace GUI.Win.ViewModel
{
    /// <summary>
    /// Serves as the navigation entry, the addon upsell target and the restriction-checked view for
    /// the VPN feature. The constructor is private, so callers only reach it through Instance.
    /// </summary>
    public class VpnViewModel : ParentViewModel, INavigationProvider, IAddonViewModel, IRestrictedViewModel
    {

        #region Locks

        /// <summary>
        /// Guards the check-and-record of _lastConnectionAttempt in Connect, so two callers cannot
        /// both pass the five-second throttle.
        /// </summary>
        private readonly object _lastConnectionLock = new object();
        /// <summary>
        /// Makes the guard checks and the setting of _isAutoConnect in AutoConnect one step, so
        /// only one caller can move the flag from false to true.
        /// </summary>
        private readonly object AUTO_CONNECT_LOCK = new object();
        #endregion

        #region Singleton
        private static VpnViewModel _instance;
        public static VpnViewModel Instance
        {
            get
            {
                // Created on first read. The constructor subscribes to controller, settings,
                // account and locale events, so this first read is what starts all of that wiring.
                return _instance ?? (_instance = new VpnViewModel());
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Raised with the current value each time IsKillswitchEnabled is set, even when the value
        /// did not change.
        /// </summary>
        public event KillswitchStatus KillswitchStatusChanged;

        /// <summary>
        /// Starts as an empty info object, so CurrentLightBox is non-null before any lightbox has
        /// been shown.
        /// </summary>
        private LightBoxInfo _currentLightBox = LightBoxInfo.Empty();

        public NavigationItemViewModel NavItemVm { get; }

        public bool AllowedOnFree { get; } = false;
        public bool AllowedOnTrial { get; } = false;

        //Vpn is never provided free from a trial so they will always need to upgrade
        public bool AllowedOnExpiredTrial { get; } = false;

        /// <summary>
        /// Checked by CheckKillswitchSupported, which refuses every kill switch request before
        /// Windows 7.
        /// </summary>
        public bool KillswitchSupportedPlatform { get; } = Platform.IsWin7OrHigher;

        public SS_URL_ORIGIN InAppPurchaseTrackingBought
        {
            get { return SS_URL_ORIGIN.VPN_IN_APP_BOUGHT; }
        }

        public SS_URL_ORIGIN InAppPurchaseTrackingFailed
        {
            get { return SS_URL_ORIGIN.VPN_IN_APP_FAILED; }
        }

        public SS_URL_ORIGIN InAppPurchaseTrackingStillProcessing
        {
            get { return SS_URL_ORIGIN.VPN_IN_APP_PROCESSING; }
        }

        public string AddonPlanCode
        {
            get { return PlanCodes.Vpn; }
        }

        public bool HasAddon
        {
            get { return Account.Instance.HasVpnAndNotExpired; }
        }

        public bool HasAddonExpired
        {
            get { return Account.Instance.VpnUpsellExpired; }
        }

        public bool HasOrderedAddonWithin24Hours
        {
            get { return UIState.Instance.VpnAddonOrderedWithinLast24Hours; }
        }

        public List<IVpnServer> Servers
        {
            get { return _servers; }
            set
            {
                // List<T> does not override Equals, so this only skips the notification when the
                // same list instance is assigned again. RefreshLocations always assigns a new
                // list.
                if (Equals(Servers, value)) return;
                _servers = value;
                OnPropertyChanged(nameof(Servers));
            }
        }

        public IVpnServer SelectedLocation
        {
            get { return _selectedLocation; }
            set
            {
                // Uses the server object's Equals, so assigning an equal server raises no change
                // notification.
                if (Equals(_selectedLocation, value)) return;
                _selectedLocation = value;
                OnPropertyChanged(nameof(SelectedLocation));
            }
        }

        /// <summary>
        /// These read the controller's state on every access and cache nothing. Bindings only
        /// update when RefreshVPNState raises notifications for them.
        /// </summary>
        public bool IsBusy { get { return _vpnController.ConnectionState == ConnectionState.Disconnecting || _vpnController.ConnectionState == ConnectionState.Connecting; } }
        public bool IsDisconnected { get { return _vpnController.ConnectionState == ConnectionState.Disconnected; } }
        public bool IsConnected { get { return _vpnController.ConnectionState == ConnectionState.Connected; } }

        public ConnectionState ConnectionState { get { return _vpnController.ConnectionState; } }

        /// <summary>
        /// The actual status we use to visually represent the state of the killswitch
        /// Does not mean killswitch rules are immediately enabled as it needs to perform
        /// updates over IPC
        /// </summary>
        public bool IsKillswitchEnabled
        {
            get { return _killswitchEnabled; }
            set
            {
                // There is no equality check, so every set raises the notification and
                // KillswitchStatusChanged. A refresh that reports the same value still fires the
                // event.
                _killswitchEnabled = value;
                OnPropertyChanged(nameof(IsKillswitchEnabled));
                OnKillswitchStatusChanged();
            }
        }

        /// <summary>
        /// Used to prevent multiple clicks from queueing up multiple threads to perform the action
        /// </summary>
        public bool IsUpdatingKillswitchState
        {
            get { return _updatingKillswitchState; }
            set
            {
                // Only real changes notify. The toggle's enabled state is derived from this value,
                // so it is notified here as well.
                if (_updatingKillswitchState == value) return;
                _updatingKillswitchState = value;
                OnPropertyChanged(nameof(IsUpdatingKillswitchState));
                OnPropertyChanged(nameof(IsKillswitchToggleEnabled));
            }
        }

        /// <summary>
        /// Desired experience is for the killswitch setting to be shown to paid users.
        /// If the user was enabled whilst paid, and subsequently not renewing, we should
        /// show the toggle so they can disable so as not to lose connectivity after they
        /// lose vpn service
        /// </summary>
        public bool IsKillswitchToggleVisible
        {
            get
            {
                // Stays visible without VPN while the kill switch is on, so the user can still
                // switch it off.
                return Account.Instance.HasVpn || IsKillswitchEnabled;
            }
        }

        public bool IsKillswitchToggleEnabled
        {
            get { return !IsUpdatingKillswitchState; }
        }

        public Func<bool> PreKillswitchToggle
        {
            get
            {
                // A new delegate is returned on each read. It acts on the current flag, not on the
                // toggle's new value: enabled means disable, otherwise enable. Both calls return
                // true once the IPC request is issued, before the service confirms.
                return () =>
                {
                    var result = true;
                    try
                    {
                        if (IsKillswitchEnabled)
                        {
                            result = DisableKillswitch(false);
                        }
                        else
                        {
                            result = EnableKillswitch(false);

                            // The warning appears only when an enable request actually went ahead
                            // and the user has not chosen to suppress it.
                            if (result && !UIState.Instance.SuppressKillswitchActivatedWarnings)
                            {
                                ShowKillswitchActivatedWarning();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(LogCat, ex);
                        // An exception reports false, so the caller is told the change did not go
                        // ahead.
                        return false;
                    }
                    return result;
                };
            }
        }

        public ITranslatable Title
        {
            get
            {
                // Any state other than the three named ones falls back to the Disconnected text.
                switch (_vpnController.ConnectionState)
                {
                    case ConnectionState.Disconnected:
                    default:
                        return L._i("Secure VPN");

                    case ConnectionState.Connecting:
                        return L._i("Connecting...");

                    case ConnectionState.Connected:
                        return L._i("Secure VPN Enabled");

                    case ConnectionState.Disconnecting:
                        return L._i("Disconnecting...");
                }
            }
        }

        public ITranslatable MainButtonTitle
        {
            get
            {
                // Connecting and Disconnecting both show Cancel. ButtonCommand returns null in
                // those states, so the button has no command bound then.
                switch (_vpnController.ConnectionState)
                {
                    case ConnectionState.Disconnected:
                    default:
                        return L._i("Connect");

                    case ConnectionState.Connecting:
                    case ConnectionState.Disconnecting:
                        return L._i("Cancel");

                    case ConnectionState.Connected:
                        return L._i("Disconnect");
                }
            }
        }

        public BandwidthUsage BandwidthUsage
        {
            get { return _bandwidthUsage; }
            set
            {
                _bandwidthUsage = value;
                // One assignment notifies the usage and both formatted rates derived from it.
                OnPropertyChanged(nameof(BandwidthUsage), nameof(TxFormatted), nameof(RxFormatted));
            }
        }

        /// <summary>
        /// Bytes per second times 8 gives bits per second. For example, 125000 bytes/s is formatted
        /// from 1000000. A null usage formats as 0.
        /// </summary>
        public string TxFormatted { get { return ((BandwidthUsage?.TxBytesPerSecond ?? 0) * 8).ToBandwidthString(); } }
        public string RxFormatted { get { return ((BandwidthUsage?.RxBytesPerSecond ?? 0) * 8).ToBandwidthString(); } }

        public string DurationFormatted
        {
            get
            {
                var duration = _vpnController.ConnectedDuration;
                // TimeSpan.Hours is only the hours component, so the days must be shown once a
                // full day passes. For example, 26h 3m 4s shows "1d 2h 3m 4s", while 2h 3m 4s
                // shows "2h 3m 4s".
                if (duration.TotalDays >= 1)
                    return $"{duration.Days}d {duration.Hours}h {duration.Minutes}m {duration.Seconds}s";
                else
                    return $"{duration.Hours}h {duration.Minutes}m {duration.Seconds}s";
            }
        }

        public string KillswitchTooltip
        {
            get
            {
                // In the second paragraph the quoted phrase is passed as a format argument inside
                // the bold run. In the first paragraph the phrase sits in the translated text
                // itself.
                var iKnowThisIsNotSafe = "\"I know it's not safe\"";
                var openRun = "<b>";
                var closeRun = "</b>";

                var warningTransLarge = L._("You can manually disable the kill switch at any time if you can't connect to the internet. If you choose to do this, we strongly advise you to type {0}I know it's not safe{1} into the box and disable your Internet connection while you are browsing.", openRun, closeRun);

                // This word is not passed through L._, so it stays the same in every locale. Only
                // the underline markup wraps it.
                var warning = "WARNING";
                var warningUnderline = $"<u>{warning}</u>";
                var warningTrans = L._("{0}If you decided to disable the kill switch, we strongly advise to disable your internet connection while browsing the Web and type {1}{2}{3} in the box below.", warningUnderline, openRun, iKnowThisIsNotSafe, closeRun);

                // The two paragraphs are joined with a blank line between them.
                return warningTransLarge + Environment.NewLine + Environment.NewLine + warningTrans;
            }
        }

        #endregion

        #region Translation

        public ITranslatable InfoTooltip { get; } = L._i("Protect your communications when using public WiFi login hotspots, airports, coffee bars or other insecure networks");
        public ITranslatable SettingsToolTip { get; } = L._i("Settings");
        public ITranslatable KillswitchToggleText { get; } = L._i("Kill Switch");

        #endregion

        #region Images
        public string BackgroundImage { get; } = "/pack://application:,,,/SharedDesktop.Win;component/UI/Images/autologin_background.png";
        #endregion

        #region Commands
        ///<summary>
        /// called when the user clicks the connect button in vpn being completely disconnected.
        ///</summary>
        public ICommand ConnectCommand { get; }
        ///<summary>
        /// called when the user clicks the disconnect when connected
        ///</summary>
        public ICommand DisconnectCommand { get; }

        public ICommand SettingsCommand { get; }
        /// <summary>
        /// The view's main button binds here. It returns null while a connection is changing state,
        /// so clicks do nothing until the state settles.
        /// </summary>
        public ICommand ButtonCommand
        {
            get
            {
                switch (_vpnController.ConnectionState)
                {
                    case ConnectionState.Disconnected:
                    default:
                        return ConnectCommand;
                    case ConnectionState.Disconnecting:
                    case ConnectionState.Connecting:
                        return null;
                    case ConnectionState.Connected:
                        return DisconnectCommand;
                }
            }
        }
        public ICommand ToggleFavouriteCommand { get; }

        #endregion

        #region Private Properties
        /// <summary>
        /// Read from AppState on every access. The constructor's event subscriptions attach to
        /// whichever controller this returns at construction time.
        /// </summary>
        private IVPNController _vpnController { get { return AppState.VPNController; } }

        private List<IVpnServer> _servers;
        private IVpnServer _selectedLocation;
        private bool _killswitchEnabled;
        private bool _updatingKillswitchState;
        /// <summary>
        /// Set by AutoConnect and read by the Connected handler to choose the notification text. It
        /// is cleared on disconnecting, disconnect, connect error, the TAP driver prompt and a
        /// refused pre-connect check.
        /// </summary>
        private bool _isAutoConnect;
        private WifiWatcher _wifiWatcher;
        /// <summary>
        /// Stored in UTC. It starts at DateTime.MinValue, so the first attempt always passes the
        /// throttle in Connect.
        /// </summary>
        private DateTime _lastConnectionAttempt;
        private BandwidthUsage _bandwidthUsage;

        #endregion

        #region Constructor
        private VpnViewModel()
        {
            // An empty list rather than null, so Connect, AutoConnect and RefreshLocations can
            // query it before the provider reports servers.
            Servers = new List<IVpnServer>();
            NavItemVm = new NavigationItemViewModel(
                "/SharedDesktop.Win;component/UI/Images/Navigation/security_small.png",
                L._i("Secure VPN"),
                L._i("400MB per month of free,\nhigh speed storage"),
                NavCategory.Security,
                true,
                "pack://application:,,,/SharedDesktop.Win;component/UI/Images/Navigation/security.png",
                null);
            // LazyUI defers building the view. The view shares this singleton as its DataContext.
            NavItemVm.View = new LazyUI(() => new View.Vpn() { DataContext = this });
            NavItemVm.ShowAddonPadlock = !Account.Instance.HasVpn;
            NavItemVm.AddonPadlockTooltip = L._i("This feature requires the {0} VPN service.", () => L.args(Config.Instance.BrandDisplayName));

            // Runs before the page is shown: it asks for fresh credentials and a server check.
            // Failures are only logged, so navigation still goes ahead.
            NavItemVm.PreNavItemShown = () =>
            {
                try
                {
                    AppState.RequestFreshVpnCredentials();
                    AppState.VpnServiceProvider.RequestServersCheck(false);
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex);
                }
            };

            ConnectCommand = new RelayCommand(obj =>
            {
                Connect();
            });

            DisconnectCommand = new RelayCommand(obj =>
            {
                UserRequestedDisconnect();
            });

            SettingsCommand = new RelayCommand( o => ShowSettings());
            ToggleFavouriteCommand = new RelayCommand(ToggleFavourite);

            _lastConnectionAttempt = DateTime.MinValue;

            // A settings save may change what the toggle should show, so its visibility and busy
            // state are re-notified.
            SharedDesktop.Settings.Instance.Saved += (s, e) =>
            {
                RefreshKillswitchToggleState();
            };
            
            _vpnController.Connecting += (sender, host, error, context) =>
            {
                RefreshVPNState();
                // IPv6 leak protection starts when connecting begins, not when the connection is
                // up. The Disconnected handler stops it.
                Ipv6Helper.Instance.StartIpv6LeakProtection();
            };
            _vpnController.Connected += (sender, host, error, context) =>
            {
                RefreshVPNState();
                // The context passed through the controller is cast back to the server. When it is
                // not a server, the message falls back to a null name through ?.
                var server = context as IVpnServer;

                // _isAutoConnect is still true here because only the disconnect and error paths
                // clear it, so an automatic connection gets the unsecured-WiFi message instead.
                if (_isAutoConnect)
                {
                    NotificationHelper.Instance.VpnUnsecureWifiAutoConnected();
                }
                else
                {
                    NotificationHelper.Instance.VpnConnected(L._i("Secure Connection to {0} Enabled.", () => new LArgsInfo(server?.DisplayNameUpper)));
                }
            };
            _vpnController.Disconnecting += (sender, host, error, context) =>
            {
                _isAutoConnect = false;
                RefreshVPNState();
            };
            _vpnController.Disconnected += (sender, host, error, context) =>
            {
                _isAutoConnect = false;
                RefreshVPNState();
                var server = context as IVpnServer;
                NotificationHelper.Instance.VpnDisconnected(L._i("Secure Connection to {0} Closed.", () => new LArgsInfo(server?.DisplayNameUpper)));
                Ipv6Helper.Instance.StopIpv6LeakProtection();
            };
            _vpnController.ConnectError += (sender, host, error, context) =>
            {
                _isAutoConnect = false;
                RefreshVPNState();
                // An error whose message contains "cancel", in any letter case, is treated as a
                // cancellation and not shown. The state refresh above runs either way.
                if (error.Message.ToLower().Contains("cancel")) return;

                ShowConnectionError(error);
            };
            _vpnController.BandwidthUpdated += (sender, usage) => { BandwidthUsage = usage; };
            _vpnController.DurationUpdate += (sender, args) => OnPropertyChanged(nameof(DurationFormatted));
            _vpnController.TapDriverInstallationRequired += (sender, args) =>
            {
                _isAutoConnect = false;
                // The flag is cleared because the TAP driver prompt replaces this connection
                // attempt.
                ShowTapDriverLightbox();
            };

            // Locations are loaded before the already-connected check below, because matching the
            // live connection to a server searches Servers.
            RefreshLocations();
            // The query runs asynchronously over IPC, so IsKillswitchEnabled is updated later on
            // the dispatcher.
            RefreshKillswitchStatus();

            // Handles an app start while a VPN connection is already up. An empty host or no
            // matching server disconnects; otherwise the server is adopted and leak protection is
            // started again.
            if (IsConnected)
            {
                //check if the ovpn still exists
                var host = _vpnController.CurrentServer();
                if (string.IsNullOrEmpty(host))
                {
                    Disconnect();
                }
                else
                {
                    Log.Info(LogCat, "Vpn previously connected to " + host + ". Finding associated server object.");
                    IVpnServer connectedServer = null;
                    try
                    {
                        // The host is matched against both IKEv2 hostnames and OpenVPN addresses,
                        // since either connection type may be live. A null list counts as no
                        // match.
                        connectedServer = Servers.FirstOrDefault(p => (p.Ikev2Hostnames?.Contains(host) ?? false) || (p.OpenVpnIpAddresses?.Contains(host) ?? false));
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(LogCat, ex);
                    }
                    if (connectedServer == null)
                    {
                        Disconnect();
                    }
                    else
                    {
                        Log.Info(LogCat, "Server found, " + connectedServer.Id);

                        SelectedLocation = connectedServer;
                        Ipv6Helper.Instance.StartIpv6LeakProtection();
                        RefreshVPNState();
                    }
                }
            }

            // LocationsUpdated is subscribed through this callback rather than directly, because
            // AppState.VpnServiceProvider can be null at this point (RefreshLocations guards it
            // with ?.).
            AppState.VpnServieProviderInitialised(() =>
            {
                AppState.VpnServiceProvider.LocationsUpdated += (sender, args) => RefreshLocations();
            });
            // On a provider change: disconnect, rebuild the list without the old servers, then
            // reapply the kill switch. forceNewConfig is needed because EnableKillswitch otherwise
            // returns early while the flag already reads enabled.
            AppState.VpnServiceProviderChanged += (sender, args) =>
            {
                Log.Info(LogCat, "VPNProvider Updated. Ensure we are doing nothing, and refresh locations.");
                try
                {
                    Disconnect();
                    RefreshLocations(false);
                    if (IsKillswitchEnabled)
                    {
                        EnableKillswitch(true);
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex);
                }
            };
            // The public WiFi watcher is set up only once the main window reports that it is
            // ready.
            MainWindowViewModel.AppReady += (s, e) => ListenForPublicWifi();
            AppState.AccountDataUpdated += (s, e) => 
            {
                // The padlock and the toggle visibility both depend on HasVpn, so both are
                // refreshed whenever account data changes.
                NavItemVm.ShowAddonPadlock = !Account.Instance.HasVpn;
                RefreshKillswitchToggleState();
            };
            AppState.LoggedOut += (s, e) =>
            {
                // isForceful sends the disable request even when the local flag already reads off.
                DisableKillswitch(true);
                RefreshKillswitchToggleState();
            };
            L.LocaleChanged += (s, e) =>
            {
                // Re-raises the translated properties and tells each server to rebuild its
                // localized text.
                InitText();
            };
        }
        #endregion
        void InitText()
        {
            OnPropertyChanged(nameof(Title), nameof(InfoTooltip), nameof(KillswitchTooltip), nameof(SelectedLocation),
                nameof(DurationFormatted), nameof(TxFormatted), nameof(RxFormatted), nameof(MainButtonTitle), nameof(KillswitchToggleText));
            Servers?.ForEach(p => p.InvalidateLocale(L.CurrentLanguage));
        }

        private void ShowConnectionError(Exception ex)
        {
            // The error is shown twice: in the main window's error lightbox and as a desktop
            // notification.
            var message = L._i("Something's gone wrong:{0}{1}{2}", () => L.args(Environment.NewLine, Environment.NewLine, ex.Message));
            MainWindowViewModel.Instance.ShowErrorLightbox(message);
            NotificationHelper.Instance.VpnConnectFailure(L._i(ex.Message));
        }

        /// <summary>
        /// When keepOld is true, old servers whose Id is missing from the new list are kept and
        /// placed before the new ones. For example, old {A,B} and new {B,C} give {A,B,C}, where B
        /// is the new object. When keepOld is false, the result is {B,C}.
        /// </summary>
        private void RefreshLocations(bool keepOld = true)
        {
            IList<IVpnServer> newLocations;
            List<IVpnServer> mergedServers;
            IVpnServer previousSelection;
            try
            {
                previousSelection = SelectedLocation;
                var favServers = SharedDesktop.Settings.Instance.FavouriteServers.ToList();
                // Favourite Ids are passed so the provider can mark favourites. With no provider,
                // the new list is empty.
                newLocations = AppState.VpnServiceProvider?.CurrentServers(favServers) ?? new List<IVpnServer>();

                var retainedOldServers = keepOld ? Servers?.Where(p => newLocations.All(q => q.Id != p.Id)).ToList() : Enumerable.Empty<IVpnServer>();
                mergedServers = new List<IVpnServer>();

                mergedServers.AddRange(retainedOldServers);
                mergedServers.AddRange(newLocations);

                // Servers and SelectedLocation are bound by the view, so they are assigned through
                // the application dispatcher.
                SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                {
                    Servers = mergedServers;
                    Servers.ForEach(p => p.InvalidateLocale(L.CurrentLanguage));
                    // The match is by Id, and the previously selected object itself is reassigned,
                    // not the instance from the merged list.
                    var savedFound = previousSelection != null && Servers.Any(p => p.Id == previousSelection.Id);
                    if (savedFound)
                    {
                        SelectedLocation = previousSelection;
                        Log.Info(LogCat, "Revert to saved selected server");
                    }

                    if(!(savedFound))
                    {
                        // Without a kept selection, the server with the lowest SortAscValue is
                        // chosen. An empty list leaves the selection null.
                        SelectedLocation = Servers.OrderBy(p => p.SortAscValue).FirstOrDefault();
                        Log.Info(LogCat, "Defaulted to first option.");
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
            }
        }
        private void RefreshVPNState()
        {
            // Raises every property that reads the controller's state. Every controller event
            // handler calls this.
            OnPropertyChanged(nameof(ConnectionState),
                nameof(IsDisconnected),
                nameof(IsConnected),
                nameof(IsBusy),
                nameof(Title),
                nameof(InfoTooltip),
                nameof(MainButtonTitle));
        }
        private void RefreshKillswitchToggleState()
        {
            OnPropertyChanged(nameof(IsUpdatingKillswitchState), nameof(IsKillswitchToggleVisible));
        }

        public void SetAddonOrderedTimestamp()
        {
            // The current UTC time is converted with ToUnixTimestamp and stored as a long, then
            // saved asynchronously. HasOrderedAddonWithin24Hours is read from UIState.
            UIState.Instance.VpnAddonOrderPlacedUtc = (long)DateTime.UtcNow.ToUnixTimestamp(DateTimeKind.Utc);
            UIState.SaveInstanceAsync();
        }

        /// <summary>
        /// Only paid accounts get a watcher. Each call replaces the one before, which is disposed.
        /// </summary>
        public void ListenForPublicWifi()
        {
            // The paid check is made only when this is called. An account that becomes paid later
            // gets no watcher until this runs again.
            if (!Account.Instance.IsPaid)
            {
                return;
            }

            try
            {
                // The old watcher is disposed before a new one is made, so only one watcher raises
                // ConnectionDetected.
                _wifiWatcher?.Dispose();
                _wifiWatcher = new WifiWatcher();

                _wifiWatcher.ConnectionDetected += (s, e) =>
                {
                    //public wifi or wifi with weak security
                    if (e.SecureConnection== false)
                    {
                        // With VPN, AutoConnect applies its own setting and state checks. Without
                        // VPN, a public WiFi notification is shown instead.
                        if (Account.Instance.HasVpn)
                        {
                            AutoConnect();
                        }
                        else
                        {
                            NotificationHelper.Instance.ShowPublicWifiDetected();
                        }
                    }
                };
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
            }
        }

        public LightBoxInfo CurrentLightBox
        {
            get { return _currentLightBox; }
            set
            {
                // Equals decides whether a change is raised. An equal assignment also skips the
                // IsLightboxDisplayed notification.
                if (Equals(_currentLightBox, value))
                {
                    return;
                }
                _currentLightBox = value;
                OnPropertyChanged(nameof(CurrentLightBox));
                OnPropertyChanged(nameof(IsLightboxDisplayed));
            }
        }

        /// <summary>
        /// True only when Show is true. A null CurrentLightBox counts as not displayed.
        /// </summary>
        public bool IsLightboxDisplayed => CurrentLightBox?.Show == true;

        public void ShowInAppUpgradeLightBox(Addon addon, Action closedCallback)
        {
            // This view model is passed as the addon source, so the purchase flow can read the
            // plan code and tracking origins above.
            var vm = new InAppPurchaseViewModel(this, addon,
                "VPN Line",
                L._i("Secure your online anonymity - and help stop hackers, snoops and government agencies from monitoring your internet connection."),
                new[]
                {
                    L._i("Secure your connection when using public WIFI."),
                    L._i("Anonymise your browsing with VPN servers around the world."),
                    L._i("Protect yourself if your WIFI becomes suddenly unsecured."),
                    L._i("Unblock websites restricted to your region")
                }
            );

            MainWindowViewModel.Instance.ShowInAppPurchaseLightbox(vm, closedCallback);
        }

        public void ShowPremiumFeatureUpgradeLightBox(Action closedCallback)
        {
            ITranslatable description = null;
            var isChildAccount = Account.Instance.IsChildAccount;
            // Child accounts are checked first, then paid accounts, and everything else gets the
            // free-user text.
            if (isChildAccount)
            {
                description = L._i("This feature cannot be accessed on your child account.{0}{0}Ask your main account holder to access this feature.", () => L.args(Environment.NewLine));
            }
            else if (Account.Instance.IsPaid)
            {
                description = L._i("{0}'s Secure VPN hides your online identity and protects your internet connection from prying eyes.{1}{1}Upgrade to access this feature.", () => L.args(Text.BrandDisplayNameEdition.Translation, Environment.NewLine));
            }
            else
            {
                // Here {0} is the edition name, {1} a newline and {2} the brand display name.
                description = L._i("Secure VPN hides your online identity and protects your internet connection from prying eyes.{1}{1}Upgrade to {0} {2} to access this feature.", () => L.args(Text.BrandDisplayNameEdition.Translation, Environment.NewLine, Config.Instance.BrandDisplayName));
            }

            MainWindowViewModel.Instance.ShowPremiumFeatureUpgradeLightbox(
                "Secure VPN",
                L._i("VPN Line"),
                description,
                "Secure",
                SS_URL.VPN_UPSELL,
                SS_URL_ORIGIN.VPN_PROMO_UPGRADE,
                isChildAccount,
                closedCallback);
        }

        public void ShowAddonExpiredLightBox(Action closedCallback)
        {
            MainWindowViewModel.Instance.ShowAddonExpiredLightbox(
                "Secure VPN",
                L._i("VPN Line"),
                L._i("Cancelled", () => L.args(Config.Instance.BrandDisplayName)),
                L._i("{0} VPN is no longer available until you restore it from within your Member Center.", () => L.args(Config.Instance.BrandDisplayName)),
                "Secure",
                SS_URL.VPN_MC_ADD_VPN,
                SS_URL_ORIGIN.VPN_ADDON_EXPIRED,
                closedCallback);
        }

        public void ShowOrderPendingLightbox(Action closedCallback)
        {
            // Falls back to "VPN Line" when no addon or no name is found.
            var addonName = AddonStatus.Instance.GetAddonWithInAppPurchaseChecks(PlanCodes.Vpn)?.Name?.WrapAsTranslatable() ?? L._i("VPN Line");

            var pendingOrderLightBox = new InAppPurchaseOrderProcessing(addonName, SS_URL_ORIGIN.VPN_IN_APP_PROCESSING, () =>
            {
                CloseLightbox();
            });

            // Shown through this view model's own CurrentLightBox, unlike the upgrade lightboxes,
            // which go through the main window.
            CurrentLightBox = new LightBoxInfo(pendingOrderLightBox, true,
                true, false, closedCallback);
        }

        public Utilzr.WPF.Model.LightBoxInfo GetShowKillswitchActivatedWarning(Action closeLightbox)
        {
            var openRun = "<b>";
            var openUnderlineRun = "<u>";
            var closeRun = "</b>";
            var iKnowThisIsNotSafe = "I know it's not safe";

            // The placeholders map by position to the four values in the args call.
            var warningTransLarge = L._i("You can manually disable the kill switch at any time if you can't connect to the internet. {0}If you choose to do this, we strongly advise you to type {2}{3}{1} into the box and disable your Internet connection while you are browsing.", () => L.args(openRun, closeRun, openUnderlineRun, iKnowThisIsNotSafe));

            var lightBox = new WarningOnce(L._i("Kill Switch Enabled"), warningTransLarge, closeLightbox, suppressFutureWarnings =>
            {
                // Suppression is saved only when chosen. An unchecked box never clears an earlier
                // suppression.
                if (suppressFutureWarnings)
                {
                    UIState.Instance.SuppressKillswitchActivatedWarnings = suppressFutureWarnings;
                    UIState.SaveInstanceAsync();
                }
            });

            return new LightBoxInfo(lightBox, false, true, false);
        }

        public void ShowKillswitchActivatedWarning()
        {
            // CloseLightbox is passed as the close action, so closing only clears Show on this
            // lightbox.
            CurrentLightBox = GetShowKillswitchActivatedWarning(CloseLightbox);
        }

        private void CloseLightbox()
        {
            // Sets Show on the existing object rather than assigning a new one, so the
            // CurrentLightBox setter and its IsLightboxDisplayed notification do not run here.
            CurrentLightBox.Show = false;
        }

        public void ShowTapDriverLightbox()
        {
            // The assignment goes through the application dispatcher, since this runs from a
            // controller event handler.
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
            {
                var lightBox = new TapDriverInstall(CloseLightbox);
                CurrentLightBox = new LightBoxInfo(lightBox, true, true, true);
            });
        }

        public void ShowFreeUserPaywallLightBox(Action closedCallback)
        {
            // Free and trial users share the premium upgrade lightbox, which picks its text by
            // account type.
            this.ShowPremiumFeatureUpgradeLightBox(closedCallback);
        }

        public void ShowTrialUserPaywallLightBox(Action closedCallback)
        {
            this.ShowPremiumFeatureUpgradeLightBox(closedCallback);
        }

        private void ShowSettings()
        {
            MainWindowViewModel.Instance.ShowSettingsPage(VpnSettingsViewModel.Instance);
        }

        private void ToggleFavourite(object parameter = null)
        {
            // The command parameter is expected to be a server. Anything else is ignored.
            var server = parameter as IVpnServer;
            if (server == null || server == null) return;
            // Flips the favourite state, updates the Id set in settings, marks the server and
            // saves asynchronously. The list is not reordered here.
            var favourite = !server.IsFavourite;
            if (favourite)
            {
                SharedDesktop.Settings.Instance.FavouriteServers.Add(server.Id);
            }
            else
            {
                SharedDesktop.Settings.Instance.FavouriteServers.Remove(server.Id);
            }
            server.IsFavourite = favourite;
            SharedDesktop.Settings.SaveInstanceAsync();
        }

        public void AutoConnect()
        {
            // The lock covers only the guard checks and the flag set. Connect runs outside it, and
            // other callers see _isAutoConnect already true and return.
            lock (AUTO_CONNECT_LOCK)
            {
                if (!SharedDesktop.Settings.Instance.EnableVpnAutoConnectOnUnsecuredWifi ||
                    !Account.Instance.HasVpnAndNotExpired || ConnectionState != ConnectionState.Disconnected || _isAutoConnect || !Servers.Any())
                {
                    return;
                }

                _isAutoConnect = true;
            }

            try
            {
                // Prefers the nearest server. When none is marked nearest, the current selection
                // is kept.
                var nearest = Servers.FirstOrDefault(p => p.IsNearest);
                if (nearest != null) SelectedLocation = nearest;
                // Connect can return early without connecting, for example when throttled or with
                // no location. In that case the stored time is unchanged, so the flag is cleared
                // and a later WiFi detection can try again.
                var previousAttempt = _lastConnectionAttempt;
                Connect();
                // Connect records the attempt time only when it goes on to ConnectAsync.
                if (_lastConnectionAttempt == previousAttempt) _isAutoConnect = false;
            }
            catch (Exception ex)
            {
                _isAutoConnect = false;
                Log.Exception(LogCat, ex);
            }
        }

        private void Connect()
        {
            // Returns without connecting when UserEnvironment.CanPreformRestrictionCheck rejects
            // this view model.
            if (!UserEnvironment.CanPreformRestrictionCheck(this))
            {
                return;
            }

            // An existing connection is left alone. Other states fall through to the selection and
            // throttle checks.
            if (_vpnController.IsConnected) return;

            if (SelectedLocation == null)
            {
                Log.Info(LogCat, "Vpn Selected Location was null. choosing one from the list");
                // A missing selection defaults to the lowest SortAscValue, the same rule
                // RefreshLocations uses.
                SelectedLocation = Servers?.OrderBy(p => p.SortAscValue).FirstOrDefault();
            }

            if (SelectedLocation == null)
            {
                Log.Info(LogCat, $"Selected Location {nameof(SelectedLocation)} or internal servers {Servers?.Any()} is null! Possible we do not have a list of Locations yet (Not logged in yet?)");
                return;
            }


            lock (_lastConnectionLock)
            {
                // For example, with the last attempt at t, a call at t+3s is refused. A call at
                // t+6s proceeds and records t+6s as the new attempt time.
                if (_lastConnectionAttempt.AddSeconds(5) > DateTime.UtcNow)
                {
                    Log.Info(LogCat, "Attempting to connect within 5 seconds of last attempt. Cancelling...");
                    return;
                }
                else
                {
                    _lastConnectionAttempt = DateTime.UtcNow;
                }
            }
            // Fire and forget: Connect returns before the attempt starts, and results arrive
            // through controller events.
            ConnectAsync();
        }

        private void ConnectAsync()
        {
            // The work is queued through AsyncHelper.BeginExecute, so the command returns at once.
            // The steps inside run in the order shown.
            AsyncHelper.BeginExecute(new Utilizr.Async.Action(() =>
            {
                //this checks if we need to restart the daemon with rapid restart flags applied
                if (!AppState.VpnServiceProvider.PreConnectAttempt(ShowConnectionError, IsKillswitchEnabled))
                {
                    // No controller call has been made yet, so none of the controller handlers
                    // that clear _isAutoConnect will run. The flag is cleared here instead.
                    Log.Error(LogCat, "VPNServiceProvider determined that we could not proceed. Cancelling connect attempt.");
                    _isAutoConnect = false;
                    return;
                }

                try
                {
                    if(SharedDesktop.Settings.Instance.VpnConnectionType == ConnectionType.OpenVpn)
                    {
                        // A failure to write the config files is logged and the attempt continues.
                        VpnConfigHandlers.OvpnConfigFileHandler();
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex, "Error installing config files");
                }

                if (SharedDesktop.Settings.Instance.KillswitchMode == KillswitchMode.OnConnect)
                {
                    // In OnConnect mode the kill switch request is issued before connecting but
                    // not awaited. The call returns early when the kill switch is already on.
                    EnableKillswitch();
                }

                IConnectionStartParams startParams = null;
                // Fallback: IKEv2 with no hostnames uses OpenVPN, and OpenVPN with no addresses
                // uses the RAS (IKEv2) parameters.
                if (SharedDesktop.Settings.Instance.VpnConnectionType == ConnectionType.Ikev2)
                {
                    var hostnames = SelectedLocation.Ikev2Hostnames;
                    if (hostnames == null || !hostnames.Any())
                    {
                        Log.Warning(LogCat, $"VPN Location {SelectedLocation.Id} has no IKEV2 hostnames. Falling back to OpenVPN...");
                    }

                    startParams = !(hostnames?.Any() ?? false) ? GetOpenVpnConnectionStartParams(SelectedLocation) : GetRasConnectionStartParams(SelectedLocation);
                }
                else
                {
                    var ipAddresses = SelectedLocation.OpenVpnIpAddresses;
                    if (ipAddresses == null || !ipAddresses.Any())
                    {
                        Log.Warning(LogCat, $"VPN Location {SelectedLocation.Id} has no OpenVpn IP Addresses. Falling back to Ras connection type...");
                    }

                    startParams = !(ipAddresses?.Any() ?? false) ? GetRasConnectionStartParams(SelectedLocation) : GetOpenVpnConnectionStartParams(SelectedLocation);
                }

                // EndConnectAsync surfaces a failed attempt. Cancellation messages are dropped,
                // the same way the ConnectError handler drops them.
                _vpnController.ConnectAsync(startParams, ar =>
                {
                    try
                    {
                        _vpnController.EndConnectAsync(ar);
                    }
                    catch (Exception ex)
                    {
                        if (ex.Message.ToLower().Contains("cancel")) return;
                        ShowConnectionError(ex);
                    }
                });
            }), null, true, null);
        }

        internal static IConnectionStartParams GetRasConnectionStartParams(IVpnServer server)
        {
            // The Random extension picks one hostname, so repeated attempts to the same server may
            // reach different hosts. The type is always Ikev2.
            var host = server.Ikev2Hostnames.Random();
            var conType = ConnectionType.Ikev2;
            return new RasConnectionStartParams(host, conType, server);
        }

        internal static IConnectionStartParams GetOpenVpnConnectionStartParams(IVpnServer server)
        {
            // An address is picked with Random. The port comes from the provider for the
            // configured protocol.
            var ip = server.OpenVpnIpAddresses.Random();
            var protocol = SharedDesktop.Settings.Instance.OpenVpnProtocol;
            var port = AppState.VpnServiceProvider.OpenVpnPort(protocol);

            return new OpenVpnConnectionStartParams(ip, server)
            {
                OpenVpnPort = port,
                Protocol = protocol.ToString().ToLower()
            };
        }

        private void UserRequestedDisconnect()
        {
            // The callback ends the disconnect and logs any failure. Its finally block then runs
            // the kill switch and rating steps even when the disconnect failed.
            Disconnect(ar =>
            {
                try
                {
                    AsyncHelper.EndExecute(ar);
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex);
                }
                finally
                {
                    // In OnConnect mode the kill switch is tied to the connection, so a user
                    // disconnect turns it off.
                    if (SharedDesktop.Settings.Instance.KillswitchMode == KillswitchMode.OnConnect)
                    {
                        DisableKillswitch();
                    }
                    if (UIState.Instance.SplitTestInfo.ShowVpnAddonRatingLightBox)
                    {
                        // The rating lightbox needs the split-test flag and a connected duration
                        // of at least five minutes.
                        if (_vpnController.ConnectedDuration.TotalMinutes >= 5)
                        {
                            MainWindowViewModel.Instance.ShowPostCleanLightbox(true, "Secure VPN");
                        }
                    }
                }
            });
        }

        private void Disconnect(AsyncCallback callback = null)
        {
            try
            {
                // The callback is optional. Exceptions thrown while starting the disconnect are
                // logged, not rethrown.
                _vpnController.DisconnectAsync(callback);
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
            }
        }

        public bool EnableKillswitch(bool forceNewConfig = false)
        {
            // Returns false only on an unsupported platform, or when the switch is already on and
            // not forced. Otherwise it returns true, even when the IPC call throws.
            if (!CheckKillswitchSupported())
            {
                return false;
            }

            if (IsKillswitchEnabled && !forceNewConfig)
            {
                Log.Info(LogCat, "Killswitch already enabled");
                return false;
            }

            // Set before the IPC call, and cleared in ReceiveKillswitchEnabledIpcResult or in the
            // catch below.
            IsUpdatingKillswitchState = true;
            Log.Info(LogCat, $"Enable killswitch {nameof(forceNewConfig)}: {forceNewConfig}");
            try
            {
                KillswitchHelper.EnableKillswitch(forceNewConfig, ReceiveKillswitchEnabledIpcResult);
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
                IsUpdatingKillswitchState = false;
            }

            return true;
        }

        /// <summary>
        /// Signature of KillswitchStatusChanged: it receives the new flag value.
        /// </summary>
        public delegate void KillswitchStatus(bool isEnabled);

        /// <param name="isForceful">Whether the killswitch should perform the operation even if it thinks it is already in that state</param>
        public bool DisableKillswitch(bool isForceful = false)
        {
            if (!CheckKillswitchSupported())
            {
                return false;
            }

            // Has the same return rules as EnableKillswitch. isForceful skips only the
            // already-disabled check.
            if (!IsKillswitchEnabled && !isForceful)
            {
                Log.Info(LogCat, "Killswitch already disabled");
                return false;
            }

            IsUpdatingKillswitchState = true;
            Log.Info(LogCat, $"Disabling killswitch isForceful: {isForceful}");
            try
            {
                // The service call runs inside the IPC delegate. CheckKillswitchIpcResult is the
                // completion callback, and it clears IsUpdatingKillswitchState.
                IpcClients.Invoke<IVpnService>(service =>
                {
                    var result = service.Wrapper().DisableKillswitch();
                    if (result.ErrorCode == 0)
                    {
                        SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                        {
                            // The local flag only changes after the service reports ErrorCode 0,
                            // and it is set on the dispatcher.
                            IsKillswitchEnabled = false;
                        });

                        return;
                    }

                    //in case of failure query the status again.
                    RefreshKillswitchStatus();

                    //get error message now.
                    if (IsKillswitchEnabled)
                    {
                        // On a nonzero ErrorCode the status is queried again. If the flag still
                        // reads enabled, the code and message are shown.
                        var error =L._i("Unable To Disable Killswitch{0}{0}{1}::{2}", () => L.args(Environment.NewLine, result.ErrorCode, result.ErrorMessage));
                        MainWindowViewModel.Instance.ShowErrorLightbox(error);
                    }
                }, CheckKillswitchIpcResult, true, false, false);
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
                IsUpdatingKillswitchState = false;
            }

            return true;
        }

        private void ReceiveKillswitchEnabledIpcResult(IAsyncResult ar)
        {
            try
            {
                // EndEnableKillswitch surfaces a failure, in which case the real state is queried
                // instead of assuming enabled. finally always re-enables the toggle.
                KillswitchHelper.EndEnableKillswitch(ar);
                SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                {
                    IsKillswitchEnabled = true;
                });
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
                RefreshKillswitchStatus();
            }
            finally
            {
                IsUpdatingKillswitchState = false;
            }
        }

        private void CheckKillswitchIpcResult(IAsyncResult ar)
        {
            try
            {
                // Ends the disable call. An exception triggers a status query, and finally
                // re-enables the toggle.
                IpcClients.EndInvoke(ar);
            }
            catch (Exception ex)
            {
                Log.Exception("RefreshKillswitchStatus", ex);
                RefreshKillswitchStatus();
            }
            finally
            {
                IsUpdatingKillswitchState = false;
            }
        }

        public void RefreshKillswitchStatus(Action callback = null)
        {
            if (!CheckKillswitchSupported())
            {
                return;
            }

            IpcClients.Invoke<IVpnService>(service =>
            {
                // The flag takes the service's IsEnabled even when ErrorCode is nonzero; the error
                // is only logged.
                var result = service.Wrapper().IsKillswitchEnabled();

                SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                {
                    IsKillswitchEnabled = result.IsEnabled;
                });

                if (result.ErrorCode != 0)
                {
                    // We don't want to force the user to close the app when this fails
                    // It doesn't feature heavily in how we load so just report the error
                    // and reset the values
                    Log.Error("RefreshKillswitchStatus", "Killswitch status check failed (" + result.ErrorMessage + ")");
                }

            }, ar =>
            {
                try
                {
                    IpcClients.EndInvoke(ar);
                }
                catch (Exception ex)
                {
                    Log.Exception("RefreshKillswitchStatus", ex);
                }
                finally
                {
                    // The callback runs in finally, so it fires after every completion, including
                    // failed ones. PostUpdateKillswitchCheckAsync relies on it.
                    callback?.Invoke();
                }
            }, true, false, false);
        }

        private bool CheckKillswitchSupported()
        {
            // tried to enable/disable before Windows 7
            // this shouldn't be able to happen however so best to fail silently
            if (!KillswitchSupportedPlatform)
            {
                // Forcing the flag false raises its notifications and KillswitchStatusChanged.
                IsKillswitchEnabled = false;
                return false;
            }

            return true;
        }

        public void PostUpdateKillswitchCheckAsync(int notificationDelayMs)
        {
            // Only accounts with VPN get the check. The status is refreshed first, so the decision
            // uses the service's value.
            if (!Account.Instance.HasVpn)
            {
                return;
            }

            try
            {
                RefreshKillswitchStatus(() =>
                {
                    if (ShouldNotificationBeDisplayed())
                    {
                        // The condition is checked again after the delay, so connecting during the
                        // wait suppresses the notification. The sleep runs in the IPC completion
                        // callback.
                        Sleeper.Sleep(notificationDelayMs);
                        if (ShouldNotificationBeDisplayed())
                        {
                            ShowPostUpdateKillswitchNotification();
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
            }

            bool ShouldNotificationBeDisplayed()
            {
                return IsKillswitchEnabled && !IsConnected;
            }
        }

        public void ShowPostUpdateKillswitchNotification()
        {
            var onClickCallback = new Action(() =>
            {
                // A click opens and focuses the main window and switches it to this VPN page, all
                // through the dispatcher.
                SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                {
                    MainWindowViewModel.OpenMainWindowAndBringIntoFocus(true);
                    MainWindowViewModel.Instance.CurrentView = NavItemVm;
                });
            });

            NotificationHelper.Instance.VpnKillswitchEnabledPostUpdate(onClickCallback);
        }

        protected virtual void OnKillswitchStatusChanged()
        {
            // Handlers receive the flag value at the time of raising.
            KillswitchStatusChanged?.Invoke(IsKillswitchEnabled);
        }
    }
}
