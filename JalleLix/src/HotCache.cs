/*
 * Remembers recently scanned paths with their sizes for two seconds, so a repeat request for the
 * same file with the same size can be recognised. Insert and IsCached share one dictionary guarded
 * by DICT_LOCK. A background thread started in the constructor wakes every 30 seconds and removes
 * expired entries. IsCached also checks expiry itself, so an entry stops counting after 2000 ms
 * even before cleanup removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Utilizr;
using Utilizr.Async;
using Utilizr.Logging;
using static caa.cca;

namespace JalleLix
{
    // stores temporary data about recently scanned files
    public class HotCache
    {
        private object DICT_LOCK = new object();
        private Dictionary<string, CacheEntry> _lookup = new Dictionary<string, CacheEntry>();
        
        public HotCache()
        {
            AsyncHelper.BeginExecute(CleanupThread);
        }

        public void Insert(string filePath, long fileSize)
        {
            lock (DICT_LOCK)
            {
                // Inserting a path again overwrites its entry and restarts its two-second
                // lifetime.
                _lookup[filePath] = new CacheEntry
                {
                    filename = filePath,
                    fileSize = fileSize,
                    insertTime = DateTime.UtcNow,
                };
            }
        }

        public bool IsCached(string filePath, long fileSize)
        {
            if (filePath.IsNullOrEmpty())
            {
                return false;
            }
            
            CacheEntry entry;
            lock (DICT_LOCK)
            {
                if (!_lookup.TryGetValue(filePath, out entry))
                {
                    return false;
                }
            }

            // A size mismatch counts as a changed file: an entry cached at 4096 bytes and queried
            // with 5000 returns false.
            return entry.fileSize == fileSize && !entry.IsExpired();
        }
        
        private void CleanupThread()
        {
            while (true)
            {
                try { Thread.Sleep(30 * 1000); }
                catch (System.Exception ex)
                {
                    Log.Exception(ex, b());
                    // A failure while sleeping is logged and rethrown, which ends the cleanup
                    // loop; errors during the cleanup pass are logged and the loop continues.
                    throw;
                }
                try
                {
                    CacheEntry[] cached;
                    lock (DICT_LOCK)
                    {
                        // The values are copied under the lock so the expiry checks run without
                        // holding it; each removal takes the lock again only briefly.
                        cached = _lookup.Values.ToArray();
                    }

                    foreach (var entry in cached)
                    {
                        if (entry.IsExpired())
                        {
                            lock (DICT_LOCK)
                            {
                                _lookup.Remove(entry.filename);
                            }
                        }
                    }
                } catch (System.Exception ex) { Log.Exception(ex, b()); }
            }
        }
    }

    /// <summary>
    /// CacheEntry is a struct, so IsCached gets a copy of the stored entry and checks it outside
    /// the lock.
    /// </summary>
    internal struct CacheEntry
    {
        private const long ttl = 2000; // ms, entry lifetime in cache
        public string filename;
        public DateTime insertTime;
        public long fileSize;
        
        public bool IsExpired()
        {
            return (DateTime.UtcNow - insertTime).TotalMilliseconds > ttl;
        }
    }
}
