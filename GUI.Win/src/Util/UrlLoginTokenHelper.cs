using System;
using System.IO;
using System.Web;
using Trinet.Core.IO.Ntfs;
using Utilizr.Logging;

namespace GUI.Win.Util
{
    /// <summary>
    /// The login token of a partner's download link. Windows keeps the address a file was downloaded from in the file's
    /// Zone.Identifier stream (HostUrl=...); the installer's link carries the token that signs the new user up.
    /// </summary>
    public static class UrlLoginTokenHelper
    {
        private const string LogCat = "login-token";
        private const string ZoneStream = "Zone.Identifier";
        private const string HostUrlKey = "HostUrl=";
        private const string TokenParameter = "token";

        /// <summary>
        /// The token in the installer's download address; null when the file has no such address or it has no token.
        /// </summary>
        public static string GetLoginTokenFromInstaller(string installerPath)
        {
            try
            {
                var file = new FileInfo(installerPath);
                if (!file.AlternateDataStreamExists(ZoneStream))
                    return null;

                using (var reader = file.GetAlternateDataStream(ZoneStream, FileMode.Open).OpenText())
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.StartsWith(HostUrlKey, StringComparison.OrdinalIgnoreCase))
                            return GetLoginTokenFromUrl(line.Substring(HostUrlKey.Length).Trim());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
            }
            return null;
        }

        private static string GetLoginTokenFromUrl(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return null;
            return HttpUtility.ParseQueryString(uri.Query)[TokenParameter];
        }
    }
}
