using System.IO;
using System.Threading;
using JalleLix;
using JalleLix.RemediationSDK;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests.JalleLix
{
    public class ChecksTests
    {
        [Fact]
        public void ConflictingAntivirusCheck_FindsAProductByItsUninstallEntry_WhenItsNameMatches()
        {
            // Start from an empty registry, so only the entries below exist.
            TestEnvironment.CleanSlate();
            // The uninstall key, the value names, the subkeys and name fragments are slots of the hidden table:
            // Cr 243, CS 244, Cs 245; Dalrotia Cw 253 / CX 254; Avast Cv 251 / CW 252.
            using (var uninstall = Registry.LocalMachine.CreateSubKey("s243"))
            {
                using (var dalrotia = uninstall.CreateSubKey("s253"))
                {
                    // The name holds the fragment among other words, so the match is on part of
                    // the name.
                    dalrotia.SetValue("s244", "Product s254 Suite");
                    dalrotia.SetValue("s245", "1.2");
                }
                using (var avast = uninstall.CreateSubKey("s251"))
                {
                    // A name without the fragment, so this entry isn't reported.
                    avast.SetValue("s244", "Some other product");
                    avast.SetValue("s245", "3.4");
                }
            }

            // Only the matching entry counts as installed.
            Assert.Equal(ConflictingAntivirus.Dalrotia, Assert.Single(ConflictingAntivirusCheck.GetInstalledKnownAvList()));
            Assert.True(ConflictingAntivirusCheck.HasDalrotiaInstall(out var version));
            Assert.Equal("1.2", version);
        }

        [Fact]
        public void FolderWatcher_ScansAFileDroppedIntoTheFolder_AndRaisesVirusFound()
        {
            var folder = TestEnvironment.NewFolder("watched");
            // Nothing is watched until Enabled is set.
            var watcher = new FolderWatcher(Av.Antivirus, folder);
            var found = new ManualResetEventSlim();
            string reported = null;
            watcher.VirusFound += (s, e) => { reported = e.FilePath; found.Set(); };
            watcher.Enabled = true;

            // Moved in whole, so the folder sees one event and the file is scanned once.
            var file = Path.Combine(folder, "dropped.com");
            // Written outside the folder first, so it never appears there half-written.
            File.Move(Av.Write(TestEnvironment.NewFolder("outside"), "dropped.com", Av.Eicar), file);

            Assert.True(found.Wait(10000));
            // Stop the watcher before the checks, so it doesn't outlive the test.
            watcher.Stop();
            Assert.Equal(file, reported);
        }

        [Fact]
        public void GenericRemediation_WithoutALicence_Fails()
        {
            // No licence is set up here, so remediation has to fail.
            Assert.Equal(TAVRemediationResult.Failure, Av.Antivirus.StartGenericRemediation());
        }
    }
}
