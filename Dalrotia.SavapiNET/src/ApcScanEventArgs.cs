using System;
using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// The event arguments supplied to a subscribed event handler when an APC scan is done.
    /// If the scan was already done, then all the members of this class are of the type ApcScan,
    /// and the event handler was subscribed to Savapi.ApcScan.
    /// </summary>
    public class ApcScanEventArgs : EventArgs
    {
        /// <summary>
        /// Unmanaged structure that contains pointers to the file in question and methods to access them.
        /// </summary>
        public ApcScanData ApcScanData { get; private set; }

        /// <summary>
        /// Result of the scan.
        /// <list type="bullet">
        ///     <item>ApcScanResult.SkipCloudAndMl
        ///         <description>If you don't want triggering cloud or ML querying.</description>
        ///     </item>
        ///     <item>ApcScanResult.TriggerCloud
        ///         <description>If you want to trigger an APC cloud scan.</description>
        ///     </item>
        ///     <item>ApcScanResult.TriggerMl
        ///         <description>If you want to trigger a native ML query.</description>
        ///     </item>
        /// </list>
        /// </summary>
        public ApcScanResult ApcScanResult { get; set; }

        /// <summary>
        /// Only callback data of type ApcScan is accepted, because Data is read as the ApcScan
        /// pointer.
        /// </summary>
        internal ApcScanEventArgs(CallbackData callbackData)
        {
            // Guarding the type prevents reading a pointer of another callback kind as an
            // ApcScanData structure.
            if (callbackData.Type != CallbackTypes.ApcScan)
            {
                throw new ArgumentException();
            }

            // The structure is copied into managed memory; later changes made by the native side
            // to the original memory are not seen here.
            ApcScanData = (ApcScanData)Marshal.PtrToStructure(callbackData.Data.ApcScan, typeof(ApcScanData));
        }
    }
}
