/*
 * Presents the VPN settings page. Each bound property reads and writes
 * SharedDesktop.Settings.Instance directly, raises its own change notification and then fires
 * SaveState, which SettingsViewModel turns into a save of the whole settings object. Because
 * values are read live, there is no separate state to load, so StateLoaded is true and LoadState
 * does nothing. The constructor builds the choice lists once, wrapping enum values for display and
 * fixing the port lists, and listens for account saves to refresh whether ports are shown.
 * InitText refreshes labels and wrapper names after a locale change.
 */
using GetText;
using GUI.Win.Model;
using Newtonsoft.Json;
using SharedDesktop;
using SharedDesktop.Website;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Utilizr;
using Utilizr.Extensions;
using Utilizr.VPN;
using Utilzr.WPF;
using Utilzr.WPF.Util;
using GUI.Win.View.Settings;
using CyleRia.User;
using System.ComponentModel;
using Branding.Desktop;

namespace GUI.Win.ViewModel.Settings
{
    /// <summary>
    /// Only adds a public constructor, since the base constructor is protected.
    /// </summary>
    public class DesignTimeVpnSettingsViewModel : VpnSettingsViewModel
    {
        public DesignTimeVpnSettingsViewModel()
        {
        }
    }

    public class VpnSettingsViewModel : ParentViewModel, ISettingsMenuViewModel
    {
        #region Singleton

        private static VpnSettingsViewModel _instance;

        public static VpnSettingsViewModel Instance
        {
            get { return _instance ?? (_instance = new VpnSettingsViewModel()); }
        }

        #endregion Singleton

        public event EventHandler SaveState;

        public LazyUI View { get; }

        public string MenuIcon { get; } = FullCatalogImages.IconVPN;
        public ITranslatable MenuTitle { get; } = L._i(FullCatalogSettings.VPN);
        /// <summary>
        /// False, so SettingsViewModel may record this menu as the one to return to after another
        /// menu fails to load.
        /// </summary>
        public bool IpcRequired { get; } = false;
        public bool StateLoaded { get; } = true;
        public ITranslatable AutoConnectLabel { get; } = L._i(FullCatalogSettings.SettingsAutoConnect);
        public ITranslatable VpnProtocolLabel { get; } = L._i(FullCatalogSettings.VpnProtocol);
        public ITranslatable OpenVpnProtocolLabel { get; } = L._i(FullCatalogSettings.OpenVpnProtocol);
        public ITranslatable OpenVpnPortLabel { get; } = L._i(FullCatalogSettings.OpenVpnPort);
        public ITranslatable KillswitchLabel { get; } = L._i(FullCatalogSettings.Killswitch);
        public ITranslatable TipMessage { get; } = L._i(FullCatalogSettings.KillSwitchTip);
        public ITranslatable TipLink { get; } = L._i(FullCatalogSettings.KillSwitchTipLink);

        /// <summary>
        /// The setter has no equality check: assigning the current value still notifies and fires
        /// SaveState.
        /// </summary>
        public bool AutoConnect
        {
            get { return SharedDesktop.Settings.Instance.EnableVpnAutoConnectOnUnsecuredWifi; }
            set
            {
                SharedDesktop.Settings.Instance.EnableVpnAutoConnectOnUnsecuredWifi = value;
                OnPropertyChanged(nameof(AutoConnect));
                OnSaveState();
            }
        }

        public ConnectionType SelectedVpnProtocol
        {
            get { return SharedDesktop.Settings.Instance.VpnConnectionType; }
            set
            {
                SharedDesktop.Settings.Instance.VpnConnectionType = value;
                // Also notifies ShowOpenVpnProperties and ShowOpenVpnPorts, which are computed
                // from the protocol and would otherwise stay stale in the view.
                OnPropertyChanged(nameof(SelectedVpnProtocol), nameof(ShowOpenVpnProperties), nameof(ShowOpenVpnPorts));
                OnSaveState();
            }
        }

        public OpenVpnProtocol SelectedOpenVpnProtocol
        {
            get { return SharedDesktop.Settings.Instance.OpenVpnProtocol; }
            set
            {
                // An unchanged value returns early, so the port below is not reset when the same
                // protocol is set again.
                if (SharedDesktop.Settings.Instance.OpenVpnProtocol == value)
                {
                    return;
                }
                SharedDesktop.Settings.Instance.OpenVpnProtocol = value;
                OnPropertyChanged(nameof(SelectedOpenVpnProtocol));
                OnSaveState();
                // Switching protocol resets the port to the first entry of the matching list, e.g.
                // Udp gives 443 from UDPPorts and any other value gives 443 from TCPPorts. This
                // fires SaveState a second time, after the protocol save.
                SelectedOpenVpnPort = (value == OpenVpnProtocol.Udp) ? this.UDPPorts.First() : this.TCPPorts.First();
            }
        }

        public int SelectedOpenVpnPort
        {
            get { return SharedDesktop.Settings.Instance.OpenVpnPort; }
            set
            {
                // The value is not checked against UDPPorts or TCPPorts; any int is stored.
                SharedDesktop.Settings.Instance.OpenVpnPort = value;
                OnPropertyChanged(nameof(SelectedOpenVpnPort));
                OnSaveState();
            }
        }

        public bool ShowOpenVpnProperties { get { return SelectedVpnProtocol == ConnectionType.OpenVPN; } }
        /// <summary>
        /// Depends on the account as well as on settings, hence the refresh on Account.Saved.
        /// </summary>
        public bool ShowOpenVpnPorts { get { return ShowOpenVpnProperties && Account.Instance.HasLegacyWindscribeVpn; } }

        public KillswitchMode SelectedKillswitchMode
        {
            get { return SharedDesktop.Settings.Instance.KillswitchMode; }
            set
            {
                SharedDesktop.Settings.Instance.KillswitchMode = value;
                OnPropertyChanged(nameof(SelectedKillswitchMode));
                OnSaveState();
            }
        }

        public ICommand TipLinkCommand { get; }

        public ObservableCollection<ProtocolWrapper<ConnectionType>> VpnProtocols { get; }
        public ObservableCollection<ProtocolWrapper<OpenVpnProtocol>> OpenVpnProtocols { get; }
        public ObservableCollection<KillswitchModeWrapper> KillswitchModes { get; }
        public ObservableCollection<int> TCPPorts { get; }
        public ObservableCollection<int> UDPPorts { get; }

        protected VpnSettingsViewModel()
        {
            View = new LazyUI(() => new VpnSettings());
            TipLinkCommand = new RelayCommand(LinkCommand);

            // Only IKEv2 and OpenVPN are offered, each once (their other names give the same values). The list is sorted by translated name once,
            // here. A later locale change refreshes names but does not re-sort.
            VpnProtocols = ((IEnumerable<ConnectionType>)Enum.GetValues(typeof(ConnectionType)))
                .Where(i => i == ConnectionType.IKEv2 || i == ConnectionType.OpenVPN).Distinct()
                .Select(p => new ProtocolWrapper<ConnectionType>(p))
                .OrderBy(p => p.DisplayName.Translation).ToObservableCollection();

            // OpenVpnProtocols and KillswitchModes are likewise sorted only once by translated
            // name; of the two, only this one applies Distinct.
            OpenVpnProtocols = ((IEnumerable<OpenVpnProtocol>)Enum.GetValues(typeof(OpenVpnProtocol))).Distinct()
                .Select(p => new ProtocolWrapper<OpenVpnProtocol>(p))
                .OrderBy(p => p.DisplayName.Translation).ToObservableCollection();

            KillswitchModes = ((IEnumerable<KillswitchMode>)Enum.GetValues(typeof(KillswitchMode)))
                .Select(p => new KillswitchModeWrapper(p))
                .OrderBy(p => p.DisplayName.Translation).ToObservableCollection();

            // The first entries matter: SelectedOpenVpnProtocol picks them as the default port
            // after a protocol change.
            UDPPorts = new ObservableCollection<int>() { 443, 80, 53, 1194, 54783 };
            TCPPorts = new ObservableCollection<int>() { 443, 587, 21, 22, 80, 143, 3306, 8080, 54783, 1194 };

            // Account changes can switch HasLegacyWindscribeVpn, which feeds ShowOpenVpnPorts.
            Account.Instance.Saved += (s, e) =>
            {
                OnPropertyChanged(nameof(ShowOpenVpnPorts));
            };
        }

        public void InitText()
        {
            OnPropertyChanged(nameof(MenuTitle), nameof(AutoConnectLabel), nameof(VpnProtocolLabel),
                              nameof(OpenVpnProtocolLabel), nameof(OpenVpnPortLabel), nameof(KillswitchLabel),
                              nameof(TipMessage), nameof(TipLink));
            // Each wrapper is told the locale changed so its display name updates; list order is
            // left as sorted at construction.
            this.VpnProtocols.ForEach(p => p.InvalidateLocale());
            this.OpenVpnProtocols.ForEach(p => p.InvalidateLocale());
            this.KillswitchModes.ForEach(p => p.InvalidateLocale());
        }

        /// <summary>
        /// Nothing to load, because every property reads SharedDesktop.Settings.Instance on demand.
        /// </summary>
        public void LoadState()
        {
        }

        /// <summary>
        /// Bound through TipLinkCommand; the parameter is ignored and SS_URL.KILL_LEAK_SET_UP is
        /// passed to WebsiteLinks.LoginToWebsite.
        /// </summary>
        private void LinkCommand(object parameter = null)
        {
            Engine.Win.SSApp.AppState.WebsiteLinks.LoginToWebsite(SS_URL.KILL_LEAK_SET_UP);
        }

        /// <summary>
        /// Listeners are attached by SettingsViewModel, which saves all settings in response; with
        /// none attached, nothing is persisted.
        /// </summary>
        protected virtual void OnSaveState()
        {
            SaveState?.Invoke(this, EventArgs.Empty);
        }
    }
}
