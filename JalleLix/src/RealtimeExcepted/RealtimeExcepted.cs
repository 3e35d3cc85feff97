using System.Collections.Generic;
using System.Linq;

namespace JalleLix.RealtimeExcepted
{
    /// <summary>
    /// One path or process the realtime scanner leaves alone.
    /// </summary>
    public class ExceptedEntry
    {
        public string Path { get; }

        private ExceptedEntry(string path)
        {
            Path = path;
        }

        /// <summary>
        /// The exception string holds only the path, so whether it is a file (or set by the user) changes nothing.
        /// </summary>
        public static ExceptedEntry AbsoluteEntry(string path, bool isFile) => new ExceptedEntry(path);

        public static ExceptedEntry ProcessEntry(string path, bool userSet) => new ExceptedEntry(path);
    }

    /// <summary>
    /// Builds the realtime scanner's exception string (entries joined by ';') and keeps the entries it was built from.
    /// </summary>
    public abstract class RealtimeExceptedBuilder
    {
        public List<ExceptedEntry> CurrentEntries { get; private set; } = new List<ExceptedEntry>();

        public string ExceptedString { get; private set; } = string.Empty;

        public string GenerateExceptedString(List<ExceptedEntry> entries)
        {
            ExceptedString = string.Join(";", entries.Select(e => e.Path));
            CurrentEntries = entries.ToList();
            return ExceptedString;
        }
    }

    public class RealtimeExceptedPathBuilder : RealtimeExceptedBuilder
    {
    }

    public class RealtimeExceptedProcessBuilder : RealtimeExceptedBuilder
    {
    }
}
