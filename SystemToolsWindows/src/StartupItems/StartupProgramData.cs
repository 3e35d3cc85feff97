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

        /// <summary>
        /// The same registration, in whichever registry view it was read: a key both views share is read twice.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is StartupProgramData other && Data == other.Data && RegType == other.RegType && Location == other.Location && SaveType == other.SaveType;
        }

        public override int GetHashCode() => (Data + Location).GetHashCode();
    }
}
