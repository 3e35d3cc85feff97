using System;
using System.Security.Authentication;
using System.Windows;
using System.Windows.Input;
using CyleRia;
using CyleRia.User;
using GetText;
using GUI.Win.Util;
using GUI.Win.View.PasswordManager;
using PWM;
using SharedDesktop;
using Utilizr;
using Utilizr.Async;
using Utilizr.Logging;
using Utilizr.Validation;
using Utilzr.WPF;
using Utilzr.WPF.Model;
using Utilzr.WPF.Util;
using Action = System.Action;

namespace GUI.Win.ViewModel
{
    /// <summary>
    /// The password vault's page: the introduction and setup while no master password is set, the unlock while the
    /// vault is locked, else the list (ListVm). It hosts the vault's lightboxes (add/edit, delete, change of master
    /// password, setup) and, above them, the nested one (the generator). The vault is an add-on: a plan without it
    /// gets the paywall.
    /// </summary>
    public class PasswordVaultViewModel : ParentViewModel, IGroupNavigationProvider, IRestrictedViewModel
    {
        /// <summary>
        /// There is one view model for the app. Lazy builds it on the first read of Instance, and
        /// only once even across threads.
        /// </summary>
        private static readonly Lazy<PasswordVaultViewModel> _instance = new Lazy<PasswordVaultViewModel>(() => new PasswordVaultViewModel());
        private LightBoxInfo _currentLightBox = LightBoxInfo.Empty();
        private LightBoxInfo _nestedLightBox = LightBoxInfo.Empty();
        private bool _isUnlocking;

        public static PasswordVaultViewModel Instance => _instance.Value;

        public NavigationGroupViewModel NavGroupVm { get; }

        public PasswordVaultSetupViewModel SetupVm { get; }

        public PasswordVaultListViewModel ListVm { get; }

        /// <summary>
        /// Set when an open lightbox has changed an entry or made a password that is not saved yet.
        /// </summary>
        public bool DirtyFlag { get; set; }

        public LightBoxInfo CurrentLightBox
        {
            get => _currentLightBox;
            set
            {
                // Null becomes an empty lightbox, so CloseCurrentLightBox and the bindings can
                // always set Show.
                _currentLightBox = value ?? LightBoxInfo.Empty();
                OnPropertyChanged(nameof(CurrentLightBox));
            }
        }

        public LightBoxInfo NestedLightBox
        {
            get => _nestedLightBox;
            set
            {
                _nestedLightBox = value ?? LightBoxInfo.Empty();
                OnPropertyChanged(nameof(NestedLightBox));
            }
        }

        public ICommand CloseLightBoxCommand { get; }

        /// <summary>
        /// Exactly one of ShowIntro, ShowUnlock and ShowList is true. The intro also stays while
        /// setup is unfinished, even once a master password exists.
        /// </summary>
        public bool ShowIntro => !PwdManager.IsMasterPasswordConfigured || !SetupVm.SetupComplete;

        public bool ShowUnlock => !ShowIntro && PwdManager.IsLocked;

        public bool ShowList => !ShowIntro && !PwdManager.IsLocked;

        #region Unlock

        /// <summary>
        /// The page's password box hands out the master password typed through this.
        /// </summary>
        public Func<string> UnlockPwdDelegate { get; set; }

        public Validater UnlockValidater { get; private set; }

        public ICommand UnlockCommand { get; }

        public ITranslatable UnlockHeaderText => L._i("Your vault is locked");

        public ITranslatable UnlockWatermarkText => L._i("Master password");

        public ITranslatable UnlockButtonText => L._i("Unlock");

        #endregion

        #region IRestrictedViewModel

        /// <summary>
        /// Free and expired-trial users need the add-on; trial users always get the vault.
        /// </summary>
        public bool AllowedOnFree => Account.Instance.HasPwdVault;

        public bool AllowedOnTrial => true;

        public bool AllowedOnExpiredTrial => Account.Instance.HasPwdVault;

        public void ShowFreeUserPaywallLightBox(Action closeCallback)
        {
            MainWindowViewModel.Instance.ShowFreeUserPaywallLightBox("PasswordVault",
                                                                     L._i("Password Vault"),
                                                                     L._i("Secure Everything With One Master Password"),
                                                                     L._i("Keep every password encrypted in your vault and fill them in with the browser extension."),
                                                                     L._i("Upgrade now to access this Premium feature."),
                                                                     SS_URL_ORIGIN.PasswordVault,
                                                                     null,
                                                                     closeCallback);
        }

        public void ShowTrialUserPaywallLightBox(Action closeCallback)
        {
            MainWindowViewModel.Instance.ShowFreeUserPaywallLightBox("PasswordVault",
                                                                     L._i("Password Vault"),
                                                                     L._i("Your trial has ended"),
                                                                     L._i("Add the Password Vault to keep using your passwords."),
                                                                     L._i("Upgrade now to access this Premium feature."),
                                                                     SS_URL_ORIGIN.PasswordVault,
                                                                     null,
                                                                     closeCallback);
        }

        #endregion

        private PasswordVaultViewModel()
        {
            SetupVm = new PasswordVaultSetupViewModel(this);
            ListVm = new PasswordVaultListViewModel(this);
            UnlockValidater = new Validater(NotEmpty);
            UnlockCommand = new RelayCommand(Unlock);
            CloseLightBoxCommand = new RelayCommand(CloseCurrentLightBox);

            NavGroupVm = new NavigationGroupViewModel("PasswordVault", L._i("Password Vault"), NavCategory.Security, "Lock", "Lock");
            NavGroupVm.NavItemVm.View = new LazyUI(() => new PasswordVault { DataContext = this });
            // The list shows the entries as they stand each time the page is shown.
            NavGroupVm.NavItemVm.PreNavItemShown = UpdateViews;

            SetupVm.MasterPwdConfigured += (s, e) => UpdateViews();
            // Lock and unlock may be raised off the UI thread, so the views are updated through
            // the dispatcher.
            PwdManager.Unlocked += (s, e) => SafeInvoker.SafeInvoke(Application.Current.Dispatcher, UpdateViews);
            PwdManager.Locked += (s, e) => SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
            {
                // What an open lightbox holds can't be saved once the vault is locked.
                if (SetupVm.SetupComplete)
                {
                    CloseNestedLightBox();
                    CloseCurrentLightBox();
                }
                UpdateViews();
            });
            PwdManager.BrowserExtensionInvalidated += (s, e) =>
            {
                // Entries can't be read while locked, so a locked vault reloads on unlock through
                // UpdateViews instead.
                if (!PwdManager.IsLocked)
                    ListVm.ReloadAll();
            };
            L.LocaleChanged += (s, e) => OnPropertyChanged(nameof(UnlockHeaderText), nameof(UnlockWatermarkText), nameof(UnlockButtonText));
        }

        /// <summary>
        /// Shows the part of the page for the vault's state, with the entries listed while it is unlocked.
        /// </summary>
        public void UpdateViews()
        {
            OnPropertyChanged(nameof(ShowIntro), nameof(ShowUnlock), nameof(ShowList));
            // Leaving the list clears it, so no entries stay in memory for a locked vault or the
            // intro.
            if (ShowList)
                ListVm.ReloadAll();
            else
                ListVm.ClearAll();
        }

        public void CloseCurrentLightBox(object parameter = null)
        {
            // Closing discards any unsaved change the lightbox held.
            DirtyFlag = false;
            CurrentLightBox.Show = false;
        }

        public void CloseNestedLightBox(object parameter = null)
        {
            NestedLightBox.Show = false;
        }

        public void ShowError(ITranslatable message)
        {
            MainWindowViewModel.Instance.ShowErrorLightbox(message);
        }

        private static ValidationResult NotEmpty(string input)
        {
            var result = new ValidationResult { IsValid = !string.IsNullOrEmpty(input) };
            if (!result.IsValid)
                result.Messages.Add(L._("Please enter your master password"));
            return result;
        }

        /// <summary>
        /// Unlocks the vault with the master password typed, for the auto-lock time of the settings.
        /// </summary>
        private void Unlock(object parameter = null)
        {
            // A fresh validator replaces the always-failing one left by a wrong password. Raising
            // the change makes the box rebind to it.
            UnlockValidater = new Validater(NotEmpty);
            OnPropertyChanged(nameof(UnlockValidater));
            var typed = UnlockPwdDelegate?.Invoke();
            if (!UnlockValidater.Validate(typed).IsValid || !UserEnvironment.CanPreformRestrictionCheck(this))
                return;

            // The check and the set happen under one lock, so a second click while unlocking does
            // nothing.
            lock (this)
            {
                if (_isUnlocking)
                    return;
                _isUnlocking = true;
            }

            var password = typed.ToSecureString();
            // The vault locks itself again after the auto-lock time from the settings, in
            // milliseconds.
            AsyncHelper.BeginExecute(() => PwdManager.Unlock(password, Loadable<SharedDesktop.Settings>.Instance.PwdVaultAutoLockMilliseconds), ar =>
            {
                try
                {
                    AsyncHelper.EndExecute(ar);
                }
                catch (InvalidCredentialException)
                {
                    SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                    {
                        // This validator fails on any input, so the bound box shows the message
                        // until the next attempt replaces it.
                        UnlockValidater = new Validater(input => new ValidationResult { IsValid = false, Messages = { L._("Incorrect master password. Please try again.") } });
                        OnPropertyChanged(nameof(UnlockValidater));
                        UnlockValidater.Validate();
                    });
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex, "Error unlocking the vault");
                    SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                        ShowError(L._i("There was a problem unlocking your vault:{0}{0}{1}", () => L.args(Environment.NewLine, ex.Message))));
                }
                finally
                {
                    // The password is disposed and the flag cleared whatever the outcome.
                    password.Dispose();
                    lock (this)
                        _isUnlocking = false;
                }
            });
        }
    }
}
