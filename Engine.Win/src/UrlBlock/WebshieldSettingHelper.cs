using Utilizr;

namespace Engine.Win.UrlBlock
{
    public static class WebshieldSettingHelper
    {
        /// <summary>
        /// Whether the web shield is to be on: unless the user turned it off.
        /// </summary>
        public static bool EnableWebshield => Loadable<SharedDesktop.Settings>.Instance.WebshieldUserMode != SharedDesktop.WebshieldUserMode.Disabled;
    }
}
