using System;
using System.Collections.Generic;
using Engine.Win;
using GetText;
using GUI.Win.Notifications;
using GUI.Win.Notifications.Args;
using SharedDesktop.Notifications;
using SharedDesktop.Notifications.EventArgs;
using Utilizr;
using Xunit;
using static Engine.Win.SSApp;

namespace Security.Tests.GUIWin
{
    /// <summary>
    /// The GUI's notifications (NotificationHelper's ad-hoc and scheduled ones, the web shield's) reach the tray through
    /// the app's notification manager, which honours silent mode and the switch for each kind. The tray is WPF, so a
    /// listener stands where it listens.
    /// </summary>
    public class NotificationsTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own instance, so these values are taken before it runs and put back
        /// in Dispose.
        /// </summary>
        private readonly SharedDesktop.Settings _settings = Loadable<SharedDesktop.Settings>.Instance;
        private readonly bool _silentMode, _webShieldAlerts;
        private readonly List<string> _shown = new List<string>();

        public NotificationsTests()
        {
            _silentMode = _settings.EnableSilentMode;
            _webShieldAlerts = _settings.ShowWebShieldAlerts;
            AppState.NotificationManager.ShowTrayNotification += Tray;
        }

        public void Dispose()
        {
            AppState.NotificationManager.ShowTrayNotification -= Tray;
            _settings.EnableSilentMode = _silentMode;
            _settings.ShowWebShieldAlerts = _webShieldAlerts;
            // These switches aren't saved first. They are turned back on, which the tests here
            // take as their normal state.
            _settings.ShowMarketingMessages = _settings.ShowVpnMessages = _settings.ShowUsbDriveScanRequestNotifications = true;
        }

        /// <summary>
        /// Record the key of each toast that reaches the tray, in order.
        /// </summary>
        private void Tray(object sender, AbstractToastNotificationEventArgs args) => _shown.Add(args.Key);

        /// <summary>
        /// Each toast is a marketing one; only the key and the silent-mode override change.
        /// </summary>
        private static DefaultNotificationEventArgs Toast(string key, bool overrideSilentMode) =>
            new DefaultNotificationEventArgs(key, NotificationType.Marketing, L._i("Title"), L._i("Text"), false, 20000, null, overrideSilentMode, false);

        [Fact]
        public void SilentMode_HoldsBackAToast_UnlessItOverridesIt_AndTheWebShieldsAlertsFollowTheirSwitch()
        {
            _settings.EnableSilentMode = true;
            Assert.False(AppState.NotificationManager.ShowNotification(Toast("tip", overrideSilentMode: false)));
            Assert.True(AppState.NotificationManager.ShowNotification(Toast("trial offer", overrideSilentMode: true)));
            Assert.False(AppState.NotificationManager.ShowUrlEventNotification("risky.example", null, "127.0.0.1", 443, "browser", "/bin/browser", "malware", false));

            _settings.EnableSilentMode = false;
            _settings.ShowWebShieldAlerts = false;
            Assert.False(AppState.NotificationManager.ShowUrlEventNotification("risky.example", null, "127.0.0.1", 443, "browser", "/bin/browser", "malware", false));
            _settings.ShowWebShieldAlerts = true;
            // A toast of no other kind is not held back by another kind's switch.
            _settings.ShowUsbDriveScanRequestNotifications = false;
            Assert.True(AppState.NotificationManager.ShowUrlEventNotification("risky.example", null, "127.0.0.1", 443, "browser", "/bin/browser", "malware", true));

            // Only the toast that overrode silent mode and the alert shown with its switch on
            // reached the tray.
            Assert.Equal(new[] { "trial offer", "webshield_url_warning" }, _shown);
        }

        [Fact]
        public void TheUpsellAndTheVpnConnected_AreHeldBackWhileTheirSwitchesAreOff()
        {
            _settings.EnableSilentMode = false;
            // The off pass comes first, so each notification is shown once, by the on pass.
            foreach (var on in new[] { false, true })
            {
                _settings.ShowMarketingMessages = _settings.ShowVpnMessages = on;
                NotificationHelper.Instance.ShowVpnUpsellNotification();
                NotificationHelper.Instance.VpnConnected(L._i("Connected"));
            }
            // One of each, so neither reached the tray while its switch was off.
            Assert.Equal(new[] { "Default Upsell: VPN", "VPN: Connected" }, _shown);
        }
    }
}
