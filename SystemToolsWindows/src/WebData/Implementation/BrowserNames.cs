using GetText;

namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// The names shown for browsers and data categories.
    /// </summary>
    public static class BrowserNames
    {
        /// <summary>
        /// Any browser not listed, including unknown values, reads "Microsoft Edge".
        /// </summary>
        public static ITranslatable ToFriendlyName(this Browser browser)
        {
            switch (browser)
            {
                case Browser.Chrome: return L._i("Google Chrome");
                case Browser.Firefox: return L._i("Mozilla Firefox");
                case Browser.InternetExplorer: return L._i("Internet Explorer");
                case Browser.Opera: return L._i("Opera");
                case Browser.Safari: return L._i("Safari");
                default: return L._i("Microsoft Edge");
            }
        }

        /// <summary>
        /// Any category not listed reads "Saved logins", so a new category needs its own case.
        /// </summary>
        public static ITranslatable ToFriendlyName(this BrowserCategory category)
        {
            switch (category)
            {
                case BrowserCategory.HistoryEntries: return L._i("History");
                case BrowserCategory.Cookies: return L._i("Cookies");
                case BrowserCategory.CachedItems: return L._i("Cache");
                case BrowserCategory.DownloadEntries: return L._i("Download history");
                default: return L._i("Saved logins");
            }
        }
    }
}
