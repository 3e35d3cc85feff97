using System;
using System.Threading;
using SharedDesktop;
using Utilizr;
using Utilizr.Logging;

namespace Engine.Win
{
    /// <summary>
    /// Raises ScanDue when the scheduled scan in the settings comes due; it looks once a minute.
    /// </summary>
    public class ScanScheduler
    {
        private const string LogCat = "scan-scheduler";
        private readonly object _lock = new object();
        private readonly Timer _timer;

        public ScanScheduler()
        {
            _timer = new Timer(_ => CheckSchedule(DateTime.UtcNow), null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
        }

        public event Action<ScheduledScanType> ScanDue;

        /// <summary>
        /// Raises ScanDue when a whole interval has passed since the scheduled scan last came due, and counts the next
        /// interval from now. A schedule that has never come due counts from now. A scan is not due while nobody hears
        /// ScanDue.
        /// </summary>
        public void CheckSchedule(DateTime nowUtc)
        {
            ScheduledScanType due;
            lock (_lock)
            {
                if (ScanDue == null)
                    return;
                var settings = Loadable<SharedDesktop.Settings>.Instance;
                var last = settings.ScheduledScanLastDueUtc;
                if (settings.ScheduledScanInterval == ScheduledScanInterval.Never || (last != DateTime.MinValue && NextDue(last, settings.ScheduledScanInterval) > nowUtc))
                    return;
                settings.ScheduledScanLastDueUtc = nowUtc;
                settings.Save(nameof(CheckSchedule));
                if (last == DateTime.MinValue)
                    return;
                due = settings.ScheduledScanType;
            }
            Log.Info(LogCat, $"Scheduled {due} scan is due");
            ScanDue?.Invoke(due);
        }

        private static DateTime NextDue(DateTime last, ScheduledScanInterval interval)
        {
            switch (interval)
            {
                case ScheduledScanInterval.Daily:
                    return last.AddDays(1);
                case ScheduledScanInterval.Weekly:
                    return last.AddDays(7);
                case ScheduledScanInterval.BiWeekly:
                    return last.AddDays(14);
                default:
                    return last.AddMonths(1);
            }
        }
    }
}
