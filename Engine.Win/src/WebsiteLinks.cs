using System;
using System.Diagnostics;
using System.Linq;
using Branding.Desktop;
using CyleRia;
using CyleRia.Api;
using SharedDesktop.Website;
using Utilizr;
using Utilizr.Async;
using Utilizr.Conversion;
using Utilizr.Logging;

namespace Engine.Win
{
    /// <summary>
    /// The brand's web pages (Config.BrandUrl, one page per SS_URL), tagged with where in the app they were opened from
    /// (SS_URL_ORIGIN) and what for (SS_URL_ACTION), opened in the default browser. A login link also carries the
    /// account's sign-on token while it holds one that has not expired.
    /// </summary>
    public class WebsiteLinks
    {
        private const string LogCat = "website-links";

        public string SslSupportLink => Link(SS_URL.SSL_TLS_ERROR);

        public string AdBlockInstall => Link(SS_URL.ADBLOCK_INSTALL);

        /// <summary>
        /// The page's address; each of args ("name=value") is added to its query.
        /// </summary>
        private static string Link(SS_URL url, params string[] args)
        {
            return AddQuery(Loadable<Config>.Instance.BrandUrl + url.ToString().ToLowerInvariant(), args);
        }

        private static string AddQuery(string url, params string[] parts)
        {
            parts = parts.Where(p => !string.IsNullOrEmpty(p)).ToArray();
            return parts.Length == 0 ? url : url + (url.Contains("?") ? "&" : "?") + string.Join("&", parts);
        }

        private static string Tag(string url, SS_URL_ORIGIN origin, SS_URL_ACTION action)
        {
            return AddQuery(url, "origin=" + origin, action == SS_URL_ACTION.NONE ? null : "action=" + action);
        }

        public string AddLoginToken(string url, SS_URL_ORIGIN origin, SS_URL_ACTION action)
        {
            var credentials = Loadable<ApiCredentials>.Instance;
            var token = credentials.SSOToken();
            var signOn = token != null && credentials.SSOExpiryTimestamp > DateTime.UtcNow.ToUnixTimestamp()
                ? (credentials.SSOQueryParam ?? "sso") + "=" + Uri.EscapeDataString(token.ToUnsecureString())
                : null;
            return AddQuery(Tag(url, origin, action), signOn);
        }

        public string GetFullLoginLink(SS_URL url, SS_URL_ORIGIN origin = SS_URL_ORIGIN.NOT_SPECIFIED, SS_URL_ACTION action = SS_URL_ACTION.NONE, params string[] args)
        {
            return AddLoginToken(Link(url, args), origin, action);
        }

        public void LoginToWebsite(SS_URL url, SS_URL_ORIGIN origin = SS_URL_ORIGIN.NOT_SPECIFIED, SS_URL_ACTION action = SS_URL_ACTION.NONE, params string[] args)
        {
            OpenBrowser(GetFullLoginLink(url, origin, action, args));
        }

        public IAsyncResult LoginToWebsiteAsync(SS_URL url, SS_URL_ORIGIN origin = SS_URL_ORIGIN.NOT_SPECIFIED, SS_URL_ACTION action = SS_URL_ACTION.NONE, params string[] args)
        {
            return AsyncHelper.BeginExecute(() => LoginToWebsite(url, origin, action, args));
        }

        public void GoToWebsite(SS_URL url, SS_URL_ORIGIN origin = SS_URL_ORIGIN.NOT_SPECIFIED, SS_URL_ACTION action = SS_URL_ACTION.NONE)
        {
            OpenBrowser(Tag(Link(url), origin, action));
        }

        /// <summary>
        /// Opens the address in the browser at browserPath, else in the default one; a failure is logged.
        /// </summary>
        public void OpenBrowser(string url, string browserPath = null)
        {
            try
            {
                Log.Info(LogCat, "Opening " + url.Split('?')[0]);
                using (browserPath == null ? Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }) : Process.Start(browserPath, "\"" + url + "\""))
                {
                }
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, "No browser opened " + url.Split('?')[0]);
            }
        }
    }
}
