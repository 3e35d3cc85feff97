// Stand-in for the URL-filter client library's event arguments (webshield.client.RestApi, which the GUI's
// NotificationHelper imports): a request the filter blocked or warned of, with the members the GUI reads.
using System;

namespace webshield.client.RestApi
{
    /// <summary>
    /// A site the web shield blocked or warned about, and the process that asked for it.
    /// </summary>
    public class UrlEventArgs : EventArgs
    {
        public string Host { get; set; }
        public string Address { get; set; }
        public int Port { get; set; }
        public string Category { get; set; }
        public bool IsWarning { get; set; }
        public int ProcessId { get; set; }
        public string ProcessName { get; set; }
        public string ProcessPath { get; set; }
    }
}
