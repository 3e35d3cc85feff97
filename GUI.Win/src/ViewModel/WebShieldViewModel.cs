/*
 * Drives the WebShield page through a lazily created singleton that mirrors the URL-blocking
 * service's on/off state into bindable icon, text and busy flags, and exposes the enable, settings
 * and submit commands. State arrives from several places: service Enabled/Disabled callbacks, IPC
 * connect and disconnect events, login completion and explicit RefreshState queries. Each of these
 * ends in UpdateChangedState or the IsEnabled setter, which also pushes the value to
 * WebShieldSettingsViewModel. Enable and Disable raise IsChangingState before their IPC call and
 * clear it themselves only on failure; on success the service's Enabled/Disabled callback clears
 * it. A background loop waits on Mutexes.WebShieldWhitelist and, after each wait, runs
 * ConfirmWhitelistedDomain on the UI dispatcher to ask the user about a whitelisted domain.
 */
using Engine.Win.ipc;
using Engine.Win.ipc.UrlBlock;
using static Engine.Win.SSApp;
using GetText;
using GUI.Win.Util;
using SharedDesktop;
using Utilizr;
using Utilizr.Logging;
using Utilizr.Async;
using Utilzr.WPF;
using Utilzr.WPF.Util;
using System;
using System.Windows;
using System.Windows.Input;
using GUI.Win.ViewModel.Settings;
using Engine.Win.UrlBlock;
using SharedDesktop.Website;
using GUI.Win.Notifications;
using Utilzr.WPF.Model;
using GUI.Win.View;
using GUI.Win.Notifications.LightBox.App;

namespace GUI.Win.ViewModel
{
    public class WebShieldViewModel : ParentViewModel, INavigationProvider
    {
        private static WebShieldViewModel _instance;
        /// <summary>
        /// The first access runs the constructor, which subscribes every event handler and starts
        /// the background whitelist loop.
        /// </summary>
        public static WebShieldViewModel Instance => _instance ?? (_instance = new WebShieldViewModel());
        private LightBoxInfo _currentLightBox = LightBoxInfo.Empty();
        public NavigationItemViewModel NavItemVm { get; }

        public string ShieldIcon
        {
            get
            {
                if (!IsEnabled) return ViewIconsSvg.Shield;
                return ViewIconsSvg.ShieldEnabled;
            }
        }

        public ITranslatable EnableText { get; } = L._i("Enable WebShield");
        public ITranslatable SettingsText { get; } = L._i("Settings");
        public ITranslatable SubmitText { get; } = L._i("Submit a URL");

        public ITranslatable Title
        {
            get
            {
                if (!IsEnabled) return L._i("WebShield is disabled");
                return L._i("WebShield is enabled");
            }
        }

        public ITranslatable Message
        {
            get
            {
                if (!IsEnabled) return L._i("WebShield will start security reviews when enabled.");
                return L._i("WebShield is currently scanning all URLs.");
            }
        }

        public ITranslatable SettingsToolTip => L._i("Settings");

        private bool _isEnabled;
        public bool IsEnabled
        {
            get => _isEnabled;
            // No equality guard here, so every assignment re-raises the dependent icon, title and
            // message properties and forwards the value to the settings view model.
            private set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled), nameof(ShieldIcon), nameof(Title), nameof(Message));
                WebShieldSettingsViewModel.Instance.IsEnabled = value;
            }
        }

        private bool _isChangingState;
        public bool IsChangingState
        {
            get => _isChangingState;
            set
            {
                // Skips notification when the value is unchanged, so repeated clears from
                // callbacks cause no extra UI updates.
                if (_isChangingState == value) return;
                _isChangingState = value;
                OnPropertyChanged(nameof(IsChangingState));
            }
        }

        public LightBoxInfo CurrentLightBox
        {
            get => _currentLightBox;
            set
            {
                if (Equals(_currentLightBox, value)) return;
                _currentLightBox = value;
                OnPropertyChanged(nameof(CurrentLightBox));
            }
        }

        public ICommand EnableCommand { get; }
        public ICommand SettingsCommand { get; }
        public ICommand SubmitCommand { get; }

        /// <summary>
        /// Protected so the design-time subclass can build an instance without going through
        /// Instance.
        /// </summary>
        protected WebShieldViewModel()
        {
            NavItemVm = new NavigationItemViewModel(ViewIconsSvg.Shield,
                L._i("WebShield"),
                L._i("Chrome and Move Your Mouse"),
                NavCategory.Security, true, "WebShield");

            // The view is built only when first needed and binds straight back to this view model.
            NavItemVm.View = new LazyUI(() => new GUI.Win.View.WebShield()
            {
                DataContext = this
            });

            EnableCommand = new RelayCommand(Enable);
            SettingsCommand = new RelayCommand(Settings);
            SubmitCommand = new RelayCommand(Submit);

            UrlBlockerServiceCallbacks.Instance.Enabled += (s, e) =>
            {
                UpdateChangedState(true);
            };
            UrlBlockerServiceCallbacks.Instance.Disabled += (s, e) =>
            {
                UpdateChangedState(false);
            };
            UrlBlockerServiceCallbacks.Instance.UrlBlocked += (s, e) =>
            {
                NotificationHelper.Instance.UrlEvent(e);
            };
            UrlBlockerServiceCallbacks.Instance.UrlWarning += (s, e) =>
            {
                NotificationHelper.Instance.UrlEvent(e);
            };

            // A lost connection only marks WebShield as off; IsChangingState keeps whatever value
            // it had.
            IpcClients.WebShieldDisconnected += (s, e) =>
            {
                IsEnabled = false;
            };

            // On reconnect the real state is queried again instead of assuming it from before the
            // disconnect.
            IpcClients.WebShieldConnected += (s, e) =>
            {
                Log.Info(LogCat, "WebShield service is connected");
                RefreshState();
            };

            // Re-raising these names makes bindings re-read the translatable texts in the new
            // locale.
            L.LocaleChanged += (s, e) =>
            {
                InitText();
            };

            // Before login no state is queried; the login Complete handler below does it instead.
            if (AppState.IsLoggedIn)
                RefreshState();

            // When WebShield is already on, or the stored setting does not ask for it, the handler
            // only re-reads the state from the service.
            LoginViewModel.Complete += (object sender, LoginCompleteEventArgs args) =>
            {
                //first login, enable webshield
                if (!IsEnabled && WebshieldSettingHelper.EnableWebshield)
                    Enable();
                else
                    RefreshState();
            };

            AppState.AccountTypeChanged += (object sender, EventArgs args) =>
            {
                // Logged-out account changes are ignored; otherwise the service is asked to
                // refresh the user's status.
                if (!AppState.IsLoggedIn)
                    return;

                IpcClients.Invoke<IUrlBlockerService>(url =>
                {
                    url.Wrapper().RefreshUserStatus();
                });
            };

            AsyncHelper.BeginExecute(() =>
            {
                // The loop never exits; an exception is logged and the next wait starts, so one
                // failed confirmation does not stop later ones.
                while (true)
                {
                    try
                    {
                        Mutexes.WebShieldWhitelist.SafeWaitOne();
                        SafeInvoker.SafeInvoke(Application.Current.Dispatcher, ConfirmWhitelistedDomain);
                    }
                    catch (Exception e)
                    {
                        Log.Exception(LogCat, e);
                    }
                }
            });
        }

        private void InitText()
        {
            OnPropertyChanged(
                nameof(Title),
                nameof(Message),
                nameof(EnableText),
                nameof(SettingsText),
                nameof(SubmitText),
                nameof(SettingsToolTip));
        }

        public void RefreshState()
        {
            IpcClients.Invoke<IUrlBlockerService>(url =>
            {
                var stateResult = url.Wrapper().GetState();
                // A state query that reports an error leaves IsEnabled and IsChangingState
                // unchanged.
                if (stateResult.Error != null)
                    return;
                UpdateChangedState(stateResult.IsEnabled);
            });
        }

        private void UpdateChangedState(bool isEnabled)
        {
            IsEnabled = isEnabled;
            WebShieldSettingsViewModel.Instance.IsEnabled = isEnabled;
            IsChangingState = false;
        }

        internal void Enable(object parameter = null)
        {
            // Stays true on success until the service's Enabled callback reaches
            // UpdateChangedState.
            IsChangingState = true;
            IpcClients.Invoke<IUrlBlockerService>(url =>
            {
                url.Wrapper().Enable();
            }, ar =>
            {
                try
                {
                    // If EndInvoke throws, the error light box shows the exception message on its
                    // own line and the busy flag is cleared so the page stops looking busy.
                    IpcClients.EndInvoke(ar);
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e);
                    var errorText = L._i("GEC is unable to enable WebShield.{0}Got error: {1}",
                        () => L.args(Environment.NewLine, e.Message));
                    MainWindowViewModel.Instance.ShowErrorLightbox(errorText);
                    IsChangingState = false;
                }
            });
        }

        /// <summary>
        /// Same flow as Enable, finished on success by the service's Disabled callback.
        /// </summary>
        internal void Disable(object parameter = null)
        {
            IsChangingState = true;
            IpcClients.Invoke<IUrlBlockerService>(url =>
            {
                url.Wrapper().Disable();
            }, ar =>
            {
                try
                {
                    IpcClients.EndInvoke(ar);
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e);
                    var errorText = L._i("GEC is unable to disable WebShield.{0}Got error: {1}",
                        () => L.args(Environment.NewLine, e.Message));
                    MainWindowViewModel.Instance.ShowErrorLightbox(errorText);
                    IsChangingState = false;
                }
            });
        }

        private void ConfirmWhitelistedDomain()
        {
            try
            {
                // Reloads the stored switches before reading them, so a value saved since the last
                // load is seen.
                Loadable<WebshieldStoredSwitches>.ReloadInstance();

                // The in-memory switch wins; the stored value is used only when it is null. For
                // example, in-memory "a" and stored "b" yields "a".
                var domain = Switches.Instance.WebShieldWhitelisted ?? Loadable<WebshieldStoredSwitches>.Instance.WebShieldWhitelisted;
                if (string.IsNullOrEmpty(domain))
                {
                    Log.Info(LogCat, "No whitelisted WebShield domain needs to be confirmed");
                    return;
                }

                Log.Info(LogCat, $"WebShield domain {domain} needs to be confirmed");
                // Both sources are cleared before the prompt appears, so the next mutex signal
                // does not ask about the same domain again.
                Switches.Instance.WebShieldWhitelisted = null;
                WebshieldStoredSwitches.ClearWebshieldDomainAsync();
                // Navigates to the WebShield page first so the confirmation light box appears over
                // it.
                MainWindowViewModel.Instance.CurrentView = NavItemVm;
                var confirmView = new WebShieldConfirm(domain, CloseCurrentLightBox);
                // The confirm view gets CloseCurrentLightBox as its callback, so it can hide
                // itself when the user answers.
                CurrentLightBox = new LightBoxInfo(confirmView, true, true, false);
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
        }

        private void CloseCurrentLightBox()
        {
            // Hides the current light box rather than replacing it, and does nothing when none is
            // set.
            if (CurrentLightBox == null)
                return;
            CurrentLightBox.Show = false;
        }

        private void Settings(object parameter = null)
        {
            MainWindowViewModel.Instance.ShowSettingsPage(WebShieldSettingsViewModel.Instance);
        }

        public void Submit(object parameter = null)
        {
            // Opens the content-review page of the website, where users submit URLs.
            AppState.WebsiteLinks.GoToWebsite(SS_URL.EmbedContentReview);
        }
    }

    /// <summary>
    /// Lets designers create the view model through a public parameterless constructor.
    /// </summary>
    public class DesignTimeWebShieldViewModel : WebShieldViewModel
    {
        public DesignTimeWebShieldViewModel() : base() { }
    }
}
