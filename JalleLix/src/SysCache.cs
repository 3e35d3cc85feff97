/*
 * Keeps a persistent record of Windows system files that passed a certificate check or whose hash
 * appears in the system catalogs. Entries are keyed by lowercased path and store the file's
 * modification time, creation time and length as JSON. An entry counts as cached only while all
 * three still match the file. BeginIndexSysDirs fills the cache in the background: it loads
 * catalog hashes into _sysHashes, walks a fixed set of system directories, inserts each qualifying
 * file, and clears the hash set when it finishes. Access to the dictionary and to the hash set is
 * serialized with locks.
 */
using Newtonsoft.Json;
using Utilizr;
using Utilizr.Async;
using Utilizr.Collections;
using Utilizr.Conversion;
using Utilizr.FileSystem;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Windows;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JalleLix
{
    public class SysCache
    {
        private PersistentDictionary<string> _cache;
        /// <summary>
        /// The path is lowercased, has surrounding backslashes trimmed, and gets exactly one
        /// separator appended, so it compares directly with directory strings built the same way in
        /// IsFileInSysDir.
        /// </summary>
        private static string _sys32Path = Path.Combine(@"%systemroot%".ExpandVars(), "System32").ToLowerInvariant().Trim('\\') + Path.DirectorySeparatorChar.ToString();
        private static string _sysWOW64Path = Path.Combine(@"%systemroot%".ExpandVars(), "SysWOW64").ToLowerInvariant().Trim('\\') + Path.DirectorySeparatorChar.ToString();
        private static string _winDir = @"%systemroot%".ExpandVars().ToLowerInvariant().Trim('\\') + Path.DirectorySeparatorChar.ToString();
        /// <summary>
        /// Holds lowercased hashes from the system catalog files. It is filled by
        /// GetSysCatalogHashes for one indexing run and cleared afterwards.
        /// </summary>
        private Dictionary<string, bool> _sysHashes;
        /// <summary>
        /// Lists the extensions, lowercase and without a dot, that IndexSysFile will consider. Only
        /// the keys are consulted.
        /// </summary>
        private readonly Dictionary<string, bool> _extLookup = new Dictionary<string, bool>()
        {
            { "dll", true },
            { "exe", true },
            { "mun", true },
            { "scr", true },
            { "ocx", true },
            { "cpl", true },
            { "drv", true },
            { "acm", true },
            { "lnk", true },
            { "sys", true },
            { "ime", true }
        };
        public bool IsIndexing { get; private set; }
        /// <summary>
        /// truncate is handed to the PersistentDictionary that backs the cache on disk.
        /// </summary>
        public SysCache(bool truncate)
        {
            _cache = new PersistentDictionary<string>(@"%LOCALAPPDATA%\syscache.db", truncate);
            _sysHashes = new Dictionary<string, bool>();
        }

        public bool IsFileInSysDir(string filePath)
        {
            // The directory is normalized like the static paths. Example, with %systemroot% as
            // C:\Windows: C:\Windows\System32\drivers\x.sys gives c:\windows\system32\drivers\,
            // which starts with the System32 path, so true. C:\Windows\Temp\a.exe matches nothing,
            // so false. A null directory leaves only a separator and fails every test.
            string filedir = (PathHelper.GetDirectoryName(filePath)?.Trim('\\').ToLowerInvariant()) + Path.DirectorySeparatorChar.ToString();
            // The Windows directory counts only as an exact match, while System32 and SysWOW64
            // also cover all their subdirectories.
            if (filedir == _sys32Path || filedir == _sysWOW64Path || filedir == _winDir)
                return true;
            else if (filedir.StartsWith(_sys32Path) || filedir.StartsWith(_sysWOW64Path))
                return true;

            return false;
        }

        /// <summary>
        /// Reads the times and length from disk. Any I/O error, such as a missing file, is logged
        /// and nothing is inserted.
        /// </summary>
        public void Insert(string filePath)
        {
            try
            {
                FileInfo fi = new FileInfo(filePath);
                this.Insert(filePath, fi.LastWriteTimeUtc, fi.CreationTimeUtc, fi.Length);
            }
            catch (Exception ex)
            {
                Log.Exception(ex, nameof(SysCache));
            }
        }

        public void Insert(string filePath, DateTime mTime, DateTime cTime, long length)
        {
            // Paths outside the system directories are ignored without any log entry.
            if (!IsFileInSysDir(filePath))
                return;

            try
            {
                _Insert(filePath, mTime, cTime, length);
            }
            catch (Exception ex)
            {
                Log.Exception(ex, nameof(SysCache));
            }
        }

        /// <summary>
        /// This method does no directory check and no exception handling, so callers must supply
        /// both. The key is lowercased so that lookups in IsCached are case-insensitive.
        /// </summary>
        private void _Insert(string filePath, DateTime mTime, DateTime cTime, long length)
        {
            filePath = filePath.ToLowerInvariant();

            string val = JsonConvert.SerializeObject(new SysCacheItem
            {
                MTime = mTime.ToUnixTimestamp(),
                CTime = cTime.ToUnixTimestamp(),
                Length = length
            });

            // Writing the key overwrites any earlier entry for the same path.
            lock (_cache)
                _cache[filePath] = val;
        }

        /// <summary>
        /// isSysPath lets the caller tell whether false came from the path lying outside the system
        /// directories. Otherwise the stored entry is compared with the file's current metadata, so
        /// a rewrite or size change invalidates it. Errors such as a missing file are logged and
        /// give false.
        /// </summary>
        public bool IsCached(string filepath, out bool isSysPath)
        {
            filepath = filepath.ToLowerInvariant();
            isSysPath = IsFileInSysDir(filepath);

            if (!isSysPath)
                return false;

            try
            {
                string val;
                // Only the lookup is locked; deserializing and reading FileInfo happen outside the
                // lock.
                lock (_cache)
                {
                    if (!_cache.TryGetValue(filepath, out val))
                        return false;
                }

                SysCacheItem sci = JsonConvert.DeserializeObject<SysCacheItem>(val);

                FileInfo fi = new FileInfo(filepath);

                // Times are compared after ToUnixTimestamp conversion on both sides, so they match
                // at whatever precision that conversion keeps.
                return sci.MTime == fi.LastWriteTimeUtc.ToUnixTimestamp() && sci.CTime == fi.CreationTimeUtc.ToUnixTimestamp() && sci.Length == fi.Length;

            }
            catch (Exception ex)
            {
                Log.Exception(ex, nameof(SysCache));
            }

            return false;
        }
        /// <summary>
        /// Runs the same comparison against caller-supplied metadata without touching the disk.
        /// Unlike the other overload, it does not test whether the path lies in a system directory.
        /// Note that ctime comes before mtime in this signature.
        /// </summary>
        public bool IsCached(string filepath, DateTime ctime, DateTime mtime, long length)
        {
            try
            {
                filepath = filepath.ToLowerInvariant();

                string val;
                lock (_cache)
                {
                    if (!_cache.TryGetValue(filepath, out val))
                        return false;
                }

                SysCacheItem sci = JsonConvert.DeserializeObject<SysCacheItem>(val);

                return sci.MTime == mtime.ToUnixTimestamp() && sci.CTime == ctime.ToUnixTimestamp() && sci.Length == length;
            }
            catch (Exception ex)
            {
                Log.Exception(ex, nameof(SysCache));
            }

            return false;
        }

        /// <summary>
        /// Returns the three base directories, plus the listed subdirectories of both System32 and
        /// SysWOW64. Indexing reads only the files directly inside each directory, not deeper.
        /// </summary>
        private string[] GetIndexableSysDirs()
        {
            var ret = new List<string>()
            {
                _sys32Path,
                _sysWOW64Path,
                _winDir
            };

            //windows loves to use these directories, so index them as well

            foreach (string dir in new List<string>()
            {
                @"",
                @"\com", @"\inetsrv", @"\system", @"\wbem", @"\de-DE", @"\en-US",
                @"\es-ES", @"\fr-FR", @"\it-IT", @"\pl-PL", @"\ru-RU", @"\wbem\WmiApRpl"
            })
            {
                // Subdirectory names begin with a backslash, which is trimmed so Path.Combine keeps
                // the base directory rather than treating the name as rooted.
                ret.Add(Path.Combine(_sys32Path, dir.TrimStart('\\')));
                ret.Add(Path.Combine(_sysWOW64Path, dir.TrimStart('\\')));
            }

            return ret.ToArray();

        }

        /// <summary>
        /// Runs the indexing through AsyncHelper. The completion delegate resets IsIndexing,
        /// empties the hash set and then invokes the caller's callback. EndIndexSysDirs finishes
        /// the call.
        /// </summary>
        public IAsyncResult BeginIndexSysDirs(AsyncCallback callback)
        {
            return AsyncHelper.BeginExecute(() =>
                {
                    // If a run is already in progress, this run does no indexing.
                    if (IsIndexing)
                        return;

                    IsIndexing = true;

                    Log.Info("Beginning indexing...");

                    int ctr = 0, sysCtr = 0;
                    string[] dirs = this.GetIndexableSysDirs();

                    try
                    {
                        // A failure here, such as an unreadable catalog directory, is logged and
                        // indexing goes on. Files can then match only through the certificate
                        // check.
                        this.GetSysCatalogHashes();
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex, nameof(SysCache));
                    }

                    // The using block disposes the redirection scope even if enumeration throws.
                    using (new DisableRedirectionFS())
                    {
                        foreach (string dir in dirs)
                        {
                            // Directories that do not exist are skipped.
                            if (Directory.Exists(dir))
                            {
                                foreach (string fil in FileSystem.GetChildFiles(dir, recursive: false))
                                {
                                    // ctr counts every file seen, while sysCtr counts only files
                                    // newly inserted. For example, 1200 files with 900 inserted
                                    // logs "Indexed 900 out of 1200".
                                    ctr++;

                                    if (IndexSysFile(fil))
                                        sysCtr++;
                                }
                            }
                        }
                    }

                    Log.Info($"Finished indexing. Indexed {sysCtr} out of {ctr} files in Windows");
                },

                ar =>
                {
                    IsIndexing = false;

                    // The hash set is locked before clearing because the indexing code also locks
                    // it. Clearing it releases the hashes between runs.
                    lock(_sysHashes)
                        _sysHashes?.Clear();

                    callback?.Invoke(ar);
                },
            true);
        }

        public void EndIndexSysDirs(IAsyncResult asyncResult)
        {
            AsyncHelper.EndExecute(asyncResult);
        }

        private void GetSysCatalogHashes()
        {
            // Reads catalog files from one fixed subfolder of CatRoot under System32, listing only
            // that folder's top level.
            foreach (string catFile in Directory.GetFiles(PathHelper.Combine(_sys32Path, "CatRoot", "{F750E6C3-38EE-11D1-85E5-00C04FC295EE}")))
            {
                // Each catalog has its own try block, so one unreadable catalog does not stop the
                // others.
                try
                {
                    // The extension test ignores case. The file must also pass the separate
                    // IsCatalogFile check.
                    if (!Path.GetFileName(catFile).EndsWith(".cat", StringComparison.OrdinalIgnoreCase))
                        continue;

                    if (!AuthenticodeTools.IsCatalogFile(catFile))
                        continue;

                    foreach (string hash in WinCatalog.GetHashesFromCatalog(catFile))
                    {
                        // Hashes are lowercased both here and at lookup in IndexSysFile, which
                        // makes matching case-insensitive.
                        lock (_sysHashes)
                            _sysHashes[hash.ToLowerInvariant()] = true;
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex, nameof(SysCache));
                }
            }
        }

        /// <summary>
        /// Returns true only when the file is newly inserted. Unlisted extensions, files already
        /// cached, files that fail both checks, and errors all return false.
        /// </summary>
        private bool IndexSysFile(string sysFile)
        {
            try
            {
                sysFile = sysFile.ToLowerInvariant();

                // Lowercasing first lets DLL and dll hit the same key. A file without an extension
                // gives an empty string, which is not in the table.
                string ext = Path.GetExtension(sysFile).TrimStart('.');

                if (!_extLookup.ContainsKey(ext))
                    return false;

                // Files already cached are skipped without re-verifying them or refreshing their
                // stored metadata.
                lock (_cache)
                    if (_cache.ContainsKey(sysFile))
                        return false;

                /* Check if its a safe signed certificate */
                bool matched = Filter.IsSafeCertificate(sysFile);

                // The catalog hash is computed only when the certificate check has failed.
                if (!matched)
                {
                    /* If its the verified system catalog sigs, then mark it as verified safe */
                    string hash = WinCatalog.CalculateFileHash(sysFile);
                    // A null or empty hash leaves matched false.
                    if (StringEx.IsNotNullOrEmpty(hash))
                    {
                        lock (_sysHashes)
                            matched = _sysHashes.ContainsKey(hash.ToLowerInvariant());
                    }
                }

                if (matched)
                {
                    FileInfo fi = new FileInfo(sysFile);
                    // Metadata is read after verification and stored through _Insert, because
                    // every indexed directory already lies under a system directory.
                    _Insert(sysFile, fi.LastWriteTimeUtc, fi.CreationTimeUtc, fi.Length);
                    return true;
                }

            }
            catch (Exception ex)
            {
                // The file path is used as the log context, and the file counts as not indexed.
                Log.Exception(ex, sysFile);
            }

            return false;
        }
    }
}
