/*
 * Maps the hash-check reply, whose data keys are the SHA-256 values sent, each with a verdict
 * item. EvdeVikHelper reads det_name, status (OK, UPLOAD or IN_PROGRESS), ttl in seconds and
 * upload_to. EvdeVikClient sums backoff across all items.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Utilizr;

namespace EvdeVik
{
    public class HashCheckResponse
    {
        [JsonProperty("data")]
        public Dictionary<string, HashCheckResponseItem> Data { get; set; }
        [JsonProperty("errors")]
        public string Errors { get; set; }
    }

    public class HashCheckResponseItem
    {
        [JsonProperty("cat")]
        public int Category { get; set; }
        [JsonProperty("det_name")]
        public string MalwareName { get; set; }
        /// <summary>
        /// True whenever det_name is non-empty, whatever the status says.
        /// </summary>
        public bool HasDetection { get { return MalwareName.IsNotNullOrEmpty(); } }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("known")]
        public bool Known { get; set; }
        [JsonProperty("upload_to")]
        public string UploadTo { get; set; }
        [JsonProperty("ttl")]
        public long Ttl { get; set; }
        [JsonProperty("backoff")]
        public long Backoff { get; set; }
        [JsonProperty("errors")]
        public string Errors { get; set; }
    }
}
