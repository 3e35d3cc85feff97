using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Engine.Win;
using Engine.Win.ipc;
using GUI.Win.Notifications.Args;
using GUI.Win.ViewModel;
using SharedDesktop.Notifications.EventArgs;
using Utilizr.Logging;
using Utilzr.WPF;

namespace GUI.Win.Notifications.Tray
{
    /// <summary>
    /// The program's toasts: those that the notification manager hands it (held back in game mode unless a toast
    /// overrides it), each in a small window at the bottom right of the screen until it closes, and the way out of the
    /// program.
    /// </summary>
    public class TrayIcon
    {
        private const string LogCat = "tray";

        /// <summary>
        /// The toast views by the kind of notification they show.
        /// </summary>
        private static readonly Dictionary<Type, Func<AbstractToastNotificationEventArgs, INotification>> Toasts = new Dictionary<Type, Func<AbstractToastNotificationEventArgs, INotification>>
        {
            [typeof(FirstThreatNotificationEventArgs)] = args => new FirstThreat((FirstThreatNotificationEventArgs)args),
            [typeof(RemovableDriveConnectedNotificationEventArgs)] = args => new RemovableDriveConnected((RemovableDriveConnectedNotificationEventArgs)args),
            [typeof(EvalutationUpgradeOfferEventArgs)] = args => new FreeEditionTrialOffer((EvalutationUpgradeOfferEventArgs)args),
            [typeof(SafeFileScannedNotificationViewModel)] = args => new SafeFile((SafeFileScannedNotificationViewModel)args),
            [typeof(DefaultNotificationEventArgs)] = args => Toast.Default((DefaultNotificationEventArgs)args),
            [typeof(DefaultActionableNotificationEventArgs)] = args => Toast.DefaultActionable((DefaultActionableNotificationEventArgs)args),
            [typeof(ExpiredNotificationArgs)] = args => Toast.Expired((ExpiredNotificationArgs)args),
            [typeof(EvaluationTrayNotificationArgs)] = args => Toast.EvaluationTray((EvaluationTrayNotificationArgs)args),
            [typeof(UrlEventNotificationArgs)] = args => Toast.UrlEvent((UrlEventNotificationArgs)args),
            [typeof(VpnAutoConnectedNotificationArgs)] = args => Toast.VpnAutoConnected((VpnAutoConnectedNotificationArgs)args),
        };

        private readonly List<Window> _shown = new List<Window>();

        public TrayIcon()
        {
            // Show runs through the application's dispatcher, so the windows and _shown are
            // created and changed on the UI thread only.
            SSApp.AppState.NotificationManager.ShowTrayNotification += (s, args) => SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () => Show(args));
        }

        private void Show(AbstractToastNotificationEventArgs args)
        {
            // A toast held back in game mode is dropped, not queued: it is never shown later.
            if (MainWindowViewModel.InGameMode && !args.OverrideGameMode)
            {
                Log.Info(LogCat, $"Held back in game mode: {args.Key}");
                return;
            }
            // Lookup is by the exact runtime type, so a subclass of a listed args type gets no
            // toast.
            if (!Toasts.TryGetValue(args.GetType(), out var create))
            {
                Log.Info(LogCat, $"No toast for {args.GetType().Name} ({args.Key})");
                return;
            }

            var toast = create(args);
            // The work area is read once, when the toast is made; a later taskbar change does not
            // move it.
            var area = SystemParameters.WorkArea;
            var window = new Window
            {
                Content = toast,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInTaskbar = false,
                Topmost = true,
                ShowActivated = false,
            };
            // The size is known only after layout, so placement waits for Loaded. Each toast sits
            // above those already shown: with a work area bottom of 1040, a 100-high toast and two
            // shown of 120 each, Top = 1040 − 100 − 240 = 700. Toasts already placed are not moved
            // when one closes.
            window.Loaded += (s, e) =>
            {
                window.Left = area.Right - window.ActualWidth;
                window.Top = area.Bottom - window.ActualHeight - _shown.Where(w => w != window).Sum(w => w.ActualHeight);
            };
            // Leaving the list on close keeps the offsets of later toasts to the windows still
            // open.
            window.Closed += (s, e) => _shown.Remove(window);
            toast.CloseNotification += (s, e) => window.Close();
            _shown.Add(window);
            window.Show();
        }

        /// <summary>
        /// Ends the program: its toasts close, the service clients are let go, and the app shuts down.
        /// </summary>
        public void CloseApp()
        {
            // A copy is walked because each Close removes its window from _shown through the
            // Closed handler.
            foreach (var window in _shown.ToList())
                window.Close();
            IpcClients.Unlock();
            Log.Info(LogCat, "Closing the app");
            Application.Current.Shutdown();
        }
    }
}
