using System;
using System.IO;
using GUI.Win.Util;
using Newtonsoft.Json.Linq;
using Utilizr.Info;
using Utilizr.Util;
using Xunit;

namespace Security.Tests.GUIWin
{
    /// <summary>
    /// Switches takes up the command line as the GUI starts (App.OnStartup). The GUI's App is WPF, which can't start
    /// under Mono, so each start runs here in an application domain of its own given the command line, as Switches
    /// reads it once per domain: the switches' values for the running copy are stored there.
    /// </summary>
    public class SwitchesTests
    {
        /// <summary>
        /// Gives the file the stored switches are kept in, as that start's program names it.
        /// </summary>
        private static string Start(params string[] args)
        {
            var domain = AppDomain.CreateDomain("gui-start", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData(SwitchesBase.DomainArgsKey, args);
                domain.DoCallBack(TakeUpCommandLine);
                return (string)domain.GetData("stored");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void TakeUpCommandLine()
        {
            Assert.NotNull(Switches.Instance);
            AppDomain.CurrentDomain.SetData("stored", Path.Combine(AppInfo.DataDirectory, "ScanStoredSwitches.json"));
        }

        [Fact]
        public void CustomScanSwitches_AreStoredForTheRunningCopy_ListsAppendedAndFlagsReplaced()
        {
            TestEnvironment.CleanSlate();
            var stored = Start("debug", "startup");
            Assert.False(File.Exists(stored));

            Start("custom-scan.folders=/a,/b", "custom-scan.files=/f", "custom-scan.files-ignore=/x,", "custom-scan.shallow");
            Start("custom-scan.folders=/c", "custom-scan.include-archives");

            var json = JObject.Parse(File.ReadAllText(stored));
            Assert.Equal(new[] { "/a", "/b", "/c" }, json["CustomScanFolders"].ToObject<string[]>());
            Assert.Equal(new[] { "/f" }, json["CustomScanFiles"].ToObject<string[]>());
            Assert.Equal(new[] { "/x" }, json["CustomScanIgnoredFiles"].ToObject<string[]>());
            Assert.Empty(json["CustomScanIgnoredFolders"]);
            Assert.False((bool)json["CustomScanIsShallowScan"]);
            Assert.True((bool)json["CustomScanIncludeArchives"]);
        }
    }
}
