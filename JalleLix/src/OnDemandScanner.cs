/*
 * Runs quick, full-system and custom on-demand malware scans by filling a bounded file-path queue
 * from one background producer and draining it with a fixed set of worker threads, each of which
 * owns the engine scanner at its own index. The public entry points prepare an OnDemandScanInfo
 * and call Scan, which resets shared state, starts queueing and blocks until every worker has
 * finished. Afterwards they clear _progress and _scanInfo, which is what IsScanning reads. Engine
 * callbacks arrive tagged with a scanner index, update one shared progress object and raise
 * found-item and rate-limited progress events. Pausing uses a manual-reset event that producers,
 * workers and callbacks all wait on, and aborting sets a flag that every loop polls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.SavapiNET;
using EvdeVik;
using CyleRia.User;
using Utilizr;
using Utilizr.Async;
using Utilizr.Extensions;
using Utilizr.FileSystem;
using Utilizr.Logging;
using Utilizr.Queue;
using Utilizr.Windows;
using SystemToolsWindows.WebData;
using SystemToolsWindows.WebData.Implementation;

namespace JalleLix
{
    /// <summary>
    ///     Provides methods to perform an OnDemand scan
    /// </summary>
    public class OnDemandScanner : IDisposable
    {
        /// <summary>
        /// Category tag passed to Log by most calls in this class; ScanThread writes the same text
        /// literally.
        /// </summary>
        private const string LOG_CAT = "ON_DEMAND_SCANNER";
        /// <summary>
        /// Engine wrapper that supplies scanners, the APC helper, remediation hooks and the
        /// optional tester and threat loggers used throughout.
        /// </summary>
        private readonly Antivirus _av;
        /// <summary>
        /// Set by each scan entry point and cleared in its finally block. Scanner_ReportFileStatus
        /// reads AvoidAllExclusions from it to choose the whitelist rule, so a null value falls
        /// back to the path whitelist.
        /// </summary>
        private OnDemandScanInfo _scanInfo;

        /// <summary>
        /// Shared by every progress report that asks for rate limiting; OnScannerProgress routes
        /// those reports through ExecuteActionDrop on this limiter, which is constructed with 100.
        /// </summary>
        private Utilizr.RateLimiter _rateLimiter;
        /// <summary>
        /// Signalled while running and reset while paused, so WaitIfPaused blocks every producer,
        /// worker and callback until ScanPaused goes back to false. It starts signalled, so a new
        /// instance is not paused.
        /// </summary>
        private ManualResetEvent _scanPausedDone = new ManualResetEvent(true);

        private ApcHelperUserInfo _apcHelperUserInfo;
        /// <summary>
        /// Bounded producer/consumer queue of file paths, recreated by every Scan call with a
        /// buffer capacity of 2000; WaitForQueue holds back the producer against that capacity.
        /// </summary>
        private FileQueue<string> _scanQueue;
        /// <summary>
        /// One async handle per worker thread. Scan waits on all of them before it sends the final
        /// progress report.
        /// </summary>
        private IAsyncResult[] _scannerResults;
        /// <summary>
        /// One engine scanner per worker, at the same index as _scannerResults,
        /// _scannersCurrentFile and _lastArchiveInfos, so a callback can find its thread's state
        /// from the index alone.
        /// </summary>
        private Scanner[] _scanners;
        /// <summary>
        /// Last path each worker handed to its scanner; read only by the OnReportError handler to
        /// name the failing file.
        /// </summary>
        private string[] _scannersCurrentFile;
        /// <summary>
        /// Archive most recently opened by each scanner, so later status reports for entries inside
        /// it can be attributed to the container. Scan clears it so that state from an earlier scan
        /// is never reused.
        /// </summary>
        private OpenArchiveData?[] _lastArchiveInfos;
        /// <summary>
        /// Taken with a zero timeout in OnScannerProgress, so a thread that cannot get it at once
        /// skips its report instead of waiting.
        /// </summary>
        private Mutex _progressMutex = new Mutex();
        /// <summary>
        /// Guards the whitelist, infected and suspicious counters and the cookie-scan updates, all
        /// of which can be written from several threads.
        /// </summary>
        private readonly object PROGRESS_WRITE_LOCK = new object();
        /// <summary>
        /// Set by the queueing completion callback. Workers exit only when it is true and the queue
        /// is empty, so it must be false before any worker starts.
        /// </summary>
        private bool _queueingDone;
        private int _maxThreads;
        /// <summary>
        /// Backing field for ScanPaused; the setter keeps _scanPausedDone in step with it.
        /// </summary>
        private bool _scanPaused;

        /// <summary>
        ///     Used to determine if an OnDemand scan is currently in progress
        /// </summary>
        public bool IsScanning => _progress != null && _scanInfo != null;

        /// <summary>
        ///     Occurs when the OnDemand scan completes
        /// </summary>
        public event EventHandler ScanComplete;

        /// <summary>
        ///     Occurs when progress on the scan is made
        /// </summary>
        public event EventHandler<OnDemandScanProgressEventArgs> ScannerProgress;

        /// <summary>
        ///     Occurs when the scanner finds an item worth reporting
        /// </summary>
        public event EventHandler<OnDemandScanItemFoundArgs> ScannerFoundItem;

        /// <summary>
        ///     Holds the current scan progress
        /// </summary>
        private OnDemandScanProgressEventArgs _progress { get; set; }

        /// <summary>
        ///     A list of globbed directories that should not get scanned
        /// </summary>
        public List<string> ExcludedDirectories { get; set; }

        /// <summary>
        ///     The current id assigned to the scan
        /// </summary>
        public Guid ScannerId { get; private set; }

        /// <summary>
        ///     Flag that is set to true if any threats/suspicious items are detected during the scan
        /// </summary>
        public bool ItemsFound { get; set; }

        /// <summary>
        ///     Gets a boolean indicating that the scan is temporarily suspended
        /// </summary>
        public bool ScanPaused
        {
            get => _scanPaused;
            // Setting true resets the event so that WaitIfPaused blocks. Setting false sets it and
            // releases every waiting thread at once.
            set
            {
                _scanPaused = value;
                if (_scanPaused)
                {
                    _scanPausedDone.Reset();
                }
                else
                {
                    _scanPausedDone.Set();
                }
            }
        }

        /// <summary>
        ///     Gets a boolean indicating that the scan has been aborted
        /// </summary>
        /// <remarks>
        ///     This value is reset at the beginning of a scan
        /// </remarks>
        public bool ScanAborted { get; private set; }

        /// <summary>
        ///  Determines if we should enable APC scanning for this scan instance
        /// </summary>
        public bool EnableApcScanning { get; set; }

        /// <summary>
        /// maxThreads sizes all four per-worker arrays, so it fixes how many scanners and worker
        /// threads each Scan creates; the default is two.
        /// </summary>
        public OnDemandScanner(Antivirus av, Guid scannerId, ApcHelperUserInfo apcHelperUserInfo, int maxThreads = 2)
        {
            _maxThreads = maxThreads;
            _scanners = new Scanner[maxThreads];
            _scannersCurrentFile = new string[maxThreads];
            _scannerResults = new IAsyncResult[_scanners.Length];

            _lastArchiveInfos = new OpenArchiveData?[maxThreads];

            ExcludedDirectories = new List<string>();

            // One limiter, created with 100, is shared by all progress reporting for the lifetime
            // of this instance.
            _rateLimiter = new RateLimiter(100);
            _av = av;
            ScannerId = scannerId;
            _apcHelperUserInfo = apcHelperUserInfo;
        }

        /// <summary>
        ///     Aborts/stops the scan immedietly
        /// </summary>
        public void AbortScan()
        {
            // Unpausing first lets threads blocked in WaitIfPaused wake up and see ScanAborted;
            // otherwise a paused scan could not finish aborting.
            ScanPaused = false;
            ScanAborted = true;
            // Slots are null until the first Scan, hence the null-conditional call. Each failure
            // is logged so that one scanner's error does not keep the others from being stopped.
            foreach (var scanner in _scanners)
            {
                try
                {
                    scanner?.AbortScan();
                }
                catch (Exception e)
                {
                    Log.Exception(LOG_CAT, e);
                }
            }
        }

        /// <summary>
        /// Rebuilds every scanner slot for a new Scan. Any previous scanner is disposed, with
        /// failures logged, and its slot is always cleared before a fresh scanner is created with
        /// handlers bound to that slot's index.
        /// </summary>
        private void CreateScanners()
        {
            for (var i = 0; i < _scanners.Length; i++)
            {
                if (_scanners[i] != null)
                {
                    try
                    {
                        _scanners[i].Dispose();
                    }
                    catch (Exception e)
                    {
                        Log.Exception(LOG_CAT, e);
                    }
                    finally
                    {
                        _scanners[i] = null;
                    }
                }

                // A per-iteration copy is needed because a for-loop variable is shared across
                // iterations; capturing i would give every handler the final value,
                // _scanners.Length, which is out of range for the per-worker arrays.
                var scannerIndex = i;

                _scanners[i] = _av.CreateScanner();
                _scanners[i].Options.ArchiveMaxRatio = 0;
                _scanners[i].OnReportFileStatus += (s, e) => Scanner_ReportFileStatus(scannerIndex, e);
                _scanners[i].OnArchiveOpen += (s, e) => Scanner_OnArchiveOpen(scannerIndex, e);
                // Engine errors are only logged here. Skip counting happens in ScanFile, which
                // checks the return status of each scan.
                _scanners[i].OnReportError += (sender, args) =>
                {
                    var currentFile = _scannersCurrentFile[scannerIndex];
                    _av.TestersLogger?.Error("Error " + args.ErrorCode + " while attempting to scan " + currentFile);
                    if (args.Exception != null)
                    {
                        _av.TestersLogger?.Exception(args.Exception);
                    }
                };
                // The sender is cast to Scanner so that PerformEvdeVikScan can write its verdict
                // into that scanner's userData.
                _scanners[i].OnApcScan += (s, e) => Scanner_OnApcScan(scannerIndex, s as Scanner, e);
            }
        }

        /// <summary>
        /// Decides how the engine's APC request for one file proceeds. Most branches set
        /// ApcScanResult to Success and return early, and the remaining upload and download stages
        /// go to _av.ApcAction. Any exception is logged and the result is left as it was.
        /// </summary>
        private void Scanner_OnApcScan(int scannerIndex, Scanner scanner, ApcScanEventArgs e)
        {
            try
            {
                // When the instance flag or the account permission is off, every stage is answered
                // with Success straight away.
                if (!EnableApcScanning || !Loadable<Account>.Instance.CanUseApc)
                {
                    e.ApcScanResult = ApcScanResult.Success;
                    return;
                }

                // Threshold for the low-risk shortcut below: Start and DataUpload requests rated
                // below it return Success. For example, with ApcMax off, a file rated 3 at
                // DataUpload is below 4 and returns at once.
                var apcRiskLevelSensitivity = 4;
                if (Loadable<Account>.Instance.ApcMax)
                {
                    // Under ApcMax, Start requests and ".exe" names get 0, which no rating can
                    // fall below, so they always go on to full handling; other stages get 1. The
                    // extension is lowercased and its dot trimmed, so "Setup.EXE" matches.
                    if (e.ApcScanData.Stage == ApcScanStage.Start || Path.GetExtension(e.ApcScanData.FileDetails.Name)?.ToLowerInvariant().Trim('.') == "exe")
                    {
                        apcRiskLevelSensitivity = 0;
                    }
                    else
                        apcRiskLevelSensitivity = 1;
                }

                if ((e.ApcScanData.Stage == ApcScanStage.DataUpload || e.ApcScanData.Stage == ApcScanStage.Start) && e.ApcScanData.RiskRatingLevel < apcRiskLevelSensitivity)
                {
                    _av.TestersLogger?.Info($"Detected file risk below risk_level_sensitivity:{e.ApcScanData.RiskRatingLevel}, current_risk:{apcRiskLevelSensitivity}, stage:{e.ApcScanData.Stage}, name:{e.ApcScanData.FileDetails.Name}");
                    e.ApcScanResult = ApcScanResult.Success;
                    return;
                }

                // At Start, a name that passes IsSafeCertificate is answered with Success.
                // Otherwise, unless the helper asks to back off, PerformEvdeVikScan runs with
                // upload permission taken from IsApcUploadAllowed, and Success is then returned.
                // When it does back off, none of the later checks match Start and no result is
                // set.
                if (e.ApcScanData.Stage == ApcScanStage.Start)
                {
                    if (Filter.IsSafeCertificate(e.ApcScanData.FileDetails.Name))
                    {
                        _av.TestersLogger?.Info("Detected safe certificate file: " + e.ApcScanData.FileDetails.Name + ", returning safe");
                        e.ApcScanResult = ApcScanResult.Success;
                        return;
                    }

                    if (!_av.ApcHelper.ShouldBackoff)
                    {
                        PerformEvdeVikScan(e.ApcScanData.FileDetails.Name, scanner, _av.IsApcUploadAllowed(e.ApcScanData.FileDetails.Name, "APC"));

                        _av.TestersLogger?.Info("Detected safe certificate file: " + e.ApcScanData.FileDetails.Name + ", returning safe");
                        e.ApcScanResult = ApcScanResult.Success;
                        return;
                    }
                }

                // A DataUpload request for a file that may not be uploaded is answered with
                // Success, and ApcAction is not called.
                if (e.ApcScanData.Stage == ApcScanStage.DataUpload && !_av.IsApcUploadAllowed(e.ApcScanData.FileDetails.Name, "APC"))
                {
                    e.ApcScanResult = ApcScanResult.Success;
                    return;
                }
                // Because && binds tighter than ||, the hash check applies only to ResultDownload.
                // Every DataUpload request that reaches this point goes to ApcAction, with or
                // without a hash.
                if (e.ApcScanData.Stage == (ApcScanStage.DataUpload) || e.ApcScanData.Stage == (ApcScanStage.ResultDownload) && StringEx.IsNotNullOrEmpty(e.ApcScanData.Hash))
                {
                    _av.ApcAction?.Invoke(e.ApcScanData);
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Exception("APC", ex);
            }
            }

        /// <summary>
        ///     Callback that retrieves archive information from the Dalrotia SAVAPI library when a archive is opened
        /// </summary>
        private void Scanner_OnArchiveOpen(int scannerIndex, OpenArchiveEventArgs e)
        {
            try
            {
                // Opens whose file details carry FILE_WRITE are not recorded, so the slot keeps
                // the last archive opened without that flag. Scanner_ReportFileStatus treats
                // FILE_WRITE items as archive entries and prefixes them with this recorded name.
                if ((e.OpenArchiveData.FileDetails.Type & FileTypeFlags.FILE_WRITE) == FileTypeFlags.FILE_WRITE)
                    return;
                _lastArchiveInfos[scannerIndex] = e.OpenArchiveData;
            }
            catch (Exception ex)
            {
                Log.Exception(LOG_CAT, ex);
                _av.TestersLogger?.Exception(ex, "Scanner_OnArchiveOpen");
            }
        }

        /// <summary>
        ///     Callback that recieves reports from the Dalrotia SAVAPI library on scan progress
        /// </summary>
        private void Scanner_ReportFileStatus(int scannerIndex, FileStatusEventArgs args)
        {
            try
            {
                // Blocking here stalls the engine's status reporting while the scan is paused.
                WaitIfPaused();
                var isArchive = (args.FileStatusData.FileDetails.Type & FileTypeFlags.FILE_WRITE) == FileTypeFlags.FILE_WRITE;

                // Entries inside an archive get the recorded archive's name as a prefix; for
                // example, archive C:\a.zip and entry b.exe give "C:\a.zip\b.exe". With no
                // recorded archive, the prefix is empty and the result is "\b.exe".
                string filePath = isArchive
                    ? $"{_lastArchiveInfos[scannerIndex]?.FileDetails.Name}\\{args.FileStatusData.FileDetails.Name}"
                    : args.FileStatusData.FileDetails.Name;
                // Converts back from the UNC form that ScanFile hands to the engine, so whitelist
                // checks and logs see the same path style that was queued.
                filePath = PathHelper.RemoveUncFullPath(filePath);
                var scanAnswer = args.FileStatusData.ScanAnswer;

                _av.TestersLogger?.Info(string.Format("{0} {1}", args.FileStatusData.ScanAnswer, filePath));

                var detected = false;
                // Only infected and suspicious answers go through the whitelist decision; every
                // other answer leaves detected false, and the handler returns after any archive
                // progress update.
                if (scanAnswer == ScanStatus.Infected || scanAnswer == ScanStatus.Suspicious)
                {
                    // need to determine whether to ignore inside archive or outside
                    if (isArchive)
                    {
                        // Archive entries skip path whitelisting entirely and are always reported.
                        detected = true;
                    }
                    else
                    {
                        // When AvoidAllExclusions is set (non-removable custom scans), only files
                        // that pass IsSafeCertificate are exempt. Other scans, and a null
                        // _scanInfo, use the on-demand path whitelist instead.
                        detected = _scanInfo?.AvoidAllExclusions == true
                            ? !Filter.IsSafeCertificate(filePath)
                            : !Filter.IsWhitelistedOnDemandPath(filePath);
                    }

                    lock (PROGRESS_WRITE_LOCK)
                    {
                        // Only top-level files can be whitelisted here, because archive entries
                        // were already marked detected. They are counted and the handler returns
                        // before any found-item event.
                        if (!detected)
                        {
                            // Whitelisted item
                            _progress.WhitelistCount++;
                            _av.TestersLogger?.Info($"Item detected is whitelisted: [{filePath}], {args.FileStatusData.MalwareInfo.Name}");
                            _av.ThreatLogger?.Info($"Item detected is whitelisted: [{filePath}], {args.FileStatusData.MalwareInfo.Name}");
                            return;
                        }

                        switch (scanAnswer)
                        {
                            case ScanStatus.Infected:
                                _progress.InfectedCount++;
                                break;
                            case ScanStatus.Suspicious:
                                _progress.SuspiciousCount++;
                                break;
                        }
                    }
                }

                // Archive entries are counted as scanned files here because they never pass
                // through ScanFile; top-level files were already counted there.
                if (isArchive)
                {
                    _progress.IncrementFilesScanned();
                    OnScannerProgress(_progress);
                }

                if (!detected)
                    return;

                var name = args.FileStatusData.MalwareInfo.Name;

                // Building the found-item arguments for an archive entry needs the recorded
                // archive. If it is missing, the detection is logged and dropped, although its
                // infected or suspicious count was already incremented.
                if (isArchive)
                {
                    var info = _lastArchiveInfos[scannerIndex];
                    if (info == null)
                    {
                        Log.Error(LOG_CAT, "Error getting archive info for {0}", filePath);
                        _av.TestersLogger?.Error("Error getting archive info for " + filePath + ", ignoring this file");
                        return;
                    }

                    var removedUnc = PathHelper.RemoveUncFullPath(info.Value.FileDetails.Name);
                    var inside = args.FileStatusData.FileDetails.Name;

                    _av.TestersLogger?.Info($"Detection within archive: {removedUnc}/{inside}, {name}");
                    _av.ThreatLogger?.Info($"Detection within archive: {removedUnc}/{inside}, {name}");

                    // Carries both the container and the entry data, so listeners can tell which
                    // archive held the detection.
                    OnScannerFoundItem(new OnDemandScanItemFoundArgs(info.Value, args.FileStatusData, ScannerId));
                }
                else
                {
                    _av.TestersLogger?.Info($"Detection: {filePath}, {name}");
                    _av.ThreatLogger?.Info($"Detection: {filePath}, {name}");
                    OnScannerFoundItem(new OnDemandScanItemFoundArgs(args.FileStatusData, ScannerId));
                }
            }
            catch (Exception ex)
            {
                _av.TestersLogger?.Exception(ex, "Scanner_ReportFileStatus");
                Log.Exception(LOG_CAT, ex);
            }
        }

        /// <summary>
        /// Runs QuickScan through AsyncHelper; pair it with EndQuickScan to complete the call.
        /// </summary>
        public IAsyncResult BeginQuickScan(OnDemandScanInfo scanInfo, AsyncCallback callback = null)
        {
            return AsyncHelper.BeginExecute(() => { QuickScan(scanInfo); }, callback);
        }

        public void EndQuickScan(IAsyncResult asyncResult)
        {
            AsyncHelper.EndExecute(asyncResult);
        }

        /// <summary>
        ///     Performs a quick scan on the users system
        /// </summary>
        public void QuickScan(OnDemandScanInfo scanInfo)
        {
            // Returns quietly when this instance is already scanning, so a second request is
            // ignored rather than queued.
            if (IsScanning)
            {
                Log.Info(LOG_CAT, "Attempted to quick scan while an OnDemand Scan was already in progress");
                return;
            }

            ScanAborted = false;
            ScanPaused = false;
            _av.TestersLogger?.Info("Quick Scan entry");

            _scanInfo = scanInfo;

            // Quick scans always honour the global exclusions and extension list.
            scanInfo.AvoidAllExclusions = false;

            // Lets the cookie task start either after its 120000 ms wait or as soon as the file
            // scan returns and sets this event, whichever happens first.
            var cookieWait = new ManualResetEvent(false);
            try
            {
                // start a cookie scan
                // We will wait 2 minutes before we kick this of
                var cookieScan = AsyncHelper.BeginExecute(() =>
                {
                    var cookieScanWaitInMs = 0x1D4C0; // 2 minitues
                    cookieWait.WaitOne(cookieScanWaitInMs);
                    ScanCookies(scanInfo);
                });

                // The file scan runs to completion on this thread. Scan replaces _progress at its
                // start, and a cookie scan that starts during the file scan adds to that same
                // object.
                Scan(scanInfo);
                // Releases a cookie task still in its wait, so a short file scan does not leave
                // QuickScan idle for the rest of the two minutes.
                cookieWait.Set();

                //wait for cookie scan to finish
                AsyncHelper.EndExecute(cookieScan);
            }
            finally
            {
                // Clearing these marks the instance idle for IsScanning, even when Scan or the
                // cookie scan threw.
                _progress = null;
                _scanInfo = null;
                cookieWait.Close();
            }
        }

        public IAsyncResult BeginFullSystemScan(OnDemandScanInfo scanInfo, AsyncCallback callback = null)
        {
            return AsyncHelper.BeginExecute(() => { FullSystemScan(scanInfo); }, callback);
        }

        public void EndFullSystemScan(IAsyncResult asyncResult)
        {
            AsyncHelper.EndExecute(asyncResult);
        }

        /// <summary>
        ///     Performs a full system scan
        /// </summary>
        public void FullSystemScan(OnDemandScanInfo scanInfo)
        {
            if (IsScanning)
            {
                return;
            }

            ScanAborted = false;
            ScanPaused = false;
            _av.TestersLogger?.Info("Full System Scan entry");

            _scanInfo = scanInfo;

            scanInfo.AvoidAllExclusions = false;

            // Any folders the caller supplied are replaced. Fixed drives that are ready are always
            // added, and ready removable drives are added only when QueueAnyRemovableDrives is
            // set.
            scanInfo.ScanFolders = new List<string>();
            foreach (var drive in Environment.GetLogicalDrives())
            {
                try
                {
                    var d = new DriveInfo(drive);

                    // A drive that throws while being inspected, such as one removed
                    // mid-enumeration, is silently left out of the scan.
                    var queueLocalDrive = d.DriveType == DriveType.Fixed && d.IsReady;
                    var queueRemoveableDrive = scanInfo.QueueAnyRemovableDrives &&
                                               d.DriveType == DriveType.Removable && d.IsReady;

                    // The name is normalised to a single trailing backslash, so "C:\" stays "C:\".
                    if (queueLocalDrive || queueRemoveableDrive)
                        scanInfo.ScanFolders.Add(d.Name.TrimEnd('\\') + "\\");
                }
                catch (Exception)
                {
                }
            }

            if (scanInfo.ScanMappedDrives)
            {
                var mappedDrivePaths = new string[0];
                // Mapped network paths are added only when the helper reports success.
                if (PathHelper.GetMappedNetworkDrivePaths(ref mappedDrivePaths))
                    scanInfo.ScanFolders.AddRange(mappedDrivePaths);
            }

            try
            {
                Scan(scanInfo);
                // Unlike the quick scan, cookies are scanned only after the file scan has
                // finished, with no overlap.
                ScanCookies(scanInfo);
            }
            finally
            {
                _progress = null;
                _scanInfo = null;
            }
        }

        public IAsyncResult BeginCustomScan(OnDemandScanInfo scanInfo, AsyncCallback callback = null)
        {
            // ItemsFound is reset here, before the work is queued, so a caller polling it right
            // after this call does not see a previous scan's result; Scan resets it again.
            ItemsFound = false;
            return AsyncHelper.BeginExecute(() => { CustomScan(scanInfo); }, callback);
        }

        public void EndCustomScan(IAsyncResult asyncResult)
        {
            AsyncHelper.EndExecute(asyncResult);
        }

        /// <summary>
        ///     Performs a custom scan based on the provided OnDemand scan info
        /// </summary>
        /// <param name="scanInfo"></param>
        public void CustomScan(OnDemandScanInfo scanInfo)
        {
            if (IsScanning)
            {
                return;
            }

            // At least one folder or file is needed. Null and empty lists both count as none, and
            // in that case the scan state is left untouched.
            if (scanInfo.ScanFolders?.Any() != true && scanInfo.ScanFiles?.Any() != true)
            {
                Log.Info(LOG_CAT, "No directories or files were provided to the scan. Scan not performed");
                _av.TestersLogger?.Info("No directories or files were provided to the scan. Scan not performed");
                return;
            }

            ScanAborted = false;
            ScanPaused = false;
            _av.TestersLogger?.Info("Custom Scan entry");

            _scanInfo = scanInfo;

            // KnownQuantity is true only when files are given and ScanFolders is a
            // non-empty-checked empty list. If ScanFolders is null, "null == false" is false, so
            // KnownQuantity stays false. When true, workers use a dequeue timeout of 1 instead of
            // 10000.
            scanInfo.KnownQuantity = scanInfo.ScanFiles?.Any() == true && scanInfo.ScanFolders?.Any() == false;

            // Scans triggered by inserting a removable drive keep the caller's cookie and process
            // flags and honour exclusions. Every other custom scan turns those flags off and
            // bypasses the global exclusions and extension filter.
            if (scanInfo.RemovableDriveInsertScan)
            {
                scanInfo.AvoidAllExclusions = false;
            }
            else
            {
                //turn these off if they haven't explictly been used.
                scanInfo.IncludeCookieScan = false;
                scanInfo.ScanRunningProcesses = false;
                scanInfo.AvoidAllExclusions = true;
            }

            try
            {
                Scan(scanInfo);
            }
            finally
            {
                _progress = null;
                _scanInfo = null;
            }
        }

        /// <summary>
        ///     Performs the scan based on the provided OnDemand scan info
        /// </summary>
        /// <param name="scanInfo"></param>
        public void Scan(OnDemandScanInfo scanInfo)
        {
            //create scan queue and progress object
            _scanQueue?.Dispose();

            // The queue is rebuilt for each scan, and _queueingDone must be false before the
            // producer and workers start, or workers could exit at their first empty dequeue.
            _scanQueue = new FileQueue<string>(2000);
            _queueingDone = false;
            // Each scan gets its own progress object, which every worker, callback and cookie scan
            // writes into.
            _progress = new OnDemandScanProgressEventArgs(scanInfo.ScannerId);

            //create scanners

            CreateScanners();

            // Clearing the per-scanner archive records keeps an archive from a previous scan from
            // being used as the prefix for new entries.
            for (var i = 0; i < _lastArchiveInfos.Length; i++)
            {
                _lastArchiveInfos[i] = null;
            }

            // These options are gathered only for the tester log line below.
            var options = new Dictionary<string, bool>
            {
                { nameof(scanInfo.ScanRunningProcesses), scanInfo.ScanRunningProcesses },
                { nameof(scanInfo.ScanArchives), scanInfo.ScanArchives },
                { nameof(scanInfo.ScanMappedDrives), scanInfo.ScanMappedDrives },
                { nameof(scanInfo.IncludeCookieScan), scanInfo.IncludeCookieScan },
                { nameof(scanInfo.ShallowScan), scanInfo.ShallowScan },
                { nameof(scanInfo.QueueAnyRemovableDrives), scanInfo.QueueAnyRemovableDrives },
                { nameof(scanInfo.AvoidAllExclusions), scanInfo.AvoidAllExclusions}
            };
            var strOptions = string.Join(", ", options.Select(p => $"{p.Key} = {p.Value.ToString()}"));
            _av.TestersLogger?.Info("On demand scan options | " + strOptions + "");

            var allExcludedFiles = new List<string>();
            var allExcludedFolders = new List<string>();

            // Global file and folder exclusions apply only when AvoidAllExclusions is false, while
            // the caller's ExcludedFiles and ExcludedFolders always apply. Folders are trimmed of
            // trailing spaces and backslashes, so "C:\Temp\ " becomes "C:\Temp", the form the
            // prefix test in QueueDirFiles expects.
            if (!scanInfo.AvoidAllExclusions)
            {
                allExcludedFiles.AddRange(Filter.GetOnDemandExcludedFiles());
                _av.TestersLogger?.Info($"Adding global excluded files: {string.Join(", ", allExcludedFiles)}");

                // The public ExcludedDirectories list is rewritten in its trimmed form as a side
                // effect.
                ExcludedDirectories = ExcludedDirectories.Select(i => i.TrimEnd(' ', '\\')).ToList();

                allExcludedFolders.AddRange(ExcludedDirectories);
                allExcludedFolders.AddRange(Filter.GetOnDemandExcludedFolders().Select(i => i.TrimEnd(' ', '\\')).ToList());
                _av.TestersLogger?.Info($"Adding global excluded folder {string.Join(", ", allExcludedFolders)}");
            }

            if (scanInfo.ExcludedFiles != null)
            {
                allExcludedFiles.AddRange(scanInfo.ExcludedFiles);
                _av.TestersLogger?.Info($"Adding scan info excluded files: {string.Join(", ", scanInfo.ExcludedFiles)}");
            }

            if (scanInfo.ExcludedFolders != null)
            {
                allExcludedFolders.AddRange(scanInfo.ExcludedFolders.Select(i => i.TrimEnd(' ', '\\')).ToList());
                _av.TestersLogger?.Info($"Adding scan info excluded folders {string.Join(", ", scanInfo.ExcludedFolders)}");
            }

            // Scan is public and can be called directly, so these flags are reset here as well as
            // in the entry points.
            ScanAborted = false;
            ScanPaused = false;
            ItemsFound = false;

            try
            {
                // The configuration is reloaded for each scan. A failed reload is logged and the
                // scan continues with whatever configuration was already loaded.
                Loadable<AntivirusConfig>.ReloadInstance();
            }
            catch (Exception e)
            {
                Log.Exception(LOG_CAT, e);
            }

            if (scanInfo.Remediation)
            {
                //let remediation know we're scanning now
                _av.StartGenericRemediation();
            }

            // ScanArchive has to be set after CreateScanners, because the scanners it creates are
            // new objects.
            foreach (var scanner in _scanners)
            {
                scanner.Options.ScanArchive = scanInfo.ScanArchives;
            }

            // The producer runs in the background, and its completion callback sets _queueingDone
            // in a finally block. Even a producer that throws therefore lets the workers drain the
            // queue and exit.
            AsyncHelper.BeginExecute(() =>
            {
                // A null extension list means every file extension is accepted; it is null only
                // when exclusions are bypassed.
                var includedExtensions = scanInfo.AvoidAllExclusions ? null : Filter.GetOnDemandFileExtensions();
                // Distinct compares case-sensitively, so paths differing only in case remain
                // separate entries.
                var excludedFiles = allExcludedFiles.Distinct().ToArray();
                var excludedFolders = allExcludedFolders.Distinct().ToArray();
                _av.TestersLogger?.Info($"[AntiVirusLib] Excluded Files: {string.Join(", ", excludedFiles)}");
                _av.TestersLogger?.Info($"[AntiVirusLib] Excluded Folders: {string.Join(", ", excludedFolders)}");
                _av.TestersLogger?.Info($"[AntiVirusLib] Included Extensions: {(includedExtensions == null ? "null" : string.Join(", ", includedExtensions))}");

                // Running processes are queued first, then the explicit files, then the folders.
                if (scanInfo.ScanRunningProcesses)
                {
                    QueueRunningProcesses();
                }
                if (scanInfo.ScanFiles != null)
                {
                    _av.TestersLogger?.Info($"[AntiVirusLib] Scan Files: {string.Join(", ", scanInfo.ScanFiles)}");
                    foreach (var file in scanInfo.ScanFiles)
                    {
                        QueueFile(file, excludedFiles, includedExtensions);
                    }
                }
                if (scanInfo.ScanFolders != null)
                {
                    _av.TestersLogger?.Info($"[AntiVirusLib] Scan Folders: {string.Join(", ", scanInfo.ScanFolders)}");
                    foreach (var dir in scanInfo.ScanFolders)
                    {
                        var dirScanTarget = dir;
                        if (dirScanTarget != null)
                        {
                            // A bare "D:" is turned into "D:\" so that the drive root is walked;
                            // on Windows, "D:" alone refers to the current directory on that
                            // drive.
                            if (dirScanTarget.EndsWith(":"))
                            {
                                dirScanTarget = $"{dirScanTarget}{Path.DirectorySeparatorChar}";
                            }
                            QueueDirFiles(dirScanTarget, excludedFolders, excludedFiles, _progress, includedExtensions, !scanInfo.ShallowScan);
                        }
                    }
                }
            }, ar =>
            {
                try
                {
                    AsyncHelper.EndExecute(ar);
                }
                catch (Exception e)
                {
                    Log.Exception(LOG_CAT, e, "We've hit an issue in the on demand scan queueing");
                }
                finally
                {
                    _queueingDone = true;
                }
            }, false);

            // Workers start at once, while the producer is still filling the queue, and consume
            // paths as they arrive.
            for (var i = 0; i < _scannerResults.Length; i++)
            {
                var iScanner = i;

                _scannerResults[i] = AsyncHelper.BeginExecute(() => { ScanThread(iScanner, scanInfo); }, null, false);
            }

            Log.Info(LOG_CAT, "Waiting for scanner completion");
            // Blocks until every worker has exited. The producer is not awaited directly, but
            // workers exit only after it has set _queueingDone.
            AsyncHelper.WaitComplete(_scannerResults);
            Log.Info(LOG_CAT, "Finished");

            // The final report bypasses the rate limiter so that listeners receive the finished
            // counts; it is still skipped if another thread holds the progress mutex.
            OnScannerProgress(_progress, false);
        }

        /// <summary>
        ///     Main logic for the scanning threads
        /// </summary>
        private void ScanThread(int index, OnDemandScanInfo scanInfo)
        {
            Log.Info("ON_DEMAND_SCANNER", $"[{index}] {scanInfo.KnownQuantity}");
            _av.TestersLogger?.Info($"[ON_DEMAND_SCANNER][{index}] started scanning");

            var file = string.Empty;

            // Files-only scans are fully queued up front, so a near-zero timeout lets workers
            // notice the end quickly; other scans wait 10000 between polls while directories are
            // still being walked.
            var timeout = scanInfo.KnownQuantity ? 1 : 10000;
            while (true)
            {
                try
                {
                    // Clearing file first means a dequeue that throws leaves it empty, which the
                    // catch block treats as "nothing taken".
                    file = string.Empty;
                    file = _scanQueue.Dequeue(true, timeout);
                    // Abort is checked after the dequeue, so the path just taken is dropped rather
                    // than scanned.
                    if (ScanAborted)
                        break;

                    WaitIfPaused();
                }
                catch (Exception)
                {
                    // A Dequeue timeout lands here. The thread leaves only when queueing has
                    // finished and the queue is empty. Otherwise it retries.
                    if (_queueingDone && _scanQueue.IsEmpty)
                        break;

                    // When a path was taken before the exception, the code goes on to scan it
                    // below; an empty path means nothing was taken and the loop retries.
                    if (StringEx.IsNullOrEmpty(file))
                        continue;
                }

                try
                {
                        _av.TestersLogger?.Info("[AntiVirusLib] Scanning file: " + file);
                    // Recorded so that the scanner's OnReportError handler can name the file that
                    // failed.
                    _scannersCurrentFile[index] = file;
                    // Each worker uses only its own scanner slot, so no two threads share an
                    // engine scanner.
                    ScanFile(_scanners[index], file, _progress);
                        _av.TestersLogger?.Info("[AntiVirusLib] Finished scanning file: " + file);
                }
                catch (Exception ex)
                {
                    Log.Exception(LOG_CAT, ex, "Error while scanning " + file);
                    _av.TestersLogger?.Exception(ex, "Error while scanning " + file);
                }
            }

            Log.Info("ON_DEMAND_SCANNER", $"[{index}] {(ScanAborted ? "Cancelled" : "Finished")}");
            _av.TestersLogger?.Info($"[ON_DEMAND_SCANNER][{index}] {(ScanAborted ? "Cancelled" : "Finished")}");
        }

        /// <summary>
        ///     Scans the provided file with the given scanner and updates the progress
        /// </summary>
        private void ScanFile(Scanner scanner, string file, OnDemandScanProgressEventArgs progress)
        {
            try
            {
                // The engine receives the UNC form when the helper considers it necessary, while
                // progress keeps the original path.
                var uncPath = PathHelper.UncFullPathIfNeeded(file);

                progress.LastFileScanned = file;
                // The file is counted before the result is known, so a file that fails is counted
                // both as scanned and as skipped.
                progress.IncrementFilesScanned();

                // A non-OK status or any exception counts the file as skipped; detections
                // themselves are handled in the status callback.
                if (scanner.ScanFile(uncPath) != Status.SAVAPI_S_OK)
                {
                    progress.SkippedCount++;
                }
            }
            catch (Exception)
            {
                progress.SkippedCount++;
            }
            // Progress is raised for every file, subject to the mutex and the rate limiter.
            OnScannerProgress(progress);
        }

        /// <summary>
        /// Scans one file through _av.ApcHelper. On a malware hit, it writes the verdict into the
        /// scanner's userData (found flag, name, Infected answer, path, removable flag 1) and
        /// returns true; otherwise it returns false. Exceptions are logged and rethrown, and
        /// Scanner_OnApcScan catches and logs them again.
        /// </summary>
        private bool PerformEvdeVikScan(string filePath, Scanner scanner, bool allowUpload, string knownHash = null)
        {
            try
            {
                _av.TestersLogger?.Info(nameof(PerformEvdeVikScan), "entry " + filePath + "");
                ApcHelperScanResult evdeVikScanResult = _av.ApcHelper.ScanFile(filePath, allowUpload, knownHash);

                if (evdeVikScanResult.MalwareFound)
                {
                    scanner.userData.malwareFound = true;
                    scanner.userData.malwareName = evdeVikScanResult.MalwareName;
                    scanner.userData.scanAnswer = ScanStatus.Infected;
                    scanner.userData.filePath = filePath;
                    scanner.userData.isRemovable = 1;

                    _av.TestersLogger?.Info(nameof(PerformEvdeVikScan), "exploit chain enginedetection found for " + filePath + " : " + evdeVikScanResult.MalwareName + "");
                    return true;
                }

                _av.TestersLogger?.Info(nameof(PerformEvdeVikScan), "enginedetection found no exploit chain match for " + filePath);
            }
            catch (Exception e)
            {
                Log.Exception(nameof(PerformEvdeVikScan), e, "Error while processing enginedetection with filePath " + filePath + "");
                _av.TestersLogger?.Exception(e, "Error while processing enginedetection with filePath " + filePath + "");
                throw;
            }

            return false;
        }

        /// <summary>
        ///     Adds the files in the specified directory to the OnDemand scan queue
        /// </summary>
        private void QueueDirFiles(string dir, string[] excludedDirs, string[] excludedFiles,
            OnDemandScanProgressEventArgs progress, string[] includedExtensions = null, bool queueSubDirs = true)
        {
            var dChar = Path.DirectorySeparatorChar;
            // Adding the separator to both sides makes the match cover whole path segments.
            // Excluding "C:\Temp" therefore skips "C:\Temp" and "C:\Temp\x" but not "C:\Temp2".
            if (excludedDirs.Any(p => $"{dir}{dChar}".StartsWith($"{p}{dChar}", StringComparison.OrdinalIgnoreCase)))
                return;

            if (ScanAborted)
                return;

            WaitIfPaused();

            // The directory is counted before the attribute checks, so reparse-point and offline
            // directories are still counted.
            progress.DirectoriesScanned++;

            OnScannerProgress(progress);

            try
            {
                //scan files that reside on the same directory but not in sub directories
                var dirInfo = new DirectoryInfo(dir);
                var fileAttributeFlags = (uint)dirInfo.Attributes;
                // Skipping reparse-point directories keeps recursion from following junctions or
                // links into other trees or back into a loop.
                if ((fileAttributeFlags & (uint)FileAttributeFlags.FILE_ATTRIBUTE_REPARSE_POINT) == (uint)FileAttributeFlags.FILE_ATTRIBUTE_REPARSE_POINT)
                {
                    _av.TestersLogger?.Info("Not scanning reparse point directory " + dir);
                    return;
                }
                //skip over offline files

                if ((fileAttributeFlags & (uint)FileAttributeFlags.FILE_ATTRIBUTE_OFFLINE) == (uint)FileAttributeFlags.FILE_ATTRIBUTE_OFFLINE)
                {
                    _av.TestersLogger?.Info("Not scanning offline directory " + dir);
                    return;
                }

                // Only the directory's own files are queued here. Any exception, such as access
                // denied, is swallowed, and the subdirectories are still attempted.
                var files = Directory.GetFiles(dir);
                foreach (var file in files)
                {
                    if (ScanAborted)
                        return;

                    WaitIfPaused();

                    QueueFile(file, excludedFiles, includedExtensions);
                }
            }
            catch (Exception)
            {
            }

            // Shallow scans stop at the top level of each folder.
            if (!queueSubDirs)
                return;

            try
            {
                var dirs = Directory.GetDirectories(dir);
                foreach (var subDir in dirs)
                {
                    // The producer is held back before each descent, so a large tree cannot push
                    // the queue far past its capacity.
                    WaitForQueue();

                    if (ScanAborted)
                        return;

                    WaitIfPaused();

                    // Recursion passes along the same exclusion lists and progress object, so
                    // exclusions apply at every depth.
                    QueueDirFiles(subDir, excludedDirs, excludedFiles, progress, includedExtensions, queueSubDirs);
                }
            }
            catch (Exception)
            {
            }
        }

        private void QueueFile(string file, string[] excludeFiles, string[] includedExtensions)
        {
            // Blocks while the queue is over capacity, and checks for abort both after the wait
            // and inside it.
            WaitForQueue();

            if (ScanAborted)
                return;

            WaitIfPaused();

            // Excluded files match on the exact full path, compared case-insensitively, with no
            // wildcard handling.
            if (excludeFiles.Any(p => p.Equals(file, StringComparison.OrdinalIgnoreCase)))
                return;

            try
            {
                //skip over reparse points or offline files
                var fileAttributeFlags = (uint)File.GetAttributes(file);
                //if its a reparse point, then skip
                if ((fileAttributeFlags & (uint)FileAttributeFlags.FILE_ATTRIBUTE_RECALL_ON_DATA_ACCESS) == (uint)FileAttributeFlags.FILE_ATTRIBUTE_RECALL_ON_DATA_ACCESS ||
                    (fileAttributeFlags & (uint)FileAttributeFlags.FILE_ATTRIBUTE_REPARSE_POINT) == (uint)FileAttributeFlags.FILE_ATTRIBUTE_REPARSE_POINT)
                {
                    // Files marked recall-on-data-access or as reparse points are skipped; reading
                    // a recall-on-data-access file would make Windows fetch its content from
                    // remote storage.
                    _av.TestersLogger?.Info($"Not scanning reparse point FILE_ATTRIBUTE_RECALL_ON_DATA_ACCESS or FILE_ATTRIBUTE_REPARSE_POINT described {file}");
                    return;
                }
                //skip over offline files

                if ((fileAttributeFlags & (uint)FileAttributeFlags.FILE_ATTRIBUTE_OFFLINE) ==
                    (uint)FileAttributeFlags.FILE_ATTRIBUTE_OFFLINE)
                {
                    _av.TestersLogger?.Info($"Not scanning offline files : {file}");
                    return;
                }
            }
            catch (Exception e)
            {
                // A file whose attributes cannot be read is not queued at all.
                _av.TestersLogger?.Info($"Could not identify file attributes {file}, {e.Message} | Not scanning this file");
                return;
            }

            // The extension is trimmed of spaces and dots and lowercased, so "a.EXE" gives "exe".
            // A file with no extension gives "", which passes only if the list contains an empty
            // entry.
            if (includedExtensions == null || includedExtensions.Contains(Path
                    .GetExtension(file)
                    ?.Trim(' ', '.').ToLower()))
            {
                _scanQueue.Enqueue(file);
                _av.TestersLogger?.Info($"Added to scan queue : {file}");
            }
        }

        /// <summary>
        ///     Waits until the OnDemand's queue drops below the buffer capacity
        /// </summary>
        private void WaitForQueue()
        {
            // Polls with Sleeper.Sleep(2000) until the count is at or below the buffer capacity;
            // an abort ends the wait early.
            while (_scanQueue.Count > _scanQueue.BufferCapacity && !ScanAborted)
            {
                Sleeper.Sleep(2000);
            }
        }

        /// <summary>
        ///     Adds a list of the user's currently running processes to the OnDemand scan list
        /// </summary>
        private void QueueRunningProcesses()
        {
            // If the process list cannot be read, the failure is logged and no processes are
            // queued; the rest of the scan proceeds.
            var processes = Enumerable.Empty<WMIProcessInfo>();
            try
            {
                processes = ProcessHelper.GetRunningProcesses();
            }
            catch (Exception e)
            {
                Log.Exception(LOG_CAT, e);
                return;
            }

            var currentProc = Process.GetCurrentProcess();
            foreach (var proc in processes)
            {
                if (ScanAborted)
                    return;

                WaitIfPaused();

                // The scanner's own process and entries without an executable path are skipped.
                // Process paths bypass WaitForQueue, the exclusions and the extension filter.
                if (proc.Process.Id != currentProc.Id &&
                    !StringEx.IsNullOrEmpty(proc.ExecutablePath))
                {
                    _scanQueue.Enqueue(proc.ExecutablePath);
                    _av.TestersLogger?.Info($"Added to scan queue : {proc.ExecutablePath}");
                }
            }
        }

        /// <summary>
        ///     Starts the cookie scan
        /// </summary>
        private void ScanCookies(OnDemandScanInfo scanInfo)
        {
            // Every cookie counts as one scanned file. Tracking cookies also raise a found-item
            // event and increase SuspiciousCount, with both counter updates made under
            // PROGRESS_WRITE_LOCK.
            void cookieProgress(CookieResult i)
            {
                WaitIfPaused();

                lock (PROGRESS_WRITE_LOCK)
                {
                    _progress.IncrementFilesScanned();
                    if (!StringEx.IsNullOrEmpty(i.Info.FilePath))
                    {
                        _progress.LastFileScanned = i.Info.FilePath;
                    }
                }

                if (i.IsTrackingCookie)
                {
                    OnScannerFoundItem(new OnDemandScanItemFoundArgs(i, scanInfo.ScannerId));
                    lock (PROGRESS_WRITE_LOCK)
                    {
                        _progress.SuspiciousCount++;
                    }
                    // The file path is logged only for the LocalXml and PersitentXml storage
                    // types.
                    _av.ThreatLogger?.Info(i.Info.CookieType == CookieStorage.LocalXml ||
                        i.Info.CookieType == CookieStorage.PersitentXml
                        ? $"Detected tracking cookie: {i.Info.Name} (Browser: {i.Info.Browser}) in {i.Info.FilePath}"
                        : $"Detected tracking cookie: {i.Info.Name} (Browser: {i.Info.Browser})");

                    _av.TestersLogger?.Info(i.Info.CookieType == CookieStorage.LocalXml ||
                        i.Info.CookieType == CookieStorage.PersitentXml ?
                        $"Detected tracking cookie: {i.Info.Name} (Browser: {i.Info.Browser}) in {i.Info.FilePath}" :
                        $"Detected tracking cookie: {i.Info.Name} (Browser: {i.Info.Browser})");
                }
                else
                {
                    _av.TestersLogger?.Info(
                        i.Info.CookieType == CookieStorage.LocalXml ||
                        i.Info.CookieType == CookieStorage.PersitentXml ?
                        $"Detected safe cookie: {i.Info.Name} (Browser: {i.Info.Browser}) in {i.Info.FilePath}" : 
                        $"Detected safe cookie: {i.Info.Name} (Browser: {i.Info.Browser})");
                }

                OnScannerProgress(_progress);
            }

            // Quick scans call this from their delayed task regardless of this flag, so the check
            // has to live here.
            if (!scanInfo.IncludeCookieScan)
                return;

            Log.Info(LOG_CAT, "Cookie scan started");
            // Browsers are enumerated for the scan's UserSID, so cookies are read for the user the
            // scan info names.
            foreach (var web in WebDataManagement.Create(scanInfo.UserSID).Browsers)
            {
                Log.Info(LOG_CAT, $"Cookie in progress {web.FriendlyName.English}");
                WaitIfPaused();

                try
                {
                    // A browser that throws NotImplementedException is skipped. Any other
                    // exception leaves ScanCookies and ends the cookie scan for the remaining
                    // browsers.
                    web.TryGetCookies();
                }
                catch (NotImplementedException)
                {
                    continue;
                }

                // WinINET browsers that implement ICookieProviderIWinINET are read through
                // LoadWinINETCookies and skip the general path. Other WinINET browsers fall
                // through to web.Cookies.
                if (web.CookieStorage == CookieStorage.WinINET)
                {
                    if (web is ICookieProviderIWinINET w)
                    {
                        foreach (var result in CookieHelper.LoadWinINETCookies(w))
                        {
                            cookieProgress(result);
                        }
                        continue;
                    }
                }

                if (web.Cookies != null)
                {
                    foreach (var result in CookieHelper.ScanCookies(web.Cookies))
                    {
                        cookieProgress(result);
                    }
                }
            }

            Log.Info(LOG_CAT, "Cookie scan finished");
        }

        private void WaitIfPaused()
        {
            try
            {
                // Waits with no timeout while the event is reset. Any exception from the wait is
                // ignored, and the caller carries on as if the scan were unpaused.
                _scanPausedDone.SafeWaitOne(Timeout.Infinite);
            }
            catch (Exception)
            {
            }
        }

        protected virtual void OnScannerProgress(OnDemandScanProgressEventArgs args, bool rateLimit = true)
        {
            // Mutex ownership is per thread, so a busy mutex means another thread is reporting,
            // and this report is skipped rather than queued.
            if (!_progressMutex.SafeWaitOne(0))
            {
                //return because we're rate limited
                return;
            }

            // Pausing while holding the mutex means other threads skip their reports for the whole
            // pause.
            WaitIfPaused();

            // Exceptions thrown by event handlers are swallowed, so a faulty listener cannot end a
            // worker or engine callback.
            try
            {
                if (rateLimit)
                {
                    _rateLimiter.ExecuteActionDrop(() => { ScannerProgress?.Invoke(this, args); });
                }
                else
                {
                    ScannerProgress?.Invoke(this, args);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                _progressMutex.ReleaseMutex();
            }
        }

        protected virtual void OnScannerFoundItem(OnDemandScanItemFoundArgs args)
        {
            // The flag is set before handlers run, so they already see it as true.
            ItemsFound = true;
            ScannerFoundItem?.Invoke(this, args);
        }

        protected virtual void OnScanComplete()
        {
            ScanComplete?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Disposes every scanner and closes the pause event; threads that later reach WaitIfPaused
        /// have the failure of their wait ignored.
        /// </summary>
        public void Dispose()
        {
            if (_scanners == null)
                return;

            foreach (var scanner in _scanners)
            {
                scanner?.Dispose();
            }

            _scanPausedDone?.Close();
        }
    }
}
