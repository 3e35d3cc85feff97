/*
 * Adapts a remediation quarantine event to IBlockedFile. It passes the file path and threat name
 * through unchanged and derives the file name from the path.
 */
using System.IO;
using JalleLix.RemediationSDK;

namespace GUI.Win.Model
{
    public class RemediationArgsWrapper: IBlockedFile
    {
        public RemediationQuarantinedArgs RemediationArgs
        {
            get;
        }

        public string FileName => Path.GetFileName(FilePath);

        public string FilePath => RemediationArgs.FilePath;

        public string ThreatName => RemediationArgs.ThreatName;

        public RemediationArgsWrapper(RemediationQuarantinedArgs args)
        {
            RemediationArgs = args;
        }
    }
}
