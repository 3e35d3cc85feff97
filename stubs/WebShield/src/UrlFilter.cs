// Stand-in for the web shield's URL-filter driver (through its client library): it keeps the state it is set to (on or
// off, the block flags, the definitions' update interval, the logging and the domains allowed) and, while on, judges
// each request handed to it as the driver would against the bad domains listed in bad-domains.txt beside it, raising
// UrlBlocked or UrlWarning for the requests it stops or warns of.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using webshield.client.RestApi;

namespace webshield.client
{
    public static class UrlFilter
    {
        private static readonly HashSet<string> _whitelist = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Each listed domain and its category.
        /// </summary>
        private static readonly Lazy<Dictionary<string, string>> _badDomains = new Lazy<Dictionary<string, string>>(() =>
            File.ReadAllLines(Path.Combine(Path.GetDirectoryName(typeof(UrlFilter).Assembly.Location), "bad-domains.txt"))
                .Select(l => l.Trim())
                .Where(l => l.Length > 0 && !l.StartsWith("#"))
                .Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .ToDictionary(f => f[0], f => f[1], StringComparer.OrdinalIgnoreCase));

        public static event EventHandler<UrlEventArgs> UrlBlocked;

        public static event EventHandler<UrlEventArgs> UrlWarning;

        public static bool IsEnabled { get; private set; }

        public static bool BlockLowTrust { get; set; }

        public static bool BlockCrypto { get; set; }

        public static long DefinitionsUpdateFrequency { get; set; }

        public static bool VerboseLogging { get; set; }

        public static void Start() => IsEnabled = true;

        public static void Stop() => IsEnabled = false;

        /// <summary>
        /// A request for host (at address and port) by the process processId, as the driver hands each one on: false when
        /// it is blocked. Nothing is judged while the filter is off or for an allowed domain (or its subdomains).
        /// </summary>
        public static bool OnRequest(string host, string address, int port, int processId)
        {
            lock (_whitelist)
            {
                if (!IsEnabled || Domains(host).Any(_whitelist.Contains))
                    return true;
            }
            var listed = Domains(host).FirstOrDefault(_badDomains.Value.ContainsKey);
            if (listed == null)
                return true;
            var category = _badDomains.Value[listed];
            var block = category == "lowtrust" ? BlockLowTrust : category == "crypto" ? BlockCrypto : true;
            var e = new UrlEventArgs
            {
                Host = host, Address = address, Port = port, Category = category, IsWarning = !block, ProcessId = processId,
                ProcessName = ProcessName(processId)
            };
            (block ? UrlBlocked : UrlWarning)?.Invoke(null, e);
            return !block;
        }

        /// <summary>
        /// The host and each domain above it.
        /// </summary>
        private static IEnumerable<string> Domains(string host)
        {
            for (var domain = host; domain.Length > 0; domain = domain.Contains(".") ? domain.Substring(domain.IndexOf('.') + 1) : "")
                yield return domain;
        }

        private static string ProcessName(int processId)
        {
            try
            {
                using (var process = Process.GetProcessById(processId))
                    return process.ProcessName;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        public static List<string> Whitelist()
        {
            lock (_whitelist)
                return _whitelist.OrderBy(d => d).ToList();
        }

        /// <summary>
        /// False when the domain was already allowed.
        /// </summary>
        public static bool AllowDomain(string domain)
        {
            lock (_whitelist)
                return _whitelist.Add(domain);
        }

        /// <summary>
        /// False when the domain was not allowed.
        /// </summary>
        public static bool DisallowDomain(string domain)
        {
            lock (_whitelist)
                return _whitelist.Remove(domain);
        }
    }
}
