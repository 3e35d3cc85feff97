// Stand-in for Mindscape.Raygun4Net.RaygunClient (the crash-reporting service's client): the service can't be reached
// from here, so a report goes to the trace output instead.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Mindscape.Raygun4Net
{
    public class RaygunClient
    {
        public RaygunClient(string apiKey)
        {
        }

        public string ApplicationVersion { get; set; }

        public void Send(Exception exception, IList<string> tags = null, IDictionary userCustomData = null)
        {
            var data = userCustomData?.Cast<DictionaryEntry>().Select(e => $"{e.Key}={e.Value}") ?? Enumerable.Empty<string>();
            Trace.TraceError($"Crash report ({ApplicationVersion}; {string.Join(", ", tags ?? new string[0])}): {exception}; {string.Join("; ", data)}");
        }
    }
}
