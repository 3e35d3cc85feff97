using System.IO;
using System.Linq;
using JalleLix;
using Xunit;

namespace Security.Tests.JalleLix
{
    public class QuarantineTests
    {
        [Fact]
        public void MovedFile_IsListedWithItsThreat_RestoredWithItsBytesAndAllowed_AndACopyLeavesTheOriginal()
        {
            _ = Av.Antivirus;
            var file = Av.Write(TestEnvironment.NewFolder("quarantine"), "eicar.com", Av.Eicar);

            var moved = Quarantine.Instance.MoveFileToQuarantine(file, "Eicar-Test-Signature", "virus");
            Assert.False(File.Exists(file));
            Assert.False(moved.RebootRequired);
            var item = Quarantine.Instance.GetQuarantimeItems().Single(i => i.Id == moved.QuarantineItem.Id);
            Assert.Equal((file, "Eicar-Test-Signature"), (item.OriginalPath, item.MalwareName));
            Assert.DoesNotContain(Directory.GetFiles(Quarantine.QuarantineDir), f => File.ReadAllText(f).Contains("EICAR"));

            item.Restore(TestEnvironment.NewFolder("desktop"), null);
            Assert.Equal(Av.Eicar, File.ReadAllText(file));
            Assert.DoesNotContain(Quarantine.Instance.GetQuarantimeItems(), i => i.Id == item.Id);
            // The restored file is allowed on access until it changes.
            Assert.True(OnAccessCache.IsWhitelisted(file));

            var copy = Quarantine.Instance.CopyFileToQuarantine(file, "Eicar-Test-Signature", "virus");
            Assert.True(File.Exists(file));
            Quarantine.Instance.GetQuarantimeItems().Single(i => i.Id == copy.Id).Delete();
            Assert.DoesNotContain(Quarantine.Instance.GetQuarantimeItems(), i => i.Id == copy.Id);
            Assert.Empty(Directory.GetFiles(Quarantine.QuarantineDir, copy.Id + ".*"));

            File.WriteAllText(file, "changed " + Av.Eicar);
            Assert.False(OnAccessCache.IsWhitelisted(file));
        }
    }
}
