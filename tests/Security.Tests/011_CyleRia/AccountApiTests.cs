using System;
using System.IO;
using System.Linq;
using Branding.Desktop;
using CyleRia;
using CyleRia.Api;
using CyleRia.Api.Requests;
using CyleRia.User;
using Utilizr;
using Utilizr.Info;
using Utilizr.Rest;
using Xunit;

namespace Security.Tests.CyleRia
{
    public class AccountApiTests
    {
        [Fact]
        public void SignIn_AfterSignUp_KeepsTokenEncryptedInCredentials_AndWrongPasswordIs401()
        {
            var email = StandIn.SignUp().EmailAddress;
            var client = new APIClient(StandIn.Url + "api/", StandIn.AppVersion, anonymousRequestsOnly: true);
            var auth = new AuthRequest { password = StandIn.Password, deviceName = "test" };
            auth.GenerateVerify(Config.Instance.AuthHash, email);

            var reply = client.ExecuteRequest(auth);

            var token = client.Token.ToUnsecureString();
            Assert.Equal(reply.Result.token, token);
            Assert.Matches("^[0-9a-f]{32}$", token);
            Assert.Equal(email, client.EmailAddress);

            ApiCredentials.Instance.Token(token);
            Details.UpdateEmail(client.EmailAddress);
            ApiCredentials.ReloadInstance();
            Assert.Equal(token, ApiCredentials.Instance.Token().ToUnsecureString());
            Assert.DoesNotContain(token, File.ReadAllText(Path.Combine(AppInfo.DataDirectory, "Cache.dat")));
            Assert.Equal(email, new APIClient(StandIn.Url + "api/", StandIn.AppVersion).EmailAddress);

            var wrong = new AuthRequest { password = "wrong horse" };
            wrong.GenerateVerify(Config.Instance.AuthHash, email);
            Assert.Equal(401, Assert.Throws<ApiException>(() => client.ExecuteRequest(wrong)).StatusCode);
        }

        [Fact]
        public void SignedQueries_AnswerFromTheAccount_AndNeedAToken()
        {
            StandIn.Server.Accounts.TrialDaysOnOffer = 14;
            var client = StandIn.SignUp(requestTrial: true);

            var plan = client.ExecuteRequest(new GetPlanRequest()).Result;
            Assert.True(Account.IsPlanCodeRealTrial(plan.planCode));
            Assert.InRange(plan.expiry, DateTime.UtcNow.AddDays(13.9), DateTime.UtcNow.AddDays(14));
            Assert.Equal(14, client.ExecuteRequest(new GetUserTrialRequest()).Result.days);
            Assert.False(client.ExecuteRequest(new CheckDeviceLicenceRequest()).Result.status);
            var vpnAddon = client.ExecuteRequest(new GetAddonsRequest()).Result.Addons.Values.Single(a => a.PlanCode == PlanCodes.Vpn);
            Assert.True(!vpnAddon.UserHasAddon && vpnAddon.UserCanBuy);

            var anonymous = new APIClient(StandIn.Url + "api/", StandIn.AppVersion, anonymousRequestsOnly: true) { HardwareId = "test-hardware" };
            Assert.Throws<ArgumentException>(() => anonymous.ExecuteRequest(new GetPlanRequest()));
        }

        [Fact]
        public void AccountAndDetails_SurviveSaveAndReload()
        {
            Account.Instance.PlanCode = PlanCodes.RealtimeProtection;
            Account.Instance.PlanExpires = DateTime.UtcNow.AddDays(30);
            Account.Instance.VpnUpsellActive = true;
            Account.Instance.ApcKey("apc-key");
            Account.SaveInstance();
            Details.UpdateEmail("user@example.com");
            Details.Instance.VpnUserLatLongWindscribe = "51.5,-0.12";
            Details.SaveInstance();

            Account.ReloadInstance();
            Details.ReloadInstance();

            Assert.True(Account.Instance.IsPaidAndNotExpired && Account.Instance.HasVpnAndNotExpired);
            Assert.Equal(30, Account.Instance.DaysUntilExpiry);
            Assert.Equal("apc-key", Account.Instance.ApcKey());
            Assert.Equal("user@example.com", Details.Instance.EmailAddress);
            Assert.Equal(51.5, Details.Instance.VpnUserLocation.Latitude);
        }
    }
}
