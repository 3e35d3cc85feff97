/*
 * Decides whether a path lies under one of the configured folder prefixes and, when extensions are
 * configured, ends in one of them; all comparisons are done in lowercase.
 */
using System;
using System.Linq;
using Utilizr.FileSystem;

namespace JalleLix
{
    public class NotificationFilter
    {
        private string[] _extensionFilter;
        private string[] _pathFilter;

        public NotificationFilter(string[] pathFilter, string[] extensionFilter)
        {
            _pathFilter = pathFilter.Select(i => i.ToLowerInvariant()).ToArray();
            // Dots at either end are trimmed, so ".EXE" and "exe" both become "exe".
            _extensionFilter = extensionFilter.Select(i => i.Trim('.').ToLowerInvariant()).ToArray();
        }

        public bool IsMatch(string path)
        {
            path = path.ToLowerInvariant();
            var extension = System.IO.Path.GetExtension(path).Trim('.');
            var dir = PathHelper.GetDirectoryName(path);
            // A path with no directory skips the folder check. The prefix test is plain
            // StartsWith, so the prefix "c:\data" also matches "c:\database\x.txt".
            if (dir != null && !_pathFilter.Any(i => dir.StartsWith(i)))
            {
                return false;
            }

            // An empty extension list accepts every extension.
            if (_extensionFilter.Length > 0 && _extensionFilter.All(i => i != extension))
            {
                return false;
            }

            return true;
        }
    }
}
