/*
 * Defines the hash-check POST. Its JSON body maps each SHA-256 to its file size in bytes, plus a
 * flag saying whether the client can upload files the service asks for. The reply is read as a
 * HashCheckResponse.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net;
using Utilizr.Rest;

namespace EvdeVik
{
    public class HashCheckRequest : AbstractRequest<HashCheckResponse>
    {
        [JsonProperty("hashes")]
        public Dictionary<string, long> Hashes { get; set; }
        [JsonProperty("allow_uploads")]
        public bool AllowUploads { get; set; }

        protected override int RequestTimeout => 5000;

        public HashCheckRequest() : this(new Dictionary<string, long>(), false)
        {

        }

        public override string Endpoint { get; } = "hash-check";
        public override RequestMethod Method { get; } = RequestMethod.Post;

        public HashCheckRequest(Dictionary<string, long> hashes, bool allowUploads) : base()
        {
            // The map is copied, so later changes to the caller's dictionary do not alter this
            // request, which EvdeVikHelper resends on each poll.
            Hashes = new Dictionary<string, long>(hashes);
            AllowUploads = allowUploads;
        }

        protected override void ApplyRequestSpecificHeaders(HttpWebRequest request)
        {
            base.ApplyRequestSpecificHeaders(request);
        }
    }
}
