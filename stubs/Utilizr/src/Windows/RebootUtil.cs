// Stand-in for Utilizr.Windows.RebootUtil (the maker's pending-restart marker): a lock file in the data folder that
// stands while a restart is needed, removed by the restart itself (Win32.DestroyOnRestart).
using System;
using System.IO;
using Utilizr.Info;

namespace Utilizr.Windows
{
    public static class RebootUtil
    {
        private static string LockPath => Path.Combine(AppInfo.DataDirectory, "reboot.lock");

        public static bool RebootLockExists() => File.Exists(LockPath);

        /// <summary>
        /// Marks that a restart is needed; the next restart removes the mark.
        /// </summary>
        public static void CreateRebootLock()
        {
            Directory.CreateDirectory(AppInfo.DataDirectory);
            File.WriteAllText(LockPath, DateTime.UtcNow.ToString("o"));
            RequestLockFileDeleteOnReboot();
        }

        public static bool RequestLockFileDeleteOnReboot() => Win32.DestroyOnRestart(LockPath);
    }
}
