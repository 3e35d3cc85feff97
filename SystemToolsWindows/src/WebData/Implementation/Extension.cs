using System.Collections.Generic;

namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// A browser extension found in a profile.
    /// </summary>
    public class Extension
    {
        public string Name { get; set; }
        public string ID { get; set; }
        public bool Enabled { get; set; }
        public string Location { get; set; }
        public List<string> DomainsAffected { get; set; }
    }
}
