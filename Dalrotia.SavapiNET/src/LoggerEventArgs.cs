using System;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// Represents the event arguments supplied when a log message is to be printed.
    /// </summary>
    public class LoggerEventArgs : EventArgs
    {
        /// <summary>
        /// The message that is to be logged.
        /// </summary>
        public string LogMessage { get; private set; }

        /// <summary>
        /// The log level of the message.
        /// </summary>
        public LoggingLevel LogLevel { get; private set; }

        public LoggerEventArgs(LoggingLevel logLevel, string logMessage)
        {
            LogLevel = logLevel;
            LogMessage = logMessage;
        }
    }
}
