// Stand-in for Utilizr.Logging.PrefixLog (the maker's log prefixes, passed where a category goes).
namespace Utilizr.Logging
{
    public static class PrefixLog
    {
        /// <summary>
        /// Marks an expected, harmless event that should not be reported as a fault.
        /// </summary>
        public const string DONT_BERATE = "DONT_BERATE";
    }
}
