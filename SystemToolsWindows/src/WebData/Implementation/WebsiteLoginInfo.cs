using System;
using System.Collections.Generic;

namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// A login a browser saved: the website and the user name.
    /// </summary>
    public class WebsiteLoginInfo
    {
        public string Website { get; set; }
        public string Username { get; set; }

        /// <summary>
        /// Each entry is "site, user name" as read from a logins table.
        /// </summary>
        internal static List<WebsiteLoginInfo> FromSqlString(List<string> entries)
        {
            var logins = new List<WebsiteLoginInfo>();
            foreach (var entry in entries)
            {
                var comma = entry.IndexOf(',');
                logins.Add(new WebsiteLoginInfo
                {
                    Website = CleanUrl(comma < 0 ? entry : entry.Substring(0, comma)),
                    Username = comma < 0 ? string.Empty : entry.Substring(comma + 1).Trim()
                });
            }
            return logins;
        }

        /// <summary>
        /// The host name of a site address, or the text itself when it is no address.
        /// </summary>
        internal static string CleanUrl(string url)
        {
            url = url.Trim();
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.Host.Length > 0 ? uri.Host : url;
        }
    }
}
