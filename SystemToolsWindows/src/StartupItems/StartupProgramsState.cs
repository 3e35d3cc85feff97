using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Utilizr.Info;

namespace SystemToolsWindows.StartupItems
{
    /// <summary>
    /// The startup programs the user disabled, kept in a JSON file so they can be listed and enabled again; disabled
    /// startup files are kept beside it.
    /// </summary>
    public class StartupProgramsState
    {
        /// <summary>
        /// Static so every instance shares one lock. It only orders access within this process.
        /// </summary>
        private static readonly object FILE_LOCK = new object();

        public string JsonFilePath => Path.Combine(AppInfo.DataDirectory, Localization.SystemToolsModule.StartupProgramAppData_RMM + ".json");

        public string FileOutputDirectory => Path.Combine(AppInfo.DataDirectory, Localization.SystemToolsModule.StartupProgramAppData_RMM);

        public void GetAllDisabled(out List<StartupProgramEventArgs> disabled)
        {
            // Everything in the file is disabled, so IsEnabled is forced false whatever was saved.
            disabled = Read();
            disabled.ForEach(p => p.IsEnabled = false);
        }

        /// <summary>
        /// Matches by Name alone, case-sensitively, and removes every record with that name.
        /// </summary>
        public void RemoveDuplicates(StartupProgramEventArgs item)
        {
            lock (FILE_LOCK)
            {
                var all = Read();
                all.RemoveAll(p => p.Name == item.Name);
                Write(all);
            }
        }

        /// <summary>
        /// Enabling only drops the record, and always reports success.
        /// </summary>
        public bool Enable(StartupProgramEventArgs item)
        {
            RemoveDuplicates(item);
            return true;
        }

        /// <summary>
        /// The whole read-replace-write holds the lock, so each name has at most one record.
        /// </summary>
        public bool Disable(StartupProgramEventArgs item)
        {
            lock (FILE_LOCK)
            {
                var all = Read();
                all.RemoveAll(p => p.Name == item.Name);
                all.Add(item);
                Write(all);
                return true;
            }
        }

        private List<StartupProgramEventArgs> Read()
        {
            // A missing file reads as an empty list. The lock is re-entrant, so callers already
            // holding it can call this.
            lock (FILE_LOCK)
                return File.Exists(JsonFilePath) ? JsonConvert.DeserializeObject<List<StartupProgramEventArgs>>(File.ReadAllText(JsonFilePath)) : new List<StartupProgramEventArgs>();
        }

        private void Write(List<StartupProgramEventArgs> all)
        {
            // Write does not lock, so callers must hold FILE_LOCK. The data directory is created
            // before the first write.
            Directory.CreateDirectory(AppInfo.DataDirectory);
            File.WriteAllText(JsonFilePath, JsonConvert.SerializeObject(all));
        }
    }
}
