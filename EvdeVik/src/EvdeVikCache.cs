/*
 * Caches hash-check verdicts by SHA-256 in a PersistentDictionary named "apccache", so repeat
 * scans of the same content skip the network. EvdeVikHelper calls TryGetItem before each lookup
 * and Insert after each verdict it keeps. Expired items are removed only when a lookup finds them.
 * Every failure in the store is logged and swallowed, so a broken cache shows up as misses rather
 * than exceptions.
 */
using System;
using Utilizr;
using Utilizr.Collections;
using Utilizr.Conversion;
using Utilizr.Logging;

namespace EvdeVik
{
    public class EvdeVikCache
    {
        private PersistentDictionary<EvdeVikCacheItem> _dict;

        public EvdeVikCache()
        {
            try
            {
                _dict = new PersistentDictionary<EvdeVikCacheItem>("apccache", false);
            }
            catch (Exception ex)
            {
                Log.Exception("apccache", ex);
                // If opening the store throws, construction is tried once more with the second
                // argument true; if that also throws, _dict stays null.
                try
                {
                    _dict = new PersistentDictionary<EvdeVikCacheItem>("apccache", true);
                }
                catch (Exception ex2)
                {
                    Log.Exception("apccache", ex2);
                }
            }
        }

        public bool TryGetItem(string sha256, out EvdeVikCacheItem cacheItem)
        {
            // A null store, left by a failed constructor, reports a miss.
            if (_dict == null)
            {
                cacheItem = null;
                return false;
            }
            EvdeVikCacheItem item = null;
            try
            {
                _dict.TryGetValue(sha256, out item);
                if (item != null)
                {
                    // An expired item is deleted on read and reported as a miss, so the caller
                    // queries the service again.
                    if (item.IsExpired)
                    {
                        _dict.Remove(sha256);
                        item = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception("apccache", ex);
            }
            cacheItem = item;
            
            return item != null;
        }

        public void Insert(EvdeVikCacheItem cacheItem)
        {
            try
            {
                // With a null store this throws inside the try and is only logged, like any other
                // Add failure.
                _dict.Add(cacheItem.Sha256, cacheItem);
            }
            catch (Exception ex)
            {
                Log.Exception("apccache", ex);
            }
        }
    }


    [Serializable]
    public class EvdeVikCacheItem
    {
        [Newtonsoft.Json.JsonProperty("sha256")]
        public string Sha256 { get; set; }
        [Newtonsoft.Json.JsonProperty("malwareName")]
        public string MalwareName { get; set; }
        [Newtonsoft.Json.JsonProperty("expires")]
        public int Expires { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public bool IsExpired { get => DateTime.UtcNow.ToUnixTimestamp(DateTimeKind.Utc) > Expires; }
        [Newtonsoft.Json.JsonIgnore]
        public bool IsMalware { get => MalwareName.IsNotNullOrEmpty(); }
    }
}
