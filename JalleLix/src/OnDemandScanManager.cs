/*
 * Runs on-demand antivirus scans by keeping one scanner per scan id in a dictionary, with all
 * access to it serialized by one lock. Each Begin method builds a scanner through InitScanner,
 * registers it under the scan info's ScannerId and starts the matching scan. The progress and
 * found-item events of each scanner are relayed through this manager's own events. Later calls
 * look a scanner up by that id to pause, abort or query it. A scanner leaves the dictionary only
 * through Remove, which ClearOnDemandItemsFound and AbortAnyScan call; the End methods do not
 * remove it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using EvdeVik;
using Utilizr.Logging;
using Utilizr.Async;
using SharedDesktop;


namespace JalleLix
{
    public class OnDemandScanManager
    {
        private const string LOG_CAT = "on-demand-scan-manager";

        /// <summary>
        /// Entries are added by the Begin methods and dropped only by Remove, so a finished scan
        /// stays registered and still counts in OnAnyDemandScanRunning and HasAnyItemsFound until
        /// it is cleared.
        /// </summary>
        private readonly Dictionary<Guid, OnDemandScanner> _onDemandScanners;
        private readonly Antivirus _antivirus;
        /// <summary>
        /// Static, so one lock is shared by every instance of this manager, not just this one.
        /// </summary>
        private static object SCANNERS_DICT_LOCK = new object();
        private readonly string _appVersion;

        public OnDemandScanManager(Antivirus antivirus, string appVersion)
        {
            _antivirus = antivirus;
            _appVersion = appVersion;
            _onDemandScanners = new Dictionary<Guid, OnDemandScanner>();
        }

        public event EventHandler<OnDemandScanProgressEventArgs> ScannerProgress;
        public event EventHandler<OnDemandScanItemFoundArgs> ScannerFoundItem;

        public bool OnAnyDemandScanRunning
        {
            get
            {
                lock (SCANNERS_DICT_LOCK)
                {
                    return _onDemandScanners.Any(p => p.Value.IsScanning);
                }
            }
        }

        /// <summary>
        /// If ScannerId is already registered, Add throws ArgumentException, so the scanner built
        /// just before it is neither registered nor started. Callers need a fresh id per scan.
        /// </summary>
        public IAsyncResult BeginCustomScan(OnDemandScanInfo scanInfo, AsyncCallback callback = null)
        {
            lock (SCANNERS_DICT_LOCK)
            {
                var scanner = InitScanner(scanInfo.ScannerId, _appVersion);
                _onDemandScanners.Add(scanInfo.ScannerId, scanner);
                return scanner.BeginCustomScan(scanInfo, callback);
            }
        }

        /// <summary>
        /// Only completes the asynchronous operation; the scanner stays in the dictionary until
        /// ClearOnDemandItemsFound or AbortAnyScan removes it.
        /// </summary>
        public void EndCustomScan(IAsyncResult asyncResult)
        {
            AsyncHelper.EndExecute(asyncResult);
        }

        public IAsyncResult BeginQuickScan(OnDemandScanInfo scanInfo, AsyncCallback callback = null)
        {
            lock (SCANNERS_DICT_LOCK)
            {
                var scanner = InitScanner(scanInfo.ScannerId, _appVersion);
                _onDemandScanners.Add(scanInfo.ScannerId, scanner);
                return scanner.BeginQuickScan(scanInfo, callback);
            }
        }

        public void EndQuickScan(IAsyncResult asyncResult)
        {
            AsyncHelper.EndExecute(asyncResult);
        }

        public IAsyncResult BeginFullSystemScan(OnDemandScanInfo scanInfo, AsyncCallback callback = null)
        {
            lock (SCANNERS_DICT_LOCK)
            {
                var scanner = InitScanner(scanInfo.ScannerId, _appVersion);
                _onDemandScanners.Add(scanInfo.ScannerId, scanner);
                return scanner.BeginFullSystemScan(scanInfo, callback);
            }
        }

        public void EndFullSystemScan(IAsyncResult asyncResult)
        {
            AsyncHelper.EndExecute(asyncResult);
        }

        /// <summary>
        /// An unknown id is logged and reported as not aborted (false), which cannot be told apart
        /// from a running scan.
        /// </summary>
        public bool IsScanAborted(Guid scannerID)
        {
            lock (SCANNERS_DICT_LOCK)
            {
                OnDemandScanner scanner = null;
                _onDemandScanners.TryGetValue(scannerID, out scanner);
                if (scanner != null)
                {
                    return scanner.ScanAborted;
                }
                else
                {
                    Log.Error(LOG_CAT, string.Format("can't find on-demand scanner for {0}", scannerID));
                    return false;
                }
            }
        }

        /// <summary>
        /// Clearing found items is done by removing the whole scanner: it is unsubscribed, disposed
        /// and dropped from the dictionary, so later calls with this id find nothing.
        /// </summary>
        public void ClearOnDemandItemsFound(Guid scannerID)
        {
            lock (SCANNERS_DICT_LOCK)
            {                
                OnDemandScanner scanner = null;
                _onDemandScanners.TryGetValue(scannerID, out scanner);
                if (scanner != null)
                {
                    Remove(scanner);
                }
                else
                {
                    Log.Error(LOG_CAT, string.Format("can't find on-demand scanner for {0}", scannerID));
                }
            }
        }

        public bool HasAnyItemsFound()
        {
            lock (SCANNERS_DICT_LOCK)
            {
                // A null entry counts as having found nothing.
                return _onDemandScanners.Any(x => x.Value?.ItemsFound ?? false);
            }
        }

        public void AbortScan(Guid scannerID)
        {
            lock (SCANNERS_DICT_LOCK)
            {
                OnDemandScanner scanner = null;
                _onDemandScanners.TryGetValue(scannerID, out scanner);
                if (scanner != null)
                {
                    // Aborting leaves the scanner registered, so IsScanAborted can still report it
                    // afterwards.
                    scanner.AbortScan();
                }
                else
                {
                    Log.Error(LOG_CAT, string.Format("can't abort scan, no scanner found for {0}", scannerID));
                }
            }
        }

        public void AbortAnyScan()
        {
            lock (SCANNERS_DICT_LOCK)
            {
                // ToList takes a snapshot because Remove deletes entries from the dictionary,
                // which would break enumeration of the live collection.
                foreach (var scanner in _onDemandScanners.ToList())
                {
                    scanner.Value?.AbortScan();
                    Remove(scanner.Value);                                      
                }
            }
        }

        /// <summary>
        /// isPaused true pauses and false resumes; an unknown id is only logged.
        /// </summary>
        public void PauseResumeScan(bool isPaused, Guid guid)
        {
            lock (SCANNERS_DICT_LOCK)
            {
                OnDemandScanner scanner = null;
                if (_onDemandScanners.TryGetValue(guid, out scanner))
                {
                    scanner.ScanPaused = isPaused;
                }
                else
                {
                    Log.Error(LOG_CAT, string.Format("can't pause scan , no scanner found for {0}", guid));
                }
            }

        }

        public void SetOnDemandApcEnabled(bool enable)
        {
            lock (SCANNERS_DICT_LOCK)
            {
                // Changes only the scanners registered now; scanners created later take their
                // setting from the settings instance in InitScanner instead.
                foreach (var scanner in _onDemandScanners)
                {
                    if (scanner.Value != null)
                    {
                        scanner.Value.EnableApcScanning = enable;
                    }
                }
                // The account is reloaded before reading ApcMax, so LimitedApcScans follows the
                // current account rather than the enable argument. For example, ApcMax true gives
                // LimitedApcScans false.
                CyleRia.User.Account.ReloadInstance();
                _antivirus.LimitedApcScans = !CyleRia.User.Account.Instance.ApcMax;
            }
        }

        /// <summary>
        /// Callers hold SCANNERS_DICT_LOCK. Handlers are detached first so events from the disposed
        /// scanner no longer reach this manager's subscribers. Any exception is logged and
        /// swallowed; if Dispose throws, the dictionary entry is left in place.
        /// </summary>
        private void Remove(OnDemandScanner scanner)
        {
            try
            {
                Log.Info(string.Format("Removing on-demand scanner: {0}", scanner.ScannerId));                
                scanner.ScannerProgress -= OnDemandScanner_ScannerProgress;
                scanner.ScannerFoundItem -= OnDemandScanner_ScannerFoundItem;
                scanner.Dispose();
                _onDemandScanners.Remove(scanner.ScannerId);
            }
            catch (Exception ex)
            {
                Log.Exception(LOG_CAT, ex, "Failed to remove a scanner!");
            }
        }

        private OnDemandScanner InitScanner(Guid scannerId, string version)
        {
            Log.Info(LOG_CAT,"Enter: Initialize Scanner");
            Log.Info(string.Format("Initializing scanner: {0}", scannerId));

            // Account and user details are copied once, when the scanner is created, so later
            // account changes do not reach a scanner that is already built.
            var userInfo = new ApcHelperUserInfo
            {
                ApcMax = CyleRia.User.Account.Instance.ApcMax,
                Paid = CyleRia.User.Account.Instance.IsPaid,
                PlanName = CyleRia.User.Account.Instance.PlanName,
                Email = CyleRia.User.Details.Instance.EmailAddress,
                UserId = CyleRia.User.Details.Instance.Id,
                Version = version,

            };

            OnDemandScanner scanner = new OnDemandScanner(_antivirus,scannerId, userInfo, SSEnvironment.ScanThreadCount);

            // Every new scanner starts with the default excluded paths added to its exclusion
            // list.
            scanner.ExcludedDirectories.AddRange(JalleLix.Filter.DefaultExcludedPaths);

            scanner.ScannerProgress += OnDemandScanner_ScannerProgress;
            scanner.ScannerFoundItem += OnDemandScanner_ScannerFoundItem;

            // If the reload fails, the previously loaded settings instance is used, so the
            // cloud-files flag below may be stale but the scan still starts.
            try
            {
                SharedDesktop.Settings.ReloadInstance();
            }
            catch (Exception ex)
            {
                Log.Exception(LOG_CAT, ex, string.Format("error reloading setting instance, using stale value cloud setting: {0}", SharedDesktop.Settings.Instance.OnDemandScanCloudFiles));
            }

            scanner.EnableApcScanning = SharedDesktop.Settings.Instance.OnDemandScanCloudFiles;

            Log.Info(LOG_CAT, "Exit: Initialize Scanner");
            return scanner;
        }

        private void OnDemandScanner_ScannerFoundItem(object sender, OnDemandScanItemFoundArgs args)
        {
            ScannerFoundItem?.Invoke(sender, args);
        }

        private void OnDemandScanner_ScannerProgress(object sender, OnDemandScanProgressEventArgs args)
        {
            ScannerProgress?.Invoke(sender, args);
        }
    }
}
