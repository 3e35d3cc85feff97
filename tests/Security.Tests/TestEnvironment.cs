using System;
using System.IO;
using Microsoft.Win32;
using Utilizr.Info;
using Xunit;

// Tests share the program's singletons (settings, engine, servers), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// The test host runs with HOME, XDG_DATA_HOME, MONO_REGISTRY_PATH, TMPDIR, WINDIR and AllUsersProfile under bin/home
    /// (see the csproj); folders
    /// a test lays out go under a fresh temporary folder of its own.
    /// </summary>
    public static class TestEnvironment
    {
        public static string NewFolder(string name)
        {
            var path = Path.Combine(Path.GetTempPath(), "security-tests", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Empties the test host's registry and the program's data folder, so a test that seeds them sees only its
        /// own entries, whatever ran before it.
        /// </summary>
        public static void CleanSlate()
        {
            foreach (var hive in new[] { Registry.CurrentUser, Registry.LocalMachine, Registry.Users })
                foreach (var name in hive.GetSubKeyNames())
                    hive.DeleteSubKeyTree(name, false);
            if (Directory.Exists(AppInfo.DataDirectory))
                Directory.Delete(AppInfo.DataDirectory, true);
        }
    }
}
