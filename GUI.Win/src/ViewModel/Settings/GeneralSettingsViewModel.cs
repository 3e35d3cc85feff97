using System;
using System.Collections.Generic;
using Branding.Desktop;
using GetText;
using GUI.Win.Model;
using GUI.Win.Notifications.LightBox.App;
using GUI.Win.View.Settings;
using SharedDesktop;
using Utilizr;
using Utilzr.WPF;
using Utilzr.WPF.Util;
using at = aga.ati;

namespace GUI.Win.ViewModel.Settings
{
    using Settings = SharedDesktop.Settings;

    /// <summary>
    /// View model for the general settings page: what closing the main window does and whether the window asks first
    /// (the choices the close prompt saves), and the update channel. Every value is read and written live on
    /// Settings.Instance.
    /// </summary>
    public class GeneralSettingsViewModel : ParentViewModel, ISettingsMenuViewModel
    {
        private static GeneralSettingsViewModel _instance;
        public static GeneralSettingsViewModel Instance => _instance ?? (_instance = new GeneralSettingsViewModel());

        public event EventHandler SaveState;

        public LazyUI View { get; }

        public bool IpcRequired { get; }

        public bool StateLoaded { get; } = true;

        public string MenuIcon { get; } = "Settings";

        public ITranslatable MenuTitle { get; } = L._i("General Settings");

        public ITranslatable ClosingActionLabel { get; } = L._i("When the window is closed");

        public ITranslatable AskOnCloseLabel { get; } = L._i("Ask me each time");

        public ITranslatable ReleaseChannelLabel { get; } = L._i("Update channel");

        /// <summary>
        /// The same choices, with the same texts, as the close prompt offers.
        /// </summary>
        public List<ConfirmDefaulsActionsWrapper> ClosingActions { get; }

        public ClientWindowClosingAction SelectedClosingAction
        {
            get { return Settings.Instance.ClientWindowClosingBehaviour; }
            set
            {
                Settings.Instance.ClientWindowClosingBehaviour = value;
                OnPropertyChanged(nameof(SelectedClosingAction));
                OnSaveState();
            }
        }

        public bool AskOnClose
        {
            get { return !Settings.Instance.ClientWindowClosingDoNotShowAgain; }
            set
            {
                Settings.Instance.ClientWindowClosingDoNotShowAgain = !value;
                OnPropertyChanged(nameof(AskOnClose));
                OnSaveState();
            }
        }

        public List<ReleaseChannel> ReleaseChannels { get; }

        public string SelectedReleaseChannel
        {
            get { return Settings.Instance.ReleaseStream; }
            set
            {
                Settings.Instance.ReleaseStream = value;
                OnPropertyChanged(nameof(SelectedReleaseChannel));
                OnSaveState();
            }
        }

        protected GeneralSettingsViewModel()
        {
            View = new LazyUI(() => new GeneralSettings());
            ClosingActions = new List<ConfirmDefaulsActionsWrapper>
            {
                new ConfirmDefaulsActionsWrapper(ClientWindowClosingAction.Hide, L._i(at.ml())),
                new ConfirmDefaulsActionsWrapper(ClientWindowClosingAction.Exit, L._i(at.mM(), () => L.args(Loadable<Config>.Instance.BrandDisplayName)))
            };
            ReleaseChannels = new List<ReleaseChannel>
            {
                new ReleaseChannel("stable", L._i("Stable")),
                new ReleaseChannel("beta", L._i("Beta"))
            };
            // The close prompt saves its choices into the same settings.
            Settings.Instance.Saved += (s, e) => OnPropertyChanged(nameof(SelectedClosingAction), nameof(AskOnClose));
        }

        public void InitText()
        {
            OnPropertyChanged(nameof(MenuTitle), nameof(ClosingActionLabel), nameof(AskOnCloseLabel), nameof(ReleaseChannelLabel));
            ClosingActions.ForEach(a => a.InvalidateLocale());
            ReleaseChannels.ForEach(c => c.InvalidateLocale());
        }

        /// <summary>
        /// Nothing to load: the values are read live from Settings.
        /// </summary>
        public void LoadState()
        {
        }

        protected virtual void OnSaveState()
        {
            SaveState?.Invoke(this, EventArgs.Empty);
        }
    }
}
