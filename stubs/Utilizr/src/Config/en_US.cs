// Stand-in for Utilizr.Config.en_US (the maker's built-in English message texts).
namespace Utilizr.Config
{
    public static class en_US
    {
        public const string DiskCleanerWindowsErrorReportingScanningFailed = "{0}: scanning for {1} failed";
    }
}
