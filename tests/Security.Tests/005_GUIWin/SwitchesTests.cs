using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests.GUIWin
{
    /// <summary>
    /// The built GUI.Win.exe started under Mono with a command line and a home of its own: Switches reads the command
    /// line as the program starts.
    /// </summary>
    public class SwitchesTests
    {
        private static int Run(string home, string args) => TestEnvironment.RunUnderMono(typeof(global::GUI.Win.Util.Switches).Assembly.Location, args, home);

        [Fact]
        public void CustomScanSwitches_AreStoredForTheRunningCopy_ListsAppendedAndFlagsReplaced()
        {
            var home = TestEnvironment.NewFolder("gui");
            var stored = Path.Combine(home, "GUI.Win", "Data", "ScanStoredSwitches.json");

            Assert.Equal(0, Run(home, "debug startup"));
            Assert.False(File.Exists(stored));

            Assert.Equal(0, Run(home, "custom-scan.folders=/a,/b custom-scan.files=/f custom-scan.files-ignore=/x, custom-scan.shallow"));
            Assert.Equal(0, Run(home, "custom-scan.folders=/c custom-scan.include-archives"));

            var json = JObject.Parse(File.ReadAllText(stored));
            Assert.Equal(new[] { "/a", "/b", "/c" }, json["CustomScanFolders"].ToObject<string[]>());
            Assert.Equal(new[] { "/f" }, json["CustomScanFiles"].ToObject<string[]>());
            Assert.Equal(new[] { "/x" }, json["CustomScanIgnoredFiles"].ToObject<string[]>());
            Assert.Empty(json["CustomScanIgnoredFolders"]);
            Assert.False((bool)json["CustomScanIsShallowScan"]);
            Assert.True((bool)json["CustomScanIncludeArchives"]);
        }

        [Fact]
        public void AdminCheck_EndsWithWhetherTheUserIsAnAdministrator()
        {
            var expected = Utilizr.Windows.Security.IsAdmin() ? 0 : 1;
            Assert.Equal(expected, Run(TestEnvironment.NewFolder("gui"), "admin-check"));
        }
    }
}
