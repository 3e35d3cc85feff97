// Stand-in for Utilizr.Logging (the maker's logging library): timestamped lines appended to one log file.
using System;
using System.IO;
using Utilizr.Info;

namespace Utilizr.Logging
{
    public enum LoggingLevel
    {
        LogEverything,
        Trace,
        Verbose,
        Debug,
        Hint,
        Info,
        Warning,
        Error,
        DEBUG = Debug,
        DebugLevel = Debug,
    }

    /// <summary>
    /// Where the log goes: AppInfo.LogDirectory/&lt;FileName&gt;.log unless Log.BasicConfigure named a file.
    /// </summary>
    public static class LogC
    {
        private static readonly object _lock = new object();
        private static StreamWriter _writer;
        private static string _path;
        private static string _fileName;

        // Lines still buffered are written when the process ends, Environment.Exit included.
        static LogC() => AppDomain.CurrentDomain.ProcessExit += (s, e) => Flush();

        public static string FileName
        {
            get => _fileName ?? AppInfo.AppName;
            set { lock (_lock) { _fileName = value; Close(); } }
        }

        internal static string ConfiguredPath
        {
            set { lock (_lock) { _path = value; Close(); } }
        }

        public static void Flush()
        {
            lock (_lock)
            {
                _writer?.Flush();
            }
        }

        internal static void Write(LoggingLevel level, string category, string message)
        {
            if (level < Log.Level)
                return;
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}]{(category == null ? "" : " [" + category + "]")} {message}";
            lock (_lock)
            {
                try
                {
                    if (_writer == null)
                    {
                        var path = _path ?? Path.Combine(AppInfo.LogDirectory, FileName + ".log");
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        _writer = new StreamWriter(path, true) { AutoFlush = false };
                    }
                    _writer.WriteLine(line);
                    if (level >= LoggingLevel.Warning)
                        _writer.Flush();
                }
                catch (IOException)
                {
                    // A log that can't be written must not stop the program.
                    Close();
                }
            }
        }

        private static void Close()
        {
            _writer?.Dispose();
            _writer = null;
        }
    }

    public static class Log
    {
        /// <summary>
        /// Lines below this level are not written; a program's debug switch lowers it to Debug.
        /// </summary>
        public static LoggingLevel Level { get; set; } = LoggingLevel.Info;

        /// <summary>
        /// The caller ("Type.Method"), written beside an exception to tell where it was caught.
        /// </summary>
        public static string Wrap() => Util.Stack.CallerInfo();

        public static void BasicConfigure(string logFilePath)
        {
            LogC.ConfiguredPath = logFilePath;
        }

        public static void Debug(string message) => LogC.Write(LoggingLevel.Debug, null, message);
        public static void Debug(string category, string format, params object[] args) => LogC.Write(LoggingLevel.Debug, category, Format(format, args));

        public static void Info(string message) => LogC.Write(LoggingLevel.Info, null, message);
        public static void Info(string category, string format, params object[] args) => LogC.Write(LoggingLevel.Info, category, Format(format, args));

        public static void Warning(string message) => LogC.Write(LoggingLevel.Warning, null, message);
        public static void Warning(string category, string format, params object[] args) => LogC.Write(LoggingLevel.Warning, category, Format(format, args));

        public static void Error(string message) => LogC.Write(LoggingLevel.Error, null, message);
        public static void Error(string category, string format, params object[] args) => LogC.Write(LoggingLevel.Error, category, Format(format, args));

        /// <summary>
        /// The level Error, for callers that pass it on as an exception's context.
        /// </summary>
        public static LoggingLevel Error() => LoggingLevel.Error;

        /// <summary>
        /// The context (a message, a type, a caller) is written beside the exception.
        /// </summary>
        public static void Exception(Exception ex, object context = null)
        {
            LogC.Write(LoggingLevel.Error, null, (context == null ? "" : context + ": ") + ex);
        }

        public static void Exception(Exception ex, string message, object context)
        {
            Exception(ex, message + " " + context);
        }

        public static void Exception(string message, Exception ex, object context)
        {
            Exception(ex, context + ": " + message);
        }

        public static void Exception(LoggingLevel level, Exception ex)
        {
            LogC.Write(level, null, ex.ToString());
        }

        public static void Exception(string category, Exception ex, string format = null, params object[] args)
        {
            Exception(LoggingLevel.Error, category, ex, format, args);
        }

        public static void Exception(LoggingLevel level, string category, Exception ex, string format = null, params object[] args)
        {
            LogC.Write(level, category, (format == null ? "" : Format(format, args) + ": ") + ex);
        }

        private static string Format(string format, object[] args)
        {
            if (args == null || args.Length == 0)
                return format;
            try
            {
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                return format + " " + string.Join(" ", args);
            }
        }
    }
}

namespace Utilizr
{
    /// <summary>
    /// Logging from an object, under its type's name as the category.
    /// </summary>
    public static class LogExtensions
    {
        public static void Info(this object owner, string message) => Logging.Log.Info(owner.GetType().Name, message);

        public static void Exception(this object owner, System.Exception ex, string message = null) => Logging.Log.Exception(owner.GetType().Name, ex, message);
    }
}
