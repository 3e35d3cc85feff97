using System;
using GetText;
using GUI.Win.View.Settings;
using Utilzr.WPF;
using Utilzr.WPF.Util;

namespace GUI.Win.ViewModel.Settings
{
    using Settings = SharedDesktop.Settings;

    /// <summary>
    /// View model for the game mode settings page: whether popups are held back while a program runs full screen
    /// (MainWindowViewModel.InGameMode), read and written live on Settings.Instance.
    /// </summary>
    public class GameModeSettingsViewModel : ParentViewModel, ISettingsMenuViewModel
    {
        private static GameModeSettingsViewModel _instance;
        public static GameModeSettingsViewModel Instance => _instance ?? (_instance = new GameModeSettingsViewModel());

        public event EventHandler SaveState;

        public LazyUI View { get; }

        public bool IpcRequired { get; }

        public bool StateLoaded { get; } = true;

        public string MenuIcon { get; } = "GameMode";

        public ITranslatable MenuTitle { get; } = L._i("Gaming Mode");

        public ITranslatable EnableGameModeLabel { get; } = L._i("Hold back pop ups while a program runs full screen");

        public bool EnableGameMode
        {
            get { return Settings.Instance.EnableGameMode; }
            set
            {
                Settings.Instance.EnableGameMode = value;
                OnPropertyChanged(nameof(EnableGameMode));
                OnSaveState();
            }
        }

        /// <summary>
        /// Protected so that DesignTimeGameModeSettingsViewModel can derive from it.
        /// </summary>
        protected GameModeSettingsViewModel()
        {
            View = new LazyUI(() => new GameModeSettings());
        }

        public void InitText()
        {
            OnPropertyChanged(nameof(MenuTitle), nameof(EnableGameModeLabel));
        }

        /// <summary>
        /// Nothing to load: the value is read live from Settings.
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
