using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Branding.Desktop;
using static Engine.Win.SSApp;
using GetText;
using GUI.Win.Model;
using GUI.Win.Util;
using CyleRia;
using CyleRia.User;
using SharedDesktop.Website;
using SystemToolsWindows.WebData;
using SystemToolsWindows.WebData.Implementation;
using Utilizr;
using Utilizr.Async;
using Utilizr.Logging;
using Utilzr.WPF;
using Utilzr.WPF.Util;
using Action = System.Action;

namespace GUI.Win.ViewModel
{
    /// <summary>
    /// The ad blocker page: each browser of the user and the state of the ad-block extension in it (AdBlockProItem over
    /// SystemToolsWindows' web data), and the extension's installation; an add-on of the account.
    /// </summary>
    public class AdBlockViewModel : ParentViewModel, INavigationProvider, IRestrictedViewModel
    {
        private static AdBlockViewModel _instance;
        /// <summary>
        /// Made on first read and then reused.
        /// </summary>
        public static AdBlockViewModel Instance => _instance ?? (_instance = new AdBlockViewModel());

        private List<AdBlockProItem> _browsers = new List<AdBlockProItem>();

        public NavigationItemViewModel NavItemVm { get; }

        /// <summary>
        /// Only trial accounts may open the page; free and expired trial accounts stay false.
        /// </summary>
        public bool AllowedOnFree { get; }
        public bool AllowedOnTrial { get; } = true;
        public bool AllowedOnExpiredTrial { get; }

        public ITranslatable Title { get; } = L._i("AdBlock");
        public ITranslatable Message { get; } = L._i("Block ads, pop-ups and trackers in your browsers with the ad-block extension.");
        public ITranslatable InstallText { get; } = L._i("Install");
        public ITranslatable RefreshText { get; } = L._i("Refresh");

        public List<AdBlockProItem> Browsers
        {
            get => _browsers;
            private set
            {
                _browsers = value;
                OnPropertyChanged(nameof(Browsers));
            }
        }

        public ICommand InstallCommand { get; }
        public ICommand RefreshCommand { get; }

        protected AdBlockViewModel()
        {
            NavItemVm = new NavigationItemViewModel("AdBlock", L._i("AdBlock"), L._i("Block ads and trackers in your browsers"), NavCategory.Security, true, "adblock");
            NavItemVm.View = new LazyUI(() => new View.AdBlock { DataContext = this });
            // The browser list is rebuilt each time the page is about to show.
            NavItemVm.PreNavItemShown = Refresh;
            InstallCommand = new RelayCommand(o => Install(o as AdBlockProItem));
            RefreshCommand = new RelayCommand(o => Refresh());
            // Re-raising makes bindings read each text again in the new language.
            L.LocaleChanged += (s, e) => OnPropertyChanged(nameof(Title), nameof(Message), nameof(InstallText), nameof(RefreshText));
        }

        /// <summary>
        /// Lists the browsers with the extension's state in each, so one without it offers its Install (the add-on's
        /// paywall for an account without the add-on).
        /// </summary>
        public void Refresh()
        {
            // The browsers are read off the UI thread; Browsers is then replaced as a whole on the
            // dispatcher, which raises its change.
            AsyncHelper.BeginExecute(() =>
            {
                var config = Loadable<Config>.Instance;
                var items = WebDataManagement.Create(UserEnvironment.UserSID).Browsers
                    .Select(b => new AdBlockProItem(b, config.BrandDisplayName, ExtensionId(b.WebBrowser)))
                    .ToList();
                items.ForEach(i => i.UpdateState());
                SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () => Browsers = items);
            }, ar =>
            {
                try
                {
                    // EndExecute rethrows what the work threw; it is logged and Browsers keeps its
                    // previous list.
                    AsyncHelper.EndExecute(ar);
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex);
                }
            });
        }

        private static string ExtensionId(Browser browser)
        {
            var config = Loadable<Config>.Instance;
            switch (browser)
            {
                case Browser.Chrome:
                    return config.ChromeExtensionId;
                case Browser.Firefox:
                    return config.FirefoxExtensionId;
                case Browser.Opera:
                    return config.OperaExtensionId;
                case Browser.Edge:
                    return config.EdgeExtensionId;
                default:
                    return null;
            }
        }

        private void Install(AdBlockProItem item)
        {
            if (item == null)
                return;
            // Without the add-on, Install shows the paywall and nothing is installed.
            if (!Account.Instance.HasAdBlockAndNotExpired)
            {
                ShowFreeUserPaywallLightBox(null);
                return;
            }
            item.InstallAsync(error =>
            {
                if (error != null)
                    MainWindowViewModel.Instance.ShowErrorLightbox(L._i("The ad-block extension could not be installed.{0}{1}", () => L.args(Environment.NewLine, error.Message)));
                // Runs after success or failure, so the row shows the extension's real state
                // either way.
                item.UpdateState();
            });
        }

        public void ShowFreeUserPaywallLightBox(Action closeCallback)
        {
            // The lightbox is shown on the UI thread whichever thread calls this.
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
            {
                // An add-on that lapsed gets the restore lightbox instead of the upgrade offer.
                if (Account.Instance.AdBlockUpsellExpired)
                {
                    MainWindowViewModel.Instance.ShowAddonExpiredLightbox("AdBlock", L._i("AdBlock"), L._i("Cancelled"),
                        L._i("{0} AdBlock is no longer available until you restore it from within your Member Center.", () => L.args(Config.Instance.BrandDisplayName)),
                        "adblock", SS_URL.ADBLOCK_UPGRADE, SS_URL_ORIGIN.WIN_GUIV2_ADBLOCK_ADDON_EXPIRED, closeCallback);
                    return;
                }
                MainWindowViewModel.Instance.ShowPremiumFeatureUpgradeLightbox("AdBlock", L._i("AdBlock"),
                    L._i("AdBlock stops ads, pop-ups and trackers in your browsers.{0}{0}Upgrade to access this feature.", () => L.args(Environment.NewLine)),
                    "adblock", SS_URL.ADBLOCK_UPGRADE, SS_URL_ORIGIN.WIN_GUIV2_ADBLOCK_ADDON_ACCESS_UPGRADE_LIGHTBOX, Account.Instance.IsChildAccount, closeCallback);
            });
        }

        /// <summary>
        /// Trial accounts get the same paywall as free ones.
        /// </summary>
        public void ShowTrialUserPaywallLightBox(Action closeCallback) => ShowFreeUserPaywallLightBox(closeCallback);
    }
}
