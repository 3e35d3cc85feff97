using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Branding.Desktop;
using CyleRia;
using CyleRia.Api;
using CyleRia.User;
using Engine.Win;
using Engine.Win.ipc;
using Engine.Win.ipc.VPN;
using GUI.Win.Util;
using GUI.Win.ViewModel;
using Localization;
using Security.Tests.CyleRia;
using SharedDesktop;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.Info;
using Utilizr.Rest;
using Xunit;
using static Engine.Win.SSApp;

namespace Security.Tests.EngineWin
{
    /// <summary>
    /// The GUI's state against the stand-in account and VPN APIs, as the GUI calls it.
    /// </summary>
    public class AppStateTests : IDisposable
    {
        private readonly string _apiUrl = Loadable<Config>.Instance.ApiServiceUrl;

        public AppStateTests()
        {
            Loadable<Config>.Instance.ApiServiceUrl = StandIn.Url + "api/";
            AppState.LogOut(doReset: true);
        }

        public void Dispose()
        {
            AppState.LogOut(doReset: true);
            Loadable<Config>.Instance.ApiServiceUrl = _apiUrl;
        }

        private static string SignUp(bool requestTrial = false)
        {
            var email = $"{Guid.NewGuid():N}@example.com";
            AppState.EndCreateAccount(AppState.CreateAccountAsync("Test User", email, StandIn.Password, requestTrial, 14, null));
            return email;
        }

        /// <summary>
        /// Records the name of each AppState event raised while the test runs.
        /// </summary>
        private static List<string> Heard(Action test)
        {
            var heard = new List<string>();
            var handlers = typeof(AppState).GetEvents().Select(e => (Event: e, Handler: (EventHandler)((s, a) => { lock (heard) heard.Add(e.Name); }))).ToList();
            handlers.ForEach(h => h.Event.AddEventHandler(null, h.Handler));
            try
            {
                test();
            }
            finally
            {
                handlers.ForEach(h => h.Event.RemoveEventHandler(null, h.Handler));
            }
            return heard;
        }

        [Fact]
        public void SignUp_LogOut_AndSignIn_KeepTheAccount_AndRaiseItsEvents_AWrongPasswordSignsNobodyIn()
        {
            StandIn.Server.Accounts.TrialDaysOnOffer = 14;
            var toTrial = new[] { nameof(AppState.AccountTypeChanged), nameof(AppState.AccountSwitchedFreeToTrial), nameof(AppState.TotalPasswordConfigureChanged), nameof(AppState.AccountDataUpdated) };
            string email = null;

            Assert.Equal(toTrial, Heard(() => email = SignUp(requestTrial: true)));
            Assert.True(AppState.IsLoggedIn && Account.Instance.IsEvaluationTrialAndNotExpired);
            Assert.Equal(email, Details.Instance.EmailAddress);

            Assert.Equal(new[] { nameof(AppState.LoggedOut) }, Heard(() => AppState.LogOut(doReset: true)));
            Assert.False(AppState.IsLoggedIn);
            Assert.Null(Account.Instance.PlanCode);

            var wrong = Assert.Throws<ApiException>(() => AppState.EndLoginAsync(AppState.LoginAsync(email, "wrong horse", null)));
            Assert.Equal(401, wrong.StatusCode);
            Assert.False(AppState.IsLoggedIn);

            Assert.Equal(toTrial, Heard(() => AppState.EndLoginAsync(AppState.LoginAsync(email, StandIn.Password, null))));
            Assert.True(AppState.IsLoggedIn);
            Assert.Equal(email, Details.Instance.EmailAddress);
            Assert.DoesNotContain(ApiCredentials.Instance.Token().ToUnsecureString(), File.ReadAllText(Path.Combine(AppInfo.DataDirectory, "Cache.dat")));
        }

        [Fact]
        public void BuyingAnAddon_Unpaid_GrantsNothing()
        {
            SignUp();
            var vpn = Loadable<AddonStatus>.Instance.GetAddonWithInAppPurchaseChecks(PlanCodes.Vpn);

            Assert.ThrowsAny<Exception>(() => AppState.AddonManager.BuyAddon(vpn));
            Assert.False(Account.Instance.HasVpn);
        }

        [Fact]
        public void VpnServiceProvider_ListsTheVpnApisServers_HandsThemToVpnLocationList_AndTheLicenceServerRefusesTheDevice()
        {
            SignUp();
            var provider = AppState.VpnServiceProvider;
            var updates = new CountdownEvent(4);
            EventHandler updated = (s, e) => updates.Signal();
            provider.LocationsUpdated += updated;
            try
            {
                // As the VPN page does when it is shown; forced, as another test may have left a fresh list.
                AppState.RequestFreshVpnCredentials();
                provider.RequestServersCheck(true);
                Assert.True(updates.Wait(20000));
            }
            finally
            {
                provider.LocationsUpdated -= updated;
            }

            var servers = provider.CurrentServers(new[] { "30" }).OrderBy(s => s.SortAscValue).ToList();
            Assert.Equal(new[] { "UNITED KINGDOM", "UNITED STATES", "GERMANY" }, servers.Select(s => s.DisplayNameUpper));
            Assert.True(servers[0].IsNearest && servers[1].IsFavourite);
            // Each region merged from its IKEv2 and OpenVPN lists, and a fresh list not fetched again.
            Assert.Equal(new[] { "gb-lon.vpn.test", "192.0.2.10" }, servers[0].Ikev2Hostnames.Concat(servers[0].OpenVpnIpAddresses));
            Assert.Empty(provider.FetchServersForSchedule());
            Assert.Equal(new[] { "DE", "GB", "US" }, Loadable<VpnLocationList>.Instance.Locations.Select(l => l.CountryCode).OrderBy(c => c));
            var refused = new List<Exception>();
            Assert.False(provider.PreConnectAttempt(refused.Add, false));
            Assert.Equal(403, Assert.IsType<ApiException>(Assert.Single(refused)).StatusCode);

            // Behind the licence check: the connection the VPN page makes for a server once the check has let it through.
            var controller = AppState.VPNController;
            controller.EndConnectAsync(controller.ConnectAsync(VpnViewModel.GetOpenVpnConnectionStartParams(servers[0]), null));
            Assert.Equal("192.0.2.10", controller.CurrentServer());
            // The port is the servers' for the chosen protocol (udp), not the chosen server's (tcp 443); on a legacy VPN
            // account, whose settings page offers the choice, it is the user's.
            int Port() => ((Utilizr.VPN.OpenVpnConnectionStartParams)VpnViewModel.GetOpenVpnConnectionStartParams(servers[1])).OpenVpnPort;
            Assert.Equal(1194, Port());
            var settings = Loadable<SharedDesktop.Settings>.Instance;
            Account.Instance.VpnWindscribeExpiry = DateTime.UtcNow.AddDays(1).ToUnixTimestamp();
            settings.VpnConnectionType = Utilizr.VPN.ConnectionType.OpenVPN;
            settings.OpenVpnPort = 54783;
            try
            {
                Assert.Equal(54783, Port());
            }
            finally
            {
                settings.VpnConnectionType = Utilizr.VPN.ConnectionType.Ikev2;
                settings.OpenVpnPort = 1194;
            }
            Utilizr.Async.AsyncHelper.EndExecute(controller.DisconnectAsync(null));
        }

        [Fact]
        public void Killswitch_TurnedOnAsTheVpnPageAsks_IsReportedOn_AndTurnedOffReportedOff()
        {
            SignUp();
            SingletonServiceHelper<VpnService, IVpnService, IVpnServiceCallbacks>.StartServer(StringResources.Text147());
            try
            {
                KillswitchHelper.EndEnableKillswitch(KillswitchHelper.EnableKillswitch(false));
                KillswitchStateResult on = null, off = null;
                KillswitchResult disabled = null;
                IpcClients.EndInvoke(IpcClients.Invoke<IVpnService>(v =>
                {
                    on = v.Wrapper().IsKillswitchEnabled();
                    disabled = v.Wrapper().DisableKillswitch();
                    off = v.Wrapper().IsKillswitchEnabled();
                }));
                Assert.Equal((true, 0, false), (on.IsEnabled, disabled.ErrorCode, off.IsEnabled));
            }
            finally { SingletonServiceHelper<VpnService, IVpnService, IVpnServiceCallbacks>.StopServer(); }
        }

        [Fact]
        public void ScanScheduler_RaisesTheScheduledScanOnceItsIntervalHasPassed_CountingFromWhenItLastCameDue()
        {
            var settings = Loadable<SharedDesktop.Settings>.Instance;
            settings.ScheduledScanInterval = ScheduledScanInterval.Weekly;
            settings.ScheduledScanType = ScheduledScanType.Full;
            settings.ScheduledScanLastDueUtc = DateTime.MinValue;
            var due = new List<ScheduledScanType>();
            Action<ScheduledScanType> heard = due.Add;
            AppState.ScanScheduler.ScanDue += heard;
            try
            {
                var start = DateTime.UtcNow;
                AppState.ScanScheduler.CheckSchedule(start);
                AppState.ScanScheduler.CheckSchedule(start.AddDays(6));
                Assert.Empty(due);

                AppState.ScanScheduler.CheckSchedule(start.AddDays(7));
                AppState.ScanScheduler.CheckSchedule(start.AddDays(13));
                Assert.Equal(ScheduledScanType.Full, Assert.Single(due));
            }
            finally
            {
                AppState.ScanScheduler.ScanDue -= heard;
                settings.ScheduledScanInterval = ScheduledScanInterval.Never;
            }
        }
    }
}
