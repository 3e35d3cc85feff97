using System.Collections.Generic;

namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// A browser whose cookies for given sites can be looked up through WinINET.
    /// </summary>
    public interface ICookieProviderIWinINET
    {
        IEnumerable<CookieInfo> LoadWinINETCookiesOnUrls(IEnumerable<string> urls);
    }
}
