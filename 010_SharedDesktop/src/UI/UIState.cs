using System.IO;
using Utilizr;
using Utilizr.Info;

namespace SharedDesktop.UI
{
    /// <summary>
    /// What the GUI has shown and done, kept as JSON in the data folder.
    /// </summary>
    public class UIState : Loadable<UIState>
    {
        /// <summary>
        /// Set once a scan has left results to show.
        /// </summary>
        public bool HasPreviousScanResults { get; set; }

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "UIState.json");
        }
    }
}
