using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// Entry points of the native engine. Savapi.Initialize loads the library from the SDK folder first, so
    /// the calls below reach the engine loaded from there.
    /// </summary>
    internal static class NativeMethods
    {
        private const string SavapiLibrary = "libsavapi.dll";

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern IntPtr LoadLibrary(string fileName);

        [DllImport(SavapiLibrary)]
        internal static extern Status SAVAPI_get_version(ref SAVAPI_version version);

        [DllImport(SavapiLibrary)]
        internal static extern Status SAVAPI_initialize(ref GlobalInitProperties initProperties);

        [DllImport(SavapiLibrary)]
        internal static extern Status SAVAPI_uninitialize();

        [DllImport(SavapiLibrary)]
        internal static extern Status SAVAPI_reload_engine_ex(ref GlobalInitProperties initProperties);

        [DllImport(SavapiLibrary)]
        internal static extern Status SAVAPI_APC_initialize(ref ApcInitData initData);

        [DllImport(SavapiLibrary)]
        internal static extern Status SAVAPI_OA_initialize(ref OnAccessInitData initData);

        [DllImport(SavapiLibrary)]
        internal static extern Status SAVAPI_OA_create_instances(OnAccessInstanceCallback init, OnAccessInstanceCallback uninit);

        [DllImport(SavapiLibrary)]
        internal static extern Status SAVAPI_OA_start_scan();

        [DllImport(SavapiLibrary)]
        internal static extern Status SAVAPI_OA_stop_scan();

        [DllImport(SavapiLibrary)]
        internal static extern Status SAVAPI_set_log_callback(LogCallback callback, LoggingLevel level, int userData);

        [DllImport(SavapiLibrary)]
        internal static extern Status SAVAPI_extract_malware_names(string directory);

        [DllImport(SavapiLibrary)]
        internal static extern Status SAVAPI_global_set(GlobalOptions option, string value);

        /// <summary>
        /// Returns BufferTooSmall with the size needed (terminator included) written to size.
        /// </summary>
        [DllImport(SavapiLibrary)]
        internal static extern Status SAVAPI_get(IntPtr instance, Options option, StringBuilder buffer, ref uint size);

        [DllImport(SavapiLibrary)]
        internal static extern Status SAVAPI_set(IntPtr instance, Options option, string value);

        /// <summary>
        /// Synchronous: the registered callbacks run on the calling thread during the scan.
        /// </summary>
        [DllImport(SavapiLibrary)]
        internal static extern Status SAVAPI_scan(IntPtr instance, string filePath);

        [DllImport(SavapiLibrary)]
        internal static extern Status SAVAPI_send_signal(IntPtr instance, uint signal, ref SAVAPI_signal_data signalData);

        [DllImport(SavapiLibrary)]
        internal static extern Status SAVAPI_create_instance(ref SAVAPI_instance_init instanceInit, ref IntPtr instance);

        [DllImport(SavapiLibrary)]
        internal static extern Status SAVAPI_release_instance(ref IntPtr instance);

        [DllImport(SavapiLibrary)]
        internal static extern Status SAVAPI_register_callback(IntPtr instance, CallbackTypes type, Callback callback);

        [DllImport(SavapiLibrary)]
        internal static extern Status SAVAPI_unregister_callback(IntPtr instance, CallbackTypes type, Callback callback);

        [DllImport(SavapiLibrary)]
        internal static extern Status SAVAPI_get_fops(IntPtr instance, ref IntPtr fops, ref IntPtr fopsContext);

        [DllImport(SavapiLibrary)]
        internal static extern Status SAVAPI_engine_modules_get(ref GlobalInitProperties initProperties, EngineModulesCallback callback, IntPtr userData);
    }

    /// <summary>
    /// Instance callback; data.Type says which member of data.Data is set.
    /// </summary>
    internal delegate int Callback(ref CallbackData data);

    internal delegate void LogCallback(LoggingLevel level, string message, IntPtr userData);

    internal delegate int OnAccessInstanceCallback(IntPtr savapi_fd);

    /// <summary>
    /// Called once per module file with its name relative to the engine folder; 0 continues.
    /// </summary>
    internal delegate int EngineModulesCallback(string name, EngineModuleType type, IntPtr user_data);

    internal delegate int ApcSetReportInfo(IntPtr savapiInstance, ref ApcReportData reportData);
}
