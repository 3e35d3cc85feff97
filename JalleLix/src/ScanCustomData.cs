/*
 * Mutable per-scan state: a ScanTimer, the scanned file path, and flags recording which pre-scan
 * and manual scan steps took place.
 */
namespace JalleLix
{
    public class ScanCustomData
    {
        public ScanTimer Timer { get; set; }

        public bool WhitelistedInPreScan { get; set; }

        public bool PerformManualApcScanInOnAccessFileResult { get; set; }

        public bool ManualApcScanPerformed { get; set; }

        public string FilePath { get; set; }

        public bool CertCheckedInPreScan { get; set; }
    }
}
