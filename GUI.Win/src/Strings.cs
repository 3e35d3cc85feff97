using CyleRia;
using Engine.Win;
using GetText;
using SharedDesktop.Website;

namespace GUI.Win
{
    /// <summary>
    /// The GUI's texts that are not hidden: translation keys (the English text, which GetText looks up), log and
    /// analytics names, and the texts of the password vault's list.
    /// </summary>
    public static class Strings
    {
        // Sign-in and sign-up.
        public const string Login = "Sign in";
        public const string LoginHeader = "Sign in to your account";
        public const string CreateAccount = "Create your account";
        /// <summary>
        /// Same text as Login, so as translation keys the two always translate alike;
        /// UsernameWatermark and EmailWatermark share a text the same way.
        /// </summary>
        public const string SignIn = "Sign in";
        public const string Register = "Create account";
        public const string UsernameWatermark = "Email";
        public const string PasswordWatermark = "Password";
        public const string ChoosePasswordWatermark = "Choose a password";
        public const string NameWatermark = "Name";
        public const string EmailWatermark = "Email";
        public const string CreateAccountLink = "Don't have an account? Create one";
        public const string ForgotPasswordLink = "Forgot your password?";
        public const string HaveNoAccount = "Don't have an account?";
        /// <summary>
        /// {1} and {3} go into href attributes and {0}, {2} are their link texts; {5} names what is
        /// clicked and {4} follows the sentence. The text holds HTML anchors.
        /// </summary>
        public const string DisclaimerTextWithoutPolish = "By clicking {5} you agree to the <a href=\"{1}\">{0}</a> and the <a href=\"{3}\">{2}</a>. {4}";
        public const string Eula = "End User License Agreement";
        public const string PrivacyPolicy = "Privacy Policy";
        public const string PrivacyPolicyMoreInfo = "The Privacy Policy tells how your data is used.";
        /// <summary>
        /// Takes two format arguments, as do the two messages below.
        /// </summary>
        public const string LoginCreateAccountValidationFailed = "Please check the form:{0}{1}";
        public const string LoginErrorMessage = "Signing in failed.{0}{1}";
        public const string RegisterAccountErrorMessage = "Creating your account failed.{0}{1}";
        /// <summary>
        /// {0} splits the two sentences; {1} names what cannot reach its servers.
        /// </summary>
        public const string VPNSettingsIssue = "A secure connection could not be made.{0}Please check your network's proxy or VPN settings, which may stop {1} from reaching its servers.";
        public const string UnexpectedErrorGenericMessage = "Something went wrong. Please try again.";
        public const string AccountSwitchFailed = "Switching to the paid account failed";
        public const string GettingCredentials = "Getting your account's credentials...";
        public const string SetUpAccount = "Setting up your account...";
        public const string Guest = "Guest";
        public const string Unknown = "Unknown";

        // Anonymous (guest) accounts.
        public const string AnonymousSignup = "Anonymous signup";
        public const string AnonymousCompleteMessage = "{0} is ready and protecting your computer.";
        public const string AnonymousCompleteShowApp = "Show me";
        public const string AnonymousCompleteLogin = "Sign in to an existing account";
        public const string AnonymousCompleteLoginBuy = "Don't have a {0} account? Buy one";
        public const string AnonymousCompleteLoginPaidMessage = "Sign in with the account you bought {0} with.";
        public const string AnonymousCompleteLoginPaidComplete = "You're signed in";
        public const string AnonymousCompleteLoginPaidWelcomeOne = "Welcome to your premium account.";

        // The scan engine's download at first start.
        public const string InstallingSDK = "Installing the protection engine";
        public const string InstalledSDK = "Protection engine installed";
        public const string SDKDownloadComplete = "The protection engine was downloaded";
        public const string SDKDownloadErrorMessage = "The protection engine could not be downloaded.{0}{1}";
        /// <summary>
        /// Rounds to a whole number: 42.6 gives "43%".
        /// </summary>
        public const string PercentProgress = "{0:0}%";

        // Error reports.
        public const string ModeEmailLogin = "Email login";
        public const string ModeNoLoginSignup = "No login signup";
        public const string ViaPartnerWelvatiaSylario = "Via partner";
        public const string RaygunNet_Sylario_API_Key = "YOUR_RAYGUN_API_KEY";

        // The uninstall retention offer.
        public const string title_UninstallerStrings = "Are you sure you want to uninstall?";
        public const string s_got_trial_banner_center_UninstallerStrings = "Uninstall offer: trial";
        public const string s_keep_paid_window_top_left_UninstallerStrings = "Uninstall offer: discount";
        /// <summary>
        /// P0 multiplies by 100 and shows no decimals, so the argument is a fraction: 0.25 shows as
        /// 25 percent, with the culture's percent sign.
        /// </summary>
        public const string offer_get_fren_text_banner_window_center_UninstallerStrings = "Stay and save {0:P0}";
        public const string offer_forever_banner_center_UninstallerStrings = "Try all features for free";
        public const string offer_get_fren_w_price_title_window_center_UninstallerStrings = "Keep your protection for only {0}";
        public const string offer_get_fren_no_price_title_center_UninstallerStrings = "Keep your protection at a special price";
        /// <summary>
        /// The singular and plural forms are separate keys; the caller picks one by the day count,
        /// as with the two trial texts below.
        /// </summary>
        public const string offer_forever_title_center_singular_UninstallerStrings = "Get {0} day of full protection for free";
        public const string offer_forever_title_center_UninstallerStrings = "Get {0} days of full protection for free";
        public const string offer_forever_banner_center_bottom_singular_AccountOfferUI = "Your free trial lasts {0} day, with no payment details needed.";
        public const string offer_forever_banner_center_bottom_UninstallerStrings = "Your free trial lasts {0} days, with no payment details needed.";
        public const string savings_bullet_UninstallerStrings = "Save {0:P0} on your subscription";
        public const string risk_of_cleaning_bullet_UninstallerStrings = "Keep your computer clean of junk and threats";
        public const string online_banking_protection_bullet_UninstallerStrings = "Stay protected while you bank and shop online";
        public const string scan_every_month_bullet_UninstallerStrings = "Scan your computer every month";
        public const string secure_onetime_payment_bullet_UninstallerStrings = "Secure one-time payment";
        public const string offer_trial_button_UninstallerStrings = "Get the offer";
        public const string offer_button_text_UninstallerStrings = "Start my free trial";
        public const string s_no_uninstall_button_UninstallerStrings = "No thanks, uninstall";
        public const string opening_product_page = "Opening the product page failed";

        /// <summary>
        /// The legal pages on the brand's website.
        /// </summary>
        public static class Url
        {
            /// <summary>
            /// Built on every read from the app state's website links, not cached.
            /// </summary>
            public static string Eula => SSApp.AppState.WebsiteLinks.GetFullLoginLink(SS_URL.Url_legal_eula, SS_URL_ORIGIN.GUI_Windows_Login);

            public static string Privacy => SSApp.AppState.WebsiteLinks.GetFullLoginLink(SS_URL.Url_legal_privacy, SS_URL_ORIGIN.GUI_Windows_Login);
        }

        /// <summary>
        /// Analytics event names of errors.
        /// </summary>
        public static class TelemetryError
        {
            /// <summary>
            /// These texts are the event names reported, so changing one reports a different event.
            /// </summary>
            public const string AneccountGuiAppears = "Account GUI appears";
        }

        /// <summary>
        /// Analytics event names.
        /// </summary>
        public static class TelemetryInformation
        {
            public const string AccountAnonymousFirstAttempt = "Account anonymous first attempt";
            public const string AccountAnonymousFirstAttemptSuccess = "Account anonymous first attempt success";
            public const string AccountAnonymousFirstAttempSdkDone = "Account anonymous first attempt SDK done";
            /// <summary>
            /// The retry count appears only in the name and the text; nothing here enforces it.
            /// </summary>
            public const string AnonymousLoginErrorOccuredAfter3RetriesError = "Anonymous login error after 3 retries";
            public const string AnonymousUserClickedTakeEmailOrSocialMediaOwnership = "Anonymous user clicked take ownership";
        }

        public static class ViewModels
        {
            /// <summary>
            /// The password vault list's texts.
            /// </summary>
            public static class PasswordVaultListViewModel
            {
                /// <summary>
                /// Each translatable is made once, when the nested class is first used, and shared
                /// by every user of it.
                /// </summary>
                public static ITranslatable SearchPasswordsWatermark { get; } = L._i("Search passwords");
                public static ITranslatable UnlockedLabel { get; } = L._i("Unlocked");
                public static ITranslatable LockPasswordVaultButtonText { get; } = L._i("Lock vault");
                public static ITranslatable ShowPasswordButtonToolTip { get; } = L._i("Show password");
                public static ITranslatable CopyPasswordButtonToolTip { get; } = L._i("Copy password");
                public static ITranslatable EditEntryButtonToolTip { get; } = L._i("Edit");
                public static ITranslatable DeleteEntryButtonToolTip { get; } = L._i("Delete");
                public static ITranslatable AddEntryButtonToolTip { get; } = L._i("Add a password");
                public static ITranslatable ChangeMasterPasswordButtonToolTip { get; } = L._i("Change master password");
                public static ITranslatable SettingsButtonToolTip { get; } = L._i("Settings");
                public static ITranslatable HelpButtonToolTip { get; } = L._i("Help");
                /// <summary>
                /// A plain string, not a translatable; it ends with a colon and a space so a page
                /// address or message can follow.
                /// </summary>
                public const string CouldNotOpenUrl = "Could not open the page: ";
                public static ITranslatable HidePasswordButtonToolTip { get; } = L._i("Hide password");
            }
        }
    }
}
