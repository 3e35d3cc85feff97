using System;
using System.Windows;
using Branding.Desktop;
using Engine.Win;
using Engine.Win.ipc.PwdExt;
using GUI.Win.Notifications;
using GUI.Win.Util;
using GUI.Win.ViewModel;
using Utilizr;
using Utilizr.Info;
using Utilizr.Logging;

namespace GUI.Win
{
    /// <summary>
    /// The GUI program (WPF makes its Main from App.xaml). At start it takes up the command line (Switches: the modes
    /// that end the process, the uninstall retention offer, the clean-up after an update and the hand-off to a copy
    /// already running), reports crashes, readies the app's state and the password-extension service that the browser
    /// extension's host talks to, starts the scheduled notifications and shows the main window (with the login over it
    /// while signed out); a start with the hidden switch keeps the window hidden until another start asks to show it.
    /// </summary>
    public partial class App : Application
    {
        private const string LogCat = "app";

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            AppInfo.AppName = Loadable<Config>.Instance.BrandName;
            Switches.CheckForAdmin();
            Switches.CheckForUninstallWorker();
            if (Switches.IsUninstallConfirm)
            {
                ShowUninstallConfirm();
                return;
            }
            Switches.CheckForWSCRenewal();
            Switches.Instance.CheckRepairBrokenUpdate();
            Switches.Instance.CheckDeletePostUpdateFiles();
            Switches.Instance.CheckForRunningApp();

            AppDomain.CurrentDomain.UnhandledException += CrashHandler.HandleCrash;

            Log.Info(LogCat, "Starting " + SSApp.VERSION_STRING);
            SSApp.AppState.SetLanguage();
            PwdExtService.Start();
            var notifications = NotificationHelper.Instance;

            MainWindow = new MainWindow();
            MainWindowViewModel.Instance.Start();
            if (!Switches.IsHidden)
                MainWindow.Show();
        }

        /// <summary>
        /// The uninstaller asks whether the user would rather keep the program for an offer: the answer ends the process
        /// with the exit code the uninstaller reads (UninstallConfirmViewModel), as does closing the window.
        /// </summary>
        private void ShowUninstallConfirm()
        {
            var vm = new UninstallConfirmViewModel();
            vm.ValidateCanShow();
            var window = new Window
            {
                Content = new View.UninstallConfirm { DataContext = vm },
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
            };
            window.Closed += (s, e) => vm.ExitToUninstaller(UninstallConfirmViewModel.ExitCodes.ContinueUninstall);
            MainWindow = window;
            window.Show();
        }
    }
}
