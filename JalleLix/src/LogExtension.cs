/*
 * Maps the scanning library's logging levels onto Utilizr levels. Configuration is folded into
 * Warning, and any level not listed here maps to LogEverything instead of being dropped.
 */
using Utilizr.Logging;

namespace JalleLix
{
    public static class LogExtension
    {
        public static LoggingLevel ToUtilizrLevel(this Dalrotia.SavapiNET.LoggingLevel level)
        {
            switch (level)
            {
                case Dalrotia.SavapiNET.LoggingLevel.Debug:
                    return LoggingLevel.Debug;
                case Dalrotia.SavapiNET.LoggingLevel.Information:
                    return LoggingLevel.Info;
                case Dalrotia.SavapiNET.LoggingLevel.Configuration:
                case Dalrotia.SavapiNET.LoggingLevel.Warning:
                    return LoggingLevel.Warning;
                case Dalrotia.SavapiNET.LoggingLevel.Error:
                    return LoggingLevel.Error;
                default:
                    return LoggingLevel.LogEverything;
            }
        }
    }
}
