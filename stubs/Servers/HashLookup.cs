// Stand-in for the hash-lookup cloud: POST /hash-check answers verdicts; POST /upload takes a sample to judge.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Security.Servers
{
    /// <summary>
    /// Knows the hashes it was told of and the samples uploaded to it, which it judges by the scan engine stand-in's
    /// signatures (stubs/native/savapi/signatures.vdf). A hash it does not know is answered "UPLOAD" when the client
    /// allows uploads, else "OK" and not known; an uploaded sample is "IN_PROGRESS" once, then judged.
    /// </summary>
    public sealed class HashLookup : IService
    {
        private const string ApiKeyHeader = "X-DALROTIA-APIKEY";
        /// <summary>
        /// Seconds a verdict may be kept, and seconds between polls of a sample being analysed.
        /// </summary>
        private const long VerdictTtl = 3600, PollTtl = 2;
        private readonly Dictionary<string, string> _verdicts = new Dictionary<string, string>();
        private readonly HashSet<string> _analysing = new HashSet<string>();
        private readonly (string Name, byte[] Bytes)[] _signatures = Signatures().ToArray();
        private int _hashChecks;

        /// <summary>
        /// The hash-check requests answered so far.
        /// </summary>
        public int HashChecks => _hashChecks;

        /// <summary>
        /// Seconds every answer asks the client to back off; 0 asks nothing.
        /// </summary>
        public long Backoff { get; set; }

        /// <summary>
        /// Tells the cloud a file's verdict: the detection's name, or null for a clean file.
        /// </summary>
        public void Tell(string sha256, string detectionName)
        {
            lock (_verdicts)
                _verdicts[sha256.ToLowerInvariant()] = detectionName ?? "";
        }

        public bool Handle(Exchange exchange)
        {
            if (exchange.Method == "POST" && exchange.Path == "/hash-check")
                Check(exchange);
            else if (exchange.Method == "POST" && exchange.Path == "/upload")
                Upload(exchange);
            else
                return false;
            return true;
        }

        /// <summary>
        /// {"hashes":{sha256:size},"allow_uploads":bool} is answered {"data":{sha256:{status,det_name,known,upload_to,ttl,backoff}}}.
        /// </summary>
        private void Check(Exchange exchange)
        {
            Interlocked.Increment(ref _hashChecks);
            var allowUploads = (bool?)exchange.Body["allow_uploads"] ?? false;
            var data = new JObject();
            lock (_verdicts)
            {
                foreach (var hash in ((JObject)exchange.Body["hashes"])?.Properties() ?? Enumerable.Empty<JProperty>())
                {
                    var sha = hash.Name.ToLowerInvariant();
                    var item = new JObject { ["backoff"] = Backoff, ["ttl"] = PollTtl, ["known"] = false, ["status"] = "OK" };
                    if (_analysing.Remove(sha))
                        item["status"] = "IN_PROGRESS";
                    else if (_verdicts.TryGetValue(sha, out var name))
                    {
                        item["known"] = true;
                        item["ttl"] = VerdictTtl;
                        item["det_name"] = name;
                    }
                    else if (allowUploads)
                    {
                        item["status"] = "UPLOAD";
                        item["upload_to"] = new Uri(exchange.Request.Url, "/upload").ToString();
                    }
                    data[hash.Name] = item;
                }
            }
            exchange.Reply(200, new { data });
        }

        /// <summary>
        /// A multipart form with the sample as "file" and JSON "params", sent with the API key header.
        /// </summary>
        private void Upload(Exchange exchange)
        {
            if (string.IsNullOrEmpty(exchange.Header(ApiKeyHeader)))
            {
                exchange.Reply(401, new { error = "API key missing" });
                return;
            }
            var parts = Parts(exchange);
            if (!parts.TryGetValue("file", out var sample) || !parts.ContainsKey("params"))
            {
                exchange.Reply(400, new { error = "file and params are required" });
                return;
            }

            string sha;
            using (var sha256 = System.Security.Cryptography.SHA256.Create())
                sha = string.Concat(sha256.ComputeHash(sample).Select(b => b.ToString("x2")));
            lock (_verdicts)
            {
                _verdicts[sha] = _signatures.FirstOrDefault(s => IndexOf(sample, s.Bytes, 0) >= 0).Name ?? "";
                _analysing.Add(sha);
            }
            exchange.Reply(200, new { sha256 = sha });
        }

        private static Dictionary<string, byte[]> Parts(Exchange exchange)
        {
            var parts = new Dictionary<string, byte[]>();
            var boundary = Regex.Match(exchange.Request.ContentType ?? "", "boundary=\"?([^\";]+)").Groups[1].Value;
            var body = new MemoryStream();
            body.Write(new byte[] { 13, 10 }, 0, 2);
            exchange.Request.InputStream.CopyTo(body);
            var data = body.ToArray();
            var separator = Encoding.ASCII.GetBytes("\r\n--" + boundary);
            var headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
            for (var at = IndexOf(data, separator, 0); boundary.Length > 0 && at >= 0;)
            {
                var start = at + separator.Length;
                var next = IndexOf(data, separator, start);
                var content = IndexOf(data, headerEnd, start);
                if (next < 0 || content < 0 || content > next)
                    break;
                var name = Regex.Match(Encoding.UTF8.GetString(data, start, content - start), "name=\"([^\"]*)\"").Groups[1].Value;
                parts[name] = new byte[next - content - headerEnd.Length];
                Array.Copy(data, content + headerEnd.Length, parts[name], 0, parts[name].Length);
                at = next;
            }
            return parts;
        }

        /// <summary>
        /// The "&lt;name&gt; &lt;bytes in hex&gt;" lines of the engine stand-in's signature file.
        /// </summary>
        private static IEnumerable<(string Name, byte[] Bytes)> Signatures()
        {
            foreach (var fields in StandInServer.ReadData("signatures.vdf").Split('\n').Select(line => line.Trim().Split(' ')))
            {
                if (fields.Length == 2 && !fields[0].StartsWith("#") && fields[0] != "version" && fields[0] != "date")
                    yield return (fields[0], Enumerable.Range(0, fields[1].Length / 2).Select(i => Convert.ToByte(fields[1].Substring(i * 2, 2), 16)).ToArray());
            }
        }

        private static int IndexOf(byte[] data, byte[] value, int from)
        {
            for (var i = from; i <= data.Length - value.Length; i++)
            {
                var j = 0;
                while (j < value.Length && data[i + j] == value[j])
                    j++;
                if (j == value.Length)
                    return i;
            }
            return -1;
        }
    }
}
