using System;
using GetText;
using SharedDesktop;
using SharedDesktop.Notifications;
using SharedDesktop.Notifications.EventArgs;
using Utilizr;
using Utilizr.Logging;

namespace Engine.Win
{
    /// <summary>
    /// Decides whether a notification may be shown (the settings' silent mode and the switch for its kind) and hands it to
    /// the GUI's tray (ShowTrayNotification), which shows it.
    /// </summary>
    public class NotificationManager
    {
        private const string LogCat = "notifications";

        public event EventHandler<AbstractToastNotificationEventArgs> ShowTrayNotification;

        public bool CanShowTrayNotification(NotificationType notificationType)
        {
            return !Loadable<SharedDesktop.Settings>.Instance.EnableSilentMode && IsTurnedOn(notificationType);
        }

        /// <summary>
        /// Whether the switch in the notification settings for the kind lets it through: tips and special offers (the
        /// upsells and offers), on-demand scans (the tasks started and finished), VPN, the vault's lock warning (a nag),
        /// web shield, gaming mode and removable drives.
        /// </summary>
        private static bool IsTurnedOn(NotificationType notificationType)
        {
            var settings = Loadable<SharedDesktop.Settings>.Instance;
            switch (notificationType)
            {
                case NotificationType.Marketing:
                case NotificationType.NewFeatureUpsell:
                case NotificationType.Upsell:
                case NotificationType.GetMoreOut:
                    return settings.ShowMarketingMessages;
                case NotificationType.TaskComplete:
                    return settings.OnDemandScanStartedFinishedNotifcation;
                case NotificationType.PwdVault:
                case NotificationType.Nag:
                    return settings.PwdVaultAutoLockNotifcation;
                case NotificationType.Antivirus:
                    return settings.ShowAntivirusMessages;
                case NotificationType.Vpn:
                    return settings.ShowVpnMessages;
                case NotificationType.WebShield:
                    return settings.ShowWebShieldAlerts;
                case NotificationType.GameMode:
                    return settings.ShowGamingModeNotifications;
                case NotificationType.RemovableDriveConnection:
                    return settings.ShowUsbDriveScanRequestNotifications;
                default:
                    return true;
            }
        }

        /// <summary>
        /// False in silent mode (unless the notification overrides it) or when its kind is switched off, else as
        /// OnShowTrayNotification.
        /// </summary>
        public bool ShowNotification(AbstractToastNotificationEventArgs notification)
        {
            if (Loadable<SharedDesktop.Settings>.Instance.EnableSilentMode && !notification.OverrideSilentMode)
            {
                Log.Info(LogCat, $"Not shown in silent mode: {notification.Key}");
                return false;
            }
            if (!IsTurnedOn(notification.NotificationType))
            {
                Log.Info(LogCat, $"Not shown, its kind is switched off: {notification.Key}");
                return false;
            }
            return OnShowTrayNotification(notification);
        }

        /// <summary>
        /// Hands the notification to the tray; false when no tray took it.
        /// </summary>
        public bool OnShowTrayNotification(AbstractToastNotificationEventArgs notification)
        {
            var tray = ShowTrayNotification;
            Log.Info(LogCat, $"{notification.Key}: {(tray == null ? "no tray to show it" : "shown")}");
            tray?.Invoke(this, notification);
            return tray != null;
        }

        /// <summary>
        /// The web shield blocked a site (or warned of it, with isWarning) that the process at path asked for.
        /// </summary>
        public bool ShowUrlEventNotification(string host, ITranslatable friendlyCategory, string address, int port, string processName, string path, string category, bool isWarning)
        {
            return CanShowTrayNotification(NotificationType.WebShield)
                   && ShowNotification(new UrlEventNotificationArgs(host, friendlyCategory, processName, category, isWarning));
        }

        /// <summary>
        /// The VPN connected by itself on an unsecured wireless network; the toast closes after timeoutMs (null: the
        /// tray's default).
        /// </summary>
        public bool ShowVpnUnsecuredWifiConnectionAutoConnected(int? timeoutMs)
        {
            return CanShowTrayNotification(NotificationType.Vpn) && Loadable<SharedDesktop.Settings>.Instance.VpnUnsecureWifiConnectionNotifcation
                   && ShowNotification(new VpnAutoConnectedNotificationArgs(timeoutMs));
        }
    }

    public class UrlEventNotificationArgs : AbstractToastNotificationEventArgs
    {
        public UrlEventNotificationArgs(string host, ITranslatable friendlyCategory, string processName, string category, bool isWarning)
            : base(isWarning ? "webshield_url_warning" : "webshield_url_blocked")
        {
            Host = host;
            FriendlyCategory = friendlyCategory;
            ProcessName = processName;
            Category = category;
            IsWarning = isWarning;
        }

        public string Host { get; }
        public ITranslatable FriendlyCategory { get; }
        public string ProcessName { get; }
        public string Category { get; }
        public bool IsWarning { get; }
    }

    public class VpnAutoConnectedNotificationArgs : AbstractToastNotificationEventArgs
    {
        public VpnAutoConnectedNotificationArgs(int? timeoutMs) : base("vpn_unsecured_wifi_auto_connected")
        {
            TimeoutMs = timeoutMs;
        }

        public int? TimeoutMs { get; }
    }
}
