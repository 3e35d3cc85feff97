// Stand-in for Utilizr.Logging.Loggers.Logger (the maker's logging library): a logger object handed to a component.
using System;
using System.Collections.Generic;
using Utilizr.Logging.Handlers;

namespace Utilizr.Logging.Loggers
{
    /// <summary>
    /// Writes messages at or above its level, under its name, to its handlers and, when it propagates, to the
    /// program's log (see Log).
    /// </summary>
    public class Logger
    {
        private readonly string _name;
        private readonly LoggingLevel _level;
        private readonly bool _propagate;

        public Logger(string name, LoggingLevel level = LoggingLevel.LogEverything, bool propagate = true)
        {
            _name = name;
            _level = level;
            _propagate = propagate;
        }

        public List<RotatingFileHandler> Handlers { get; } = new List<RotatingFileHandler>();

        public void Info(string message) => Write(LoggingLevel.Info, null, message);

        public void Info(string category, string message) => Write(LoggingLevel.Info, category, message);

        public void Warning(string message) => Write(LoggingLevel.Warning, null, message);

        public void Error(string message) => Write(LoggingLevel.Error, null, message);

        public void Exception(Exception ex, string message = null) => Write(LoggingLevel.Error, null, (message == null ? "" : message + ": ") + ex);

        private void Write(LoggingLevel level, string category, string message)
        {
            if (level < _level)
                return;
            category = category == null ? _name : _name == null ? category : _name + "/" + category;
            if (_propagate)
                LogC.Write(level, category, message);
            foreach (var handler in Handlers.ToArray())
                handler.Write($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] [{category}] {message}");
        }
    }
}
