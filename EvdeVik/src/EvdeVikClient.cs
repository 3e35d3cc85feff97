/*
 * Extends RestClient to talk JSON to the hash-check service, and tracks a back-off window from its
 * replies. After every HashCheckRequest completes, a hook adds up the backoff values of all
 * returned items and moves BackoffUntil that many seconds ahead. Callers read ShouldBackoff to
 * decide whether to hold off.
 */
using System;
using System.Linq;
using Utilizr.Rest;

namespace EvdeVik
{
    public class EvdeVikClient : RestClient
    {
        public EvdeVikClientHeaders Headers { get; set; }
        public DateTime BackoffUntil { get; private set; }
        /// <summary>
        /// BackoffUntil starts at DateTime.MinValue, so this is false until a reply asks for a
        /// back-off.
        /// </summary>
        public bool ShouldBackoff { get => BackoffUntil > DateTime.UtcNow; }

        public EvdeVikClient(string serviceUrl, EvdeVikClientHeaders headers) : base(new JsonRestSerializer())
        {
            ServiceUrl = serviceUrl;
            Headers = headers;

            AddCustomRequestCompleteHook<HashCheckRequest, HashCheckResponse>((request, response) =>
            {
                // Items with backoff 30 and 15 give 45 seconds; a total of 0 leaves any earlier
                // window unchanged.
                var backoff = response.Data.Sum(i => i.Value.Backoff);
                if (backoff > 0)
                {
                    BackoffUntil = DateTime.UtcNow.AddSeconds(backoff);
                }
            });
        }
    }

    [Serializable]
    public class EvdeVikClientHeaders
    {
    	public string Email { get; set; }
    	public string UserId { get; set; }
    	public string DeviceId { get; set; }
    	public bool Paid { get; set; }
    	public bool ApcMax { get; set; }
    	public string Version { get; set; }
    	public string PlanName { get; set; }
    	public string OsVersion { get; set; } = Environment.OSVersion.ToString();
    	/// <summary>
    	/// Takes the first matching platform in the order Windows, Mac, Android, iOS, and otherwise
    	/// "Other".
    	/// </summary>
    	public string OsName { get; set; } = Utilizr.Info.Platform.IsWindows ? "Win" : Utilizr.Info.Platform.IsMac ? "Mac" : Utilizr.Info.Platform.IsAndroid ? "Android" : Utilizr.Info.Platform.IsIOS ? "iOS" : "Other";
    }
}
