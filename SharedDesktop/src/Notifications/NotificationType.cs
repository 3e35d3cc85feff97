using SharedDesktop.Notifications.EventArgs;
using CyleRia.Api.Requests;
using Utilizr;
using Utilizr.Logging;

namespace SharedDesktop.Notifications
{
    public enum NotificationType
    {
        Info,
        Warning,
        Error,
        Marketing,
        Antivirus,
        SystemBoost,
        Vpn,
        /// <summary>
        /// Member name Renwals is spelled as is; renaming it changes the enum name used by ToString
        /// and parsing.
        /// </summary>
        Renwals,
        PwdVault,
        NewFeatureUpsell,
        NewFeatureRenewal,
        WebShield,
        GameMode,
        RemovableDriveConnection,
        // The names the GUI uses.
        Default,
        AccountStatus,
        Addons,
        GetMoreOut,
        Nag,
        TaskComplete,
        Upsell,
        // Other names of members above, last so that no member after them repeats a value.
        VPN = Vpn,
        GamingModePauseResume = GameMode
    };

}
