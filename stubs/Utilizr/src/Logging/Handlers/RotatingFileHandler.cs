// Stand-in for Utilizr.Logging.Handlers.RotatingFileHandler (the maker's logging library): a log file of its own.
using System.IO;

namespace Utilizr.Logging.Handlers
{
    /// <summary>
    /// Appends lines to its file; past maxBytes the file becomes file.1 (file.1 becomes file.2 ...), keeping
    /// backupCount old files.
    /// </summary>
    public class RotatingFileHandler
    {
        private readonly object _lock = new object();
        private readonly string _path;
        private readonly long _maxBytes;
        private readonly int _backupCount;

        public RotatingFileHandler(string path, long maxBytes = 10 * 1024 * 1024, int backupCount = 1)
        {
            _path = path;
            _maxBytes = maxBytes;
            _backupCount = backupCount;
        }

        internal void Write(string line)
        {
            lock (_lock)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_path));
                    if (File.Exists(_path) && new FileInfo(_path).Length > _maxBytes)
                    {
                        for (var i = _backupCount; i > 0; i--)
                        {
                            var older = i == 1 ? _path : _path + "." + (i - 1);
                            File.Delete(_path + "." + i);
                            if (File.Exists(older))
                                File.Move(older, _path + "." + i);
                        }
                    }
                    File.AppendAllText(_path, line + System.Environment.NewLine);
                }
                catch (IOException)
                {
                    // A log that can't be written must not stop the program.
                }
            }
        }
    }
}
