/*
 * Declares scan result categories, file extension selection modes, a cached file size and time
 * record, and a remediation outcome, with GUI alias members sharing the underlying values.
 */
using JalleLix.RemediationSDK;


namespace JalleLix
{
    public enum ScanItemCategory
    {
        MALWARE,
        PUA,
        TRACKING_COOKIE,
        CLEAN,
        Phishing,
        Symlink,
        // The names the GUI uses.
        Malware = MALWARE,
        Pua = PUA,
        Tracking = TRACKING_COOKIE,
        /// <summary>
        /// Tracking and Cookie both equal TRACKING_COOKIE, so comparisons cannot tell them apart.
        /// </summary>
        Cookie = TRACKING_COOKIE
    }

    public enum ScanFileExtensionSelection
    {
        All,
        Smart,
        Custom,
        // The names the GUI uses.
        Optimized = Smart,
        IncludeDefaultProgramFiles = Smart,
        OwnExtensions = Custom,
        IncludeCustomTypes = Custom
    }

    public struct SysCacheItem
    {
        public int MTime;
        public int CTime;
        public long Length;
    }

    namespace RemediationSDK
    {
        public enum TAVRemediationResult
        {
            NotRan,
            Failure,
            Success
        }
    }
}
