/*
 * Extends ProgressEstimator with blocking animations that push Percent along a quartic curve,
 * either to completion or to the end of the current segment. Both animation methods spin on the
 * calling thread until Percent reaches its target. Each pass goes through one shared RateLimiter,
 * so the caller is held for about the length of the animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utilizr;
using Utilizr.Async;
using Utilizr.Util;

namespace GUI.Win.Util
{
    public class SSProgressEstimator : ProgressEstimator
    {
        public double FinishAnimationDuration
        {
            get { return _FinishAnimationDuration; }
            set { if (_FinishAnimationDuration != value) { _FinishAnimationDuration = value; OnPropertyChanged(); } }
        }
        //Number of seconds that percent finish animation should last.
        private double _FinishAnimationDuration = 2;

        private readonly RateLimiter _rateLimiter = new RateLimiter(10);

        public SSProgressEstimator(ProgressEstimatorSegment segment) : base(segment) { }
        public SSProgressEstimator(IEnumerable<ProgressEstimatorSegment> segments) : base(segments) { }
        public SSProgressEstimator(params ProgressEstimatorSegment[] segments) : base(segments) { }

        /// <summary>
        /// Example: with Percent at 0.5 and the default 2 s, proportionalDuration is 1 s and
        /// quartEaseIn gives 0.5 + t^4, so Percent passes 1 near t = 0.84 s and the loop ends.
        /// </summary>
        public void FinishedWithAnimation()
        {
            base.Finished();

            //shorcircuit here if we aren't updating percent
            if (Percent >= 1)
                return;

            var startPercent = Percent;
            var distToCover = 1 - Percent;
            var proportionalDuration = distToCover * FinishAnimationDuration;
            var started = DateTime.UtcNow;
            while (Percent < 1)
            {
                _rateLimiter.ExecuteActionDrop(new Utilizr.Async.Action(() =>
                {
                    double elapsedSeconds = (DateTime.UtcNow - started).TotalSeconds;
                    Percent = quartEaseIn(elapsedSeconds, startPercent, 1, proportionalDuration);
                }));
            }

            Percent = 1;
        }

        public void SegmentDoneWithAnimation(double segmentAnimationDuration = 1)
        {
            Pause();

            // The target is the share of expected time up to and including the current segment.
            // The estimator stays paused during the animation and moves to the next segment only
            // after Resume.
            long sumTimesSoFar = Segments.Take(CurrentSegmentIndex + 1).Sum(p => p.ExpectedMs);

            var startPercent = Percent;
            var targetPercent = sumTimesSoFar / TotalEstimatedTime;

            var started = DateTime.UtcNow;
            while (Percent < targetPercent)
            {
                _rateLimiter.ExecuteActionDrop(new Utilizr.Async.Action(() =>
                {
                    double elapsedSeconds = (DateTime.UtcNow - started).TotalSeconds;
                    Percent = quartEaseIn(elapsedSeconds, startPercent, targetPercent, segmentAnimationDuration);
                }));
            }

            Percent = Math.Min(1, Percent);

            Resume();
            SegmentDone();
        }

        /// <summary>
        /// Returns c*(t/d)^4 + b, with t never clamped, so the value keeps growing past d until the
        /// caller's loop stops.
        /// </summary>
        private double quartEaseIn(double t, double b, double c, double d)
        {
            var tt = t / d;
            t = tt;
            return c * tt * t * t * t + b;
        }
    }
}
