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

        internal static List<WebsiteLoginInfo> FromSqlString(List<string> entries) => throw new NotImplementedException();

        internal static string CleanUrl(string url) => throw new NotImplementedException();
    }
}
