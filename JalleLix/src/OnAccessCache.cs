/*
 * Keeps a persistent record of the action chosen for each file, keyed by lowercased path, and
 * decides whether a file recorded with action None still counts as whitelisted. All dictionary
 * access is serialized through LOCK. IsWhitelisted accepts a cached entry only if two checks pass:
 * the file's current creation time, as a Unix timestamp, must equal the stored one, and the MD5 of
 * its first 1024 bytes must equal the stored hash. Any exception along the way yields false.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Utilizr.Conversion;
using Utilizr.Collections;
using Utilizr.Crypto;
using Utilizr.FileSystem;
using Utilizr.Logging;
using Utilizr.Windows;
using static caa.cca;

namespace JalleLix
{
    public static class OnAccessCache
    {
        static OnAccessCache()
        {
            _cachedUserActions = new PersistentDictionary<OnAccessCacheItem>(ds(), false);
        }
        private static PersistentDictionary<OnAccessCacheItem> _cachedUserActions;
        private static object LOCK = new object();

        public static void SetCachedAction(OnAccessCacheItem cacheItem)
        {
            lock (LOCK)
            {
                // Keys are lowercased here and in TryGetCachedAction so lookups ignore case; a
                // later item for the same path replaces the earlier one.
                _cachedUserActions[cacheItem.FilePath.ToLower()] = cacheItem;
            }
        }
        
        public static bool TryGetCachedAction(string path, out OnAccessCacheItem cacheItem)
        {
            lock (LOCK)
            {
                if (_cachedUserActions.TryGetValue(path.ToLower(), out cacheItem)) return true;
            }

            return false;
        }

        public static void PurgeAll()
        {
            lock (LOCK)
            {
                _cachedUserActions.Clear();
            }
        }

        // These cached items could be out of date, so grab the file path, stat the file, and verify we still
        // have the same file on disk.
        public static bool IsWhitelisted(string filePath)
        {
            bool whitelisted = false;
            try
            {
                if (!TryGetCachedAction(filePath, out var item))
                {
                    return false;
                }

                // Only the action None whitelists a file; a null item yields false.
                whitelisted = item?.ActionToTake == JDIScanAction.None;
                if (!whitelisted) return false;
                
                // If the file attributes cannot be read, whitelisted stays true from the previous
                // step, only a warning is logged, and the hash check still decides.
                if (Win32.GetFileAttributesEx(PathHelper.UncFullPathIfNeeded(filePath), Win32.GET_FILEEX_INFO_LEVELS.GetFileExInfoStandard, out var info))
                {
                    whitelisted = FileSystem.ToDateTime(info.ftCreationTime, DateTimeKind.Utc).ToUnixTimestamp(DateTimeKind.Utc) == item.CreationTimestamp;
                }
                else
                {
                    Log.Warning(dT(), dt() + filePath + dU());
                }

                if (!whitelisted) return false;
                // The buffer is always 1024 bytes; any part a short file does not fill stays zero
                // and is still hashed.
                var firstKiloBytes = new byte[1024];
                using (var fs = File.OpenRead(filePath))
                {
                    fs.Read(firstKiloBytes, 0, 1024);
                }

                whitelisted = Hash.MD5(firstKiloBytes) == item.Md51k;
                Console.WriteLine(du() + filePath + dV());
                return whitelisted;
            }
            catch (Exception ex)
            {
                Log.Exception(dT(), ex, b());
                return false;
            }
        }
    }

    /// <summary>
    /// JSON names are fixed by JsonProperty; FilePath and Md51k have private setters and are
    /// otherwise set only through the constructor. CreationTimestamp holds Unix seconds as an int.
    /// </summary>
    [Serializable]
    public class OnAccessCacheItem
    {
        [JsonProperty("filePath")]
        public string FilePath { get; private set; }

        [JsonProperty("md51k")]
        public string Md51k { get; private set; }

        [JsonProperty("creationTimestamp")]
        public int CreationTimestamp { get; set; }

        [JsonProperty("actionToTake")]
        public JDIScanAction ActionToTake { get; set; }

        public OnAccessCacheItem(string filePath, string md51k, int creationTime, JDIScanAction actionToTake)
        {
            FilePath = filePath;
            Md51k = md51k;
            CreationTimestamp = creationTime;
            ActionToTake = actionToTake;
        }
    }
}
