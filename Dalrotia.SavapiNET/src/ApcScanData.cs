using System;
using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// Sequential layout keeps field order identical to the native structure, so fields must not be
    /// reordered, added or removed without matching the native side.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ApcScanData
    {
        /// <summary>
        /// Data containing pointers to the file variables and a method to access them.
        /// </summary>
        public FileDetails FileDetails;

        /// <summary>
        /// Contains the stage at which SAVAPI is running.
        /// 1 = APC scan before triggering ML inference.
        /// 2 = APC scan after triggering ML inference.
        /// </summary>
        public ApcScanStage Stage;

        /// <summary>
        /// String representing the hash value for a file.
        /// Whether this is present or not is dependent on the `ApcScanFlags` option (`ApcScanAtStages.RISK_RATING`). For 
        /// versions lower than or equal to version 12, this will always be present. For versions higher than 12 (13+), a flag must
        /// be set that indicates that this hash will be provided.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string Hash;

        /// <summary>
        /// Risk rating level that is triggered by ML, if it was triggered.
        /// This is likely a LOW, MEDIUM or HIGH risk rating, as reported by ML.
        /// If ML was not triggered, it will be a value of `None`. This is not to be confused with
        /// the malware risk rating of a file, that is UNKNOWN, LOW, MEDIUM, HIGH and MALWARE. The `ApcScanResult` determines
        /// the logic that is to be applied to a file depending on its risk rating.
        /// </summary>
        public int RiskRatingLevel;

        /// <summary>
        /// Contains the pointer of the <see cref="Fops"/> class. To be used when SAVAPI_FILE_OPEN or SAVAPI_FILE_CREATE is specified. 
        /// Can be of `null` when this last option is not specified.
        /// </summary>
        private IntPtr FopsHandle;

        /// <summary>
        /// Contains the unmanaged handle object for the 'Fops' structure.
        /// </summary>
        private IntPtr FopsContext;

        /// <summary>
        /// Options for this structure. Currently only one value is defined: <see cref="ApcScanOptions.HasCallbackType"/>.
        /// </summary>
        public uint Flags;

        /// <summary>
        /// The unmanaged Savapi instance.
        /// </summary>
        public IntPtr SavapiInstance;

        /// <summary>
        /// The unmanaged function pointer which provides access to the 'SetReportInfo' method.
        /// </summary>
        private ApcSetReportInfo SetReportInfoHandle;

        /// <summary>
        /// Report threat information for a specific event. Used to sent information regarding the APC scan result.
        /// </summary>
        /// <param name="reportData">`ApcReportData` object containing threat description and event id.</param>
        /// <returns>A numeric value that is relevant in the <see cref="ScanCallback.Invoke(IntPtr, IntPtr, ScanCallbackUserData, IntPtr)"/> function. 
        /// 0 = everything went well. -1 = an event with the event_id specified by the user was not found.</returns>
        public int SetReportInfo(ref ApcReportData reportData)
        {
            // Passes the stored instance pointer through to the native function; the native side
            // uses it together with the event id in reportData to find the event.
            return SetReportInfoHandle(SavapiInstance, ref reportData);
        }

        /// <returns>The <see cref="ScannedFileStream"/> instance created from the data in the `ApcScanData`.</returns>
        public ScannedFileStream GetScannedFileStream()
        {
            // The private handle and context are read here, so a stream can be built without
            // exposing the raw pointers.
            return new ScannedFileStream(SavapiInstance, FopsHandle, FopsContext);
        }
    }
}
