/*
 * Wraps the native scanning library in one static facade. Initialize may load the library from
 * SavapiSdkBinPath and registers modules. It then runs the native global init and, when asked, the
 * cloud and on-access inits, setting a flag after each succeeds. IsInitialized depends only on
 * globalInitProperties, which is assigned after every native call has succeeded, so a throw leaves
 * it unchanged. Native log messages reach OnLoggerMessage through one delegate kept in a static
 * field. On-access scanners are recorded in a mutex-guarded list that native init callbacks fill
 * and uninit callbacks read.
 */
using static Dalrotia.SavapiNET.Updater;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Utilizr.Logging;
using static Dalrotia.SavapiNET.NativeMethods;

namespace Dalrotia.SavapiNET
{
    public static class Savapi
    {
        private static LoggingLevel logLevel = LoggingLevel.Warning;
        /// <summary>
        /// Backing delegate for OnLoggerMessage. It is null until the first handler is added, and
        /// that first add is what registers the native callback.
        /// </summary>
        private static EventHandler<LoggerEventArgs> onLoggerMessage = null;
        public static event EventHandler<LoggerEventArgs> OnLoggerMessage
        {
            add { AddLoggerEventHandler(value); }
            remove { RemoveLoggerEventHandler(value); }
        }
        /// <summary>
        /// The delegate handed to native code is held here so it stays referenced for as long as
        /// the library may call it.
        /// </summary>
        private static LogCallback logCallback = null;

        public static LoggingLevel LogLevel
        {
            get { return logLevel; }
            set
            {
                // An unchanged level skips the native call.
                if (logLevel == value)
                    return;

                logLevel = value;
                // Re-registers with the new level. If no handler was ever added, logCallback is
                // still null and is passed as null.
                RegisterLoggerCallback();
            }
        }

        private static Updater _updater = new Updater();
        public static Updater Updater {
            get {  return _updater; }
            internal set { _updater = value;  }
        }

        private static bool oaInitialized = false;
        private static bool apcInitialized = false;
        private static SavapiGlobalInitProperties globalInitProperties = null;
        /// <summary>
        /// The default is a "savapi" subfolder of the base directory, so it never equals the base
        /// directory unless it is reassigned.
        /// </summary>
        private static string savapiSdkBinPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "savapi");
        private static IntPtr savapiModuleHandle = IntPtr.Zero;

        /// <summary>
        /// Held in fields like logCallback, because native code keeps these delegates after
        /// OnAccessCreateScanners returns.
        /// </summary>
        private static OnAccessInstanceCallback oaInitCallback;
        public static event EventHandler<OnAccessInstanceEventArgs> OnAccessScannerInitCallback;
        private static OnAccessInstanceCallback oaUninitCallback;
        public static event EventHandler<OnAccessInstanceEventArgs> OnAccessScannerUninitCallback;
        public static OnAccess onAccess = null;
        public static FalsePositiveControl falsePositiveControl = null;
        /// <summary>
        /// Maps each native on-access descriptor to the managed scanner created for it. Initialize
        /// creates the list, but its mutex exists only after OnAccessCreateScanners.
        /// </summary>
        private static List<OnAccessPtrScanners> onAccessPtrScanners;
        private static Mutex onAccessPtrScannersMutex;
        internal static SavapiGlobalOptions globalOptions = new SavapiGlobalOptions();
        public static EventHandler<EventArgs> EngineReloaded = null;


        public static EngineReloadHandling EngineReloadHandling { get; private set; }


        public static bool IsInitialized
        {
            get { return globalInitProperties != null; }
        }

        public static bool IsOnAccessInitialized
        {
            get { return oaInitialized; }
        }

        public static bool IsApcInitialized
        {
            get { return apcInitialized; }
        }

        public static SavapiGlobalInitProperties GlobalInitProperties
        {
            get { return globalInitProperties; }
        }

        public static string SavapiSdkBinPath
        {
            get { return savapiSdkBinPath; }
            set { savapiSdkBinPath = value; }
        }

        public static Version Version
        {
            get
            {
                SAVAPI_version res = new SAVAPI_version();
                // A failed query throws SavapiException. The four native fields become major,
                // minor, build and revision, in that order.
                CheckResult(SAVAPI_get_version(ref res));
                return new Version((int)res.major,
                                         (int)res.minor,
                                         (int)res.build_major,
                                         (int)res.build_minor);
            }
        }

        /// <summary>
        /// Takes the engine and VDF directories from ModulesManager and leaves the API version and
        /// key file at their SavapiGlobalInitProperties defaults.
        /// </summary>
        public static void Initialize(uint productId,
            ProtectionCloud protectionCloud = ProtectionCloud.Disabled,
            OnAccessScan onAccessScan = OnAccessScan.Disabled,
            EngineReloadHandling engineReloadHandling = EngineReloadHandling.Automatic)
        {
            var init = new SavapiGlobalInitProperties
                {
                    ProductId = productId,
                    EngineDirectoryPath = ModulesManager.Manager.AveDirectory,
                    VdfsDirectoryPath = ModulesManager.Manager.VdfDirectory,
                };
            Initialize(init, protectionCloud, onAccessScan, engineReloadHandling);
        }

        public static void Initialize(SavapiGlobalInitProperties globalInitProps,
                                      ProtectionCloud protectionCloud,
                                      OnAccessScan onAccessScan,
                                      EngineReloadHandling engineReloadHandling,
                                      Action libraryLoaded = null)
        {
            // These objects and an empty scanner list are replaced on every call, before any
            // native step, so a failed init still replaces them.
            onAccess = new OnAccess();
            falsePositiveControl = new FalsePositiveControl();
            onAccessPtrScanners = new List<OnAccessPtrScanners>();
            EngineReloadHandling = engineReloadHandling;
            var initProps = new GlobalInitProperties
            {
                ProgramType = globalInitProps.ProductId,
                ApiMajorVersion = globalInitProps.ApiMajorVersion,
                ApiMinorVersion = globalInitProps.ApiMinorVersion,
                EngineDirectoryPath = globalInitProps.EngineDirectoryPath,
                VdfDirectoryPath = globalInitProps.VdfsDirectoryPath,
                KeyFileName = globalInitProps.KeyFileName
            };

            // Used only when onAccessScan is Enabled: a fixed 16 threads and zero SCM pending
            // time.
            OnAccessInitData oaInitData = new OnAccessInitData()
            {
                scmPendingTime = 0,
                threadsNumber = 16
            };

            // The check is an exact string match. With the default path, BaseDirectory\savapi
            // differs from BaseDirectory, so libsavapi.dll is loaded explicitly from that
            // subfolder.
            if(savapiSdkBinPath != AppDomain.CurrentDomain.BaseDirectory)
            {
                string savapiPath = Path.Combine(savapiSdkBinPath, "libsavapi.dll");
                savapiModuleHandle = NativeMethods.LoadLibrary(savapiPath);
                if(savapiModuleHandle == IntPtr.Zero)
                {
                    throw new FileNotFoundException("Problem with loading savapi library", savapiPath);
                }
            }
            ModulesManager.Manager.ModulesRegister();
            // Runs after the library load and module registration, and before any native init
            // call.
            if (libraryLoaded != null)
                libraryLoaded.Invoke();

            // Library and certificate paths both come from savapiSdkBinPath; there are 100
            // blackout retries with a 1000 timeout.
            ApcInitData apcInitData = new ApcInitData()
            {
                ScanMode = ApcScanMode.ModeFull,
                LibraryPath = savapiSdkBinPath,
                CertificatePath = savapiSdkBinPath,
                BlackoutRetries = 100,
                BlackoutTimeout = 1000
            };

            // The global init must succeed before the scanner sync structures and the optional
            // inits. A failure throws, so none of the later steps run.
            CheckResult(SAVAPI_initialize(ref initProps));

            Scanner.CreateSyncStrctures();

            // A flag is set only after its own native call succeeds. If the on-access init then
            // throws, apcInitialized stays true while IsInitialized keeps its prior value.
            if (protectionCloud == ProtectionCloud.Enabled)
            {
                CheckResult(SAVAPI_APC_initialize(ref apcInitData));
                apcInitialized = true;
            }

            if (onAccessScan == OnAccessScan.Enabled)
            {
                CheckResult(SAVAPI_OA_initialize(ref oaInitData));
                oaInitialized = true;
            }
            // Stores the caller's instance itself, so later changes to that object show through
            // GlobalInitProperties.
            globalInitProperties = globalInitProps;
        }

        /// <summary>
        /// Native code calls this for each on-access instance. Subscribers may set _args.scanner,
        /// and the descriptor and scanner are then recorded so OnAccessUninitCallback can find the
        /// scanner. Returning 0 reports success to the native side.
        /// </summary>
        private static int OnAccessInitCallback(IntPtr savapi_fd)
        {
            Log.Info($"OnAccessInitCallback is initialized", $"savapi_fd: {savapi_fd}");
            OnAccessInstanceEventArgs _args = new OnAccessInstanceEventArgs(ref savapi_fd);            
            OnAccessScannerInitCallback.SafeInvoke(null, _args);

            // Locking is skipped once the mutex handle is closed, and the add then proceeds
            // unguarded.
            if(!onAccessPtrScannersMutex.SafeWaitHandle.IsClosed)
                onAccessPtrScannersMutex.WaitOne();
            onAccessPtrScanners.Add(new OnAccessPtrScanners
            {
                savapi_fd = savapi_fd,
                scanner = _args.scanner
            });
            if (!onAccessPtrScannersMutex.SafeWaitHandle.IsClosed)
                onAccessPtrScannersMutex.ReleaseMutex();

            return 0;
        }
        /// <summary>
        /// Finds the scanner recorded for the descriptor and passes it to uninit subscribers before
        /// disposing it. The entry itself stays in the list.
        /// </summary>
        private static int OnAccessUninitCallback(IntPtr savapi_fd)
        {
            onAccessPtrScannersMutex.WaitOne();
            OnAccessPtrScanners entry = onAccessPtrScanners.Find(val => val.savapi_fd == savapi_fd);
            onAccessPtrScannersMutex.ReleaseMutex();

            OnAccessInstanceEventArgs _args = new OnAccessInstanceEventArgs(ref entry.scanner);
            OnAccessScannerUninitCallback.SafeInvoke(null, _args);

            // A scanner that init subscribers left null is skipped.
            entry.scanner?.Dispose();
            return 0;
            
        }

        /// <summary>
        /// Needs onAccessPtrScanners from Initialize, because native code may call
        /// OnAccessInitCallback for each instance it creates. The mutex that callback locks is
        /// created here, before the native call.
        /// </summary>
        public static void OnAccessCreateScanners()
        {
            oaInitCallback = new OnAccessInstanceCallback(OnAccessInitCallback);
            oaUninitCallback = new OnAccessInstanceCallback(OnAccessUninitCallback);
            onAccessPtrScannersMutex = new Mutex();
            CheckResult(SAVAPI_OA_create_instances(oaInitCallback, oaUninitCallback));
        }

        public static void OnAccessStartScan()
        {
            CheckResult(SAVAPI_OA_start_scan());
        }

        public static void OnAccessStopScan()
        {
            CheckResult(SAVAPI_OA_stop_scan());
        }

        /// <summary>
        /// Reloads through ModulesManager first, then raises the reload events while holding
        /// Scanner.globalMutex, releasing it in finally.
        /// </summary>
        public static void ReloadEngine()
        {
            Status result = Status.Success;

            ModulesManager.Manager.GlobalReload();

            // A wait that ends in AbandonedMutexException still gives this thread ownership, so
            // swallowing it and releasing in finally stays balanced.
            try
            {
                if (!Scanner.globalMutex.SafeWaitHandle.IsClosed)
                    Scanner.globalMutex.WaitOne();
            }
            catch (AbandonedMutexException)
            { }

            try
            {
                if (result != Status.Success)
                {
                    // DO NOT INVOKE IF RELOAD WAS SUCCESS.
                    Scanner.EngineReload.SafeInvoke(null, new ReloadEngineEventArgs(ReloadEvent.ReleaseScannerForEngineReload));
                    return; // DO NOT ALLOW TO InvokeEventArgs Event.ReinitializeScanner BELOW in case reload fails
                }

                // DO NOT INVOKE IF RELOAD WAS NOT SUCCESS.
                Scanner.EngineReload.SafeInvoke(null, new ReloadEngineEventArgs(ReloadEvent.ReinitializeScannerWithEngine));
                // EngineReloaded is raised with ReloadEngineEventArgs as its EventArgs, after the
                // scanner event, with the mutex still held.
                EngineReloaded.SafeInvoke(null, new ReloadEngineEventArgs(ReloadEvent.SignalReloadDone));
            }
            finally
            {
                if (!Scanner.globalMutex.SafeWaitHandle.IsClosed)
                    Scanner.globalMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Sends API version 0.0 instead of the properties' values, and returns the native status
        /// instead of throwing through CheckResult.
        /// </summary>
        public static Status ReloadEngine(SavapiGlobalInitProperties globalInitProps)
        {
            var initProps = new GlobalInitProperties
            {
                ProgramType = globalInitProps.ProductId,
                ApiMajorVersion = 0,
                ApiMinorVersion = 0,
                EngineDirectoryPath = globalInitProps.EngineDirectoryPath,
                VdfDirectoryPath = globalInitProps.VdfsDirectoryPath,
                KeyFileName = globalInitProps.KeyFileName
            };

            return SAVAPI_reload_engine_ex(ref initProps);
        }

        /// <summary>
        /// Stops the engine; the last scanner's Dispose calls it. The next Initialize registers the modules afresh.
        /// </summary>
        public static void Uninitialize()
        {
            // State is cleared before the native call, so IsInitialized is already false if
            // SAVAPI_uninitialize throws.
            globalInitProperties = null;
            oaInitialized = false;
            apcInitialized = false;
            ModulesManager.Manager.ModulesUnregister();
            CheckResult(SAVAPI_uninitialize());
        }

        public static Scanner CreateScanner()
        {
            // false marks a standalone scanner; CreatePoolScanner passes true.
            return new Scanner(false);
        }

        internal static Scanner CreatePoolScanner()
        {
            return new Scanner(true);
        }

        private static Scanner CreateScanner(IntPtr savapi_fd)
        {
            return new Scanner(ref savapi_fd);
        }

        private static void RegisterLoggerCallback()
        {
            // Passes the current LogLevel and zero user data, which comes back as userData in
            // LoggerCallback.
            CheckResult(NativeMethods.SAVAPI_set_log_callback(logCallback, LogLevel, 0));
        }

        /// <summary>
        /// Called from native code for each message at or above the registered level.
        /// </summary>
        private static void LoggerCallback(LoggingLevel loggingLevel, string loggingMessage, IntPtr userData)
        {
            onLoggerMessage.SafeInvoke(null, new LoggerEventArgs(loggingLevel, loggingMessage));
        }

        private static void RemoveLoggerEventHandler(EventHandler<LoggerEventArgs> value)
        {
            // Removing the last handler leaves the native callback registered, so a later add
            // creates and registers a new delegate.
            if (onLoggerMessage != null)
                onLoggerMessage -= value;
        }

        private static void AddLoggerEventHandler(EventHandler<LoggerEventArgs> value)
        {
            if (onLoggerMessage == null)
            {
                logCallback = new LogCallback(LoggerCallback);
                RegisterLoggerCallback();
            }

            onLoggerMessage += value;
        }

        internal static void CheckResult(Status status)
        {
            // Every status other than Success becomes a SavapiException carrying that code.
            if (status != Status.Success)
                throw new SavapiException(status);
        }

        public static void ExtractMalwareNames(string directory)
        {
            CheckResult(SAVAPI_extract_malware_names(directory));
        }

        public static string GetMalwareNamesFile()
        {
            // A scanner is created only to read this option and is disposed before the method
            // returns.
            using (var scanner = CreateScanner())
            {
                if (scanner != null)
                    return scanner.Options.SavapiGetString(Options.SAVAPI_OPTION_MALWARE_NAMES_FILE);
            }
            return null;
        }
    }
}
