using System.ComponentModel;

namespace SharedDesktop.Notifications.EventArgs
{
    /// <summary>
    /// What a toast notification shows, named by its key; the toast binds to it, so it tells of its changes.
    /// </summary>
    public abstract class AbstractToastNotificationEventArgs : System.EventArgs, INotifyPropertyChanged
    {
        protected AbstractToastNotificationEventArgs(string key)
        {
            Key = key;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Key { get; }

        /// <summary>
        /// The kind, whose switch in the notification settings holds it back.
        /// </summary>
        public virtual NotificationType NotificationType => NotificationType.Default;

        /// <summary>
        /// Whether it is shown in silent mode, and while a program runs full screen (game mode), all the same.
        /// </summary>
        public virtual bool OverrideSilentMode => false;
        public virtual bool OverrideGameMode => false;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
