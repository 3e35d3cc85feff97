/*
 * Enumerations used by requests: whether usage starts or stops, which usage action is meant, and a
 * key type whose members carry JSON names.
 */
using Newtonsoft.Json;

namespace CyleRia.Api.Requests
{
    public enum UsageStatus
    {
        /// <summary>
        /// Being 0, start is what an unset UsageStatus holds.
        /// </summary>
        start = 0,
        stop = 1
    }

    public enum UsageAction
    {
        /// <summary>
        /// The zero member, so a default UsageAction reads as NONE.
        /// </summary>
        NONE = 0,
        av = 1,
        startup_items = 2,
        uninstall_applications = 3,
        duplicates = 4,
        junk = 5,
        definition = 6,
        totalscan = 7,
        browser_scan = 8
    }

    public enum KeyType
    {
        [JsonProperty("Windows")]
        Windows = 1,
        [JsonProperty("WindowsApc")]
        WindowsApc = 2,
        [JsonProperty("Mac")]
        Mac = 3,
        [JsonProperty("MacApc")]
        MacApc = 4,
        [JsonProperty("WindowsRedmediation")]
        WindowsRemediation = 5
    }


}
