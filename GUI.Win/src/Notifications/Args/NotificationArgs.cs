using System;
using GetText;
using JalleLix;
using SharedDesktop.Notifications;
using SharedDesktop.Notifications.EventArgs;

namespace GUI.Win.Notifications.Args
{
    /// <summary>
    /// A plain tray toast: a title and text, optionally a red banner, what a click on it does and how long it stays
    /// (null: until closed). It may be shown in silent mode or game mode when it says so.
    /// </summary>
    public class DefaultNotificationEventArgs : AbstractToastNotificationEventArgs
    {
        public DefaultNotificationEventArgs(string keyName, NotificationType notificationType, ITranslatable title, ITranslatable text, bool hasRedBanner,
                                            int? timeoutMs, Action clickAction, bool overrideSilentMode, bool overrideGameMode)
            : base(keyName)
        {
            NotificationType = notificationType;
            Title = title;
            Text = text;
            HasRedBanner = hasRedBanner;
            TimeoutMs = timeoutMs;
            ClickAction = clickAction;
            OverrideSilentMode = overrideSilentMode;
            OverrideGameMode = overrideGameMode;
        }

        public override NotificationType NotificationType { get; }
        public ITranslatable Title { get; }
        public ITranslatable Text { get; }
        public bool HasRedBanner { get; }
        public int? TimeoutMs { get; }
        public Action ClickAction { get; }
        public override bool OverrideSilentMode { get; }
        public override bool OverrideGameMode { get; }
    }

    /// <summary>
    /// A tray toast with an action button (and a close button, with its text and callback), an icon, and optionally a
    /// subtitle in a coloured foreground.
    /// </summary>
    public class DefaultActionableNotificationEventArgs : AbstractToastNotificationEventArgs
    {
        public DefaultActionableNotificationEventArgs(string keyName, NotificationType notificationType, ITranslatable title, ITranslatable text, string icon,
                                                      ITranslatable buttonText, Action buttonAction, ITranslatable closeButtonText, int? timeoutMs)
            : this(keyName, notificationType, title, null, DefaultNotificationForeground.Default, text, icon, buttonText, buttonAction, closeButtonText, null, timeoutMs)
        {
        }

        public DefaultActionableNotificationEventArgs(string keyName, NotificationType notificationType, ITranslatable title, ITranslatable subtitle,
                                                      DefaultNotificationForeground foreground, ITranslatable text, string icon, ITranslatable buttonText,
                                                      Action buttonAction, ITranslatable closeButtonText, Action closeButtonCallback, int? timeoutMs)
            : base(keyName)
        {
            NotificationType = notificationType;
            Title = title;
            Subtitle = subtitle;
            Foreground = foreground;
            Text = text;
            Icon = icon;
            ButtonText = buttonText;
            ButtonAction = buttonAction;
            CloseButtonText = closeButtonText;
            CloseButtonCallback = closeButtonCallback;
            TimeoutMs = timeoutMs;
        }

        public override NotificationType NotificationType { get; }
        public ITranslatable Title { get; }
        public ITranslatable Subtitle { get; }
        public DefaultNotificationForeground Foreground { get; }
        public ITranslatable Text { get; }
        public string Icon { get; }
        public ITranslatable ButtonText { get; }
        public Action ButtonAction { get; }
        public ITranslatable CloseButtonText { get; }
        public Action CloseButtonCallback { get; }
        public int? TimeoutMs { get; }
    }

    /// <summary>
    /// The first threat of its category found (the file, the threat's name).
    /// </summary>
    public class FirstThreatNotificationEventArgs : AbstractToastNotificationEventArgs
    {
        public FirstThreatNotificationEventArgs(string filePath, string threatType, ScanItemCategory category) : base("first_threat_" + category)
        {
            FilePath = filePath;
            ThreatType = threatType;
            Category = category;
        }

        public string FilePath { get; }
        public string ThreatType { get; }
        public ScanItemCategory Category { get; }
    }

    /// <summary>
    /// A removable drive was connected: the offer to scan it.
    /// </summary>
    public class RemovableDriveConnectedNotificationEventArgs : AbstractToastNotificationEventArgs
    {
        public RemovableDriveConnectedNotificationEventArgs(string drivePath, string driveModel) : base("removable_drive_connected")
        {
            DrivePath = drivePath;
            DriveModel = driveModel;
        }

        public string DrivePath { get; }
        public string DriveModel { get; }
        public override NotificationType NotificationType => NotificationType.RemovableDriveConnection;
    }

    /// <summary>
    /// The offer of an evaluation trial to a free user; with autoUpgrade the trial is asked for as soon as it shows.
    /// </summary>
    public class EvalutationUpgradeOfferEventArgs : AbstractToastNotificationEventArgs
    {
        public EvalutationUpgradeOfferEventArgs(bool autoUpgrade, bool overrideSilentMode = false) : base("evaluation_upgrade_offer")
        {
            AutoUpgrade = autoUpgrade;
            OverrideSilentMode = overrideSilentMode;
        }

        public bool AutoUpgrade { get; }
        public override bool OverrideSilentMode { get; }
    }

    /// <summary>
    /// The plan has expired: an evaluation trial, a paid plan, or a trial expired over 60 days ago when a file was
    /// downloaded.
    /// </summary>
    public class ExpiredNotificationArgs : AbstractToastNotificationEventArgs
    {
        public enum Mode
        {
            ExpiredTrial,
            ExpiredPaid,
            ExpiredTrialOver60DaysFileDownload
        }

        public ExpiredNotificationArgs(Mode mode) : base("expired_" + mode)
        {
            NotificationMode = mode;
        }

        public Mode NotificationMode { get; }
    }

    /// <summary>
    /// One toast of the evaluation trial's last-week countdown; the series shows its modes in turn.
    /// </summary>
    public class EvaluationTrayNotificationArgs : AbstractToastNotificationEventArgs
    {
        public enum Mode
        {
            DaysLeft,
            ProtectionFeatures,
            TuneupFeatures,
            UpgradeOffer
        }

        public EvaluationTrayNotificationArgs(Mode mode) : base("evaluation_countdown_" + mode)
        {
            NotificationMode = mode;
        }

        public Mode NotificationMode { get; }

        /// <summary>
        /// The mode at seriesIndex in the series; an index past its end goes back to the start with repeatSeries (the
        /// index is changed to it), else stays at the last mode.
        /// </summary>
        public static Mode GetModeForCountdown(ref int seriesIndex, bool repeatSeries)
        {
            var modes = (Mode[])Enum.GetValues(typeof(Mode));
            if (seriesIndex < 0)
                seriesIndex = 0;
            if (seriesIndex >= modes.Length)
                seriesIndex = repeatSeries ? seriesIndex % modes.Length : modes.Length - 1;
            return modes[seriesIndex];
        }
    }
}
