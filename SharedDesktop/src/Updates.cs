using System;
using System.IO;
using Utilizr;
using Utilizr.Info;

namespace SharedDesktop
{
    /// <summary>
    /// The state of the program's own updates, shared by the GUI and the service and kept as JSON in the updates folder.
    /// </summary>
    public class Updates : Loadable<Updates>
    {
        /// <summary>
        /// Set by an update that needs the service to restart; the service clears it when it acts on it.
        /// </summary>
        public bool RestartPending { get; set; }

        public DateTime LastRepairUpdateUtc { get; set; }

        public bool LastRepairUpdateAtLeast24HoursOld => DateTime.UtcNow - LastRepairUpdateUtc >= TimeSpan.FromHours(24);

        /// <summary>
        /// How often the service looks for a newer version.
        /// </summary>
        public int CheckIntervalMinutes { get; set; } = 24 * 60;

        /// <summary>
        /// Where an update is downloaded and unpacked; what is left there is removed after the update.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string WorkingDirectory => Path.Combine(AppInfo.UpdatesDirectory, "Working");

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.UpdatesDirectory, "Updates.json");
        }
    }
}
