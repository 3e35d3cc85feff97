/*
 * Backs the notification settings page: each toggle property reads and writes a flag on the shared
 * Settings.Instance, then raises PropertyChanged for itself and the SaveState event so a listener
 * can persist the change. Callers reach one shared object through Instance, and the page control
 * is held as a factory delegate inside LazyUI rather than built here. InitText re-announces every
 * translatable label and tooltip, while LoadState re-announces only the silent-mode flag. No
 * toggle value is kept in a field here, so any instance reports whatever Settings currently holds.
 */
using Branding.Desktop;
using SharedDesktop;
using Utilzr;
using Utilzr.WPF;
using Utilzr.WPF.Util;
using GetText;
using GUI.Win.View.Settings;
using System;
using System.Windows;

namespace GUI.Win.ViewModel.Settings
{
    using Settings = SharedDesktop.Settings;

    public class NotificationSettingsViewModel: ParentViewModel, ISettingsMenuViewModel
    {
        #region Static Vars

        /// <summary>
        /// Cached singleton, created on the first read of Instance and reused after that.
        /// </summary>
        private static NotificationSettingsViewModel _instance;
        public static NotificationSettingsViewModel Instance
        {
            // The ?? assignment builds the view model only while the field is still null, so later
            // reads return the same object.
            get { return _instance ?? (_instance = new NotificationSettingsViewModel()); }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Holds a factory delegate for the NotificationSettings control, set in the constructor,
        /// instead of a built control.
        /// </summary>
        public LazyUI View { get; }

        /// <summary>
        /// Never assigned, so it stays false.
        /// </summary>
        public bool IpcRequired { get; }

        /// <summary>
        /// Every toggle setter keeps the same order: write Settings first, then notify the binding,
        /// then raise SaveState, so SaveState handlers already see the new value in Settings.
        /// </summary>
        public bool AntivirusScanNotifications
        {
            get { return Settings.Instance.OnDemandScanStartedFinishedNotifcation; }
            set
            {
                Settings.Instance.OnDemandScanStartedFinishedNotifcation = value;
                OnPropertyChanged(nameof(AntivirusScanNotifications));
                OnSaveState();
            }
        }

        public bool UsbDriveAutomaticScanNotifications
        {
            get { return Settings.Instance.ShowUsbDriveScanRequestNotifications; }
            set
            {
                Settings.Instance.ShowUsbDriveScanRequestNotifications = value;
                OnPropertyChanged(nameof(UsbDriveAutomaticScanNotifications));
                OnSaveState();
            }
        }

        public bool PwdVaultAutoLockNotifications
        {
            get { return Settings.Instance.PwdVaultAutoLockNotifcation; }
            set
            {
                Settings.Instance.PwdVaultAutoLockNotifcation = value;
                OnPropertyChanged(nameof(PwdVaultAutoLockNotifications));
                OnSaveState();
            }
        }

        public bool VpnNotifications
        {
            get { return Settings.Instance.ShowVpnMessages; }
            set
            {
                Settings.Instance.ShowVpnMessages = value;
                OnPropertyChanged(nameof(VpnNotifications));
                OnSaveState();
            }
        }

        public bool VpnUnsecureNotifications
        {
            get { return Settings.Instance.VpnUnsecureWifiConnectionNotifcation; }
            set
            {
                Settings.Instance.VpnUnsecureWifiConnectionNotifcation = value;
                OnPropertyChanged(nameof(VpnUnsecureNotifications));
                OnSaveState();
            }
        }

        public bool WebShieldNotifications
        {
            get { return Settings.Instance.ShowWebShieldAlerts; }
            set
            {
                Settings.Instance.ShowWebShieldAlerts = value;
                OnPropertyChanged(nameof(WebShieldNotifications));
                OnSaveState();
            }
        }

        public bool MarketingNotifications
        {
            get { return Settings.Instance.ShowMarketingMessages; }
            set
            {
                Settings.Instance.ShowMarketingMessages = value;
                OnPropertyChanged(nameof(MarketingNotifications));
                OnSaveState();
            }
        }

        public bool ShowGamingModeNotifications
        {
            get { return Settings.Instance.ShowGamingModeNotifications; }
            set
            {
                Settings.Instance.ShowGamingModeNotifications = value;
                OnPropertyChanged(nameof(ShowGamingModeNotifications));
                OnSaveState();
            }
        }
        /// <summary>
        /// The only toggle that LoadState re-announces, so a change made to
        /// Settings.Instance.EnableSilentMode elsewhere reaches the binding when LoadState runs.
        /// </summary>
        public bool EnableSilentMode
        {
            get { return Settings.Instance.EnableSilentMode; }
            set
            {
                Settings.Instance.EnableSilentMode = value;
                OnPropertyChanged(nameof(EnableSilentMode));
                OnSaveState();
            }
        }

        #endregion          

        /// <summary>
        /// Protected so a design-time subclass can call it; other code goes through Instance.
        /// </summary>
        protected NotificationSettingsViewModel()           
        {
            View = new LazyUI(() => new NotificationSettings());
        }

        #region ISettingsMenuViewModel

        /// <summary>
        /// Raised by OnSaveState after every toggle change; with no subscriber the ?. call does
        /// nothing.
        /// </summary>
        public event EventHandler SaveState;


        public string MenuIcon { get; } = "Notification";

        public ITranslatable MenuTitle { get; } = L._i("Notification Settings");

        /// <summary>
        /// Always true, since the toggles read Settings directly and need no separate load step.
        /// </summary>
        public bool StateLoaded { get; } = true;

        #endregion

        #region UI Text
        public ITranslatable AntivirusScanLabel { get; } = L._i("Show Antivirus On-Demand Scan Notifications");

        public ITranslatable UsbDrivesLabel { get; } = L._i("Show USB Flash Drives Contents Pop Up");

        public ITranslatable GameModeNotificationsLabel { get; } = L._i("Show Gaming Mode Notifications");

        public ITranslatable WebShieldsAlertsLabel { get; } = L._i("Show WebShield Alerts");

        public ITranslatable PwdVaultLabel { get; } = L._i("Show Password Manager Autolock Notifications");

        public ITranslatable VpnLabel { get; } = L._i("Show VPN Notifications");

        public ITranslatable VpnUnsecureLabel { get; } = L._i("Show VPN Unsecure Connection Notifications");

        public ITranslatable MarkettingTrayLabel { get; } = L._i("Show Tips And Special Offers Notifications");

        public ITranslatable SilentModeLabel { get; } = L._i("Use Silent Mode");

        /// <summary>
        /// The {0} placeholder is filled from Config.Instance.BrandDisplayName, passed through a
        /// delegate rather than as a fixed string.
        /// </summary>
        public ITranslatable SilentModeToolTip { get; } = L._i("Silent Mode lets you choose whether you want {0} to use sound when displaying notifications. Your notification settings are still applied even when this option is turned on.", () => L.args(Config.Instance.BrandDisplayName));

        #endregion

        /// <summary>
        /// Raises PropertyChanged for the menu title and every label and tooltip in one call, so
        /// bindings re-read the translated text.
        /// </summary>
        public void InitText() 
        {
            OnPropertyChanged(nameof(MenuTitle), nameof(AntivirusScanLabel), nameof(UsbDrivesLabel), nameof(GameModeNotificationsLabel), nameof(WebShieldsAlertsLabel), nameof(PwdVaultLabel), nameof(VpnLabel), nameof(VpnUnsecureLabel), nameof(MarkettingTrayLabel), nameof(SilentModeLabel), nameof(SilentModeToolTip));
        }

        /// <summary>
        /// Only EnableSilentMode is re-announced here; the other toggles are not refreshed by this
        /// call.
        /// </summary>
        public void LoadState() 
        {
            OnPropertyChanged(nameof(EnableSilentMode));
        }


        /// <summary>
        /// Virtual so a subclass can change or extend how SaveState is raised.
        /// </summary>
        protected virtual void OnSaveState()
        {
            SaveState?.Invoke(this, EventArgs.Empty);
        }
    }
}
