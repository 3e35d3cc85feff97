using System;

namespace SystemToolsWindows.StartupItems
{
    /// <summary>
    /// Scan progress: the location being read and how many locations and values were visited so far.
    /// </summary>
    public class StartupProgramLocationScanningEventArgs : EventArgs
    {
        public string Location { get; set; }
        public long Scanned { get; set; }
    }
}
