/*
 * Declares the substatus enums and the P/Invoke signatures for lib_SCAPI that Scapi and WscProduct
 * call. Every import uses StdCall and returns an int, which the wrappers treat as a status where
 * zero means success, except getIProductState. The register calls pass strings as BSTRs, while the
 * AMS, protection and catalog calls use LPTStr, which .NET marshals as UTF-16 on Windows.
 */
using System;
using System.Runtime.InteropServices;

namespace SCAPISharp
{
    // enum to capture the substatus type
    public enum WSC_SECURITY_SUBSTATUS_TYPE
    {
        /// <summary>
        /// Numbered 0 through 5 in declaration order; the first three names correspond to the scan,
        /// settings and updates arguments of the substatus calls.
        /// </summary>
        WSC_SECURITY_SUBSTATUS_TYPE_SCAN,
        WSC_SECURITY_SUBSTATUS_TYPE_SETTINGS,
        WSC_SECURITY_SUBSTATUS_TYPE_UPDATES,

        WSC_SECURITY_SUBSTATUS_TYPE_DOMAIN,
        WSC_SECURITY_SUBSTATUS_TYPE_PRIVATE,
        WSC_SECURITY_SUBSTATUS_TYPE_PUBLIC
    }
    // enum to capture the substatus status
    public enum WSC_SECURITY_PRODUCT_SUBSTATUS
    {
        /// <summary>
        /// NOT_SET is 0 up to ACTION_NEEDED at 3; these are marshalled to the native substatus
        /// calls as their int values.
        /// </summary>
        WSC_SECURITY_PRODUCT_SUBSTATUS_NOT_SET,
        WSC_SECURITY_PRODUCT_SUBSTATUS_NO_ACTION,
        WSC_SECURITY_PRODUCT_SUBSTATUS_ACTION_RECOMMENDED,
        WSC_SECURITY_PRODUCT_SUBSTATUS_ACTION_NEEDED
    }

    public static class ScapiNative 
    {
        /// <summary>
        /// ref IntPtr lets the native side write a product pointer back into the caller's variable.
        /// </summary>
        [DllImport("lib_SCAPI", CallingConvention = CallingConvention.StdCall)]
        public static extern int getTestProduct(ref IntPtr pProduct);

        /// <summary>
        /// count is passed by reference so the native side can return a number alongside the
        /// status, while size describes the caller's buffer at pProductArray.
        /// </summary>
        [DllImport("lib_SCAPI", CallingConvention = CallingConvention.StdCall)]
        public static extern int getSecurityProviders(IntPtr pProductArray, int size, ref int count);

        /// <summary>
        /// The name travels as a BSTR in both directions; WscProduct passes String.Empty in and
        /// reads the converted managed string back.
        /// </summary>
        [DllImport("lib_SCAPI", CallingConvention = CallingConvention.StdCall)]
        public static extern int getIProductName(IntPtr iProduct, [MarshalAs(UnmanagedType.BStr)] ref string name);

        /// <summary>
        /// Returns the state value itself rather than a status code, and WscProduct casts it to
        /// SCAPI_PRODUCT_STATE.
        /// </summary>
        [DllImport("lib_SCAPI", CallingConvention = CallingConvention.StdCall)]
        public static extern int getIProductState(IntPtr iProduct);

        [DllImport("lib_SCAPI", CallingConvention = CallingConvention.StdCall)]
        public static extern int registerAvProduct([MarshalAs(UnmanagedType.BStr)] string remediationExe, [MarshalAs(UnmanagedType.BStr)] string productName);

        [DllImport("lib_SCAPI", CallingConvention = CallingConvention.StdCall)]
        public static extern int registerAsProduct([MarshalAs(UnmanagedType.BStr)] string remediationExe, [MarshalAs(UnmanagedType.BStr)] string productName);

        [DllImport("lib_SCAPI", CallingConvention = CallingConvention.StdCall)]
        public static extern int unRegisterAvProduct();

        [DllImport("lib_SCAPI", CallingConvention = CallingConvention.StdCall)]
        public static extern int unRegisterAsProduct();

        /// <summary>
        /// Without a MarshalAs attribute, bool is marshalled as a 4-byte Win32 BOOL, which holds
        /// for every bool parameter here.
        /// </summary>
        [DllImport("lib_SCAPI", CallingConvention = CallingConvention.StdCall)]
        public static extern int updateAvStatus(SCAPI_PRODUCT_STATE state, bool upToDate);

        [DllImport("lib_SCAPI", CallingConvention = CallingConvention.StdCall)]
        public static extern int updateAsStatus(SCAPI_PRODUCT_STATE state, bool upToDate);

        [DllImport("lib_SCAPI", CallingConvention = CallingConvention.StdCall)]
        public static extern int updateAvSubStatus(
            WSC_SECURITY_PRODUCT_SUBSTATUS scan,
            WSC_SECURITY_PRODUCT_SUBSTATUS settings,
            WSC_SECURITY_PRODUCT_SUBSTATUS updates);

        /// <summary>
        /// logCallback is a raw function pointer, so whatever delegate it came from must be kept
        /// alive by the caller for as long as native code may call it.
        /// </summary>
        [DllImport("lib_SCAPI", CallingConvention = CallingConvention.StdCall)]
        public static extern int amswscInit(
            [MarshalAs(UnmanagedType.LPTStr)] string dllFilePath,
            IntPtr logCallback,
            IntPtr userData,
            [MarshalAs(UnmanagedType.LPTStr)] string licenceKeyPath,
            UInt32 productId);

        [DllImport("lib_SCAPI", CallingConvention = CallingConvention.StdCall)]
        public static extern int amswscRegisterRemediation(
            [MarshalAs(UnmanagedType.LPTStr)] string remediationExe,
            [MarshalAs(UnmanagedType.LPTStr)] string displayName,
            [MarshalAs(UnmanagedType.LPTStr)] string bundleFolder);

        [DllImport("lib_SCAPI", CallingConvention = CallingConvention.StdCall)]
        public static extern int amswscShutdownProtectedService();

        [DllImport("lib_SCAPI", CallingConvention = CallingConvention.StdCall)]
        public static extern int amswscUnregisterRemediation();

        [DllImport("lib_SCAPI", CallingConvention = CallingConvention.StdCall)]
        public static extern int amswscUpdateStatus(
            SCAPI_PRODUCT_STATE status,
            bool upToDate);

        [DllImport("lib_SCAPI", CallingConvention = CallingConvention.StdCall)]
        public static extern int amswscUpdateSubStatus(
            WSC_SECURITY_PRODUCT_SUBSTATUS scanStatus,
            WSC_SECURITY_PRODUCT_SUBSTATUS settingsStatus,
            WSC_SECURITY_PRODUCT_SUBSTATUS updateStatus);

        [DllImport("lib_SCAPI", CallingConvention = CallingConvention.StdCall)]
        public static extern int amswscPrepareUninstall();

        [DllImport("lib_SCAPI", CallingConvention = CallingConvention.StdCall)]
        public static extern int amswscMarkAuthenticationRequired();

        /// <summary>
        /// protect selects between enabling and removing protection for the named service through
        /// this single export.
        /// </summary>
        [DllImport("lib_SCAPI", CallingConvention = CallingConvention.StdCall)]
        public static extern int scapiSetProtectService([MarshalAs(UnmanagedType.LPTStr)] string serviceName, bool protect);


        [DllImport("lib_SCAPI", CallingConvention = CallingConvention.StdCall)]
        public static extern int scapiAddSecurityCatalog([MarshalAs(UnmanagedType.LPTStr)] string catFile);
    }
}
