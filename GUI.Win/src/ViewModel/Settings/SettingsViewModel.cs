/*
 * Coordinates the settings area. One shared instance owns the ordered list of menu view models,
 * tracks which one is selected and hosts a single error lightbox. Selecting a menu loads its state
 * on first use and signals the view to reset its scroll position. Every menu's SaveState event is
 * routed to SharedDesktop.Settings.SaveInstance, so each change a menu reports is persisted at
 * once. Locale changes are passed on to each menu's InitText. Errors from menus or static callers
 * are shown through ShowError, and the lightbox's own button closes it again.
 */
using static Engine.Win.SSApp;
using GetText;
using GetText.Wpf;
using GUI.Win.Model;
using GUI.Win.Notifications.LightBox.App;
using SharedDesktop;
using CyleRia.User;
using System;
using System.Collections.Generic;
using System.Windows;
using Utilizr;
using Utilzr.WPF;
using Utilzr.WPF.Model;
using Utilzr.WPF.Util;
using GUI.Win.View.Settings;
using Branding.Desktop;

namespace GUI.Win.ViewModel.Settings
{
    /// <summary>
    /// Only adds a public constructor, since the base constructor is protected and is otherwise
    /// reached only through Instance.
    /// </summary>
    public class DesignTimeSettingsViewModel : SettingsViewModel
    {
        public DesignTimeSettingsViewModel()
        {
        }
    }

    public class SettingsViewModel : ParentViewModel, IGroupNavigationProvider
    {
        #region Singleton
        private static SettingsViewModel _instance;
        /// <summary>
        /// Created lazily on first access; building it also creates the singleton of each menu
        /// listed in Menus.
        /// </summary>
        public static SettingsViewModel Instance { get { return _instance ?? (_instance = new SettingsViewModel()); } }
        #endregion Singleton

        #region Event
        /// <summary>
        /// Raised after every change of SelectedMenu, so the view can scroll the newly shown menu
        /// back to its top.
        /// </summary>
        public event EventHandler ResetScrollView;
        #endregion Event

        public NavigationGroupViewModel NavGroupVm { get; }
        public List<ISettingsMenuViewModel> Menus { get; }

        private ISettingsMenuViewModel _selectedMenu;
        /// <summary>
        /// Last selected menu that did not require IPC, which ShowLoadStateFailure returns to; it
        /// stays null until a second menu has been selected.
        /// </summary>
        private ISettingsMenuViewModel _previouslySelectedNonServiceVm;

        public ISettingsMenuViewModel SelectedMenu
        {
            get
            {
                return _selectedMenu;
            }
            set
            {
                if (_selectedMenu == value)
                {
                    return;
                }

                // Null counts as not requiring IPC, so the first selection records null here;
                // menus that need IPC are never recorded, so a failed load never returns to one of
                // them.
                if (_selectedMenu?.IpcRequired != true)
                {
                    _previouslySelectedNonServiceVm = _selectedMenu;
                }

                // State is loaded before the menu becomes selected, so bindings see loaded values;
                // menus reporting StateLoaded true, such as the VPN menu, skip this.
                if (value != null && !value.StateLoaded)
                {
                    value?.LoadState();
                }
                _selectedMenu = value;
                OnPropertyChanged(nameof(SelectedMenu));
                OnResetScrollView();
            }
        }

        public LightBoxInfo CurrentLightBox
        {
            get => _CurrentLightBox;
            set
            {
                if (object.Equals(_CurrentLightBox, value))
                {
                    return;
                }

                _CurrentLightBox = value;
                OnPropertyChanged(nameof(CurrentLightBox));
            }
        }
        /// <summary>
        /// Starts as an empty lightbox rather than null, so CurrentLightBox is non-null until
        /// something assigns null.
        /// </summary>
        private LightBoxInfo _CurrentLightBox = Utilzr.WPF.Model.LightBoxInfo.Empty();

        private readonly LazyUI _guiSettings;
        /// <summary>
        /// One Warning lightbox is built on first use and reused for every error; ShowError only
        /// swaps its message.
        /// </summary>
        private readonly LazyLoadDispatch<global::GUI.Win.Notifications.LightBox.App.Warning> _guiError;

        private bool _DisableUserInteraction = false;
        public bool DisableUserInteraction
        {
            get => _DisableUserInteraction;
            set
            {
                if (_DisableUserInteraction == value)
                    return;

                _DisableUserInteraction = value;
                OnPropertyChanged(nameof(DisableUserInteraction));
            }
        }

        protected SettingsViewModel()
        {
            _guiSettings = new LazyUI(() => new SettingsMain(this));
            _guiError = new LazyLoadDispatch<global::GUI.Win.Notifications.LightBox.App.Warning>(() => new global::GUI.Win.Notifications.LightBox.App.Warning {
                ButtonMessage = this._i(FullCatalogSettings.GotItButton),
                ButtonCommand = new RelayCommand(CloseCurrentLightBox)
            });

            NavGroupVm = new NavigationGroupViewModel(FullCatalogImages.preferencesIcon, L._i(FullCatalogSettings.Settings), NavCategory.Security, FullCatalogSettings.SettingsHelp, FullCatalogImagesWindscribe.IconAccessibilitySettings, true);
            NavGroupVm.NavItemVm.View = _guiSettings;
            // Whenever the navigation group is about to show its lightbox, the selection returns
            // to the general settings menu.
            NavGroupVm.PreLightboxShown = () =>
            {
                SelectedMenu = GeneralSettingsViewModel.Instance;
            };
            // The order here is the order of the menu list, and reading each Instance creates that
            // menu's singleton.
            Menus = new List<ISettingsMenuViewModel>
            {
                GeneralSettingsViewModel.Instance,
                MalwareScanSettingsViewModel.Instance,
                ProtectionSettingsViewModel.Instance,
                WebShieldSettingsViewModel.Instance,
                PasswordVaultSettingsViewModel.Instance,
                VpnSettingsViewModel.Instance,
                DuplicatesSettingsViewModel.Instance,
                GameModeSettingsViewModel.Instance,
                NotificationSettingsViewModel.Instance
            };

            Menus.ForEach(i =>
            {
                // Any menu reporting a change triggers a save of the whole shared settings object.
                i.SaveState += (s, e) => { SaveState(); };
            });

            // Must follow building Menus; selecting the first menu loads its state if needed and
            // records null as the previous non-IPC menu.
            SelectedMenu = Menus[0];

            // On a locale change each menu refreshes its own texts through InitText.
            L.LocaleChanged += (s, e) =>
            {
                this.InitText();
            };
        }

        private void InitText()
        {
            foreach (var i in Menus)
            {
                i.InitText();
            }
        }

        private void SaveState()
        {
            SharedDesktop.Settings.SaveInstance();
        }

        public void ShowLoadStateFailure(ISettingsMenuViewModel vm)
        {
            // The resulting message starts with a line break, puts header and failure text on one
            // line separated by a space, then a blank line and the default-settings notice.
            ITranslatable header = this._i(FullCatalogSettings.LoadSettingsFailedHeader, () => L.args(vm.MenuTitle.Translation));
            ITranslatable loadSettingsFailed = this._i(FullCatalogSettings.LoadSettingsFailed);
            ITranslatable defaultSettingsMessage = this._i(FullCatalogSettings.DefaultSettingsAppliedMessage);
            var msg = string.Format("{0}{1} {2}{0}{0}{3}", Environment.NewLine, header.Translation, loadSettingsFailed.Translation, defaultSettingsMessage.Translation);
            // On close the user is moved back to the last non-IPC menu, which may be null.
            ShowError(msg.WrapAsTranslatable(), () =>
            {
                SelectedMenu = _previouslySelectedNonServiceVm;
            });
        }

        /// <summary>
        /// Static, so callers without a reference can report errors; it goes through Instance,
        /// creating the singleton if needed. A null or empty customError falls back to the generic
        /// message; otherwise the custom text follows a line break.
        /// </summary>
        public static void ShowFailedToUpdateValue(string customError = null)
        {
            ITranslatable errMsg = string.IsNullOrEmpty(customError) ?
                Instance._i(FullCatalogGeneral.FailedToUpdateValue) :
                Instance._i(FullCatalogGeneral.FailedToUpdateValueCustom, () => L.args(Environment.NewLine, customError));
            Instance.ShowError(errMsg);
        }

        public void ShowError(ITranslatable msg, Action closeCallback = null)
        {
            // A null message leaves any current lightbox unchanged.
            if (msg is null)
            {
                return;
            }

            _guiError.Value.Message = msg;
            // A new LightBoxInfo is created for each error around the shared Warning view,
            // carrying the close callback.
            CurrentLightBox = new LightBoxInfo(this._guiError, true, true, false, closeCallback);
        }

        /// <summary>
        /// Used as the Warning button command. It only hides the lightbox; CurrentLightBox keeps
        /// the old info until the next ShowError.
        /// </summary>
        public void CloseCurrentLightBox(object paramter = null)
        {
            if (CurrentLightBox is null)
            {
                return;
            }
            CurrentLightBox.Show = false;
        }

        protected virtual void OnResetScrollView()
        {
            ResetScrollView?.Invoke(this, EventArgs.Empty);
        }
    }
}
