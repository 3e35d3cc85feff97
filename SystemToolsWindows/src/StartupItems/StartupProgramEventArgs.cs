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
        /// The program's icon (image file bytes) as the GUI shows it.
        /// </summary>
        public byte[] IconData { get; set; }

        /// <summary>
        /// Marked in the GUI to be disabled with the others chosen.
        /// </summary>
        public bool PendingDelete { get; set; }

        /// <summary>
        /// Puts IsEnabled back after a change of state that did not take.
        /// </summary>
        public void RevertEnabledState() => IsEnabled = !IsEnabled;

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
