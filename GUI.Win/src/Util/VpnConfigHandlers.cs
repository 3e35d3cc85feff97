using System.IO;
using Utilizr.Info;
using Utilizr.Logging;

namespace GUI.Win.Util
{
    public static class VpnConfigHandlers
    {
        /// <summary>
        /// How many days the OpenVPN configuration from the account API is used before it is fetched again.
        /// </summary>
        private const int ConfigDaysUntilStale = 7;

        public static string OvpnConfigPath => Path.Combine(AppInfo.DataDirectory, "vpn", "config.ovpn");

        /// <summary>
        /// Writes the account's OpenVPN configuration (from the VPN service provider, fetched when stale) where the OpenVPN
        /// connection reads it, when it differs from what is there. It may throw.
        /// </summary>
        public static void OvpnConfigFileHandler()
        {
            var config = Engine.Win.SSApp.AppState.VpnServiceProvider.GetOpenVpnConfig(ConfigDaysUntilStale);
            if (File.Exists(OvpnConfigPath) && File.ReadAllText(OvpnConfigPath) == config)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(OvpnConfigPath));
            File.WriteAllText(OvpnConfigPath, config);
            Log.Info(nameof(VpnConfigHandlers), "OpenVPN configuration written");
        }
    }
}
