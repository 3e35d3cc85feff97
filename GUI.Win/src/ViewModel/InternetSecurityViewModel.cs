/*
 * Builds the single "Internet security" navigation group from the VPN, web shield, ad block and
 * data breach view models. It also keeps an identity-protection entry in that group in step with
 * login state and eligibility. The entry is checked at construction and on every IdProtectStatus
 * save, removed on logout, and its status is refreshed whenever account data updates.
 */
using System.Linq;
using Utilizr;
using Engine.Win;
using SharedDesktop;
using System.Windows;
using GetText;
using System.Windows.Threading;

namespace GUI.Win.ViewModel
{
    public class InternetSecurityViewModel : IGroupNavigationProvider
    {
        private static InternetSecurityViewModel _instance;
        /// <summary>
        /// Created on first access and then reused, so the constructor's event subscriptions are
        /// made once.
        /// </summary>
        public static InternetSecurityViewModel Instance => _instance ?? (_instance = new InternetSecurityViewModel());

        public NavigationGroupViewModel NavGroupVm { get; }

        private InternetSecurityViewModel()
        {
            NavGroupVm = new NavigationGroupViewModel(GetTextDesktop.HasFullProtection,
                L._i("Internet security"), NavCategory.Security, GetTextDesktop.HasFullProtection,
                "Internet Security", new INavigationProvider[]
                {
                    VpnViewModel.Instance, WebShieldViewModel.Instance, AdBlockViewModel.Instance,
                    DataBreachViewModel.Instance
                });

            AddIdProtectMenu();
            IdProtectStatus.Instance.Saved += (s, e) => AddIdProtectMenu();
            SSApp.AppState.AccountDataUpdated += (s, e) => IdentityViewModel.RefreshStatus();
            SSApp.AppState.LoggedOut += (s, e) => RemoveIdProtectMenu();
        }

        private void AddIdProtectMenu()
        {
            if (!SSApp.AppState.IsLoggedIn)
                return;

            if (!IdProtectStatus.Instance.UserIsEligible)
                return;

            // Saved can fire repeatedly, so this check stops the entry being inserted twice.
            if (NavGroupVm.MenuItems.Any(p => p == IdentityViewModel.Instance))
                return;

            NavGroupVm.InsertMenuItemChild(IdentityViewModel.Instance, 3);
        }

        private void RemoveIdProtectMenu()
        {
            NavGroupVm.RemoveMenuItemChild(IdentityViewModel.Instance);
        }
    }
}
