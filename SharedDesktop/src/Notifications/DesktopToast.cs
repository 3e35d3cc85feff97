using System;
using Utilizr.Info;
using Utilizr.Logging;

namespace SharedDesktop.Notifications
{
    /// <summary>
    /// Stand-in for Windows 10's own toast notifications (the Action Center), which the program's tray toasts give way to
    /// there. Only Windows has that notification centre and it is not rebuilt: each toast is logged and refused with
    /// PlatformNotSupportedException, so the caller shows its own tray toast instead.
    /// </summary>
    public class DesktopToast
    {
        private const string LogCat = "desktop-toast";

        public static DesktopToast Manager { get; } = new DesktopToast();

        /// <summary>
        /// A toast with a title, text and an optional button that opens webLink; keyName and uniqueId tell the toasts apart.
        /// </summary>
        public void ShowToastWithUrlNotification(string title, string text, string buttonText, string webLink, string keyName, string uniqueId)
        {
            Log.Info(LogCat, $"{keyName} ({uniqueId}): {title} - {text} [{buttonText}: {webLink}]");
            throw new PlatformNotSupportedException("No Windows notification centre on " + Platform.OSVersionHuman);
        }
    }
}
