// Stand-in for Utilizr.Windows.WMIProcessInfo (the maker's process details read through WMI).
using System.Diagnostics;

namespace Utilizr.Windows
{
    public class WMIProcessInfo
    {
        public Process Process { get; set; }
        public string ExecutablePath { get; set; }
        public string CommandLine { get; set; }
    }
}
