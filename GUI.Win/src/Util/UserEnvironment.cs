using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Branding.Desktop;
using CyleRia.User;
using GUI.Win.ViewModel;
using SharedDesktop;
using Utilizr;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Windows;
using Utilzr.WPF;

namespace GUI.Win.Util
{
    /// <summary>
    /// The signed-in Windows user's side of the machine, which the service (running as another account) is told of,
    /// and the checks of what the user may do: the account's plan for a page's features, administrator rights for a
    /// machine-wide change.
    /// </summary>
    public static class UserEnvironment
    {
        private const string LogCat = "user-environment";

        public static string UserSID => User.GetCurrentUserSIDString();

        public static string UserWindirPath => Environment.GetEnvironmentVariable("WINDIR") ?? Environment.GetFolderPath(Environment.SpecialFolder.Windows);

        public static string UserTempPath => Path.GetTempPath();

        public static string UserLocalAppData => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        public static string UserHomeProfilePath => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        public static string UserHomeDrive => Environment.GetEnvironmentVariable("HOMEDRIVE") ?? Path.GetPathRoot(UserHomeProfilePath);

        public static string UserDesktopPath => Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

        /// <summary>
        /// Whether the account's plan lets the page's restricted feature be used: a paid plan always, an evaluation
        /// trial or an expired one as the page allows, a free (or expired paid) plan as it allows; an add-on's page
        /// needs the add-on too. When it doesn't, the page's lightbox (RestrictionPaywall) is shown and false returned.
        /// forceCheck reads the account anew from its file first.
        /// </summary>
        public static bool CanPreformRestrictionCheck(IRestrictedViewModel vm, bool forceCheck = true, Action freeUserPaywallClosed = null, Action trialUserPaywallClosed = null)
        {
            var paywall = RestrictionPaywall(vm, forceCheck, freeUserPaywallClosed, trialUserPaywallClosed);
            if (paywall != null)
                SafeInvoker.SafeInvoke(Application.Current.Dispatcher, paywall);
            return paywall == null;
        }

        /// <summary>
        /// What the check shows, or null when the feature may be used: the page's paywall for a free or a trial user,
        /// with the callback for its closing; for an add-on's page the plan allows but without the add-on, the order
        /// still processing when it was ordered within 24 hours, else the add-on's restore when it has expired, else
        /// its purchase in the app when it can be bought there, else the feature's upgrade.
        /// </summary>
        public static Action RestrictionPaywall(IRestrictedViewModel vm, bool forceCheck = true, Action freeUserPaywallClosed = null, Action trialUserPaywallClosed = null)
        {
            if (forceCheck)
                Loadable<Account>.ReloadInstance();
            var account = Loadable<Account>.Instance;

            bool allowed;
            var trial = false;
            if (account.IsPaidAndNotExpired)
                allowed = true;
            else if (account.IsEvaluationTrial)
            {
                trial = true;
                allowed = account.IsExpiredEvaluation ? vm.AllowedOnExpiredTrial : vm.AllowedOnTrial;
            }
            else
                allowed = vm.AllowedOnFree;

            Action paywall = null;
            if (!allowed)
                paywall = trial ? () => vm.ShowTrialUserPaywallLightBox(trialUserPaywallClosed) : () => vm.ShowFreeUserPaywallLightBox(freeUserPaywallClosed);
            else if (vm is IAddonViewModel addonVm && !addonVm.HasAddon)
            {
                var addon = Loadable<AddonStatus>.Instance.GetAddonWithInAppPurchaseChecks(addonVm.AddonPlanCode);
                if (addonVm.HasOrderedAddonWithin24Hours)
                    paywall = () => addonVm.ShowOrderPendingLightbox(freeUserPaywallClosed);
                else if (addonVm.HasAddonExpired)
                    paywall = () => addonVm.ShowAddonExpiredLightBox(freeUserPaywallClosed);
                else if (addon != null)
                    paywall = () => addonVm.ShowInAppUpgradeLightBox(addon, freeUserPaywallClosed);
                else
                    paywall = () => addonVm.ShowPremiumFeatureUpgradeLightBox(freeUserPaywallClosed);
            }
            if (paywall != null)
                Log.Info(LogCat, $"{vm.GetType().Name} is restricted for this account ({account.PlanCode})");
            return paywall;
        }

        /// <summary>
        /// Whether the user is an administrator or becomes one for this: otherwise the program runs itself elevated
        /// (Windows asks the user) with the admin-check switch, which ends with 0 when elevated (Switches.CheckForAdmin).
        /// </summary>
        public static bool PerformAdminCheck()
        {
            if (Security.IsAdmin())
                return true;
            try
            {
                var start = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, Loadable<Config>.Instance.ArgAdminCheck)
                {
                    UseShellExecute = true,
                    Verb = "runas",
                };
                using (var check = Process.Start(start))
                {
                    check.WaitForExit();
                    return check.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                // Declining Windows' prompt ends here too.
                Log.Exception(LogCat, ex, "Admin check");
                return false;
            }
        }
    }
}
