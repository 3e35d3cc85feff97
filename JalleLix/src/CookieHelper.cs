/*
 * Wraps browser cookies in CookieResult records that flag tracking cookies, using the host-name
 * keys of TrackingCookieList. Both methods are lazy iterators, so nothing is read until the
 * results are enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SystemToolsWindows.WebData.Implementation;

namespace JalleLix
{
    [Serializable]
    public class CookieResult
    {
        [DataMember]
        public CookieInfo Info { get; set; }

        [DataMember]
        public bool IsTrackingCookie { get; set; }
    }

    internal static class CookieHelper
    {
        internal static IEnumerable<CookieResult> LoadWinINETCookies(ICookieProviderIWinINET browser)
        {
            // Asks the browser only for the tracked URLs and takes each returned cookie's Exists
            // value as its tracking flag.
            List<string> urls  = TrackingCookieList.TrackingCookies.Keys.ToList();

            foreach (CookieInfo ci in browser.LoadWinINETCookiesOnUrls(urls))
            {
                yield return new CookieResult
                {
                    Info = ci,
                    IsTrackingCookie = ci.Exists
                };
            }
        }

        internal static IEnumerable<CookieResult> ScanCookies(IEnumerable<CookieInfo> cookies)
        {
            foreach (CookieInfo c in cookies)
            {
                yield return new CookieResult
                {
                    Info = c,
                    IsTrackingCookie = IsTrackingCookie(c)
                };
            }
        }

        private static bool IsTrackingCookie(CookieInfo c)
        {
            // Slashes, spaces and dots are trimmed from both ends before the lookup; for example,
            // ".example.com/" is looked up as "example.com".
            return TrackingCookieList.TrackingCookies.ContainsKey(c.Host.Trim('/', ' ', '.'));
        }
    }
}
