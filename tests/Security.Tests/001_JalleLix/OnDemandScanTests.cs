using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalleLix;
using Xunit;

namespace Security.Tests.JalleLix
{
    public class OnDemandScanTests
    {
        private readonly string files = TestEnvironment.NewFolder("ondemand");

        [Fact]
        public void CustomScan_ReportsTheInfectedFileOnce_CountsEveryScannedFile_AndLeavesOutTheExcludedOne()
        {
            var eicar = Av.Write(files, "eicar.com", Av.Eicar);
            Av.Write(files, "sub/clean.txt", "nothing to see");
            var excluded = Av.Write(files, "excluded.com", Av.Eicar);
            var scans = new Av.Scans();
            var info = new OnDemandScanInfo { ScannerId = Guid.NewGuid(), ScanFolders = new List<string> { files }, ExcludedFiles = new List<string> { excluded } };

            Av.Within(30, () => scans.Manager.EndCustomScan(scans.Manager.BeginCustomScan(info)));
            scans.Manager.ClearOnDemandItemsFound(info.ScannerId);

            Assert.Equal(new[] { eicar }, scans.Found.Select(f => f.FilePath).ToArray());
            Assert.Equal(("Eicar-Test-Signature", ScanItemCategory.MALWARE), (scans.Found.Single().MalwareName, scans.Found.Single().Category));
            Assert.Equal((2L, 1, 1), (scans.Last.FilesScanned, scans.Last.InfectedCount, scans.Last.TotalThreatCount));
        }
    }
}
