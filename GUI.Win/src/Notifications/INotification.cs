using System;
using SharedDesktop.Notifications.EventArgs;

namespace GUI.Win.Notifications
{
    /// <summary>
    /// A notification raises CloseNotification and Actioned and exposes the arguments it was built
    /// from.
    /// </summary>
    public interface INotification
    {
        event EventHandler CloseNotification;
        event EventHandler Actioned;
        /// <summary>
        /// The toast arguments this notification was created from.
        /// </summary>
        AbstractToastNotificationEventArgs Args { get; }
    }

    /// <summary>
    /// Internal, so only this assembly can implement or consume the contingency check.
    /// </summary>
    interface INotificationContingency : INotification
    {
        /// <summary>
        /// Whether the condition is satisfied to allow the notification to show.
        /// Notification should retry if this becomes true.
        /// </summary>
        bool CanStillShow { get; }
    }
}
