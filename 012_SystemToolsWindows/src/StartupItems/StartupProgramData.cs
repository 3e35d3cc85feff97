using Microsoft.Win32;
using SystemToolsWindows.StartupItems.Type;

namespace SystemToolsWindows.StartupItems
{
    /// <summary>
    /// One place a startup program is registered: the command line or file, and where and how it is kept.
    /// </summary>
    public class StartupProgramData
    {
        public string Data { get; set; }
        public RegistryValueKind RegType { get; set; }
        public RegistryViewType RegView { get; set; }
        public string Location { get; set; }
        public StartupProgramType SaveType { get; set; }
    }
}
