// Stand-in for Utilizr.Config (the maker's built-in message texts, per language).
namespace Utilizr
{
    public static class Config
    {
        public static class en_US
        {
            public const string DiskCleanerWindowsErrorReportingScanningFailed = "{0}: scanning for {1} failed";
        }
    }
}
