using System;
using System.Collections.Generic;
using System.Linq;
using SystemToolsWindows.Certificate;

namespace SystemToolsWindows.StartupItems
{
    /// <summary>
    /// One startup program, with every place it is registered.
    /// </summary>
    public class StartupProgramEventArgs : EventArgs
    {
        public string Name { get; set; }
        public List<StartupProgramData> Data { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsUpdated { get; set; }
        public string IconDataPath { get; set; }
        public string TooltipString { get; set; }
        public CertificateInfo CertificateInfo { get; set; }
        public string FriendlyName { get; set; }
        public string Publisher { get; set; }
        public bool IsBusy { get; set; }
        public bool StateChangeSuccessful { get; set; }

        /// <summary>
        /// The same program registered in the same places, whatever its state or display details.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is StartupProgramEventArgs other && Name == other.Name && Data.SequenceEqual(other.Data);
        }

        public override int GetHashCode() => Name?.GetHashCode() ?? 0;
    }
}
