/*
 * Scans one file by SHA-256 against the hash-check service, with a local verdict cache in front
 * and an upload-and-poll path for unknown files. ScanFile hashes the file and returns a cached
 * verdict if one is still valid; otherwise it asks the service. A malware name or status OK is
 * final. UPLOAD sends the bytes through ApcUploader, and after that, or after any other status, it
 * polls until the status leaves IN_PROGRESS or about a minute passes. Final verdicts are cached
 * with an expiry taken from the reply's ttl.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Utilizr;
using Utilizr.Crypto;
using Utilizr.Logging.Loggers;
using Utilizr.Rest;
using Utilizr.Conversion;
using System.Threading;

namespace EvdeVik
{
    public class EvdeVikHelper
    {
        private const string LOG_CAT = "EvdeVik: ";
        private EvdeVikCache _cache;
        private EvdeVikClient _client;
        /// <summary>
        /// Polling limit in milliseconds. It is checked before each sleep, so the total wait can
        /// overrun it by one sleep and one request.
        /// </summary>
        private const int MAX_WAIT = 60000;
        /// <summary>
        /// 20971520 bytes is 20 MiB. It is the largest file read into memory and uploaded.
        /// </summary>
        private const long MAX_SIZE = 20971520L;

        /// <summary>
        /// The hash-check service's address; a run points it elsewhere (e.g. at a stand-in) by setting LookupUrl.
        /// </summary>
        public static string LookupUrl { get; set; } = "https://lookup.example/v1";

        public Logger Logger { get; set; }
        /// <summary>
        /// With no client, callers are told to back off.
        /// </summary>
        public bool ShouldBackoff { get => _client?.ShouldBackoff ?? true; }
        private ApcHelperUserInfo _apcHelperUserInfo;
        public ApcHelperUserInfo ApcHelperUserInfo
        {
            get => _apcHelperUserInfo;
            set
            {
                _apcHelperUserInfo = value;
                // During construction _client is still null, so only the field is set and the
                // constructor copies the values itself. Later assignments update the live headers
                // and need a non-null value.
                if (_client != null)
                {
                    _client.Headers.Email = _apcHelperUserInfo.Email;
                    _client.Headers.Paid = _apcHelperUserInfo.Paid;
                    _client.Headers.Version = _apcHelperUserInfo.Version;
                    _client.Headers.ApcMax = _apcHelperUserInfo.ApcMax;
                    _client.Headers.UserId = _apcHelperUserInfo.UserId;
                    _client.Headers.PlanName = _apcHelperUserInfo.PlanName;
                }
            }
        }



        public EvdeVikHelper(ApcHelperUserInfo userInfo)
        {
            ApcHelperUserInfo = userInfo;

            _client = new EvdeVikClient(LookupUrl, new EvdeVikClientHeaders() 
            {
                ApcMax=userInfo.ApcMax,
                Email=userInfo.Email,
                Paid=userInfo.Paid,
                PlanName =userInfo.PlanName,
                UserId=userInfo.UserId,
                Version=userInfo.Version
            });

            _cache = new EvdeVikCache();
        }

        public ApcHelperScanResult ScanFile(string filePath, bool allowUpload, string knownHash = null)
        {
            Logger?.Info($"{LOG_CAT} begin scan for file [{filePath}] hash only [{!allowUpload}]");
            var result = new ApcHelperScanResult();
            // Stays empty unless the file is buffered below. Its length later tells the service
            // whether uploads are possible and guards the upload step.
            var fileContent = new byte[0];

            using (var f = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                result.Size = f.Length;

                // ignore empty files
                if (result.Size < 1024)
                {
                    // Files under 1024 bytes return as clean without hashing, so Sha256 stays null
                    // and nothing is cached.
                    Logger?.Info($"{LOG_CAT} hash not required for file [{filePath}] [{result.Size:N0}]");
                    result.MalwareFound = false;
                    return result;
                }

                if (allowUpload && result.Size <= MAX_SIZE)
                {
                    // Read entire file into a buffer so that hash and possible Upload don't need to
                    // re-read the file.
                    fileContent = new byte[result.Size];
                    // A single Read call must fill the whole buffer, and a short read throws
                    // rather than hashing partial content. The int cast holds because the size is
                    // at most MAX_SIZE here.
                    var read = f.Read(fileContent, 0, (int)f.Length);

                    if (read != result.Size)
                    {
                        throw new ApcHelperException($"file read error, expected {result.Size:N0} bytes, read {read:N0}");
                    }

                    result.Sha256 = Hash.SHA256(fileContent);
                }
                else
                {
                    // Not going to upload for this request, just calculate the hash
                    result.Sha256 = Hash.SHA256(f);
                }
            }

            // A valid cache hit skips the network entirely. Sha256 is set in both branches above,
            // so the key is never null here.
            if (_cache.TryGetItem(result.Sha256, out var cacheItem))
            {
                result.MalwareFound = cacheItem.IsMalware;
                result.MalwareName = cacheItem.MalwareName;
                result.Expires = cacheItem.Expires;
                Logger?.Info($"{LOG_CAT} returning result from local cache for file [{filePath}] [{result.Sha256}]");

                return result;
            }

            // allow_uploads is true only when the file was buffered, that is, when allowUpload was
            // set and the file is at most MAX_SIZE. This same request object is resent on every
            // poll.
            var req = new HashCheckRequest(
                new Dictionary<string, long>()
                {
                    {result.Sha256, result.Size }
                },
                fileContent.Length > 0);

            Logger?.Info($"{LOG_CAT} executing hash lookup file[{filePath}] hash[{result.Sha256}] size[{result.Size}]");
            // The reply must contain the hash just sent; a missing key is an error, not a clean
            // result.
            if (!_client.ExecuteRequest(req).Data.TryGetValue(result.Sha256, out var resp))
            {
                Logger?.Info($"{LOG_CAT}  The EvdeVik API did not return a value for key: {result.Sha256} filePath: {filePath} during a hash check request.");
                throw new ApcHelperException($"The EvdeVik API did not return a value for key: {result.Sha256} filePath: {filePath} during a hash check request.");
            }

            // A detection name wins over any status. Expires is now plus ttl seconds, so ttl 3600
            // keeps the cache entry for an hour.
            if (resp.MalwareName.IsNotNullOrEmpty())
            {
                result.MalwareFound = true;
                result.MalwareName = resp.MalwareName;
                result.Expires = DateTime.UtcNow.AddSeconds(resp.Ttl).ToUnixTimestamp(DateTimeKind.Utc);
                Logger?.Info($"{LOG_CAT} file[{filePath}] is infected with [{result.MalwareName}] [{result.Sha256}] TTL [{resp.Ttl}]");
                InsertCache(result);

                return result;
            }
            else if (resp.Status == "OK")
            {
                result.Expires = DateTime.UtcNow.AddSeconds(resp.Ttl).ToUnixTimestamp(DateTimeKind.Utc);
                Logger?.Info($"{LOG_CAT} file[{filePath}] result is CLEAN. known[{resp.Known}] [{result.Sha256}] TTL[{resp.Ttl}]");
                InsertCache(result);

                return result;
            }
            else if (resp.Status == "UPLOAD")
            {
                Logger?.Info($"{LOG_CAT} file[{filePath}] uploading for analysis");

                // This happens only when the file was hashed from the stream because it was too
                // large. The result returns with MalwareFound false and Expires still 0, which the
                // cache treats as already past.
                if (result.Size > MAX_SIZE)
                {
                    Logger?.Info($"{LOG_CAT} file size limit exceeded for [{filePath}] file will not be uploaded");
                    InsertCache(result);
                    return result;
                }
                else if (fileContent.Length == 0)
                {
                    // Reached when allowUpload was false for a file within the size limit, so
                    // there are no bytes to send.
                    Logger?.Info($"{LOG_CAT} empty buffer for file [{filePath}] file will not be uploaded");

                    throw new ApcHelperException($"empty buffer for file [{filePath}] file will not be uploaded (allowUpload={allowUpload}, size={result.Size}, hash={result.Sha256})");
                }

                // Upload failures propagate out of ScanFile; on success, control falls through to
                // polling.
                ApcUploader.Upload(fileContent, filePath, resp.UploadTo, Logger);
            }

            // wait here for scan to complete
            bool inprogress = true;
            // Any status other than OK or UPLOAD also reaches this loop, without an upload. The
            // first pass sleeps on the previous reply's ttl.
            var sw = new Stopwatch();
            sw.Start();
            while (inprogress && sw.ElapsedMilliseconds < MAX_WAIT)
            {
                var wait = 2000;
                // The sleep is 2 seconds, or ttl seconds if that is longer: ttl 5 gives 5000 ms,
                // while ttl 1 keeps 2000 ms.
                if (resp != null && resp.Ttl * 1000 > wait)
                {
                    wait = (int)resp.Ttl * 1000;
                }
                Thread.Sleep(wait);

                resp = null;
                if (!_client.ExecuteRequest(req).Data.TryGetValue(result.Sha256, out resp))
                {
                    Logger?.Info($"{LOG_CAT}  The EvdeVik API did not return a value for key: {result.Sha256} filePath: {filePath} during a hash check request.");
                    throw new ApcHelperException($"The EvdeVik API did not return a value for key: {result.Sha256} filePath: {filePath} during a hash check request.");
                }

                // Only IN_PROGRESS keeps polling; any other status ends the loop and goes to the
                // checks below.
                inprogress = resp.Status == "IN_PROGRESS";

                if (inprogress)
                {
                    Logger?.Info($"{LOG_CAT} ad-hoc apc scan for file[{filePath}] is IN_PROGRESS");
                }
                else
                {
                    Logger?.Info($"{LOG_CAT} ad-hoc apc scan for file[{filePath}] complete.");
                }
            }

            // A last reply that names no malware and is not OK (still IN_PROGRESS when the time
            // limit ends, or any other status) is not a final verdict and is neither reported nor cached.
            if (!resp.MalwareName.IsNotNullOrEmpty() && resp.Status != "OK")
            {
                Logger?.Info($"{LOG_CAT} ad-hoc apc scan for file[{filePath}] has no final result, status [{resp.Status}] ({result.Sha256})");
                throw new ApcHelperException($"no final result for file [{filePath}] (status={resp.Status}, hash={result.Sha256})");
            }

            // Reached only with either a detection name or status OK.
            result.Expires = DateTime.UtcNow.AddSeconds(resp.Ttl).ToUnixTimestamp(DateTimeKind.Utc);

            if (resp.MalwareName.IsNotNullOrEmpty())
            {
                result.MalwareFound = true;
                result.MalwareName = resp.MalwareName;
                Logger?.Info($"{LOG_CAT} ad-hoc apc scan for file[{filePath}] is infected with [{result.MalwareName}] ({result.Sha256})");
            }
            else
            {
                Logger?.Info($"{LOG_CAT} ad-hoc apc scan for file[{filePath}] result is CLEAN after upload ({result.Sha256})");
            }

            InsertCache(result);

            return result;
        }

        /// <summary>
        /// Copies the verdict fields into a cache item keyed by Sha256; a null MalwareName marks it
        /// clean.
        /// </summary>
        private void InsertCache(ApcHelperScanResult result)
        {
            _cache.Insert(new EvdeVikCacheItem()
            {
                Expires = result.Expires,
                MalwareName = result.MalwareName,
                Sha256 = result.Sha256
            });
        }
    }


    public class ApcHelperScanResult
    {
        public bool MalwareFound { get; set; }
        public string MalwareName { get; set; }
        public string Sha256 { get; set; }
        public long Size { get; set; }
        public int Expires { get; set; }
    }


    public class ApcHelperException : Exception
    {
        public ApcHelperException(string message) : base(message)
        {
        }
    }

    public class ApcHelperUserInfo
    {
        public string Email { get; set; }
        public bool ApcMax { get; set; }
        public bool Paid { get; set; }
        public string PlanName { get; set; }
        public string UserId { get; set; }
        public string Version { get; set; }
    }
}
