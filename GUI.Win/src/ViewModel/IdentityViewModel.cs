using System;
using System.Windows;
using System.Windows.Input;
using Branding.Desktop;
using static Engine.Win.SSApp;
using GetText;
using CyleRia;
using CyleRia.Api.Requests;
using CyleRia.User;
using SharedDesktop;
using SharedDesktop.Website;
using Utilizr.Async;
using Utilizr.Logging;
using Utilzr.WPF;
using Utilzr.WPF.Util;
using Action = System.Action;

namespace GUI.Win.ViewModel
{
    /// <summary>
    /// The identity protection page (shown to eligible accounts): the account's identity-protection status from the
    /// account API (IdProtectStatus) and its management on the website; an add-on of the account.
    /// </summary>
    public class IdentityViewModel : ParentViewModel, INavigationProvider, IRestrictedViewModel
    {
        private const string StaticLogCat = nameof(IdentityViewModel);
        private static IdentityViewModel _instance;
        public static IdentityViewModel Instance => _instance ?? (_instance = new IdentityViewModel());

        public NavigationItemViewModel NavItemVm { get; }

        /// <summary>
        /// Never assigned, so all three stay false.
        /// </summary>
        public bool AllowedOnFree { get; }
        public bool AllowedOnTrial { get; }
        public bool AllowedOnExpiredTrial { get; }

        public ITranslatable Title { get; } = L._i("Identity Protection");
        public ITranslatable Message => !IdProtectStatus.Instance.ExperianData.EnrollmentComplete
            ? L._i("Watch your credit and identity: finish your enrollment to start monitoring.")
            : L._ip("Your identity is monitored. You have {0} unread alert.", "Your identity is monitored. You have {0} unread alerts.",
                () => IdProtectStatus.Instance.ExperianData.UnreadAlerts, () => L.args(IdProtectStatus.Instance.ExperianData.UnreadAlerts));
        public ITranslatable ManageText { get; } = L._i("Manage");

        public ICommand ManageCommand { get; }

        protected IdentityViewModel()
        {
            NavItemVm = new NavigationItemViewModel("Identity", L._i("Identity Protection"), L._i("Watch your credit and identity"), NavCategory.Security, true, "identity");
            NavItemVm.View = new LazyUI(() => new View.Identity { DataContext = this });
            // The status is fetched again each time the page is about to be shown.
            NavItemVm.PreNavItemShown = RefreshStatus;
            ManageCommand = new RelayCommand(o => Manage());
            // Message is computed from IdProtectStatus on every read, so it must be re-raised
            // whenever the status is saved, or the page keeps the old enrollment and alert text.
            IdProtectStatus.Instance.Saved += (s, e) => OnPropertyChanged(nameof(Message));
            // A locale change re-raises every translated text.
            L.LocaleChanged += (s, e) => OnPropertyChanged(nameof(Title), nameof(Message), nameof(ManageText));
        }

        /// <summary>
        /// Fetches the account's identity-protection status from the account API and keeps it (IdProtectStatus, whose
        /// saving adds the page to the menu of an eligible account); a failure is logged.
        /// </summary>
        public static void RefreshStatus()
        {
            // Logged out, no request is made and the kept status is left as is.
            if (!AppState.IsLoggedIn)
                return;
            AsyncHelper.BeginExecute(() =>
            {
                // Runs on a worker thread, so .Result blocks only that thread; any failure here
                // surfaces in EndExecute below.
                IdProtectStatus.Instance.ExperianData = AppState.APIClient.ExecuteRequest(new GetExperianStatusRequest()).Result;
                // Saved only after a successful fetch; on failure the previously kept status stays
                // in place.
                IdProtectStatus.SaveInstance();
            }, ar =>
            {
                try
                {
                    AsyncHelper.EndExecute(ar);
                }
                catch (Exception ex)
                {
                    Log.Exception(StaticLogCat, ex, "Failed to fetch the identity protection status");
                }
            });
        }

        private void Manage()
        {
            // Without an active add-on the paywall is shown instead of opening the website.
            if (!Account.Instance.HasIdProtectAndNotExpired)
            {
                ShowFreeUserPaywallLightBox(null);
                return;
            }
            AppState.WebsiteLinks.LoginToWebsiteAsync(SS_URL.ID_PROTECT_MANAGE);
        }

        public void ShowFreeUserPaywallLightBox(Action closeCallback)
        {
            // Marshalled onto the UI dispatcher so the paywall can be requested from any thread.
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
            {
                // An expired add-on gets the restore message instead of the upgrade offer.
                if (Account.Instance.IdProtectUpsellExpired)
                {
                    MainWindowViewModel.Instance.ShowAddonExpiredLightbox("Identity", L._i("Identity Protection"), L._i("Cancelled"),
                        L._i("{0} Identity Protection is no longer available until you restore it from within your Member Center.", () => L.args(Config.Instance.BrandDisplayName)),
                        "identity", SS_URL.ID_PROTECT_UPGRADE, SS_URL_ORIGIN.WIN_GUIV2_ID_PROTECT_ADDON_EXPIRED, closeCallback);
                    return;
                }
                MainWindowViewModel.Instance.ShowPremiumFeatureUpgradeLightbox("Identity", L._i("Identity Protection"),
                    L._i("Identity Protection watches your credit and identity and alerts you to changes.{0}{0}Upgrade to access this feature.", () => L.args(Environment.NewLine)),
                    "identity", SS_URL.ID_PROTECT_UPGRADE, SS_URL_ORIGIN.WIN_GUIV2_ID_PROTECT_ADDON_ACCESS_UPGRADE_LIGHTBOX, Account.Instance.IsChildAccount, closeCallback);
            });
        }

        /// <summary>
        /// Trial accounts get the same paywall as free ones.
        /// </summary>
        public void ShowTrialUserPaywallLightBox(Action closeCallback) => ShowFreeUserPaywallLightBox(closeCallback);
    }
}
