/*
 * Adapts a real-time scan detection to IBlockedFile, exposing its path, file name and malware
 * name.
 */
using System.IO;
using JalleLix;

namespace GUI.Win.Model
{
    public class RealtimeArgsWrapper: IBlockedFile
    {
        public JalleLix.ScanItemFoundArgs RealtimeArgs
        {
            get;
        }

        public string FileName => Path.GetFileName(FilePath);

        /// <summary>
        /// Leading backslashes, slashes and question marks are stripped, so \\?\C:\a.exe becomes
        /// C:\a.exe and FileName is a.exe.
        /// </summary>
        public string FilePath => RealtimeArgs.FilePath.TrimStart('\\', '/', '?');

        public string ThreatName => RealtimeArgs.MalwareName;

        public RealtimeArgsWrapper(JalleLix.ScanItemFoundArgs args)
        {
            RealtimeArgs = args;
        }
    }
}
