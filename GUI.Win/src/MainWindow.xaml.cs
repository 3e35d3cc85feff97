using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using GUI.Win.Notifications.LightBox.App;
using GUI.Win.ViewModel;
using SharedDesktop;
using Utilizr;
using Utilzr.WPF.Model;

namespace GUI.Win
{
    /// <summary>
    /// The main window over MainWindowViewModel. Closing it hides it or ends the program as the settings say, after
    /// asking (CloseConfirm) unless the user said not to ask again.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Title = Loadable<Branding.Desktop.Config>.Instance.BrandDisplayName;
            DataContext = MainWindowViewModel.Instance;
        }

        /// <summary>
        /// A click on the lightbox's background, not on its content, closes it when the lightbox allows that.
        /// </summary>
        private void LightBoxBackgroundClicked(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource == sender && MainWindowViewModel.Instance.CurrentLightBox.BackgroundIsClickable)
                MainWindowViewModel.Instance.CloseCurrentLightBox();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            e.Cancel = true;
            var settings = Loadable<Settings>.Instance;
            if (!settings.ClientWindowClosingDoNotShowAgain)
                MainWindowViewModel.Instance.CurrentLightBox = new LightBoxInfo(new CloseConfirm(true, MainWindowViewModel.Instance.CloseCurrentLightBox), true, true, true);
            else if (settings.ClientWindowClosingBehaviour == ClientWindowClosingAction.Exit)
                MainWindowViewModel.Instance.TrayIcon.CloseApp();
            else
                Hide();
        }
    }
}
