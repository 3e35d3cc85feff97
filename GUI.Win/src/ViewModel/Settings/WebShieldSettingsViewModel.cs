/*
 * Backs the WebShield settings page by reading toggles from the shared Settings object and keeping
 * a safelist of user domains in step with the URL blocker service over IPC. The blocking-related
 * setters first send the new value to the service through IpcClients.Invoke. Only when the service
 * returns no failure do they copy the value into Settings and raise SaveState so a listener can
 * persist it. Property notifications from the IPC callbacks are marshalled to the WPF dispatcher.
 * LoadState fills Domains from the service's whitelist, after which AddDomain and RemoveDomain
 * edit that collection as the service confirms each change.
 */
using System;
using System.Collections.Generic;
using GetText;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using GUI.Win.View.Settings;
using Utilizr;
using Utilizr.Extensions;
using Utilzr.WPF;
using System.Linq;
using Utilizr.Async;
using Utilizr.Logging;
using Utilzr.WPF.Util;
using Branding.Desktop;
using Engine.Win.ipc;
using Engine.Win.ipc.UrlBlock;
using GUI.Win.Model;
using GUI.Win.Util;
using SharedDesktop;

namespace GUI.Win.ViewModel.Settings
{
    /// <summary>
    /// WebShield settings view
    /// </summary>
    public class WebShieldSettingsViewModel : ParentViewModel, ISettingsMenuViewModel
    {
        #region props and fields
        /// <summary>
        /// Backing field for Instance, created on its first read through the ??= in the Instance
        /// getter.
        /// </summary>
        private static WebShieldSettingsViewModel _instance;
        private bool _stateLoaded;
        private bool _isEnabled;
        private bool _isToggleEnabled;
        /// <summary>
        /// Starts as an empty collection from the constructor and is replaced as a whole by
        /// LoadState.
        /// </summary>
        private ObservableCollection<DomainListItem> _domains;

        /// <summary>
        /// Gets singleton instance of the class. <see cref="WebShieldSettingsViewModel"/>
        /// </summary>
        public static WebShieldSettingsViewModel Instance => _instance ??= new();
        /// <summary>
        /// Gets reference to view
        /// </summary>
        public LazyUI View
        {
            // Set once in the constructor to a factory that builds a WebShieldSettings view.
            get;
        }
        /// <summary>
        /// Gets or sets wether or not state has been loaded
        /// </summary>
        public bool StateLoaded
        {
            get { return _stateLoaded; }
            private set
            {
                // Skips the notification when the value is unchanged.
                if (_stateLoaded == value)
                    return;

                _stateLoaded = value;
                OnPropertyChanged(nameof(StateLoaded));
            }
        }
        /// <summary>
        /// Gets or sets wether or not WebShield is enabled
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                // Unlike the other setters, this one raises the notification even when the value
                // is the same. It also turns IsToggleEnabled back on, which undoes the lock that
                // PreToggleCheck sets while an enable or disable is pending.
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
                IsToggleEnabled = true;
            }
        }
        /// <summary>
        /// Gets or sets wether or not WebShield is enabled when the system is powered on.
        /// </summary>
        public bool IsEnabledAtStartup
        {
            get
            {
                // Only AlwaysDisabled reads as off, so every other WebshieldUserMode shows the
                // startup toggle as on.
                return Loadable<SharedDesktop.Settings>.Instance.WebshieldUserMode != WebshieldUserMode.AlwaysDisabled;
            }
            set
            {
                // Turning this on always stores Recommended and does not restore any earlier mode.
                // This is a local setting only: no IPC call is made before SaveState is raised.
                Loadable<SharedDesktop.Settings>.Instance.WebshieldUserMode = value
                    ? WebshieldUserMode.Recommended
                    : WebshieldUserMode.AlwaysDisabled;
                OnPropertyChanged(nameof(IsEnabledAtStartup));
                OnSaveState();
            }
        }
        /// <summary>
        /// Gets or sets wether or not WebShield will block URLs with low trust rating.
        /// </summary>
        public bool BlockLowTrust
        {
            get
            {
                return Loadable<SharedDesktop.Settings>.Instance.WebshieldBlockLowTrust;
            }
            set
            {
                // The new value reaches Settings only after the service accepts it.
                // UpdateBlockLowTrust returns null on success or a failure object carrying a
                // Message. In both outcomes the property change is raised at the end, so the bound
                // toggle rereads the getter and shows the stored value again when the update was
                // rejected.
                IpcClients.Invoke<IUrlBlockerService>(p =>
                {
                    var succeeded = false;
                    string message = null;
                    try
                    {
                        var failure = p.Wrapper().UpdateBlockLowTrust(value);
                        succeeded = failure is null;
                        message = failure?.Message;
                    }
                    catch (Exception e)
                    {
                        message = e.Message;
                        Log.Exception(LogCat, e);
                    }

                    // A thrown exception also leaves succeeded false, so the user is shown either
                    // the service's failure message or the exception message.
                    if (!succeeded)
                        SettingsViewModel.ShowFailedToUpdateValue(message);
                    else
                    {
                        Loadable<SharedDesktop.Settings>.Instance.WebshieldBlockLowTrust = value;
                        OnSaveState();
                    }
                    // Raised on the dispatcher because this delegate runs inside the IPC invoke
                    // rather than on the UI thread.
                    SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () => OnPropertyChanged(nameof(BlockLowTrust)));
                }, ar =>
                {
                    try
                    {
                        // EndInvoke rethrows errors from the invoke that were not caught inside
                        // the first delegate. These are logged and shown with the same failure
                        // message as a rejected update.
                        IpcClients.EndInvoke(ar);
                    }
                    catch (Exception e)
                    {
                        Log.Exception(LogCat, e);
                        SettingsViewModel.ShowFailedToUpdateValue(e.Message);
                    }
                }, true, false, false);
            }
        }
        /// <summary>
        /// Gets or sets wether or not WebShield will block URLs associated with cyrpto currency websites and sites associated with them.
        /// </summary>
        public bool BlockCrypto
        {
            get
            {
                return Loadable<SharedDesktop.Settings>.Instance.WebshieldBlockCrypto;
            }
            set
            {
                // Follows the same accept-then-store pattern as BlockLowTrust, using
                // UpdateBlockCrypto.
                IpcClients.Invoke<IUrlBlockerService>(p =>
                {
                    var succeeded = false;
                    string message = null;
                    try
                    {
                        var failure = p.Wrapper().UpdateBlockCrypto(value);
                        succeeded = failure is null;
                        message = failure?.Message;
                    }
                    catch (Exception e)
                    {
                        message = e.Message;
                        Log.Exception(LogCat, e);
                    }

                    if (!succeeded)
                        SettingsViewModel.ShowFailedToUpdateValue(message);
                    else
                    {
                        Loadable<SharedDesktop.Settings>.Instance.WebshieldBlockCrypto = value;
                        OnSaveState();
                    }
                    SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () => OnPropertyChanged(nameof(BlockCrypto)));
                }, ar =>
                {
                    try
                    {
                        IpcClients.EndInvoke(ar);
                    }
                    catch (Exception e)
                    {
                        Log.Exception(LogCat, e);
                        SettingsViewModel.ShowFailedToUpdateValue(e.Message);
                    }
                }, true, false, false);
            }
        }
        /// <summary>
        /// Available offline definition update frequencies
        /// </summary>
        public List<WebshieldUpdateFrequency> OfflineUpdateFrequencies { get; }
        /// <summary>
        /// Selected offline update frequency
        /// </summary>
        public long SelectedOfflineUpdateFrequency
        {
            // Holds the raw long that each WebshieldUpdateFrequency in OfflineUpdateFrequencies is
            // built from.
            get
            {
                return Loadable<SharedDesktop.Settings>.Instance.WebshieldDefintionsUpdateFrequency;
            }
            set
            {
                // Follows the same accept-then-store pattern as BlockLowTrust, using
                // UpdateOfflineDefinitionFrequency.
                IpcClients.Invoke<IUrlBlockerService>(p =>
                {
                    var succeeded = false;
                    string message = null;
                    try
                    {
                        var failure = p.Wrapper().UpdateOfflineDefinitionFrequency(value);
                        succeeded = failure is null;
                        message = failure?.Message;
                    }
                    catch (Exception e)
                    {
                        message = e.Message;
                        Log.Exception(LogCat, e);
                    }

                    if (!succeeded)
                        SettingsViewModel.ShowFailedToUpdateValue(message);
                    else
                    {
                        Loadable<SharedDesktop.Settings>.Instance.WebshieldDefintionsUpdateFrequency = value;
                        OnSaveState();
                    }
                    SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () => OnPropertyChanged(nameof(SelectedOfflineUpdateFrequency)));
                }, ar =>
                {
                    try
                    {
                        IpcClients.EndInvoke(ar);
                    }
                    catch (Exception e)
                    {
                        Log.Exception(LogCat, e);
                        SettingsViewModel.ShowFailedToUpdateValue(e.Message);
                    }
                }, true, false, false);
            }
        }
        /// <summary>
        /// Wether or not toggle is enabled
        /// </summary>
        public bool IsToggleEnabled
        {
            get
            {
                return _isToggleEnabled;
            }
            set
            {
                // Skips the notification when the value is unchanged, so repeated unlocks raise
                // nothing.
                if (_isToggleEnabled == value)
                    return;

                _isToggleEnabled = value;
                OnPropertyChanged(nameof(IsToggleEnabled));
            }
        }
        #region iface props
        /// <summary>
        /// Gets menu icon for view
        /// </summary>
        public string MenuIcon
        {
            get;
        } = UiConstants.WebShieldMenuIcon;
        /// <summary>
        /// Get menu title
        /// </summary>
        public ITranslatable MenuTitle
        {
            get;
        } = L._i(UiConstants.SettingsWebProtectionSettingsHeader);
        /// <summary>
        /// Gets whether or not toggle state update requires IPC.
        /// </summary>
        public bool IpcRequired
        {
            // Always true here, marking that changing this page's toggle state goes through IPC.
            get;
        } = true;
        #endregion
        /// <summary>
        /// Get Enable product text
        /// </summary>
        public ITranslatable EnableText
        {
            // The brand name is passed as a delegate of arguments rather than a fixed string. The
            // two startup and enable texts share this pattern.
            get;
        } = L._i(UiConstants.SettingsWebShieldToggleEnableTextTemplate, () => L.args(Loadable<Config>.Instance.BrandDisplayName));
        /// <summary>
        /// Get Enable product at system startup text
        /// </summary>
        public ITranslatable EnableAtStartupText
        {
            get;
        } = L._i(UiConstants.SettingsWebShieldStartupToggleEnableTextTemplate, () => L.args(Loadable<Config>.Instance.BrandDisplayName));
        /// <summary>
        /// Get Block low trust text
        /// </summary>
        public ITranslatable BlockLowTrustText
        {
            get;
        } = L._i(UiConstants.SettingsWebShieldToggleLowTrustText);
        /// <summary>
        /// Get Block low trust tooltip
        /// </summary>
        public ITranslatable BlockLowTrustTooltip
        {
            get;
        } = L._i(UiConstants.SettingsWebShieldToggleLowTrustTooltip);
        /// <summary>
        /// Get Block crypto text
        /// </summary>
        public ITranslatable BlockCryptoText
        {
            get;
        } = L._i(UiConstants.SettingsWebShieldToggleCryptoText);
        /// <summary>
        /// Get Block crypto tooltip
        /// </summary>
        public ITranslatable BlockCryptoTooltip
        {
            get;
        } = L._i(UiConstants.SettingsWebShieldToggleCryptoTooltip);
        /// <summary>
        /// Get Offline updates text
        /// </summary>
        public ITranslatable OfflineUpdatesText
        {
            get;
        } = L._i(UiConstants.SettingsWebShieldUpdatesText);
        /// <summary>
        /// Get Add domains text
        /// </summary>
        public ITranslatable AddDomainsText
        {
            get;
        } = L._i(UiConstants.SettingsWebShieldToggleAddDomainsText);
        /// <summary>
        /// Get No domains text
        /// </summary>
        public ITranslatable NoDomainsText
        {
            get;
        } = L._i(UiConstants.SettingsWebShieldNoDomainsText);
        /// <summary>
        /// Get Submit button text
        /// </summary>
        public ITranslatable SubmitButtonText
        {
            get;
        } = L._i(UiConstants.SettingsWebShieldUpdateButtonText);
        /// <summary>
        /// Gets submit button command
        /// </summary>
        public ICommand SubmitCommand
        {
            get;
        }
        /// <summary>
        /// Gets pre-toggle function
        /// </summary>
        public Func<bool> PreToggleCheck
        {
            get
            {
                // Each read of the property returns a new delegate. The delegate locks the toggle
                // first so repeated clicks are ignored while a change is in flight.
                return () =>
                {
                    IsToggleEnabled = false;
                    // Disabling runs an admin check on a background task. If the check fails, the
                    // toggle is unlocked on the dispatcher and nothing else changes. Enabling
                    // calls WebShieldViewModel directly with no admin check. The shown state only
                    // changes once IsEnabled is set.
                    if (IsEnabled)
                    {
                        AsyncHelper.BeginExecute(new Utilizr.Async.Action(() =>
                        {
                            if (UserEnvironment.PerformAdminCheck())
                                WebShieldViewModel.Instance.Disable(null);
                            else
                                SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () => IsToggleEnabled = true);
                        }), null, true, null);
                    }
                    else
                    {
                        WebShieldViewModel.Instance.Enable(null);
                    }

                    //Always return false to not allow auto toggle.
                    return false;
                };
            }
        }
        /// <summary>
        /// List of user domains that are safelisted
        /// </summary>
        public ObservableCollection<DomainListItem> Domains
        {
            get { return _domains; }
            set
            {
                // ObservableCollection does not override Equals, so this compares references.
                // Assigning the same instance is ignored, while any new collection raises Domains.
                if (Equals(Domains, value))
                    return;

                _domains = value;
                OnPropertyChanged(nameof(Domains));
            }
        }
        #endregion
        #region events
        /// <summary>
        /// Save state event
        /// </summary>
        public event EventHandler SaveState;
        #endregion

        #region constructors
        /// <summary>
        /// Constructor
        /// </summary>
        protected WebShieldSettingsViewModel()
        {
            // Building SubmitCommand reads WebShieldViewModel.Instance, so that singleton is
            // created together with this one.
            View = new LazyUI(() => new WebShieldSettings());
            SubmitCommand = new RelayCommand(WebShieldViewModel.Instance.Submit);
            Domains = new ObservableCollection<DomainListItem>();
            OfflineUpdateFrequencies = new List<WebshieldUpdateFrequency>();
            // The frequency list is copied once from Settings here. Later changes to the Settings
            // list do not reach OfflineUpdateFrequencies.
            foreach (long val in Loadable<SharedDesktop.Settings>.Instance.WebshieldDefintionsUpdateFrequencies)
                OfflineUpdateFrequencies.Add(new WebshieldUpdateFrequency(val));
        }
        #endregion

        #region iface methods
        /// <summary>
        /// Update text.
        /// </summary>
        public void InitText()
        {
            // Re-raises every localised text property after a language change so bindings fetch
            // the translated strings again. SubmitCommand is included in the list as well.
            OnPropertyChanged(nameof(MenuTitle),
                              nameof(EnableText),
                              nameof(BlockLowTrustText),
                              nameof(BlockLowTrustTooltip),
                              nameof(BlockCryptoText),
                              nameof(BlockCryptoTooltip),
                              nameof(OfflineUpdatesText),
                              nameof(AddDomainsText),
                              nameof(NoDomainsText),
                              nameof(SubmitButtonText),
                              nameof(SubmitCommand));

            // Each frequency item refreshes its own label, since this view model does not produce
            // those labels.
            foreach (WebshieldUpdateFrequency freq in OfflineUpdateFrequencies)
                freq.LocaleChanged();
        }
        /// <summary>
        /// Loads the safelisted user domains.
        /// </summary>
        public void LoadState()
        {
            // The first delegate collects URLs into a local list. The completion callback
            // publishes that list only after EndInvoke succeeds, so a failed call leaves Domains
            // unchanged.
            string error = null;
            List<string> domains = new();
            IpcClients.Invoke<IUrlBlockerService>(url =>
            {
                GetListResult response = url.Wrapper().GetWhitelist();
                error = response.Error?.Message;
                domains.AddRange(response.Urls);
            }, ar =>
            {
                try
                {
                    IpcClients.EndInvoke(ar);
                    // Builds a new collection instead of clearing the old one, so the Domains
                    // setter's reference check lets the change notification through. Every loaded
                    // entry is created with both flags false.
                    SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () => Domains = domains.Select(p => new DomainListItem(p, false, false)).ToObservableCollection());
                    // Set only on success. On failure StateLoaded keeps its previous value and
                    // SettingsViewModel shows the load-failure state for this page.
                    StateLoaded = true;
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e);
                    SettingsViewModel.Instance.ShowLoadStateFailure(this);
                }
            }, true, false, false);
        }
        #endregion
        #region other methods
        /// <summary>
        /// Adds a user domain to be safelisted
        /// </summary>
        /// <param name="item">Domain to be added</param>
        /// <param name="callback">Callback delegate</param>
        public void AddDomain(DomainListItem item, Action<bool, bool> callback = null)
        {
            // Captured by both delegates so the completion callback can read what the service
            // answered.
            UserDomainsModificationResult response = null;
            IpcClients.Invoke<IUrlBlockerService>(url =>
            {
                response = url.Wrapper().WhitelistUrl(item.Domain);
                // The service may return a changed form of the domain. When the change was applied
                // and that form is not empty, the list item takes it so the displayed text matches
                // what was stored.
                if (response.ChangeApplied && !string.IsNullOrEmpty(response.ModifiedDomain))
                    item.Domain = response.ModifiedDomain;
            }, ar =>
            {
                try
                {
                    IpcClients.EndInvoke(ar);
                    // Four outcomes are possible. When the change is applied, the item stays, its
                    // busy flag clears and callback(true, false) runs. When the domain already
                    // exists, callback(true, true) runs and the item is then removed. An item that
                    // is not new stays in the list. A new item the service did not apply and that
                    // is not a duplicate is removed without any callback.
                    if (response.ChangeApplied || response.AlreadyExists || !item.IsNew)
                    {
                        item.IsBusy = false;
                        callback?.Invoke(true, response.AlreadyExists);
                        // Only an already existing domain goes on to drop the duplicate entry.
                        if (!response.AlreadyExists)
                            return;
                    }
                    // The list is edited on the dispatcher because this callback runs off the UI
                    // thread.
                    SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                    {
                        DomainListItem dupeCheck = Domains.FirstOrDefault(p => p.Domain.Equals(item.Domain, StringComparison.OrdinalIgnoreCase));
                        Domains.Remove(item);
                    });
                }
                catch (Exception e)
                {
                    // On any error the item is dropped and callback(false, …) runs on the
                    // dispatcher. The response may still be null if the call never returned, hence
                    // the null-conditional when reading AlreadyExists.
                    Log.Exception(LogCat, e);
                    SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                    {
                        item.IsBusy = false;
                        Domains.Remove(item);
                        callback?.Invoke(false, response?.AlreadyExists ?? false);
                    });
                }
            }, true, false, false);
        }
        /// <summary>
        /// Removes a user domain from the lists.
        /// </summary>
        /// <param name="item">Domain to be removed</param>
        /// <param name="isNew">If domain hasnt been saved yet, rather than remove it via IPC</param>
        public void RemoveDomain(DomainListItem item, bool isNew)
        {
            // An unsaved item exists only in the local list, so it is removed without contacting
            // the service.
            if (isNew)
            {
                Domains.Remove(item);
                return;
            }
            // Marked busy while the removal request is pending.
            item.IsBusy = true;
            UserDomainsModificationResult response = null;
            IpcClients.Invoke<IUrlBlockerService>(url =>
            {
                response = url.Wrapper().RemoveWhitelistUrl(item.Domain);
            }, ar =>
            {
                try
                {
                    // When the service reports no change, the item stays in the list.
                    IpcClients.EndInvoke(ar);
                    // Ensure there was a change before updating UI
                    if (!response.ChangeApplied)
                        return;
                    SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () => Domains.Remove(item));
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e);
                }
                finally
                {
                    // Clears the busy flag in every outcome. After a rejected removal or a logged
                    // exception the item therefore stays listed and becomes editable again.
                    item.IsBusy = false;
                }
            }, true, false, false);
        }
        /// <summary>
        /// Raised only after a value has been written to Settings: by IsEnabledAtStartup directly,
        /// or by the IPC-backed setters once the service accepts the value.
        /// </summary>
        protected virtual void OnSaveState()
        {
            SaveState?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
