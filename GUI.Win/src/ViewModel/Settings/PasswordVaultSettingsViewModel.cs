/*
 * Backs the password manager settings page: the auto-lock timeout and the unsaved-changes action
 * are read from and written to the shared Settings.Instance, and each change raises
 * PropertyChanged and SaveState. The constructor builds the two option lists the page binds to,
 * one item per configured timeout and one per action except Skip, after first moving a stored Skip
 * to Autoclick so the stored choice is always among the options. Three commands open
 * browser-extension pages through the app's website links. InitText refreshes the labels and tells
 * each list item to refresh its own text.
 */
using Branding.Desktop;
using SharedDesktop;
using SharedDesktop.Model;
using Utilzr;
using Utilzr.WPF;
using Utilzr.WPF.Util;
using GetText;
using PasswordManager;
using GUI.Win.Model;
using GUI.Win.View.Settings;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace GUI.Win.ViewModel.Settings
{
    using Settings = SharedDesktop.Settings;

    public class PasswordVaultSettingsViewModel : ParentViewModel, ISettingsMenuViewModel
    {

    #region Static Vars

    /// <summary>
    /// Cached singleton, created on the first read of Instance and reused after that.
    /// </summary>
    private static PasswordVaultSettingsViewModel _instance;
        public static PasswordVaultSettingsViewModel Instance
        {
            get { return _instance ?? (_instance = new PasswordVaultSettingsViewModel()); }
        }

        #endregion

        #region ISettingsMenuViewModel

        public event EventHandler SaveState;

        public string MenuIcon { get { return "Lock"; } }

        public ITranslatable MenuTitle { get { return L._i("Password Manager Settings"); } }

        /// <summary>
        /// Holds a factory delegate for the PasswordVaultSettings control instead of a built
        /// control.
        /// </summary>
        public LazyUI View { get; }

        /// <summary>
        /// Never assigned, so it stays false.
        /// </summary>
        public bool IpcRequired { get; }

        #endregion        

        #region UI Text

        /// <summary>
        /// Computed on every read, like MenuTitle, so each access builds a new translatable with
        /// the brand display name as {0}.
        /// </summary>
        public ITranslatable ExtensionsTip { get { return L._i("Install the form-filling feature in your internet browser at the appropriate '{0} Browser Extensions' website", () => L.args(Config.Instance.BrandDisplayName)); } }

        #endregion

        #region Commands

        public ICommand InstallExtensionCommand { get; }
        public ICommand InstallExtensionGuideCommand { get; }
        public ICommand UninstallExtensionGuideCommand { get; }
        #endregion

        #region Public Properties

        /// <summary>
        /// One item per value in Settings.Instance.PwdVaultAutoLockOptionsMilliseconds, in that
        /// order; filled once in the constructor, so later changes to that option set do not appear
        /// here.
        /// </summary>
        public List<PasswordVaultTimeoutItem> VaultTimeouts { get; }
        /// <summary>
        /// The setter stores the value, notifies the binding, hands it to PwdAutoLock.SetAutoLock
        /// and only then raises SaveState, so the lock timer already has the new value when save
        /// handlers run.
        /// </summary>
        public long SelectedVaultTimeout
        {
            get { return Settings.Instance.PwdVaultAutoLockMilliseconds; }
            set
            {
                Settings.Instance.PwdVaultAutoLockMilliseconds = value;
                OnPropertyChanged(nameof(SelectedVaultTimeout));
                PwdAutoLock.SetAutoLock(value);
                OnSaveState();
            }
        }

        /// <summary>
        /// Every AutoLockUnsavedAction value except Skip, in enum order.
        /// </summary>
        public List<AutoLockUnsavedActionItem> AutoLockUnsavedActions { get; }
        public AutoLockUnsavedAction SelectedAutoLockUnsavedAction
        {
            get { return Settings.Instance.PwdVaultAutoLockUnsavedChangesAction; }
            set
            {
                Settings.Instance.PwdVaultAutoLockUnsavedChangesAction = value;
                OnPropertyChanged(nameof(SelectedAutoLockUnsavedAction));
                OnSaveState();
            }
        }

        #endregion
        #region UI Text

        public bool StateLoaded { get; } = true;

        public ITranslatable LockLabelText { get; } = L._i("Automatically lock password manager when inactive for");

        public ITranslatable UnsavedNotifcationLabelText { get; } = L._i("When unsaved account data exists, automatically lock and submit");

        public ITranslatable InstallExtensionLabelText { get; } = L._i("Password Manager Form Filling Browser Extension:");

        public ITranslatable InstallExtensionButtonText { get; } = L._i("Install Extension");

        public ITranslatable InstallGuideButtonText { get; } = L._i("Installation Guide");

        public ITranslatable UninstallGuideLabelText { get; } = L._i("Remove Password Manager Form Filling Browser Extension:");
        public ITranslatable UninstallGuideButtonText { get; } = L._i("Instructions");

        #endregion

        /// <summary>
        /// Private, so Instance is the only way to get an object of this class.
        /// </summary>
        private PasswordVaultSettingsViewModel() 
        {
            View = new LazyUI(() => new PasswordVaultSettings());
            VaultTimeouts = new List<PasswordVaultTimeoutItem>();
            foreach (var timeout in Settings.Instance.PwdVaultAutoLockOptionsMilliseconds)
            {
                VaultTimeouts.Add(new PasswordVaultTimeoutItem(timeout));
            }
            // A stored Skip is replaced with Autoclick before the list is built; because Skip is
            // left out of the list, this keeps the selected value among the options. Example:
            // stored Skip becomes Autoclick, which the loop below does add. This write goes
            // straight to Settings and raises no SaveState.
            var skipAction = AutoLockUnsavedAction.Skip;
            if (Settings.Instance.PwdVaultAutoLockUnsavedChangesAction == skipAction)
            {
                Settings.Instance.PwdVaultAutoLockUnsavedChangesAction = AutoLockUnsavedAction.Autoclick;
            }
            AutoLockUnsavedActions = new List<AutoLockUnsavedActionItem>();
            // Enum.GetValues yields every defined value; the filter below drops only Skip.
            foreach (AutoLockUnsavedAction action in Enum.GetValues(typeof(AutoLockUnsavedAction)))
            {
                if (action != skipAction)
                {
                    AutoLockUnsavedActions.Add(new AutoLockUnsavedActionItem(action));
                }
            }
            // Each RelayCommand wraps one of the private methods below, which ignore the command
            // parameter.
            InstallExtensionCommand = new RelayCommand(InstallExtension);
            InstallExtensionGuideCommand = new RelayCommand(InstallExtensionGuide);
            UninstallExtensionGuideCommand = new RelayCommand(UninstallExtensionGuide);
        }

        public void InitText() 
        {
            // SelectedVaultTimeout is included so the selection binding is re-read along with the
            // label text.
            OnPropertyChanged(nameof(MenuTitle),nameof(ExtensionsTip),nameof(SelectedVaultTimeout),nameof(LockLabelText), nameof(UnsavedNotifcationLabelText), nameof(InstallExtensionButtonText), nameof(InstallExtensionLabelText), nameof(InstallGuideButtonText), nameof(UninstallGuideLabelText), nameof(UninstallGuideButtonText));
            // The list items carry their own display text, which the notifications above do not
            // reach, so each item is told to refresh it.
            foreach (PasswordVaultTimeoutItem timeout in VaultTimeouts)
            {
                timeout.LocaleChanged();
            }
            foreach (AutoLockUnsavedActionItem option in AutoLockUnsavedActions)
            {
                option.LocaleChanged();
            }
        }

        /// <summary>
        /// Empty because both settings are read from Settings on every get and StateLoaded is
        /// already true.
        /// </summary>
        public void LoadState() 
        {
            
        }

        #region Commands

        /// <summary>
        /// Each of the three command methods passes a different SS_URL value to
        /// WebsiteLinks.LoginToWebsiteAsync.
        /// </summary>
        private void InstallExtension(object paramter = null)
        {
            Engine.Win.SSApp.AppState.WebsiteLinks.LoginToWebsiteAsync(SharedDesktop.Website.SS_URL.DownloadPasswordManagerBrowserExtension);
        }

        private void InstallExtensionGuide(object parameter = null)
        {
            Engine.Win.SSApp.AppState.WebsiteLinks.LoginToWebsiteAsync(SharedDesktop.Website.SS_URL.DownloadPasswordManagerBrowserExtensionGuide);
        }

        private void UninstallExtensionGuide(object parameter = null)
        {
            Engine.Win.SSApp.AppState.WebsiteLinks.LoginToWebsiteAsync(SharedDesktop.Website.SS_URL.UninstallPasswordManagerBrowserExtensionGuide);
        }

        #endregion

        protected virtual void OnSaveState()
        {
            SaveState?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Design-time subclass of the notification view model, possible because that class's
    /// constructor is protected; creating one gives a separate object from
    /// NotificationSettingsViewModel.Instance.
    /// </summary>
    public class DesignTimeNotificationSettingsViewModel : NotificationSettingsViewModel
    {
        public DesignTimeNotificationSettingsViewModel()
        {
        }
    }
}
