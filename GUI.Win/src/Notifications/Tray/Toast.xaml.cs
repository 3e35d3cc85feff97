using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Branding.Desktop;
using CyleRia;
using CyleRia.User;
using Engine.Win;
using GetText;
using GUI.Win.Notifications.Args;
using GUI.Win.ViewModel;
using SharedDesktop.Notifications.EventArgs;
using SharedDesktop.Website;
using Utilizr;
using Utilzr.WPF;

namespace GUI.Win.Notifications.Tray
{
    /// <summary>
    /// A tray toast: a title, an optional subtitle and text, an action button and a close button; a click on the toast
    /// runs its click action. It closes when a button is used or after its timeout. The static methods build the toast
    /// of each kind of notification (see TrayIcon). The builders set the banner, subtitle and icon after the constructor
    /// has bound the toast, so their changes are announced (woven by PropertyChanged.Fody).
    /// </summary>
    public partial class Toast : UserControl, INotification, INotifyPropertyChanged
    {
        private readonly Action _buttonAction;
        private readonly Action _closeAction;
        private readonly Action _clickAction;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler CloseNotification;
        public event EventHandler Actioned;

        public Toast(AbstractToastNotificationEventArgs args, ITranslatable title, ITranslatable text, ITranslatable buttonText, Action buttonAction,
                     ITranslatable closeButtonText = null, Action closeAction = null, int? timeoutMs = null, Action clickAction = null)
        {
            InitializeComponent();
            Args = args;
            Title = title;
            Text = text;
            ButtonText = buttonText;
            CloseButtonText = closeButtonText;
            _buttonAction = buttonAction;
            _closeAction = closeAction;
            _clickAction = clickAction;
            // Both go through Action, so a toast with a null action ignores clicks and stays open.
            ButtonCommand = new RelayCommand(o => Action(_buttonAction));
            ClickCommand = new RelayCommand(o => Action(_clickAction));
            // Runs closeAction, then closes. Actioned is not raised.
            CloseCommand = new RelayCommand(o =>
            {
                _closeAction?.Invoke();
                Close();
            });
            // Without a timeout the toast stays until a button or click closes it.
            if (timeoutMs.HasValue)
            {
                // Counted from Loaded, not from construction. The timer stops at its first tick,
                // so the timeout closes the toast once.
                var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timeoutMs.Value) };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    Close();
                };
                Loaded += (s, e) => timer.Start();
            }
            LayoutRoot.DataContext = this;
        }

        public AbstractToastNotificationEventArgs Args { get; }
        public ITranslatable Title { get; }
        public ITranslatable Subtitle { get; private set; }
        public Brush SubtitleBrush { get; private set; } = Brushes.Black;
        public ITranslatable Text { get; }
        public string Icon { get; private set; }
        public bool HasRedBanner { get; private set; }
        public ITranslatable ButtonText { get; }
        public ITranslatable CloseButtonText { get; }
        /// <summary>
        /// Shown only with both a text and an action. A text alone shows no button.
        /// </summary>
        public bool HasButton => ButtonText != null && _buttonAction != null;
        /// <summary>
        /// The close button shows whenever it has a text, even without a closeAction.
        /// </summary>
        public bool HasCloseButton => CloseButtonText != null;
        public ICommand ButtonCommand { get; }
        public ICommand ClickCommand { get; }
        public ICommand CloseCommand { get; }

        /// <summary>
        /// Skipped entirely when action is null. Otherwise Actioned is raised after the action ran,
        /// and then the toast closes.
        /// </summary>
        private void Action(Action action)
        {
            if (action == null)
                return;
            action();
            Actioned?.Invoke(this, EventArgs.Empty);
            Close();
        }

        /// <summary>
        /// Only raises CloseNotification; removing the toast is up to whoever listens.
        /// </summary>
        private void Close()
        {
            CloseNotification?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Read from Config at each use.
        /// </summary>
        private static string Brand => Loadable<Config>.Instance.BrandDisplayName;

        /// <summary>
        /// Deferred: the website opens only when the toast's button is used.
        /// </summary>
        private static Action Website(SS_URL url, SS_URL_ORIGIN origin) => () => SSApp.AppState.WebsiteLinks.LoginToWebsite(url, origin);

        /// <summary>
        /// page is a Func so the view model is fetched at click time, not when the toast is built.
        /// </summary>
        private static Action OpenApp(Func<NavigationItemViewModel> page) => () =>
        {
            MainWindowViewModel.Instance.CurrentView = page();
            MainWindowViewModel.OpenMainWindowAndBringIntoFocus(true);
        };

        public static Toast Default(DefaultNotificationEventArgs args)
        {
            // No action button. HasRedBanner is set after the constructor has bound the toast,
            // which works because the change is announced.
            return new Toast(args, args.Title, args.Text, null, null, timeoutMs: args.TimeoutMs, clickAction: args.ClickAction) { HasRedBanner = args.HasRedBanner };
        }

        public static Toast DefaultActionable(DefaultActionableNotificationEventArgs args)
        {
            // The close button's text and callback come from args; there is no click action.
            return new Toast(args, args.Title, args.Text, args.ButtonText, args.ButtonAction, args.CloseButtonText, args.CloseButtonCallback, args.TimeoutMs)
            {
                Subtitle = args.Subtitle,
                Icon = args.Icon,
                SubtitleBrush = args.Foreground == DefaultNotificationForeground.Red ? Brushes.Red
                              : args.Foreground == DefaultNotificationForeground.Yellow ? Brushes.DarkOrange
                              : args.Foreground == DefaultNotificationForeground.Green ? Brushes.Green : Brushes.Black,
            };
        }

        /// <summary>
        /// The plan has expired: the upgrade (a trial) or renewal (a paid plan) on the website.
        /// </summary>
        public static Toast Expired(ExpiredNotificationArgs args)
        {
            // ExpiredPaid offers a renewal and the download mode offers an upgrade. Every other
            // mode falls back to the plain trial-expired toast.
            switch (args.NotificationMode)
            {
                case ExpiredNotificationArgs.Mode.ExpiredPaid:
                    return new Toast(args, L._i("Your {0} subscription has expired", () => L.args(Brand)),
                                     L._i("Your computer is no longer protected. Renew now to stay protected."),
                                     L._i("Renew now"), Website(SS_URL.RenewAccount, SS_URL_ORIGIN.WIN_GUIV2_TRAY_NOTIFICATION_RENEWAL), L._i("Not now"));
                case ExpiredNotificationArgs.Mode.ExpiredTrialOver60DaysFileDownload:
                    return new Toast(args, L._i("You downloaded a file"),
                                     L._i("Your {0} trial has expired, so downloads are not checked for threats. Upgrade to scan them.", () => L.args(Brand)),
                                     L._i("Upgrade now"), Website(SS_URL.UPGRADE, SS_URL_ORIGIN.WIN_GUIV2_TRAY_NOTIFICATION_TRIAL_EDITION_DOWNLOADED_EXECUTABLE), L._i("Not now"));
                default:
                    return new Toast(args, L._i("Your {0} trial has expired", () => L.args(Brand)),
                                     L._i("Your computer is no longer protected. Upgrade now to stay protected."),
                                     L._i("Upgrade now"), Website(SS_URL.UPGRADE, SS_URL_ORIGIN.WIN_GUIV2_TRAY_NOTIFICATION_EVALUATION_EXPIRED), L._i("Not now"));
            }
        }

        /// <summary>
        /// One toast of the trial's last-week countdown, each with the upgrade on the website.
        /// </summary>
        public static Toast EvaluationTray(EvaluationTrayNotificationArgs args)
        {
            ITranslatable title, text;
            switch (args.NotificationMode)
            {
                case EvaluationTrayNotificationArgs.Mode.ProtectionFeatures:
                    title = L._i("Keep your protection");
                    text = L._i("When your trial ends, realtime protection, the web shield and malware removal stop. Upgrade to keep them.");
                    break;
                case EvaluationTrayNotificationArgs.Mode.TuneupFeatures:
                    title = L._i("Keep your PC running smoothly");
                    text = L._i("When your trial ends, the junk cleaner, the startup manager and the browser cleaner stop. Upgrade to keep them.");
                    break;
                case EvaluationTrayNotificationArgs.Mode.UpgradeOffer:
                    title = L._i("Upgrade to {0}", () => L.args(Brand));
                    text = L._i("Upgrade before your trial ends and stay protected without a break.");
                    break;
                default:
                    // Days are read once, when the toast is built. The plural form follows them: 1
                    // gives "1 day left in your trial", 3 gives "3 days left in your trial".
                    var days = Loadable<Account>.Instance.DaysUntilExpiry;
                    title = L._ip("{0} day left in your trial", "{0} days left in your trial", () => days, () => L.args(days));
                    text = L._i("Upgrade to keep all the features of {0}.", () => L.args(Brand));
                    break;
            }
            return new Toast(args, title, text, L._i("Upgrade now"), Website(SS_URL.UPGRADE, SS_URL_ORIGIN.WIN_GUIV2_TRAY_NOTIFICATION_EVALUATION_ENDING), L._i("Not now"));
        }

        /// <summary>
        /// The web shield blocked a site, or warns of it, that a program asked for.
        /// </summary>
        public static Toast UrlEvent(UrlEventNotificationArgs args)
        {
            var title = args.IsWarning ? L._i("Risky website") : L._i("Website blocked");
            // The category's translation when there is one, otherwise the raw Category.
            var text = L._i("{0} ({1}) was requested by {2}.", () => L.args(args.Host, args.FriendlyCategory?.Translation ?? args.Category, args.ProcessName));
            // No action button, only Close. The red banner marks a block; a warning has none.
            return new Toast(args, title, text, null, null, L._i("Close")) { HasRedBanner = !args.IsWarning };
        }

        /// <summary>
        /// The VPN connected by itself on an unsecured wireless network; the VPN page is a click away.
        /// </summary>
        public static Toast VpnAutoConnected(VpnAutoConnectedNotificationArgs args)
        {
            // The timeout comes from args. Opening the VPN page also closes the toast, through
            // Action.
            return new Toast(args, L._i("VPN connected"), L._i("You joined an unsecured wireless network, so the VPN connected to keep you safe."),
                             L._i("Open VPN"), OpenApp(() => VpnViewModel.Instance.NavItemVm), L._i("Close"), timeoutMs: args.TimeoutMs);
        }
    }
}
