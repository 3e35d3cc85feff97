/*
 * Wraps the native lib_SCAPI exports in a Scapi class that turns each nonzero status code into a
 * Win32Exception, with GetTestProduct additionally wrapping the product pointer it receives in a
 * WscProduct. The combined methods call their AV half and then their AS half, so a failure in the
 * first skips the second. The constructor keeps a log delegate alive that AmsWscInit later hands
 * to native code as a function pointer. Native log messages then come back through LogCallback and
 * are raised as AmsLogEvent for managed subscribers.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;

namespace SCAPISharp
{

    /// <summary>
    /// Numbered 0, 1 and 2 in order; LogCallback passes the native int level through unconverted,
    /// so subscribers compare AmsLogEventArgs.LogLevel against these values by casting.
    /// </summary>
    public enum AMSWSC_LOG_LEVEL
    {
        AMSWSC_LOG_DEBUG,
        AMSWSC_LOG_INFO,
        AMSWSC_LOG_ERROR
    }

    /// <summary>
    /// Cdecl here describes how native code calls back into managed code, separate from the StdCall
    /// convention of the imports.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void AmsLogCallback(
        int log_level,
        IntPtr message,
        IntPtr user_data);


    public partial class Scapi
    {
        // keep a reference to the callback object to prevent them from being garbage collected

        private AmsLogCallback _logCallback;
        /// <summary>
        /// A normal GCHandle keeps the delegate reachable, so the function pointer given to native
        /// code stays valid after AmsWscInit returns, for as long as the handle is held.
        /// </summary>
        private GCHandle _logCallbackHandle;

        // callback event for handling
        public event EventHandler<AmsLogEventArgs> AmsLogEvent;

        /// <summary>
        /// The delegate and its handle are created once per instance, so every AmsWscInit call on
        /// the same instance passes the same function pointer.
        /// </summary>
        public Scapi()
        {
            _logCallback = LogCallback;
            _logCallbackHandle = GCHandle.Alloc(_logCallback);
        }

        public WscProduct GetTestProduct()
        {
            IntPtr iProduct = IntPtr.Zero;

            // The native call fills iProduct by reference; after a zero status the WscProduct
            // constructor immediately reads its state and name, so this method can also throw from
            // there.
            int hr = ScapiNative.getTestProduct(ref iProduct);
            if (hr != 0)
            {
                // Win32Exception keeps the status as NativeErrorCode and looks up the system
                // message text for it.
                throw new Win32Exception(hr);
            }

            return new WscProduct(iProduct);
        }

        public void RegisterAvProduct(string remediationExe, string productName)
        {
            int hr = ScapiNative.registerAvProduct(remediationExe, productName);
            if (hr != 0)
            {
                throw new Win32Exception(hr);
            }
        }

        public void RegisterAsProduct(string remediationExe, string productName)
        {
            int hr = ScapiNative.registerAsProduct(remediationExe, productName);
            if (hr != 0)
            {
                throw new Win32Exception(hr);
            }
        }

        /// <summary>
        /// AV registration runs first; if it throws, AS registration is never attempted and the AV
        /// registration stays in place.
        /// </summary>
        public void RegisterProduct(string remediationExe, string productName)
        {
            RegisterAvProduct(remediationExe, productName);
            RegisterAsProduct(remediationExe, productName);
        }

        public void UnregisterProduct()
        {
            UnRegisterAvProduct();
            UnRegisterAsProduct();
        }

        public void UnRegisterAvProduct()
        {
            int hr = ScapiNative.unRegisterAvProduct();
            if (hr != 0)
            {
                throw new Win32Exception(hr);
            }
        }

        public void UnRegisterAsProduct()
        {
            int hr = ScapiNative.unRegisterAsProduct();
            if (hr != 0)
            {
                throw new Win32Exception(hr);
            }
        }

        public void UpdateAvStatus(SCAPI_PRODUCT_STATE state, bool upToDate)
        {
            int hr = ScapiNative.updateAvStatus(state, upToDate);
            if (hr != 0)
            {
                throw new Win32Exception(hr);
            }
        }

        public void UpdateAsStatus(SCAPI_PRODUCT_STATE state, bool upToDate)
        {
            int hr = ScapiNative.updateAsStatus(state, upToDate);
            if (hr != 0)
            {
                throw new Win32Exception(hr);
            }
        }

        /// <summary>
        /// Same order as RegisterProduct: a failed AV update skips the AS update.
        /// </summary>
        public void UpdateProductState(SCAPI_PRODUCT_STATE state, bool upToDate)
        {
            UpdateAvStatus(state, upToDate);
            UpdateAsStatus(state, upToDate);
        }

        public void UpdateAvSubStatus(WSC_SECURITY_PRODUCT_SUBSTATUS scan, WSC_SECURITY_PRODUCT_SUBSTATUS settings, WSC_SECURITY_PRODUCT_SUBSTATUS updates)
        {
            int hr = ScapiNative.updateAvSubStatus(scan, settings, updates);
            if (hr != 0)
            {
                throw new Win32Exception(hr);
            }
        }

        /// <summary>
        /// Runs when native code invokes the pointer passed in AmsWscInit. The message is read as a
        /// null-terminated string (UTF-16 on Windows under PtrToStringAuto), and a zero pointer
        /// gives a null Message. user_data is not used; AmsWscInit passes IntPtr.Zero for it.
        /// Exceptions are caught here so none unwinds back into the native caller.
        /// </summary>
        private void LogCallback(int log_level, IntPtr message, IntPtr user_data)
        {
            try
            {
                string msg = Marshal.PtrToStringAuto(message);
                OnAmsLogEvent(log_level, msg);
            }
            catch (Exception ex)
            {
                // If a handler throws, this raises the event again with the error text, and a
                // second throw from a handler is discarded.
                try
                {
                    OnAmsLogEvent(log_level, ex.ToString());
                }
                catch (Exception)
                {
                }
            }
        }

        // Raise the event for C# clients
        protected virtual void OnAmsLogEvent(int level, string message)
        {
            AmsLogEvent?.Invoke(this, new AmsLogEventArgs() { LogLevel = level, Message = message });
        }

        public void AmsWscInit(string dllFilePath, string licenceKeyPath, UInt32 productId)
        {
            // GetFunctionPointerForDelegate does not keep the delegate alive by itself; the handle
            // allocated in the constructor does.
            IntPtr callbackPtr = Marshal.GetFunctionPointerForDelegate(_logCallback);

            // The third argument, which pairs with the callback's user_data, is always zero here.
            int hr = ScapiNative.amswscInit(dllFilePath, callbackPtr, IntPtr.Zero, licenceKeyPath, productId);
            if (hr != 0)
            {
                throw new Win32Exception(hr);
            }
        }

        public void AmsWscRegisterRemediation(string remediationExe, string displayName, string bundleFolder)
        {
            int hr = ScapiNative.amswscRegisterRemediation(remediationExe, displayName, bundleFolder);
            if (hr != 0)
            {
                throw new Win32Exception(hr);
            }
        }

        public void AmsWscShutdownProtectedService()
        {
            int hr = ScapiNative.amswscShutdownProtectedService();
            if (hr != 0)
            {
                throw new Win32Exception(hr);
            }
        }

        public void AmsWscUnregisterRemediation()
        {
            int hr = ScapiNative.amswscUnregisterRemediation();
            if (hr != 0)
            {
                throw new Win32Exception(hr);
            }
        }

        public void AmsWscUpdateStatus(SCAPI_PRODUCT_STATE status, bool upToDate)
        {
            int hr = ScapiNative.amswscUpdateStatus(status, upToDate);
            if (hr != 0)
            {
                throw new Win32Exception(hr);
            }
        }

        public void AmsWscUpdateSubStatus(WSC_SECURITY_PRODUCT_SUBSTATUS scanStatus, WSC_SECURITY_PRODUCT_SUBSTATUS settingsStatus, WSC_SECURITY_PRODUCT_SUBSTATUS updateStatus)
        {
            int hr = ScapiNative.amswscUpdateSubStatus(scanStatus, settingsStatus, updateStatus);
            if (hr != 0)
            {
                throw new Win32Exception(hr);
            }
        }

        public void AmsWscPrepareUninstall()
        {
            int hr = ScapiNative.amswscPrepareUninstall();
            if (hr != 0)
            {
                throw new Win32Exception(hr);
            }
        }

        // helper function used to verify if a security provider is registered with Windows Security Center
        public bool IsProviderRegistered(string providerName)
        {
            // Comparison is case-insensitive by lowercasing both sides, so "Defender" matches
            // "defender"; providerName and each provider Name must be non-null or ToLower throws
            // NullReferenceException.
            return GetSecurityProviders().Any(i => i.Name.ToLower() == providerName.ToLower());
        }

        public void ProtectService(string serviceName)
        {
            // One native export handles both directions, selected by its bool argument;
            // UnProtectService passes false.
            int hr = ScapiNative.scapiSetProtectService(serviceName, true);
            if (hr != 0)
            {
                throw new Win32Exception(hr);
            }
        }

        public void UnProtectService(string serviceName)
        {
            int hr = ScapiNative.scapiSetProtectService(serviceName, false);
            if (hr != 0)
            {
                throw new Win32Exception(hr);
            }
        }

        public void AddSecurityCatalog(string catalogFile)
        {
            int hr = ScapiNative.scapiAddSecurityCatalog(catalogFile);
            if (hr != 0)
            {
                throw new Win32Exception(hr);
            }
        }
    }

    /// <summary>
    /// LogLevel is the raw native level; Message may be null for a zero pointer, or exception text
    /// when a handler failed.
    /// </summary>
    public class AmsLogEventArgs : EventArgs
    {
        public string Message { get; set; }

        public int LogLevel { get; set; }
    }
}
