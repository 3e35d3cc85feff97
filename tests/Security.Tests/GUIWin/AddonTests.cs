using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Branding.Desktop;
using CyleRia;
using CyleRia.Api.Requests;
using CyleRia.User;
using GUI.Win.Util;
using GUI.Win.ViewModel;
using Security.Tests.CyleRia;
using Utilizr;
using Xunit;
using static Engine.Win.SSApp;

namespace Security.Tests.GUIWin
{
    /// <summary>
    /// The restriction check that an add-on's page runs before its feature (the check shows its lightbox through WPF, so
    /// its decision is called here), against the stand-in account API.
    /// </summary>
    public class AddonTests : IDisposable
    {
        private readonly string _apiUrl = Loadable<Config>.Instance.ApiServiceUrl;

        /// <summary>
        /// The VPN page's add-on state, read through the page's own members (the page is built only under WPF), and the
        /// lightboxes the check opens on it.
        /// </summary>
        private class VpnPage : IAddonViewModel
        {
            private readonly VpnViewModel _page = (VpnViewModel)FormatterServices.GetUninitializedObject(typeof(VpnViewModel));
            public readonly List<string> Shown = new List<string>();
            public bool AllowedOnFree => _page.AllowedOnFree;
            public bool AllowedOnTrial => _page.AllowedOnTrial;
            public bool AllowedOnExpiredTrial => _page.AllowedOnExpiredTrial;
            public string AddonPlanCode => _page.AddonPlanCode;
            public bool HasAddon => _page.HasAddon;
            public bool HasAddonExpired => _page.HasAddonExpired;
            public bool HasOrderedAddonWithin24Hours => _page.HasOrderedAddonWithin24Hours;
            public SS_URL_ORIGIN InAppPurchaseTrackingBought => _page.InAppPurchaseTrackingBought;
            public SS_URL_ORIGIN InAppPurchaseTrackingFailed => _page.InAppPurchaseTrackingFailed;
            public SS_URL_ORIGIN InAppPurchaseTrackingStillProcessing => _page.InAppPurchaseTrackingStillProcessing;
            public void ShowFreeUserPaywallLightBox(Action closeCallback) => Shown.Add("free paywall");
            public void ShowTrialUserPaywallLightBox(Action closeCallback) => Shown.Add("trial paywall");
            public void ShowInAppUpgradeLightBox(Addon addon, Action closedCallback) => Shown.Add("in-app purchase " + addon.PlanCode);
            public void ShowPremiumFeatureUpgradeLightBox(Action closedCallback) => Shown.Add("upgrade");
            public void ShowAddonExpiredLightBox(Action closedCallback) => Shown.Add("expired");
            public void SetAddonOrderedTimestamp() => _page.SetAddonOrderedTimestamp();
            public void ShowOrderPendingLightbox(Action closedCallback) => Shown.Add("order pending");
        }

        public AddonTests()
        {
            Loadable<Config>.Instance.ApiServiceUrl = StandIn.Url + "api/";
            AppState.LogOut(doReset: true);
        }

        public void Dispose()
        {
            AppState.LogOut(doReset: true);
            Loadable<Config>.Instance.ApiServiceUrl = _apiUrl;
        }

        [Fact]
        public void APaidAccountWithoutTheVpnAddon_IsOfferedItsPurchaseInTheApp()
        {
            AppState.EndCreateAccount(AppState.CreateAccountAsync("Test User", $"{Guid.NewGuid():N}@example.com", StandIn.Password, false, 14, null));
            var vpn = new VpnPage();
            UserEnvironment.RestrictionPaywall(vpn)?.Invoke();
            // Behind the billing check: a paid plan of a brand that sells the VPN as an add-on.
            Account.Instance.PlanCode = PlanCodes.RealtimeProtection;
            Account.Instance.PlanExpires = DateTime.UtcNow.AddDays(30);
            Account.Instance.VpnIsUpsellForBrand = true;
            Account.SaveInstance();
            UserEnvironment.RestrictionPaywall(vpn)?.Invoke();

            Assert.Equal(new[] { "free paywall", "in-app purchase " + PlanCodes.Vpn }, vpn.Shown);
        }
    }
}
