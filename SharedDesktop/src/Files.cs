using System.IO;
using Utilizr.Info;

namespace SharedDesktop
{
    /// <summary>
    /// Files in the data folder whose presence tells the GUI something: testers drop them there.
    /// </summary>
    public static class Files
    {
        /// <summary>
        /// While it exists, the popups' schedule runs fast (an hour counts as two minutes, a day as five).
        /// </summary>
        public static string SpeedupPopupsPath => Path.Combine(AppInfo.DataDirectory, "speedup_popups");

        /// <summary>
        /// Holds the id of the server notification to fetch next; it is deleted once read.
        /// </summary>
        public static string ApiNotificationIdOverridePath => Path.Combine(AppInfo.DataDirectory, "api_notification_id");

        /// <summary>
        /// While it exists, an in-app purchase is not tried and fails.
        /// </summary>
        public static string InAppPurchaseFailPath => Path.Combine(AppInfo.DataDirectory, "in_app_purchase_fail");
    }
}
