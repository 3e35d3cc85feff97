using System;
using Branding.Desktop;
using CyleRia;
using CyleRia.Api;
using CyleRia.Api.Requests;
using CyleRia.User;
using Engine.Win.Vpn;
using GetText;
using SharedDesktop;
using SharedDesktop.Vpn;
using Utilizr;
using Utilizr.Async;
using Action = System.Action;
using Utilizr.Conversion;
using Utilizr.Logging;
using Utilizr.VPN;

namespace Engine.Win
{
    /// <summary>
    /// The application: its version and its state.
    /// </summary>
    public class SSApp
    {
        public static readonly string VERSION_STRING = typeof(SSApp).Assembly.GetName().Version.ToString();

        /// <summary>
        /// The GUI's state: the account, signed in through the account API and kept in CyleRia's ApiCredentials, Details and
        /// Account, with events for each change of the account's state; its add-ons, the VPN, the scan schedule, the
        /// notifications and the brand's web pages.
        /// </summary>
        public static class AppState
        {
            private const string LogCat = "app-state";

            /// <summary>
            /// Whether the user is signed in to the account.
            /// </summary>
            public static bool IsLoggedIn => Loadable<ApiCredentials>.Instance.IsLoggedIn;

            /// <summary>
            /// Takes up the user's language. No translation catalogues ship, so the texts stay in English.
            /// </summary>
            public static void SetLanguage()
            {
                Log.Info(LogCat, "Language: " + L.CurrentLanguage);
            }

            private static readonly object _lock = new object();
            private static APIClient _apiClient;
            private static VpnServiceProvider _vpnServiceProvider;
            private static Action _vpnServiceProviderInitialised;
            private static readonly Lazy<ScanScheduler> _scanScheduler = new Lazy<ScanScheduler>(() => new ScanScheduler());

            public static event EventHandler LoggedOut;
            /// <summary>
            /// The plan, whether it is paid or whether it has expired changed.
            /// </summary>
            public static event EventHandler AccountTypeChanged;
            public static event EventHandler AccountSwitchedFreeToTrial;
            public static event EventHandler AccountUpgradedToPaid;
            /// <summary>
            /// An expired plan is in force again.
            /// </summary>
            public static event EventHandler AccountReactivated;
            public static event EventHandler ApcKeyChanged;
            public static event EventHandler ApcMaxChanged;
            /// <summary>
            /// This device now holds one of the account's licences.
            /// </summary>
            public static event EventHandler DeviceLicenced;
            /// <summary>
            /// The account's state was fetched anew.
            /// </summary>
            public static event EventHandler AccountDataUpdated;
            public static event EventHandler TotalPasswordConfigureChanged;
            /// <summary>
            /// The VPN service now answers from another host, so its servers may differ.
            /// </summary>
            public static event EventHandler VpnServiceProviderChanged;

            /// <summary>
            /// The account API's client (Config.ApiServiceUrl) with the kept credentials; a new one after each logout.
            /// </summary>
            public static APIClient APIClient
            {
                get
                {
                    lock (_lock)
                        return _apiClient ?? (_apiClient = new APIClient(Loadable<Config>.Instance.ApiServiceUrl, new Version(VERSION_STRING)));
                }
            }

            public static AddonManager AddonManager { get; } = new AddonManager();

            public static NotificationManager NotificationManager { get; } = new NotificationManager();

            /// <summary>
            /// Made on first use, so that only the process that runs the scans looks at the schedule.
            /// </summary>
            public static ScanScheduler ScanScheduler => _scanScheduler.Value;

            public static IVPNController VPNController { get; } = new VpnController();

            public static WebsiteLinks WebsiteLinks { get; } = new WebsiteLinks();

            /// <summary>
            /// Null until the account API has named the VPN service's host, which needs a signed-in account.
            /// </summary>
            public static IVpnServiceProvider VpnServiceProvider
            {
                get
                {
                    if (_vpnServiceProvider == null && IsLoggedIn)
                        InitialiseVpnServiceProvider(false);
                    return _vpnServiceProvider;
                }
            }

            /// <summary>
            /// Runs the action once the VPN service provider is there: now, or when it comes.
            /// </summary>
            public static void VpnServieProviderInitialised(Action action)
            {
                lock (_lock)
                {
                    if (_vpnServiceProvider == null)
                    {
                        _vpnServiceProviderInitialised += action;
                        return;
                    }
                }
                action();
            }

            /// <summary>
            /// Makes the VPN service provider for the host the account API names (fetched again with fetchHost, else
            /// the one kept in VpnSecrets), or points it at that host. A failure is logged and leaves it as it was.
            /// </summary>
            private static void InitialiseVpnServiceProvider(bool fetchHost)
            {
                try
                {
                    var secrets = Loadable<VpnSecrets>.Instance;
                    var host = secrets.GetDalrotiaVpnDomain();
                    if (fetchHost || string.IsNullOrEmpty(host) || host == "_INVALID_")
                    {
                        host = APIClient.ExecuteRequest(new GetDalrotiaHostRequest()).Result.Host;
                        secrets.SetDalrotiaVpnDomain(host);
                        secrets.HostUpdatedUtc = DateTime.UtcNow.ToUnixTimestamp();
                        Loadable<VpnSecrets>.SaveInstance();
                    }

                    Action initialised = null;
                    var changed = false;
                    lock (_lock)
                    {
                        if (_vpnServiceProvider == null)
                        {
                            _vpnServiceProvider = new VpnServiceProvider(host);
                            initialised = _vpnServiceProviderInitialised;
                            _vpnServiceProviderInitialised = null;
                        }
                        else
                        {
                            changed = _vpnServiceProvider.UseHost(host);
                        }
                    }
                    initialised?.Invoke();
                    if (changed)
                        VpnServiceProviderChanged?.Invoke(null, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex, "No VPN service");
                }
            }

            public static IAsyncResult LoginAsync(string email, string password, AsyncCallback callback)
            {
                return AsyncHelper.BeginExecute(() => Login(email, password), callback);
            }

            /// <summary>
            /// Throws what the sign-in threw: ApiException with 401 for a wrong email or password.
            /// </summary>
            public static void EndLoginAsync(IAsyncResult result) => AsyncHelper.EndExecute(result);

            private static void Login(string email, string password)
            {
                var request = new AuthRequest { password = password, deviceName = Environment.MachineName, affiliateTracking = Loadable<Details>.Instance.affiliateTracking };
                request.GenerateVerify(Loadable<Config>.Instance.AuthHash, email);
                APIClient.ExecuteRequest(request);
                SignedIn();
            }

            public static IAsyncResult CreateAccountAsync(string name, string email, string password, bool requestTrial, int requestTrialLength, AsyncCallback callback)
            {
                return AsyncHelper.BeginExecute(() => CreateAccount(name, email, password, requestTrial, requestTrialLength), callback);
            }

            public static void EndCreateAccount(IAsyncResult result) => AsyncHelper.EndExecute(result);

            private static void CreateAccount(string name, string email, string password, bool requestTrial, int requestTrialLength)
            {
                var client = APIClient;
                var challenge = client.ExecuteRequest(new GetAccountChallengeRequest()).Result.challengeToken;
                client.ExecuteRequest(new CreateAccountRequest
                {
                    name = name,
                    email = email,
                    password = password,
                    challengeToken = challenge,
                    language = L.CurrentLanguage,
                    requestTrial = requestTrial,
                    requestTrialLength = requestTrialLength,
                    affiliateTracking = Loadable<Details>.Instance.affiliateTracking,
                });
                Loadable<Details>.Instance.Name = name;
                SignedIn();
            }

            /// <summary>
            /// Keeps the token the client was given, takes up the account's state and readies the VPN service.
            /// </summary>
            private static void SignedIn()
            {
                var client = APIClient;
                Loadable<ApiCredentials>.Instance.Token(client.Token.ToUnsecureString());
                Details.UpdateEmail(client.EmailAddress);
                Loadable<Details>.SaveInstance();
                Log.Info(LogCat, "Signed in");
                RefreshAccount();
                InitialiseVpnServiceProvider(true);
            }

            /// <summary>
            /// Forgets the account's credentials and state on this device; doReset forgets the user's details too.
            /// </summary>
            public static void LogOut(bool doReset = false)
            {
                lock (_lock)
                    _apiClient = null;
                var credentials = Loadable<ApiCredentials>.Instance;
                credentials.EncryptedToken = null;
                credentials.EncryptedSSOToken = null;
                Loadable<ApiCredentials>.SaveInstance();
                _vpnServiceProvider?.ClearForAuthFailure();
                new Account().Save(nameof(LogOut));
                Loadable<Account>.ReloadInstance();
                Loadable<AddonStatus>.Instance.Update(null);
                if (doReset)
                {
                    new Details().Save(nameof(LogOut));
                    Loadable<Details>.ReloadInstance();
                }
                Log.Info(LogCat, "Logged out" + (doReset ? ", details reset" : ""));
                LoggedOut?.Invoke(null, EventArgs.Empty);
            }

            /// <summary>
            /// Fetches the account's plan, device licence, password product and add-ons from the account API into
            /// Account and AddonStatus, and raises the events for what changed.
            /// </summary>
            internal static void RefreshAccount()
            {
                var client = APIClient;
                var account = Loadable<Account>.Instance;
                var was = (account.PlanCode, account.IsPaid, account.IsExpired, Free: account.IsFreeScanTrial && !account.IsEvaluationTrial,
                           account.DeviceIsLicenced, ApcKey: account.ApcKey(), account.ApcMax, account.TotalPasswordConfigured);

                var plan = client.ExecuteRequest(new GetPlanRequest()).Result;
                account.PlanName = plan.name;
                account.PlanCode = plan.planCode;
                account.PlanExpires = plan.expiry;
                account.DiscountPercentage = (int)plan.discountPercentage;
                account.AntivirusUpsellActive = plan.TotalAvUpsellActive;
                account.AntivirusUpsellExpired = plan.TotalAvUpsellExpired;
                account.AntivirusUpsellExpiryTimestamp = plan.TotalAvUpsellExpiry;
                account.PasswordExtensionUpsellActive = plan.TotalPasswordUpsellActive;
                account.PasswordExtensionUpsellExpired = plan.TotalPasswordUpsellExpired;
                account.VpnIsUpsellForBrand = plan.VpnIsUpsell;
                account.VpnUpsellActive = plan.VpnUpsellActive;
                account.VpnUpsellExpired = plan.VpnUpsellExpired;
                account.VpnDiscountPercentage = (int)plan.VpnDiscountPercentage;
                account.AdBlockIsUpsellForBrand = plan.AdblockIsUpsell;
                account.AdBlockUpsellActive = plan.AdblockUpsellActive;
                account.AdBlockUpsellExpired = plan.AdblockUpsellExpired;
                account.AdBlockDiscountPercentage = (int)plan.AdblockDiscountPercentage;
                account.PwdVaultIsUpsellForBrand = plan.PwdVaultIsUpsell;
                account.PwdVaultUpsellActive = plan.PwdVaultUpsellActive;
                account.PwdVaultUpsellExpired = plan.PwdVaultUpsellExpired;
                account.PwdVaultDiscountPercentage = (int)plan.PwdVaultDiscountPercentage;
                account.IdProtectIsUpsellForBrand = plan.IdProIsUpsell;
                account.IdProtectUpsellActive = plan.IdProUpsellActive;
                account.IdProtectUpsellExpired = plan.IdProUpsellExpired;
                account.IdProtectDiscountPercentage = (int)plan.IdProDiscount;
                account.PreRenewalEligible = plan.PreRenewalEligible;
                account.PreRenewalDiscount = (int)plan.PreRenewalDiscount;
                account.CanUseAuc = plan.AucEnabled;
                account.DeviceIsLicenced = client.ExecuteRequest(new CheckDeviceLicenceRequest()).Result.status;
                var totalPassword = client.ExecuteRequest(new GetTotalPasswordRequest()).Result;
                account.TotalPasswordConfigured = totalPassword.IsConfigured;
                account.TotalPasswordPurchased = totalPassword.Purchased?.ToUnixTimestamp() ?? 0;
                account.Save(nameof(RefreshAccount));
                Loadable<AddonStatus>.Instance.Update(client.ExecuteRequest(new GetAddonsRequest()).Result.Addons);

                if (was.PlanCode != account.PlanCode || was.IsPaid != account.IsPaid || was.IsExpired != account.IsExpired)
                    Raise(AccountTypeChanged, nameof(AccountTypeChanged));
                if (was.Free && account.IsEvaluationTrial)
                    Raise(AccountSwitchedFreeToTrial, nameof(AccountSwitchedFreeToTrial));
                if (!was.IsPaid && account.IsPaid)
                    Raise(AccountUpgradedToPaid, nameof(AccountUpgradedToPaid));
                if (was.PlanCode != null && was.IsExpired && !account.IsExpired)
                    Raise(AccountReactivated, nameof(AccountReactivated));
                if (was.ApcKey != account.ApcKey())
                    Raise(ApcKeyChanged, nameof(ApcKeyChanged));
                if (was.ApcMax != account.ApcMax)
                    Raise(ApcMaxChanged, nameof(ApcMaxChanged));
                if (!was.DeviceIsLicenced && account.DeviceIsLicenced)
                    Raise(DeviceLicenced, nameof(DeviceLicenced));
                if (was.TotalPasswordConfigured != account.TotalPasswordConfigured)
                    Raise(TotalPasswordConfigureChanged, nameof(TotalPasswordConfigureChanged));
                Raise(AccountDataUpdated, nameof(AccountDataUpdated));
            }

            private static void Raise(EventHandler handler, string name)
            {
                Log.Info(LogCat, name);
                handler?.Invoke(null, EventArgs.Empty);
            }

            /// <summary>
            /// Takes up the length of the account's evaluation trial; a failure is logged.
            /// </summary>
            public static void RefreshTrialDetails()
            {
                try
                {
                    Loadable<Account>.Instance.EvaluationLength = APIClient.ExecuteRequest(new GetUserTrialRequest()).Result.days;
                    Loadable<Account>.SaveInstance();
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex, "The trial's details were not refreshed");
                }
            }

            /// <summary>
            /// Fetches the account's VPN token; nothing while there is no VPN service.
            /// </summary>
            public static void RequestFreshVpnCredentials()
            {
                VpnServiceProvider?.RequestFreshVpnCredentials();
            }
        }
    }
}
