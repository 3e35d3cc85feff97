// Stand-in for Utilizr.Util.ProgressEstimator (the maker's): estimates a job's progress (0 to 1) from the time its
// steps are expected to take. While it runs, the percent grows with the time spent in the current step, up to nearly
// the step's end; SegmentDone moves on to the next step, Finished stops it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Utilizr.Util
{
    public class ProgressEstimator : INotifyPropertyChanged
    {
        private const int TickMs = 100;
        /// <summary>
        /// How far into a step the estimate goes before the step is reported done.
        /// </summary>
        private const double StepCeiling = 0.95;

        private readonly object _lock = new object();
        private readonly Stopwatch _segmentTime = new Stopwatch();
        private Timer _timer;
        private double _percent;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler PercentChanged;

        public ProgressEstimator(ProgressEstimatorSegment segment) : this(new[] { segment }) { }

        public ProgressEstimator(IEnumerable<ProgressEstimatorSegment> segments)
        {
            Segments = segments.ToList();
        }

        public ProgressEstimator(params ProgressEstimatorSegment[] segments) : this((IEnumerable<ProgressEstimatorSegment>)segments) { }

        public List<ProgressEstimatorSegment> Segments { get; }

        public int CurrentSegmentIndex { get; private set; }

        public double TotalEstimatedTime => Segments.Sum(s => s.ExpectedMs);

        public double Percent
        {
            get => _percent;
            protected set
            {
                if (_percent == value)
                    return;
                _percent = value;
                OnPropertyChanged();
                PercentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void ClearSegments() => Segments.Clear();

        public void AddSegments(params ProgressEstimatorSegment[] segments) => Segments.AddRange(segments);

        public void AddSegments(IEnumerable<ProgressEstimatorSegment> segments) => Segments.AddRange(segments);

        /// <summary>
        /// Starts from the first step at 0.
        /// </summary>
        public void Start()
        {
            lock (_lock)
            {
                CurrentSegmentIndex = 0;
                Percent = 0;
                _segmentTime.Restart();
                _timer?.Dispose();
                _timer = new Timer(_ => Tick(), null, TickMs, TickMs);
            }
        }

        public void Pause()
        {
            lock (_lock)
                _segmentTime.Stop();
        }

        public void Resume()
        {
            lock (_lock)
                _segmentTime.Start();
        }

        /// <summary>
        /// The current step is done: the estimate stands at its end and the next step begins.
        /// </summary>
        public void SegmentDone()
        {
            lock (_lock)
            {
                Percent = Math.Max(Percent, Estimate(CurrentSegmentIndex + 1, 0));
                CurrentSegmentIndex++;
                if (_segmentTime.IsRunning)
                    _segmentTime.Restart();
                else
                    _segmentTime.Reset();
            }
        }

        /// <summary>
        /// Stops estimating; with success set, the percent goes to 1.
        /// </summary>
        public void Finished(bool success = false)
        {
            lock (_lock)
            {
                _timer?.Dispose();
                _timer = null;
                _segmentTime.Stop();
                if (success)
                    Percent = 1;
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Tick()
        {
            lock (_lock)
            {
                if (_timer == null || !_segmentTime.IsRunning || CurrentSegmentIndex >= Segments.Count)
                    return;
                var step = Segments[CurrentSegmentIndex].ExpectedMs;
                var estimate = Estimate(CurrentSegmentIndex, Math.Min(_segmentTime.ElapsedMilliseconds, step * StepCeiling));
                if (estimate > Percent)
                    Percent = estimate;
            }
        }

        /// <summary>
        /// The share of the whole job done once the steps before the given one and the given time in it are done.
        /// </summary>
        private double Estimate(int segmentIndex, double msIntoSegment)
        {
            var total = TotalEstimatedTime;
            if (total <= 0)
                return segmentIndex >= Segments.Count ? 1 : 0;
            return Math.Min(1, (Segments.Take(segmentIndex).Sum(s => s.ExpectedMs) + msIntoSegment) / total);
        }
    }
}
