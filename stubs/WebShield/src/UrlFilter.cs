// Stand-in for the web shield's URL-filter driver (through its client library): no traffic passes through a filter
// here, so it only keeps the state it is set to (on or off, the block flags, the definitions' update interval, the
// logging and the domains allowed) and answers from it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace webshield.client
{
    public static class UrlFilter
    {
        private static readonly HashSet<string> _whitelist = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public static bool IsEnabled { get; private set; }

        public static bool BlockLowTrust { get; set; }

        public static bool BlockCrypto { get; set; }

        public static long DefinitionsUpdateFrequency { get; set; }

        public static bool VerboseLogging { get; set; }

        public static void Start() => IsEnabled = true;

        public static void Stop() => IsEnabled = false;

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
