using System;
using System.Diagnostics;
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
        /// Runs a built program under Mono with the given home (HOME, XDG_DATA_HOME, TMPDIR and the Mono registry in
        /// it) and gives its exit code.
        /// </summary>
        public static int RunUnderMono(string exe, string args, string home)
        {
            var start = new ProcessStartInfo("mono", $"\"{exe}\" {args}") { UseShellExecute = false };
            foreach (var name in new[] { "HOME", "XDG_DATA_HOME", "TMPDIR", "MONO_REGISTRY_PATH" })
                start.EnvironmentVariables[name] = home;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(start))
            {
                Assert.True(process.WaitForExit(60000));
                return process.ExitCode;
            }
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
