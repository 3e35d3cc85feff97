using System.IO;
using Utilizr;
using Utilizr.Info;

namespace Engine.Win
{
    /// <summary>
    /// The realtime protection's file-system driver as installed on this machine, kept as JSON in the data folder.
    /// </summary>
    public class DriverState : Loadable<DriverState>
    {
        public bool OnAccessDriverInstalled { get; set; }

        /// <summary>
        /// The program version whose driver is installed.
        /// </summary>
        public string DriverVersion { get; set; }

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "DriverState.json");
        }
    }
}
