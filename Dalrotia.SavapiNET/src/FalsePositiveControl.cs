namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// False positive control configuration.
    /// </summary>
    public class FalsePositiveControl
    {
        /// <summary>
        /// Set the global blackout timeout. This value must be the same for this instance as well as
        /// the instance with witch the object should share file access statistics.
        /// </summary>
        public uint BlackoutTimeout
        {
            // Write-only; the value goes straight to the native global option through
            // SavapiGlobalOptions, which can throw on a failing status.
            set { Savapi.globalOptions.FpcBlackoutTimeout = value; }
        }

        /// <summary>
        /// Set maximum number of blackout retries. This value must be the same for this instance as
        /// well as the instance with witch the object should share file access statistics.
        /// </summary>
        public uint BlackoutRetries
        {
            // Write-only; forwarded to the same native global option that
            // SavapiGlobalOptions.FpcBlackoutRetries sets.
            set { Savapi.globalOptions.FpcBlackoutRetries = value; }
        }
    }
}
