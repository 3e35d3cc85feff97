/*
 * Wraps a native remediation SDK so the host can initialise it with a license file, run
 * remediation for detections, and pull in updated remediation data. Initialise builds the SDK
 * instance and hands it callbacks for logging, event tracking, exclusion lists, host-file state,
 * temporary ACL protection, quarantine and 64-bit process and registry helpers. RunRemediation
 * runs a generic pass and then a malware-specific pass against an open handle to the infected
 * file. Update downloads new files into the remediation directory and can rebuild the SDK
 * instance. Two locks and two manual-reset events keep initialisation, disposal, updates and
 * remediation runs from overlapping, and callers must call Initialise before remediating.
 */
using Dalrotia.Managed.Sdk.Callbacks.EventTracking;
using Dalrotia.Managed.Sdk.Callbacks.Logging;
using Dalrotia.Managed.Sdk.Types;
using Dalrotia.Managed.Update;
using Dalrotia.Managed.Update.Callbacks;
using SophosLib;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Utilizr;
using Utilizr.Extensions;
using Utilizr.Info;
using Utilizr.Logging.Handlers;
using Utilizr.Logging.Loggers;
using Utilizr.FileSystem;
using Utilizr.Windows;
using Dalrotia.Managed.Sdk.Callbacks.X64BitHandler;
using Dalrotia.Managed.Remediation;
using Dalrotia.Managed.Remediation.Callbacks;
using Dalrotia.Managed.Remediation.Types;
using Dalrotia.Managed.Sdk.Callbacks.Configuration;
using ErrorCodes = Dalrotia.Managed.Remediation.RemediationErrorCodes;
using MandatoryInitializeParameters = Dalrotia.Managed.Remediation.MandatoryInitializeParameters;
using OptionalInitializeParameters = Dalrotia.Managed.Remediation.OptionalInitializeParameters;
using CallbacksInitializeParameters = Dalrotia.Managed.Remediation.CallbacksInitializeParameters;

namespace JalleLix.RemediationSDK
{
    internal class RemediationHelper : IDisposable
    {
        private const bool ENABLE_UPDATES = true;
        private const string UPDATE_URL = "https://remediation.updates.example/";
        /// <summary>
        /// Value returned to the SDK from the quarantine callback when a path is excluded, in place
        /// of the quarantine library's own result code.
        /// </summary>
        private const uint EXCLUDED_PATH_RESULT = 5;

        /// <summary>
        /// Helper objects whose methods are passed to the SDK as callbacks; each Initialise creates
        /// new ones, and Dispose clears them.
        /// </summary>
        private SophosLib.Quarantine _quarantine;
        private X64BitHandler _x64BitHandler;
        private ACLProtection _aclProtection;
        private Remediation _remediation;

        /// <summary>
        /// True once a generic remediation has succeeded. While it is set, later file remediations
        /// skip the generic pass. ReloadRemediation clears it so the next file remediation runs the
        /// generic pass again.
        /// </summary>
        private bool _genericRemediationDone;
        /// <summary>
        /// Arguments of the remediation in progress, kept so Cb_CopyToQuarantine can choose
        /// on-access or on-demand exclusions and recognise the infected file.
        /// </summary>
        private RemediationArgs _currentRemediationArgs;

        private readonly string _keyPath;
        private readonly Logger _logger;

        /// <summary>
        /// Non-signalled while Initialise (first time) or Update is running; remediation and
        /// disposal check or wait on it before touching the SDK instance.
        /// </summary>
        private readonly ManualResetEvent _configWaitHandle;
        /// <summary>
        /// Non-signalled while a remediation run holds the SDK; Update waits on it before replacing
        /// files. Both events start signalled.
        /// </summary>
        private readonly ManualResetEvent _remediationWaitHandle;

        private readonly RemediationAppCenterTrackingDelegate _appCenterCallback;
        private readonly RemediationQuarantineNotificationDelegate _quarantineNotificationCallback;

        /// <summary>
        /// Holds only the application's root path. It is added to every file exclusion list and
        /// passed to the whitelist checks, so the application's own files are never quarantined
        /// through the SDK.
        /// </summary>
        private readonly string[] _remedationSpecificExclusions;

        internal bool VerboseLogging { get; set; }
        public bool IsInitialised { get; private set; }

        private static string RemediationDirectory
        {
            get
            {
                // Chooses the subfolder of the application directory by process bitness, so a
                // 32-bit process and a 64-bit process each use their own SDK files and data.
                string folderName = Platform.Is64BitProcess ? SophosConstants.PlatformX64 : SophosConstants.RemediationDirectoryX86;
                return Path.Combine(AppInfo.AppDirectory, folderName);
            }
        }

        /// <summary>
        /// Read and written only by the SDK through the host-file protection callbacks; starts as
        /// Disable.
        /// </summary>
        internal HostFileProtectionState HostFileState { get; set; } = HostFileProtectionState.Disable;

        /// <summary>
        /// SETUP_LOCK serialises Initialise, Dispose and Update; REMEDIATION_LOCK makes the checks
        /// and reset at the start of a remediation run atomic with the reset done by Update.
        /// </summary>
        private readonly object SETUP_LOCK = new object();
        private readonly object REMEDIATION_LOCK = new object();

        public RemediationHelper(string keyPath, RemediationAppCenterTrackingDelegate onRemediationTrackingCallback, RemediationQuarantineNotificationDelegate onRemedationQuarantined)
        {
            _keyPath = keyPath;
            _configWaitHandle = new ManualResetEvent(true);
            _remediationWaitHandle = new ManualResetEvent(true);

            // SDK messages go to their own rotating log file in the application log directory, not
            // to the host's main log.
            var logPath = Path.Combine(AppInfo.LogDirectory, SophosConstants.REMEDIATION_SDK_LOG_FILE_NAME);
            _logger = new Logger(Constants.ModuleName);
            _logger.Handlers.Add(new RotatingFileHandler(logPath));
            _appCenterCallback = onRemediationTrackingCallback;
            _quarantineNotificationCallback = onRemedationQuarantined;

            // The application root is excluded from remediation so that its own files are never
            // passed to quarantine.
            _remedationSpecificExclusions = new string[] { AppInfo.DirectoryRootPath };
        }

        /// <summary>
        /// Returns whether the remediation directory holds any rdf files.
        /// </summary>
        /// <returns></returns>
        public static bool HasRdfFiles()
        {
            string rdfDirectory = RemediationDirectory;
            // Matches any file whose name ends with the database signature constant.
            // Directory.GetFiles throws if the directory does not exist, so this method does not
            // return false in that case.
            string rdfSearchPattern = $"*{SophosConstants.RemediationDatabaseSignature}";
            int fileCount = Directory.GetFiles(rdfDirectory, rdfSearchPattern).Length;
            return fileCount != 0;
        }

        public void Initialise()
        {
            Initialise(false);
        }

        /// <summary>
        /// With reinitialize false this is a one-time setup that returns at once if already
        /// initialised. With true it disposes the current SDK instance and builds a new one, which
        /// is how ReloadRemediation picks up updated files.
        /// </summary>
        private void Initialise(bool reinitialize)
        {
            lock (SETUP_LOCK)
            {
                if (IsInitialised && !reinitialize)
                    return;

                try
                {
                    // A reload runs only from Update, which already holds the config event
                    // non-signalled, so this branch leaves that event alone.
                    if (reinitialize)
                    {
                        try
                        {
                            // A failure to dispose the old instance is logged but does not stop
                            // the rebuild; the reference is dropped either way.
                            _remediation?.Dispose();
                        }
                        catch (Exception ex)
                        {
                            _logger.Exception(ex, "Exception caught when dispoing of Remediation");
                        }
                        _remediation = null;
                        // Cleared before construction so that if the new instance fails to build,
                        // RunRemediation sees the helper as uninitialised and returns NotRan.
                        IsInitialised = false;
                    }
                    else
                    {
                        _logger.Info($"Waiting until it's safe to initialise Remediation...");
                        // Resetting the event makes remediation runs return NotRan and makes
                        // Dispose and GetRemediableMalwareNames block until the finally block sets
                        // it again.
                        _configWaitHandle.Reset();
                        _logger.Info("Safe to initialise Remediation!");
                    }

                    var mandatoryInitializeParameters = new MandatoryInitializeParameters
                    {
                        LicenseFilePath = _keyPath,
                    };
                    var optionalInitializeParameters = new OptionalInitializeParameters
                    {
                        EnableEnhancedGenericRoutines = false
                    };

                    _quarantine = new SophosLib.Quarantine(_logger);
                    _x64BitHandler = new X64BitHandler(_logger);
                    _aclProtection = new ACLProtection(_logger);

                    // Each delegate here is called by the SDK, not by this class. Exclusions are
                    // read from the host filter settings. Host-file state lives in HostFileState.
                    // ACL, quarantine and 64-bit operations go to the helper objects created just
                    // above. A path-based quarantine goes through Cb_CopyToQuarantine, so
                    // exclusions can be applied first.
                    var callbackParameters = new CallbacksInitializeParameters
                    {
                        logCallbacks = new LogCallbacks
                        {
                            Log = LoggerCallback
                        },
                        eventTrackerCallbacks = new EventTrackerCallbacks
                        {
                            SendEvent = EventTracker
                        },
                        exclusionListCallbacks = new ExclusionListCallbacks
                        {
                            Get = GetExclusionList,
                            Set = SetExclusionList
                        },
                        hostFileProtectionCallbacks = new HostFileProtectionCallbacks
                        {
                            Get = () => HostFileState,
                            Set = state => HostFileState = state
                        },
                        nonPersistentAccessControlListCallbacks = new NonPersistentAccessControlListCallbacks
                        {
                            AddRegistryValue = _aclProtection.ProtectRegistryValueUntilNextProtectionRestart,
                            AddPath = _aclProtection.ProtectPathUntilNextProtectionRestart,
                            AddRegistryKey = _aclProtection.ProtectRegistryKeyUntilNextProtectionRestart
                        },
                        quarantineCallbacks = new QuarantineCallbacks
                        {
                            copyToQuarantineUsingPath = Cb_CopyToQuarantine,
                            copyToQuarantineUsingHandle = _quarantine.CopyToQuarantine
                        },
                        x64BitHandlerCallbacks = new X64BitHandlerCallbacks
                        {
                            TakeOwnership = _x64BitHandler.TakeOwnershipOfRegistryKey,
                            GetProcessList = _x64BitHandler.GetProcessList,
                            GetProcessCommandLine = _x64BitHandler.GetProcessCommandLine,
                        }
                    };
                    _remediation = new Remediation(mandatoryInitializeParameters, optionalInitializeParameters, callbackParameters);

                    // Set only after the constructor returns, so an exception from construction
                    // leaves the helper uninitialised; the exception is caught and logged below.
                    IsInitialised = true;
                    _logger.Info($"Remediation Version: {_remediation.GetRemediationVersion()}, RDF Version: {_remediation.GetRdfVersion()}");
                    // Extra license and detection-name output is produced only when verbose
                    // logging is on.
                    if (VerboseLogging)
                    {
                        _logger.Info($"License Status: {_remediation.GetLicenseStatus()}");
                        _logger.Info($"License Expiration Date: {_remediation.GetLicenseExpirationDate()}");
                        _logger.Info("Supported est detections:\n" + string.Join("\n", _remediation.GetRemediableMalwareNames()) + "\n");
                    }
                }
                catch (Exception ex)
                {
                    _logger.Exception(ex, "Error does not exist");
                }
                finally
                {
                    // Only the first-time path reset the config event, so only it sets it again; a
                    // reload leaves the event for Update to release.
                    if (!reinitialize)
                    {
                        _logger.Info($"Allowing other processes to execute...");
                        _configWaitHandle.Set();
                        _logger.Info($"Other processes allowed!");
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless initialisation succeeded. Otherwise it waits without limit for any
        /// initialisation or update to finish before disposing the SDK, then drops the SDK instance
        /// and helper objects even if disposal threw.
        /// </summary>
        public void Dispose()
        {
            lock (SETUP_LOCK)
            {
                if (!IsInitialised)
                {
                    return;
                }

                try
                {
                    _logger.Info($"Waiting until it's safe to dispose of Remediation...");

                    _configWaitHandle.SafeWaitOne(Timeout.Infinite);

                    _logger.Info($"Safe to dispose of Remediation!");

                    _remediation?.Dispose();
                }
                catch (Exception ex)
                {
                    _logger.Exception(ex, SophosErrorMessages.EXCEPTION_CAUGHT0);
                }

                _remediation = null;
                _quarantine = null;
                _x64BitHandler = null;
                _aclProtection = null;
            }
        }

        /// <summary>
        /// Calls the SDK directly without waiting on either event, so it assumes the SDK instance
        /// exists.
        /// </summary>
        public Version GetDatabaseVersion()
        {
            return _remediation.GetRdfVersion();
        }

        /// <summary>
        /// Receives every SDK log message; whatever passes the severity filter is written at the
        /// local Info level with severity, module and category in brackets.
        /// </summary>
        private void LoggerCallback(LogSeverity type, string module, string category, string message)
        {
            //discard messages of the lowest severity
            if (type <= LogSeverity.Info)
                return;

            _logger.Info($"[{type}] [{module}] [{category}] [{message}]");
        }

        /// <summary>
        /// Writes SDK tracking events to the log only. Properties are rendered as quoted pairs, for
        /// example a map of a=1 and b=2 becomes "a":"1","b":"2"; values are not escaped.
        /// </summary>
        private void EventTracker(string name, IDictionary<string, string> properties)
        {
            IEnumerable<string> propertyNameValues = properties.Select(p => $"\"{p.Key}\":\"{p.Value}\"");

            _logger.Info($"Event Tracker Callback -- Name: {name}, Properties: {string.Join(",", propertyNameValues)}\n");
        }

        /// <summary>
        /// The SDK may push an exclusion list here, but it is only logged; nothing is stored, and
        /// GetExclusionList always rebuilds from the host filter.
        /// </summary>
        private void SetExclusionList(ExclusionListType exclusionType, IEnumerable<string> exclusions)
        {
            _logger.Info($"Set Exclusion List -- ExclusionType: {exclusionType}, exclusions: {string.Join(", ", exclusions.ToArray())}");
        }

        /// <summary>
        /// InstantScan requests get the host's on-access excluded processes. Every other type gets
        /// paths: default, on-access and on-demand exclusions plus the application root. Distinct
        /// uses the default string comparer, so "C:\A" and "c:\a" both remain.
        /// </summary>
        private IEnumerable<string> GetExclusionList(ExclusionListType exclusionType)
        {
            if (exclusionType == ExclusionListType.InstantScan)
            {
                List<string> processExclusions = Filter.GetOnAccessExcludedProcesses();
                if (VerboseLogging)
                {
                    _logger.Info($"Get Exclusion List -- InstantScan Exclusions: " + $"{processExclusions.Count} ({string.Join(", ", processExclusions)})");
                }
                return processExclusions;
            }

            List<string> fileExclusions = new List<string>();
            fileExclusions.AddRange(Filter.DefaultExcludedPaths);
            fileExclusions.AddRange(Filter.GetOnAccessExcludedPaths());
            fileExclusions.AddRange(Filter.GetOnDemandExcludedPaths());
            fileExclusions.AddRange(_remedationSpecificExclusions);
            fileExclusions = fileExclusions.Distinct().ToList();

            if (VerboseLogging)
            {
                _logger.Info($"Get Exclusion List -- Total Exclusions: {fileExclusions.Count()} ({string.Join(", ", fileExclusions)})");
            }

            return fileExclusions;
        }

        /// <summary>
        /// Blocks without limit while an initialisation or update holds the config event, then asks
        /// the SDK for the names it can remediate.
        /// </summary>
        public List<string> GetRemediableMalwareNames()
        {
            _logger.Info("Waiting until it's safe to get remediable malware names...");

            _configWaitHandle.SafeWaitOne(Timeout.Infinite);

            _logger.Info($"Safe to get remediable malware names!");

            return _remediation.GetRemediableMalwareNames().ToList();
        }

        /// <summary>
        /// Called the detector is issued with a response of threat, and if we want to remediate it.
        /// </summary>
        /// <param name="rArgs"></param>
        /// <returns></returns>
        internal TAVRemediationResult RunRemediation(RemediationArgs rArgs)
        {
            try
            {
                // The lock makes checking both events and resetting the remediation event one
                // step, so Update cannot reset the config event between the check and the reset,
                // and two callers cannot both pass the check.
                lock (REMEDIATION_LOCK)
                {
                    if (!IsInitialised)
                    {
                        _logger.Error($"Remediation not initialised so will not try remediate '{rArgs.InfectedFilePath ?? "[On-Access]"}'");
                        return TAVRemediationResult.NotRan;
                    }

                    _logger.Info($"Waiting until it's safe to remediate...");

                    if (!_configWaitHandle.SafeWaitOne(1))
                    {
                        _logger.Info($"Will not remedite '{rArgs.InfectedFilePath ?? "[On-Access]"}' as the configs are locked by Remediation Updating");
                        return TAVRemediationResult.NotRan;
                    }
                    if (!_remediationWaitHandle.SafeWaitOne(1))
                    {
                        _logger.Info($"Will not remedite '{rArgs.InfectedFilePath ?? "[On-Access]"}' as Remediation is being used by another process");
                        return TAVRemediationResult.NotRan;
                    }

                    _logger.Info($"Safe to remediate!");
                    // From here until the finally block below, Update waiting on this event blocks
                    // or cancels.
                    _remediationWaitHandle.Reset();

                    _logger.Info($"Started remediation...");
                }
            }
            catch (Exception ex)
            {
                _logger.Exception(ex, SophosErrorMessages.EXCEPTION_CAUGHT0);
            }

            // An exception raised after this point is logged, and the result assigned so far is
            // returned.
            var remediationResult = TAVRemediationResult.NotRan;
            try
            {
                // One group id is shared by the generic and the malware-specific pass, so
                // everything either pass quarantines for this detection is grouped together.
                var groupId = Guid.NewGuid().ToString();
                // A blank infected path means a generic-only request. For example, the first call
                // with a path runs generic then specific. Later calls with a path run only
                // specific, while a blank path runs only generic, every time.
                bool isGenericRemediation = string.IsNullOrWhiteSpace(rArgs.InfectedFilePath);

                // Stored before any SDK call because the quarantine callback reads it during both
                // passes.
                _currentRemediationArgs = rArgs;
                if (isGenericRemediation || !_genericRemediationDone)
                {
                    //generic detection
                    remediationResult = RunGenericRemediation(rArgs, groupId, out var errorCode, out var changedConfigs);

                    // For a file detection a failed generic pass stops the run and its Failure is
                    // returned. The finally block still signals the remediation event.
                    if (remediationResult != TAVRemediationResult.Success && !isGenericRemediation)
                    {
                        _logger.Warning($"Generic remediation failed in Remediate(). Not proceeding with malware remedaitions. Result: {errorCode}");
                        return remediationResult;
                    }
                }

                if (!isGenericRemediation)
                {
                    //malware specific
                    remediationResult = RunMalwareSpecificRemediation(rArgs, groupId, out var errorCode, out var changedConfigs);
                }
            }
            catch (Exception ex)
            {
                _logger.Exception(ex, SophosErrorMessages.EXCEPTION_CAUGHT0);
            }
            finally
            {
                _logger.Info($"Releasing remediation mutex...");

                // Always signals the event again, including on the early return and on exceptions,
                // so later runs and updates are not blocked.
                _remediationWaitHandle.Set();

                _logger.Info($"Successfully released remediation mutex!");
            }

            return remediationResult;
        }

        /// <summary>
        /// Produces a single line of flags, for example "IsRebootNeeded: False,
        /// IsRescueMediumNeeded: False, WasInMalwareTable: True, ChangedConfiguration: False".
        /// </summary>
        private string CreateLogData(RemediationResult result)
        {
            return string.Join(", ", new string[]
            {
                    $"IsRebootNeeded: {result.IsRebootNeeded}",
                    $"IsRescueMediumNeeded: {result.IsRescueMediumNeeded}",
                    $"WasInMalwareTable: {result.WasInMalwareTable}",
                    $"ChangedConfiguration: {result.ChangedConfiguration}"
            });
        }

        /// <summary>
        /// Runs the SDK's system-wide pass, which needs only the group id and the engine and
        /// signature versions. It returns Success or Failure from the SDK result code and always
        /// sets both out values unless the SDK call throws.
        /// </summary>
        private TAVRemediationResult RunGenericRemediation(RemediationArgs rArgs, string groupId, out RemediationErrorCodes remediationErrorCode, out bool configChanged)
        {
            var result = TAVRemediationResult.NotRan;

            var genericInformation = new GenericInformation()
            {
                QuarantineGroupId = groupId,
                EngineVersion = rArgs.EngineVersion,
                VdfVersion = rArgs.VdfVersion
            };

            _logger.Info($"Running generic remediation, which may include dropper cleanup and protection self-repair...");
            RemediationResult remResult = _remediation.RemediateGeneric(genericInformation);

            remediationErrorCode = remResult.Result;
            configChanged = remResult.ChangedConfiguration;

            _logger.Info("Generic remediation finished.");
            if (remResult.Result == ErrorCodes.Success)
            {
                result = TAVRemediationResult.Success;
                // Marks generic work as done so later file remediations go straight to the
                // malware-specific pass until the next reload.
                _genericRemediationDone = true;
                _logger.Info($"Generic remediation was successful! Details: {remResult.Result}, {CreateLogData(remResult)}");
            }
            else
            {
                _logger.Error($"Generic remediation was unsuccessful. {CreateLogData(remResult)}");
                result = TAVRemediationResult.Failure;
            }

            return result;
        }

        /// <summary>
        /// Opens the infected file and hands the handle to the SDK together with the detection name
        /// and the caller's delete, quarantine and cleanup choices. It maps the SDK result code to
        /// Success or Failure.
        /// </summary>
        private TAVRemediationResult RunMalwareSpecificRemediation(RemediationArgs rArgs, string groupId, out RemediationErrorCodes errorCode, out bool configChanged)
        {
            var result = TAVRemediationResult.NotRan;

            // The path is converted to its UNC full form before opening, which allows long paths
            // to be passed to CreateFileW.
            var filePath = PathHelper.UncFullPath(rArgs.InfectedFilePath, null);

            // Read access with shared read and write, opening only an existing file; a missing
            // file or sharing conflict makes CreateFileW return an invalid handle.
            var hFile = Win32.CreateFileW(filePath, Win32.GENERIC_READ,
                            Win32.FILE_SHARE_READ | Win32.FILE_SHARE_WRITE,
                            IntPtr.Zero, Win32.OPEN_EXISTING, Win32.FILE_ATTRIBUTE_NORMAL,
                            IntPtr.Zero);
            // An invalid handle is -1, so a negative value means the open failed. The thrown
            // Win32Exception carries the last Win32 error and is caught and logged by
            // RunRemediation.
            if (hFile.ToInt32() < 0)
                throw new Win32Exception(Marshal.GetLastWin32Error());

            var mInfo = new MalwareInformation()
            {
                MalwareName = rArgs.DetectionName,
                DeleteInfectedFile = rArgs.DeleteInfectedFile,
                InfectedFileHandle = new SafeFileHandle(hFile, true),
                QuarantineInfectedFileBeforeDeletion = rArgs.QuarantineInfecetedFile,
                EngineVersion = rArgs.EngineVersion,
                VdfVersion = rArgs.VdfVersion,
                PerformSystemCleanup = rArgs.PerformSystemCleanup,
                QuarantineGroupId = groupId
            };

            try
            {
                _logger.Info($"Started remediating malware '{mInfo.MalwareName}' at '{rArgs.InfectedFilePath}'");
                RemediationResult remResult = _remediation.RemediateMalware(mInfo);

                errorCode = remResult.Result;
                configChanged = remResult.ChangedConfiguration;

                var logMessage = CreateLogData(remResult);
                if (remResult.Result != ErrorCodes.Success)
                {
                    result = TAVRemediationResult.Failure;
                    _logger.Error($"Failure while running remediate file path '{rArgs.InfectedFilePath}' with detection name '{rArgs.DetectionName}'. Error: {remResult.Result}. {logMessage}");
                }
                else
                {
                    result = TAVRemediationResult.Success;
                    _logger.Info($"Successfully remediated file path '{rArgs.InfectedFilePath}' with detection name '{rArgs.DetectionName}'. {logMessage}");
                }
                // The tracking callback is told the outcome for both success and failure, but not
                // when the SDK call throws.
                _appCenterCallback?.Invoke(rArgs, remResult);
            }
            finally
            {
                // The handle is closed here if the SDK left it open, including when
                // RemediateMalware throws, so the infected file is not held open after the run.
                if (mInfo != null)
                {
                    if (mInfo.InfectedFileHandle?.IsClosed == false)
                    {
                        mInfo.InfectedFileHandle.Close();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Holds SETUP_LOCK for the whole update so initialisation and disposal cannot run
        /// meanwhile. It blocks new remediation runs and waits up to 10 seconds for a running one.
        /// It then updates the SDK files in the remediation directory and, when autoReload is true
        /// and files changed, rebuilds the SDK instance.
        /// </summary>
        public void Update(bool autoReload = true)
        {
            bool setupLockTaken = false;
            try
            {
                Monitor.Enter(SETUP_LOCK, ref setupLockTaken);

                _logger.Info($"Waiting more to update remediation...");

                // Resetting under REMEDIATION_LOCK means no run is between its checks and its own
                // reset. From here on every new RunRemediation returns NotRan.
                lock (REMEDIATION_LOCK)
                {
                    _configWaitHandle.Reset();
                }

                // A run still active after 10 seconds cancels the update; the finally block still
                // signals the config event and releases the lock.
                if (!_remediationWaitHandle.SafeWaitOne(10000))
                {
                    _logger.Info($"Cancelling updating as remediation is in use");
                    return;
                }

                _logger.Info($"Safe to update remedation!");

                _logger.Info($"Started updating remediation...");

                //get the info for the update routines
                string updateDir = Path.Combine(AppInfo.UpdatesDirectory, LibraryInfo.ModuleName);
                // The working folder is deleted and recreated, so each update starts with empty
                // download and extraction folders.
                if (Directory.Exists(updateDir))
                    Directory.Delete(updateDir, true);
                Directory.CreateDirectory(updateDir);

                var downloadDir = Path.Combine(updateDir, SophosConstants.RemediationUpdatesFolderName);
                Directory.CreateDirectory(downloadDir);

                var extractDir = Path.Combine(updateDir, SophosConstants.RemediationExtractFolderName);
                Directory.CreateDirectory(extractDir);

                Dalrotia.Managed.Update.MandatoryInitializeParameters mandatoryInitializeParameters = new Dalrotia.Managed.Update.MandatoryInitializeParameters();
                mandatoryInitializeParameters.Server = UPDATE_URL;
                mandatoryInitializeParameters.DownloadDirectory = downloadDir;
                mandatoryInitializeParameters.ExtractionDirectory = extractDir;
                // Source and destination are the same folder, so the SDK files in use are replaced
                // in place, which is why no remediation may run during the update.
                mandatoryInitializeParameters.DestinationDirectory = RemediationDirectory;
                mandatoryInitializeParameters.SourceDirectory = RemediationDirectory;

                var optionalInitializeParameters = new Dalrotia.Managed.Update.OptionalInitializeParameters()
                {
                    ConnectTimeout = 10000,
                    DownloadTimeout = 180000
                };

                var callbackInitializeParameters = new Dalrotia.Managed.Update.CallbacksInitializeParameters()
                {
                    LogCallbacks = new LogCallbacks
                    {
                        Log = (severity, module, category, message) =>
                        {
                            _logger.Info($"[{severity}] [{category}] [{module}] [{message}]");
                        },
                        ShouldMessageBeLogged = (severity, module, category) =>
                        {
                            // Info and lower messages are logged only in verbose mode; anything
                            // more severe is always logged.
                            return severity <= LogSeverity.Info ? VerboseLogging : true;
                        }
                    },
                    UpdateCallbacks = new UpdateCallbacks()
                    {
                        FilesWhichWillBeUpdatedCallback = new System.Action<string, string, string, string, string, string, List<FileUpdateInformation>, List<FileUpdateInformation>>
                        (
                            (string moduleName, string moduleVersion, string platform, string newVersion, string sourceDirectory, string destinationDirectory, List<FileUpdateInformation> filesToUpdate, List<FileUpdateInformation> filesAlreadyUpToDate) =>
                            {
                                // Logs the module name, platform and the version change, for
                                // example "module, x64, 1.0 -> 1.1.".
                                _logger.Info(moduleName + ", " + platform + ", " + moduleVersion + " -> " + newVersion + ".");
                            }
                        ),
                        PreExchangeFilesCallback = new System.Func<string, string, string, string, string, string, string, List<FileUpdateInformation>, List<FileUpdateInformation>, string, string, string, string, UpdateControl>
                        (
                            (string moduleName, string moduleVersion, string platform, string newVersion, string sourceDirectory, string extractoionDirectory, string destinationDirectory, List<FileUpdateInformation> filesToUpdate, List<FileUpdateInformation> filesAlreadyUpToDate, string allFileSignatures, string allBlacklistFileSignatures, string allBlacklistFileSigature, string allFileSignature) =>
                            {
                                // File exchange always goes ahead; no check is made on the files
                                // or signatures offered here.
                                return UpdateControl.Continue;
                            }
                        )
                    }
                };

                using (Update update = new Update(mandatoryInitializeParameters, optionalInitializeParameters,
                    callbackInitializeParameters))
                {
                    string platform = Environment.Is64BitProcess ? SophosConstants.PlatformX64 : SophosConstants.PlatformX86;
                    // The invalid-version constant is reported when there is no SDK instance or
                    // its version cannot be read.
                    string clientVersion = SophosConstants.InvalidRemediationVersion;
                    try
                    {
                        if (_remediation != null)
                        {
                            clientVersion = _remediation.GetRemediationVersion().ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Exception(ex, "Exception caught trying to get Remediation version");
                    }
                    var updateContext = new UpdateContext
                    {
                        DecisionParams = Enumerable.Empty<DecisionParamBase>()
                    };

                    var updateResult = update.UpdateModule(SophosConstants.RemediationProductCode, clientVersion, platform, updateContext, out var updated);

                    _logger.Info($"Update result: {updateResult}");

                    // A reload needs a successful result, the autoReload flag and a report that
                    // files actually changed; otherwise the running SDK keeps its old data.
                    if (updateResult == UpdateErrorCodes.Success && autoReload && updated)
                    {
                        //an update was applied and configured to auto reload
                        _logger.Info($"Attempting to completely initialise SDK to reload RDF Files...");
                        // SETUP_LOCK is already held here; Monitor locks are re-entrant, so the
                        // lock in Initialise succeeds. The config event stays non-signalled during
                        // the reload.
                        ReloadRemediation();
                    }

                }
            }
            catch (Exception ex)
            {
                _logger.Exception(ex, SophosErrorMessages.EXCEPTION_CAUGHT0);
            }
            finally
            {
                _logger.Info($"Completed updating remediation...");

                // Signalling here lets remediation, disposal and name queries continue after
                // success, cancellation, reload or an exception.
                _configWaitHandle.Set();

                _logger.Info($"Successfully released config lock!");

                if (setupLockTaken)
                {
                    Monitor.Exit(SETUP_LOCK);
                }
            }
        }

        /// <summary>
        /// Clears the generic-done flag so the first file remediation after a reload runs the
        /// generic pass again with the new data.
        /// </summary>
        private void ReloadRemediation()
        {
            _genericRemediationDone = false;
            _logger.Info($"Re-initialising remediation...");
            Initialise(true);
            _logger.Info($"Remediation re-initialised!");
        }

        /// <summary>
        /// Called by the SDK when it wants to quarantine the passed in path.
        /// Paths excluded for the current on-access or on-demand trigger are not quarantined.
        /// </summary>
        private uint Cb_CopyToQuarantine(string groupId, string path, string malware, QuaType type, Version engineVersion, Version vdfVersion)
        {
            // Whitelist checks depend on how the current remediation was triggered. On-access runs
            // use the on-access path rules and on-demand runs use the on-demand rules, and both
            // include the application root.
            if (_currentRemediationArgs.TriggeredViaOnAccess && Filter.IsWhitelistedOnAccessPath(path, true, _remedationSpecificExclusions))
            {
                _logger.Info($"Will not trigger on-access remediation upon as path '{path}' is whitelisted");
                return EXCLUDED_PATH_RESULT;
            }
            else if (!_currentRemediationArgs.TriggeredViaOnAccess && Filter.IsWhitelistedOnDemandPath(path, _remedationSpecificExclusions))
            {
                _logger.Info($"Will not trigger on-demand remediation upon as path '{path}' is whitelisted");
                return EXCLUDED_PATH_RESULT;
            }

            // Only a zero result with a non-empty path can lead to a notification; any other
            // result is returned to the SDK unchanged.
            var result = _quarantine.CopyToQuarantine(groupId, path, malware, type, engineVersion, vdfVersion);
            if (result == 0 && path.IsNotNullOrEmpty())
            {
                // The comparison ignores case, so "C:\X.exe" and "c:\x.exe" count as the same
                // infected file and get no notification.
                if (_currentRemediationArgs?.InfectedFilePath?.Equals(path, StringComparison.OrdinalIgnoreCase) == true)
                {
                    //dont trigger quarantine notification for the infected file because our detection will be dealing with it
                    _logger.Info($"Will not trigger quarantine notification for path '{path}' because it is the infected file itself");
                }
                else
                {
                    try
                    {
                        var args = new RemediationQuarantinedArgs
                        {
                            FilePath = path,
                            ThreatName = malware
                        };
                        _quarantineNotificationCallback?.Invoke(args);
                    }
                    catch (Exception ex)
                    {
                        // A failing notification handler is logged and does not change the result
                        // returned to the SDK.
                        _logger.Exception(ex, SophosErrorMessages.EXCEPTION_CAUGHT0);
                    }
                }
            }

            return result;
        }
    }
}
