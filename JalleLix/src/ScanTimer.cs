/*
 * Measures how long a file scan and its named sub-steps take and, when a flag file exists in the
 * log directory, writes the timings to a rotating log. Each ScanTimer starts its overall scan
 * event on construction. Callers bracket sub-steps with StartEvent and EndEvent, then call
 * MarkScanComplete to stop the scan clock and emit a report. Whether logging is on is decided
 * once, in the static constructor, for every instance in the process.
 */
using Utilizr.Logging.Loggers;
using Utilizr.Info;
using System.IO;
using System.Collections.Generic;
using System;
using Utilizr.Logging;
using System.Linq;
using System.Text;

namespace JalleLix
{
    public class ScanTimer
    {
        internal static readonly string _logFlagPath;
        internal static readonly string _logPath;
        internal static readonly Logger _logger;

        public static bool LogToFile { get; }

        public string FilePath { get; set; }

        /// <summary>
        /// Logging is switched on by the flag file's presence alone. If logger setup throws after
        /// the flag is found, LogToFile stays true with no logger, which is why the report is
        /// written through _logger?.
        /// </summary>
        static ScanTimer()
        {
            _logFlagPath = Path.Combine(AppInfo.LogDirectory, "SCANNER_LOG");
            _logPath = Path.Combine(AppInfo.LogDirectory, "scan_time.log");
            LogToFile = false;

            try
            {
                LogToFile = File.Exists(_logFlagPath);
                if (LogToFile)
                {
                    _logger = new Logger("ScanTimer", LoggingLevel.Info, true);
                    // The log rolls over at 1024 * 1024 * 100 bytes, which is 100 MB.
                    _logger.Handlers.Add(new Utilizr.Logging.Handlers.RotatingFileHandler(_logPath, 1024 * 1024 * 100, 2));
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, nameof(_logger));
            }
        }

        /// <summary>
        /// Events are keyed by name, so starting an event under an existing name replaces it and
        /// discards the earlier timing.
        /// </summary>
        Dictionary<string, ScanTimerEvent> _events = new Dictionary<string, ScanTimerEvent>();
        public ScanTimer(string filePath)
        {
            FilePath = filePath;
            _events[ScanTimerEvents.SCAN] = new ScanTimerEvent(ScanTimerEvents.SCAN, this);
        }

        public void StartEvent(string eventName)
        {
            _events[eventName] = new ScanTimerEvent(eventName, this);
        }

        public void EndEvent(string eventName)
        {
            // Ending an event that was never started is silently ignored, and ending one twice
            // keeps the first end time.
            if (!_events.TryGetValue(eventName, out var timerEvent))
                return;

            timerEvent.MarkComplete();
        }

        /// <summary>
        /// Once the scan event is complete a second call returns early, so each timer logs its
        /// report at most once. Sub-events left unfinished are reported as 0ms.
        /// </summary>
        public void MarkScanComplete()
        {
            if (_events.TryGetValue(ScanTimerEvents.SCAN, out var scanEvent))
            {
                if (scanEvent.Complete)
                    return;

                scanEvent.MarkComplete();
            }

            if (!LogToFile)
                return;

            StringBuilder sb = new StringBuilder();

            sb.AppendLine($"File: {FilePath} {Environment.NewLine}----------------{Environment.NewLine}Total Scan Time: {_events[ScanTimerEvents.SCAN].TimeSpent.TotalMilliseconds}ms");

            // Example: a sub-event started at time t and ended 15 ms later adds the line "name:
            // 15ms" under the total.
            foreach (var item in _events.Where((i) => { return i.Key != ScanTimerEvents.SCAN; }))
                sb.AppendLine($"{item.Key}: {item.Value.TimeSpent.TotalMilliseconds}ms");

            _logger?.Info(sb.ToString());
        }
    }

    public class ScanTimerEvent
    {
        private ScanTimer _scanTimer;
        public bool Complete { get; private set; }
        public DateTime EventStartTime { get; set; }
        public DateTime EventEndTime { get; set; }
        /// <summary>
        /// Zero until MarkComplete runs, so an unfinished event never reports a partial duration.
        /// </summary>
        public TimeSpan TimeSpent => Complete ? EventEndTime - EventStartTime : TimeSpan.Zero;
        public string EventName { get; private set; }


        internal ScanTimerEvent(string eventName, ScanTimer scanTimer)
        {
            EventName = eventName;
            _scanTimer = scanTimer;
            EventStartTime = DateTime.UtcNow;
        }

        internal void MarkComplete()
        {
            if (Complete)
                return;

            EventEndTime = DateTime.UtcNow;
            Complete = true;
        }
    }
}
