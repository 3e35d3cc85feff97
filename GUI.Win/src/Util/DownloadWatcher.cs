using System;
using System.IO;
using Utilizr.Logging;
using Utilizr.Windows;

namespace GUI.Win.Util
{
    /// <summary>
    /// Tells when a download lands in the user's Downloads folder: a file made there, or renamed there from a browser's
    /// partial download (.crdownload, .part, .partial, .tmp, .download), which are not downloads yet.
    /// </summary>
    public class DownloadWatcher
    {
        private const string LogCat = "download-watcher";
        private static readonly string[] PartialExtensions = { ".crdownload", ".part", ".partial", ".tmp", ".download" };
        private readonly object _lock = new object();
        private FileSystemWatcher _watcher;

        public event EventHandler FileDownloaded;

        /// <summary>
        /// Starts watching the Downloads folder; nothing when it is watched already or there is none.
        /// </summary>
        public void StartWatching()
        {
            lock (_lock)
            {
                if (_watcher != null)
                    return;
                var folder = KnownFolders.SafeGetDownloadsFolder();
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                {
                    Log.Info(LogCat, "No Downloads folder to watch: " + folder);
                    return;
                }
                _watcher = new FileSystemWatcher(folder) { IncludeSubdirectories = false, NotifyFilter = NotifyFilters.FileName };
                _watcher.Created += (s, e) => Landed(e.FullPath);
                _watcher.Renamed += (s, e) => Landed(e.FullPath);
                _watcher.EnableRaisingEvents = true;
                Log.Info(LogCat, "Watching " + folder);
            }
        }

        public void StopWatching()
        {
            lock (_lock)
            {
                _watcher?.Dispose();
                _watcher = null;
            }
        }

        private void Landed(string path)
        {
            if (Array.IndexOf(PartialExtensions, Path.GetExtension(path).ToLowerInvariant()) >= 0)
                return;
            FileDownloaded?.Invoke(this, EventArgs.Empty);
        }
    }
}
