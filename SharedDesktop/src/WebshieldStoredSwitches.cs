using System.IO;
using Utilizr;
using Utilizr.Info;

namespace SharedDesktop
{
    /// <summary>
    /// A site the browser asked the web shield to allow, kept as JSON in the data folder so that the running copy of
    /// the GUI can take it up from the copy the browser started.
    /// </summary>
    public class WebshieldStoredSwitches : Loadable<WebshieldStoredSwitches>
    {
        public string WebShieldWhitelisted { get; set; }

        /// <summary>
        /// Forgets the site once it has been dealt with, saving on the thread pool.
        /// </summary>
        public static void ClearWebshieldDomainAsync()
        {
            Instance.WebShieldWhitelisted = null;
            SaveInstanceAsync();
        }

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "WebshieldStoredSwitches.json");
        }
    }
}
