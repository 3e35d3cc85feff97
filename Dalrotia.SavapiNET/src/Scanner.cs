/*
 * Wraps one native scan engine instance: it creates the instance, registers managed delegates as
 * its callbacks, turns each callback into a .NET event, and releases everything on Dispose.
 * ScanFile holds the per-instance mutex around the native scan, so scans, engine reloads and
 * external Lock/Release callers never use the instance at the same time. Scanners built with the
 * public constructor share two static objects, a global mutex taken around construction and
 * disposal and a barrier with one participant per such live scanner, and the last one disposed
 * uninitializes the library. CreateSyncStrctures must run before the first such scanner is built,
 * because the constructor dereferences both static objects. On an engine reload each subscribed
 * scanner drops its instance, meets the others at the barrier, where the reload is signalled once,
 * and then rebuilds its instance, options and callbacks.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrotia.SavapiNET
{
    /// Scanner is the entry point for a scan operation.
    /// It can be created only via Savapi.CreateScanner() or Savapi.CreatePoolScanner().
    /// Indirectly creates an instance of NativeMethods, via CreateSavapiInstance().
    public class Scanner : IScanner, IDisposable
    {
        /// <summary>
        /// Handle of the native instance. It is replaced each time the instance is recreated after
        /// a reload, so a value read earlier may be stale.
        /// </summary>
        private IntPtr savapiInstance;
        /// <summary>
        /// Created only by the standalone and on-access constructors; a pool scanner leaves it null
        /// because the pool enumerates directories itself.
        /// </summary>
        private readonly FileSystemEnumerator fileSystemEnumerator;

        public bool ScanAborted { get => scanAborted.SafeValue; set => scanAborted.SafeValue = value; }
        /// <summary>
        /// Set by AbortScan and read by ScanFile on other threads, hence the interlocked wrapper;
        /// while it is true, ScanFile returns Success without scanning.
        /// </summary>
        private ThreadSafeBool scanAborted = new ThreadSafeBool();

        /// Static callback functions.
        /// Needed to increase the reference counter and avoid delegate's GC.
        private Callback reportFileStatusCallback;
        private Callback reportErrorCallback;
        private Callback preScanCallback;
        private Callback archiveOpenCallback;
        private Callback reportProgressCallback;
        private Callback reportContentCallback;
        private Callback reportScanDetailsCallback;
        private Callback onAccessFileResultCallback;
        private Callback apcScanCallback;
        /// <summary>
        /// True only while a ScanFile call is inside its locked region.
        /// </summary>
        private bool isScanning;
        private InstanceModules instanceModules;
        /// <summary>
        /// Counts ScanFile calls in flight so AbortScan can Join them; a pool scanner is handed the
        /// pool's shared monitor through SetTaskDoneMonitor.
        /// </summary>
        private TaskDoneMonitor taskDoneMonitor;
        /// <summary>
        /// Pool scanners skip the enumerator and the local monitor, and leave clearing ScanAborted
        /// to the pool after it has drained its queue.
        /// </summary>
        private bool isPoolScanner = false;

        /// <summary>
        /// True only for the internal constructor's scanner, which wraps an instance it did not
        /// create: it has no instance mutex, joins no barrier, does not subscribe to reloads and
        /// does not release the native instance on Dispose.
        /// </summary>
        private bool isOnAccessScanner;

        /// <summary>
        /// Set once the constructor has added this scanner to the barrier, and cleared when
        /// Dispose removes it, so only an owned participant is ever removed.
        /// </summary>
        private bool isParticipant;

        /// <summary>
        /// Its post-phase action runs once per reload, after every participant has called
        /// SignalAndWait.
        /// </summary>
        private static Barrier scannersBarrier;
        /// <summary>
        /// Serialises construction and disposal of scanners, so the participant count and the
        /// last-scanner decision are read consistently.
        /// </summary>
        public static Mutex globalMutex;
        /// <summary>
        /// A Mutex is owned by the thread that acquired it, so each ReleaseMutex has to run on the
        /// same thread as its WaitOne, including for Lock and Release.
        /// </summary>
        private Mutex instanceMutex;

        /// <summary>
        /// Verdict slot read by ReportFileStatusCallback and reset to default after one matching
        /// report.
        /// </summary>
        public ScannerUserData userData;

        /// <summary>
        /// Static, so one raised reload event reaches every subscribed scanner; Dispose removes only
        /// this scanner's handler.
        /// </summary>
        public static EventHandler<ReloadEngineEventArgs> EngineReload;
        /// <summary>
        /// Kept so Dispose can unsubscribe exactly this scanner's lambda from the static event.
        /// </summary>
        private EventHandler<ReloadEngineEventArgs> engineReloadHandler;

        /// <summary>
        /// Lets ScannerPool swap in its monitor so every pool scanner counts into one shared
        /// counter.
        /// </summary>
        public TaskDoneMonitor SetTaskDoneMonitor { set => taskDoneMonitor = value; }

        /// <summary>
        /// Raised through SafeInvoke from inside the native callbacks, so handlers run
        /// synchronously before the callback returns to native code.
        /// </summary>
        public event EventHandler<FileStatusEventArgs> OnReportFileStatus;
        public event EventHandler<ErrorEventArgs> OnReportError;
        public event EventHandler<PreScanEventArgs> OnPreScan;
        public event EventHandler<OpenArchiveEventArgs> OnArchiveOpen;
        public event EventHandler<ReportProgressEventArgs> OnReportProgress;
        public event EventHandler<ReportContentEventArgs> OnReportContent;
        public event EventHandler<ReportScanDetailsEventArgs> OnReportScanDetails;
        public event EventHandler<OnAccessFileResultEventArgs> OnAccessFileResult;
        public event EventHandler<ApcScanEventArgs> OnApcScan;

        /// <summary>
        /// Created in ScannerCtorHelper and reloaded after every instance rebuild.
        /// </summary>
        public SavapiOptions Options { get; set; }

        public Scanner(bool poolScanner = false)
        {
            isPoolScanner = poolScanner;

            try
            {
                // The wait is skipped once the mutex handle is closed.
                if (!globalMutex.SafeWaitHandle.IsClosed)
                {
                    globalMutex.WaitOne();
                }
            }
            catch (AbandonedMutexException)
            {
            }

            // An AbandonedMutexException still hands ownership to this thread, so the finally
            // below releases the mutex in that case as well.
            try
            {
                // The instance must exist before ScannerCtorHelper registers callbacks on it.
                CreateSavapiInstance();

                if (!isPoolScanner)
                {
                    fileSystemEnumerator = new FileSystemEnumerator();
                    taskDoneMonitor = new TaskDoneMonitor();
                }

                instanceMutex = new Mutex();

                isOnAccessScanner = false;
                instanceModules = new InstanceModules();
                instanceModules.RegisterInstanceModules();

                ScannerCtorHelper();

                // Joined last, so a constructor that throws earlier leaves the participant count
                // unchanged; isParticipant then stays false and Dispose removes nothing.
                scannersBarrier.AddParticipant();
                isParticipant = true;
            }
            finally
            {
                // Release is skipped once the handle is closed, matching the skipped wait above.
                if (globalMutex?.SafeWaitHandle.IsClosed == false)
                {
                    globalMutex?.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Wraps a caller-owned native instance: no global lock, no module registration, no barrier
        /// participation and no instance mutex, so Lock and Release do nothing for it.
        /// </summary>
        internal Scanner(ref IntPtr savapiInstance)
        {
            this.savapiInstance = savapiInstance;
            this.fileSystemEnumerator = new FileSystemEnumerator();
            isOnAccessScanner = true;

            ScannerCtorHelper();
        }

        /// <summary>
        /// Shared tail of both constructors. The delegates are stored before registration so the
        /// fields keep alive exactly the objects passed to native code.
        /// </summary>
        void ScannerCtorHelper()
        {
            try
            {
                Options = new SavapiOptions(this);

                InitializeCallbackFunctions();
                RegisterCallbacks();

                if (!isOnAccessScanner && Savapi.EngineReloadHandling == EngineReloadHandling.AcceptEngineReload)
                {
                    // Only non-on-access scanners subscribe, and only when the library accepts
                    // reloads; ReleaseScannerForEngineReload takes the barrier-synchronised path,
                    // ReinitializeScanner a standalone rebuild, and other reload events are
                    // ignored.
                    EngineReload += engineReloadHandler = (object sender, ReloadEngineEventArgs args) =>
                    {
                        switch (args.ReloadEvent)
                        {
                            case ReloadEvent.ReinitializeScannerWithEngine:
                                {
                                    ReinitializeScanner();
                                    break;
                                }
                            case ReloadEvent.ReleaseScannerForEngineReload:
                                {
                                    ReleaseScannerForEngineReload();
                                    break;
                                }
                            default:
                                break;
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                Utilizr.Logging.Log.Exception(GetType().Name, ex,
                    MethodBase.GetCurrentMethod().Name);

                // Logged and rethrown so construction fails visibly to the caller.
                throw;
            }
        }

        /// Generic scan methods
        /// Scan the file/directory specified by the user
        public Status ScanFile(string filePath)
        {
            // Stays Success when the scan is skipped because of an abort.
            Status result = Status.Success;
            // Counted before waiting on the lock, so a Join in AbortScan also waits for callers
            // still queued on the mutex.
            taskDoneMonitor.AddTask();
            // Held across the native call so a reload or a Lock holder cannot swap the instance
            // mid-scan.
            instanceMutex.WaitOne();
            try
            {
                isScanning = true;
                if (!ScanAborted)
                {
                    result = NativeMethods.SAVAPI_scan(savapiInstance, filePath);
                }
            }
            finally
            {
                isScanning = false;
                instanceMutex.ReleaseMutex();
                taskDoneMonitor.TaskDone();
            }
            return result;
        }

        public void ScanDirectory(string directoryPath)
        {
            try
            {
                // Each enumerated file is scanned synchronously on the enumerating thread;
                // per-file errors and an exception thrown by Enumerate itself both go to
                // OnReportError instead of propagating.
                fileSystemEnumerator.Enumerate(directoryPath,
                                                (filePath) =>
                                                {
                                                    ScanFile(filePath);
                                                },
                                                TriggerReportError
                                               );
            }
            catch (Exception ex)
            {
                TriggerReportError(ex);
            }
        }

        public void AbortScan()
        {
            // Set first so ScanFile calls that have not yet reached the native scan skip it.
            ScanAborted = true;

            SAVAPI_signal_data signalData = new SAVAPI_signal_data();

            // The stop signal is sent without taking instanceMutex, since a running scan holds
            // that mutex.
            Savapi.CheckResult
                (NativeMethods.SAVAPI_send_signal(savapiInstance,
                                                       (uint)SavapiSignals.SavapiSignalStop,
                                                        ref signalData));

            // A standalone scanner waits for in-flight ScanFile calls and then clears the flag so
            // later scans run; a pool scanner keeps the flag set until the pool has drained its
            // queue and clears it there.
            if (!isPoolScanner)
            {
                fileSystemEnumerator.AbortEnumerating();
                taskDoneMonitor.Join();

                ScanAborted = false;
            }
        }

        // Report an error condition that appeared in C# space (not in native)
        void TriggerReportError(Exception exception)
        {
            // Wraps a managed exception as a generic error so it reaches the same OnReportError
            // handlers as native errors.
            ErrorEventArgs errorInfo = new ErrorEventArgs(
                new ErrorData
                {
                    Category = ErrorCategory.Generic,
                    ErrorLevel = ErrorLevel.Error
                },
                exception);
            OnReportError.SafeInvoke(this, errorInfo);
        }

        public static void CreateSyncStrctures()
        {
            // Starts with no participants; each public constructor adds one. The post-phase action
            // runs after the last participant signals and before any is released, so the reload
            // signal fires while every scanner has released its instance.
            scannersBarrier = new Barrier(0, (Barrier b) =>
            {
                // Engine reloaded needs to be called first 
                // since the barrier will handle the actual engine reloading 
                Savapi.EngineReloaded.SafeInvoke(null, new ReloadEngineEventArgs(ReloadEvent.SignalReloadDone));
            });
            globalMutex = new Mutex();
        }

        /// <summary>
        /// Disposing the barrier while scanners still take part would make their later
        /// SignalAndWait or RemoveParticipant calls throw ObjectDisposedException.
        /// </summary>
        public static void DisposeSyncStructures()
        {
            scannersBarrier.Dispose();
            globalMutex.Dispose();
        }

        /// <summary>
        /// Runs on a pool thread because SignalAndWait blocks until every scanner arrives: the
        /// static event calls its handlers one after another, so blocking inside one handler would
        /// keep the later ones from ever running. The raiser returns at the await, before the
        /// reload completes.
        /// </summary>
        private async void ReleaseScannerForEngineReload()
        {
            await Task.Run(() =>
            {
                // Taken inside the task so the same thread acquires and releases the mutex; a
                // running scan finishes before the instance is released.
                instanceMutex.WaitOne();
                try
                {
                    UnregisterCallbacks();
                    ReleaseSavapiInstance();
                    // Every scanner waits here with its instance released; after the last arrival
                    // the post-phase action signals the reload, then all continue to rebuild.
                    scannersBarrier.SignalAndWait();
                    // Modules are registered again before the instance is recreated, the same
                    // order as in the constructor.
                    instanceModules.UnregisterInstanceModules();
                    instanceModules.RegisterInstanceModules();
                    CreateSavapiInstance();
                    // Reload the options
                    Options.Reload();
                    // Register the callbacks
                    RegisterCallbacks();
                }
                finally
                {
                    instanceMutex.ReleaseMutex();
                }
            });
        }

        /// <summary>
        /// The same rebuild as ReleaseScannerForEngineReload without the barrier, run synchronously
        /// on the thread raising the event.
        /// </summary>
        private void ReinitializeScanner()
        {
            // Acquire the instance lock
            instanceMutex.WaitOne();
            try
            {
                // Release the current instance
                UnregisterCallbacks();
                ReleaseSavapiInstance();
                instanceModules.UnregisterInstanceModules();
                instanceModules.RegisterInstanceModules();
                // The new handle replaces savapiInstance, so the options and the callbacks that
                // follow are applied to the new instance.
                CreateSavapiInstance();
                // Reload the options
                Options.Reload();
                // Register the callbacks
                RegisterCallbacks();
            }
            finally
            {
                instanceMutex.ReleaseMutex();
            }
        }

        /// This method allocates memory for the savapi native structures.
        /// ex:  allocate memory for the native structure holding the initialization settings
        private void CreateSavapiInstance()
        {
            // Default-initialised settings; the native call writes the new handle into
            // savapiInstance by reference.
            SAVAPI_instance_init instanceInit = new SAVAPI_instance_init();
            Savapi.CheckResult(NativeMethods.SAVAPI_create_instance(ref instanceInit, ref savapiInstance));
        }

        /// This method frees memory for the previously allocated native structures.
        private void ReleaseSavapiInstance()
        {
            Savapi.CheckResult(
                NativeMethods
                .SAVAPI_release_instance(ref savapiInstance));
        }

        /// Registers a managed callback function specified by API client into native code.
        /// It increase the reference counter on the delegate, so that .Net Garbage Collector will not free it.
        private void RegisterCallbacks()
        {
            // The same nine stored delegates are registered every time, so native code only gets
            // delegates that this scanner's fields keep alive.
            RegisterCallback(CallbackTypes.FileStatusReport, reportFileStatusCallback);
            RegisterCallback(CallbackTypes.ErrorReport, reportErrorCallback);
            RegisterCallback(CallbackTypes.PreScan, preScanCallback);
            RegisterCallback(CallbackTypes.ArchiveOpen, archiveOpenCallback);
            RegisterCallback(CallbackTypes.ProgressReport, reportProgressCallback);
            RegisterCallback(CallbackTypes.ContentReport, reportContentCallback);
            RegisterCallback(CallbackTypes.ScanDetailsReport, reportScanDetailsCallback);
            RegisterCallback(CallbackTypes.OnAccessFileResult, onAccessFileResultCallback);
            RegisterCallback(CallbackTypes.ApcScan, apcScanCallback);
        }

        private void UnregisterCallbacks()
        {
            // Passing false skips Savapi.CheckResult for each call, so a failing status does not
            // interrupt the release that follows.
            UnregisterCallback(CallbackTypes.FileStatusReport, reportFileStatusCallback, false);
            UnregisterCallback(CallbackTypes.ErrorReport, reportErrorCallback, false);
            UnregisterCallback(CallbackTypes.PreScan, preScanCallback, false);
            UnregisterCallback(CallbackTypes.ArchiveOpen, archiveOpenCallback, false);
            UnregisterCallback(CallbackTypes.ProgressReport, reportProgressCallback, false);
            UnregisterCallback(CallbackTypes.ContentReport, reportContentCallback, false);
            UnregisterCallback(CallbackTypes.ScanDetailsReport, reportScanDetailsCallback, false);
            UnregisterCallback(CallbackTypes.OnAccessFileResult, onAccessFileResultCallback, false);
            UnregisterCallback(CallbackTypes.ApcScan, apcScanCallback, false);
        }

        /// Assign managed callback functions to the static Callback delegates (used as function pointers when
        /// they are marshaled into native space).
        /// Needed to increase the reference counter and avoid delegate's GC.
        private void InitializeCallbackFunctions()
        {
            // Each method-group conversion creates a delegate bound to this instance; native code
            // holds only a function pointer, so the field is what keeps the delegate from being
            // collected.
            reportFileStatusCallback = ReportFileStatusCallback;
            reportErrorCallback = ReportErrorCallback;
            preScanCallback = PreScanCallback;
            archiveOpenCallback = ArchiveOpenCallback;
            reportProgressCallback = ReportProgressCallback;
            reportContentCallback = ReportContentCallback;
            reportScanDetailsCallback = ReportScanDetailsCallback;
            onAccessFileResultCallback = OnAccessFileResultCallback;
            apcScanCallback = ApcScanCallback;
        }

        /// These are the functions which register the Callbacks to the SAVAPI instance
        private void RegisterCallback(CallbackTypes callbackName, Callback callback)
        {
            Savapi.CheckResult(NativeMethods.SAVAPI_register_callback(savapiInstance, callbackName, callback));
        }

        private void UnregisterCallback(CallbackTypes callbackName, Callback callback, bool checkResult = true)
        {
            var result = NativeMethods.SAVAPI_unregister_callback(savapiInstance, callbackName, callback);
            if (checkResult)
                Savapi.CheckResult(result);
        }

        /// Initialization / freeing of the static callback delegate functions.
        /// These are the functions which are called by the native components
        /// send a specific signal.
        /// These will call the static events with the values provided by native code.
        private int ReportFileStatusCallback(ref CallbackData data)
        {
            var args = new FileStatusEventArgs(data);
            // A verdict that the scanner's user recorded in userData while the engine asked about this file
            // (OnApcScan) is reported as the engine's answer for it.
            if (userData.malwareFound && userData.filePath == args.FileStatusData.FileDetails.Name)
            {
                // Keeps the engine's file details but replaces the answer and malware info with
                // the stored values.
                args = new FileStatusEventArgs(new FileStatusData { FileDetails = args.FileStatusData.FileDetails, ScanAnswer = userData.scanAnswer,
                    MalwareInfo = new MalwareInfo { Name = userData.malwareName, Type = userData.malwareType, Removable = userData.isRemovable, Message = userData.message } });
                // Cleared so the stored verdict applies to a single report.
                userData = default;
            }
            OnReportFileStatus.SafeInvoke(this, args);
            // The pure report callbacks return 0; only the pre-scan, archive, on-access and APC
            // callbacks pass a handler decision back.
            return 0;
        }

        private int ReportErrorCallback(ref CallbackData data)
        {
            OnReportError.SafeInvoke(this, new ErrorEventArgs(data));
            return 0;
        }

        private int PreScanCallback(ref CallbackData data)
        {
            PreScanEventArgs preScanInfo = new PreScanEventArgs(data) { Cancel = false };
            OnPreScan.SafeInvoke(this, preScanInfo);
            // Cancel starts false; a handler that sets it makes the callback return 1, otherwise
            // 0, and with several handlers the last write wins.
            return Convert.ToInt32(preScanInfo.Cancel);
        }

        private int ArchiveOpenCallback(ref CallbackData data)
        {
            // Same convention: 1 when a handler cancelled opening the archive, 0 otherwise.
            OpenArchiveEventArgs openArchiveInfo = new OpenArchiveEventArgs(data) { Cancel = false };
            OnArchiveOpen.SafeInvoke(this, openArchiveInfo);
            return Convert.ToInt32(openArchiveInfo.Cancel);
        }

        private int ReportProgressCallback(ref CallbackData data)
        {
            OnReportProgress.SafeInvoke(this, new ReportProgressEventArgs(data));
            return 0;
        }

        private int ReportScanDetailsCallback(ref CallbackData data)
        {
            OnReportScanDetails.SafeInvoke(this, new ReportScanDetailsEventArgs(data));
            return 0;
        }

        private int ReportContentCallback(ref CallbackData data)
        {
            OnReportContent.SafeInvoke(this, new ReportContentEventArgs(data));
            return 0;
        }

        private int OnAccessFileResultCallback(ref CallbackData data)
        {
            // Defaults to Allow, so with no handler the file is allowed; the chosen action's enum
            // value goes back to native code.
            OnAccessFileResultEventArgs onAccessFileResultEventArgsInfo =
                new OnAccessFileResultEventArgs(data)
                {
                    OnAccessScanAction = OnAccessScanAction.Allow
                };

            OnAccessFileResult.SafeInvoke(this, onAccessFileResultEventArgsInfo);
            return Convert.ToInt32(onAccessFileResultEventArgsInfo.OnAccessScanAction);
        }

        private int ApcScanCallback(ref CallbackData data)
        {
            // Defaults to Continue when no handler is subscribed or none changes it.
            ApcScanEventArgs apcScanEventArgsInfo =
                    new ApcScanEventArgs(data)
                    {
                        ApcScanResult = ApcScanResult.Continue
                    };
            if (OnApcScan != null)
                OnApcScan.SafeInvoke(this, apcScanEventArgsInfo);

            return Convert.ToInt32(apcScanEventArgsInfo.ApcScanResult);
        }

        public bool IsScanning()
        {
            return isScanning;
        }

        /// <summary>
        /// The handle changes on every reload.
        /// </summary>
        public IntPtr GetSavapiInstance()
        {
            return savapiInstance;
        }

        /// <summary>
        /// Lets a caller hold the instance mutex across several native calls, blocking scans and
        /// reloads meanwhile; Release must follow on the same thread.
        /// </summary>
        public void Lock()
        {
            if (isOnAccessScanner)
                return;

            instanceMutex.WaitOne();
        }

        public void Release()
        {
            if (isOnAccessScanner)
                return;

            instanceMutex.ReleaseMutex();
        }

        /// This method releases the managed/native memory used by the scanner.
        /// It will release the predefined structures and dependency modules.
        public void Dispose()
        {
            bool isLastScanner = false;

            try
            {
                // The same guarded acquisition as in the constructor: the wait is skipped when the
                // mutex is null or closed.
                if (globalMutex != null)
                {
                    if (!globalMutex.SafeWaitHandle.IsClosed)
                    {
                        globalMutex.WaitOne();
                    }
                }
            }
            catch (AbandonedMutexException)
            {
            }

            try
            {
                // Callbacks are unregistered before the instance is released.
                UnregisterCallbacks();
                if(!isOnAccessScanner)
                {
                    // An instance already released, or never created, is not released again.
                    if (savapiInstance != IntPtr.Zero)
                        ReleaseSavapiInstance();
                
                    if (isParticipant)
                    {
                        isParticipant = false;
                        scannersBarrier?.RemoveParticipant();
                        // Read after removal: with two scanners, the first Dispose sees 1 and the
                        // second sees 0, which marks it as last.
                        int scannersCount = scannersBarrier.ParticipantCount;
                        // The last owning scanner uninitializes the engine before the global lock
                        // is released, so no scanner is constructed in between.
                        if (scannersCount == 0)
                        {
                            isLastScanner = true;
                        }
                    }
                    // Removes only this scanner's handler; removing a null handler leaves the
                    // event unchanged.
                    EngineReload -= engineReloadHandler;
                    instanceMutex?.Dispose();
                }

                if (isLastScanner)
                {
                    try
                    {
                        // Failures are logged, not thrown, so module unregistration and the mutex
                        // release still run.
                        Savapi.Uninitialize();
                    }
                    catch (Exception ex)
                    {
                        Utilizr.Logging.Log.Exception(GetType().Name, ex,
                            MethodBase.GetCurrentMethod().Name);
                    }

                    instanceModules.UnregisterInstanceModules();
                }
            }
            finally
            {
                if (globalMutex != null)
                {
                    if (!globalMutex.SafeWaitHandle.IsClosed)
                    {
                        globalMutex?.ReleaseMutex();
                    }
                }
            }

            // Keeps the finalizer from calling Dispose again after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Exceptions are logged because one escaping a finalizer terminates the process.
        /// </summary>
        ~Scanner()
        {
            try
            {
                Dispose();
            }
            catch (Exception ex)
            {
                Utilizr.Logging.Log.Exception(
                    GetType().Name, ex, MethodBase.GetCurrentMethod().Name);
            }
        }
    }
}
