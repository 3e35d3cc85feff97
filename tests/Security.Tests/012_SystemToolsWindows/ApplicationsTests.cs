using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using SystemToolsWindows.Applications;
using Utilizr.Async;
using Xunit;

namespace Security.Tests.SystemToolsWindows
{
    public class ApplicationsTests
    {
        private const string Sid = "S-1-5-21-1002";
        private const string Uninstall = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";

        private static void Entry(RegistryKey hive, string key, params string[] values)
        {
            using (var entry = hive.CreateSubKey(key))
            {
                for (var i = 0; i < values.Length; i += 2)
                    entry.SetValue(values[i], values[i + 1]);
                entry.Flush();
            }
        }

        [Fact]
        public void StartScanning_ListsUserAndMachineProgramsOnce_AndTheUninstallerRunsTheChosenProgramsQuotedCommand()
        {
            TestEnvironment.CleanSlate();
            var root = TestEnvironment.NewFolder("apps");
            var uninstaller = Path.Combine(root, "Program Files", "unins000.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(uninstaller));
            Entry(Registry.LocalMachine, Uninstall + "Machine App", "DisplayName", "Machine App", "DisplayVersion", "1.0", "Publisher", "Maker", "UninstallString", $"\"{uninstaller}\" /S");
            Entry(Registry.LocalMachine, Uninstall + "{11111111-2222-3333-4444-555555555555}", "DisplayName", "Msi App", "DisplayVersion", "2.0", "UninstallString", "MsiExec.exe /X{11111111-2222-3333-4444-555555555555}");
            using (var msi = Registry.LocalMachine.OpenSubKey(Uninstall + "{11111111-2222-3333-4444-555555555555}", true))
                msi.SetValue("WindowsInstaller", 1, RegistryValueKind.DWord);
            Entry(Registry.LocalMachine, Uninstall + "KB1", "DisplayName", "Update for Machine App", "UninstallString", "x.exe", "ParentDisplayName", "Machine App", "ReleaseType", "Update");
            Entry(Registry.Users, Sid + @"\" + Uninstall + "User App", "DisplayName", "User App", "DisplayVersion", "3.0", "QuietUninstallString", "u.exe /quiet");
            var entryFolder = Directory.GetDirectories(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), "machine app", SearchOption.AllDirectories).Single();
            File.WriteAllText(uninstaller, "#!/bin/sh\n[ \"$1\" = /S ] && rm -r '" + entryFolder + "'\n");
            Process.Start("chmod", $"+x \"{uninstaller}\"").WaitForExit();

            var manager = new ApplicationsManagement { FoundDelayMS = 0 };
            var found = new List<ApplicationsEventArgs>();
            manager.ItemFound += (s, e) => found.Add(e);
            AsyncHelper.EndExecute(manager.StartScanning(Sid));

            Assert.Equal(new[] { $"Machine App 1.0 Maker \"{uninstaller}\" /S", "Msi App 2.0  MsiExec.exe /X{11111111-2222-3333-4444-555555555555}", "User App 3.0  u.exe /quiet" },
                         found.Select(a => $"{a.DisplayName} {a.DisplayVersion} {a.Publisher} {a.UninstallStringOptimal}").OrderBy(a => a));

            AsyncHelper.EndExecute(manager.SetProgramsToUninstall(found.Where(a => a.DisplayName == "Machine App").ToList()));
            var chosen = manager.GetProgramsToUninstall().Single();
            Assert.Equal(1, chosen.OverallSteps);
            // As the uninstall worker (Switches) runs the chosen programs.
            new UninstallHelper(new[] { chosen }).StartUninstalling(null, null, false, Sid, 30000);
            Assert.True(chosen.HasUninstalledSuccessfully);

            found.Clear();
            AsyncHelper.EndExecute(manager.StartScanning(Sid));
            Assert.Equal(new[] { "Msi App", "User App" }, found.Select(a => a.DisplayName).OrderBy(a => a));
        }
    }
}
