namespace GUI.Win.Model
{
    /// <summary>
    /// Interface to shared properties of a live or quarantined blocked item, for display on SmartScan
    /// </summary>
    public interface IBlockedFile
    {
        /// <summary>
        /// The shared members are all read-only, so implementers only need to expose getters.
        /// </summary>
        string FileName { get; }
        string FilePath { get; }
        string ThreatName { get; }
    }
}
