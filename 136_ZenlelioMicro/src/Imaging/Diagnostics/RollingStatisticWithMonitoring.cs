/*
 * Extends RollingStatistics so that, after each update, the current standard deviation is fed into
 * a performance counter at most once per update period of the caller's time points, while the base
 * class recomputes statistics on its own stopwatch schedule.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Instrumentation.PerformanceCounters;

namespace Zenlelio.Micro.Imaging.Diagnostics
{
    public class RollingStatisticWithMonitoring : RollingStatistics
    {
        private readonly IPerformanceCounter latencyMovingStandardDevitionPerformanceCounter;
        int updatePeriod;
        // the last time point the performance counter was updated
        TimeSpan timeSpanLast = new TimeSpan(0, 0, 0, 0);

        /// <summary>
        /// The base recalculation interval is fixed at 1000 ms here, independent of updatePeriod;
        /// values also fix the window size.
        /// </summary>
        public RollingStatisticWithMonitoring(IEnumerable<double> values, int updatePeriod, IPerformanceCounter displayPixelCreatorLatencyMovingStandardDevitionPerformanceCounter) : base(values, 1000)
        {
            this.updatePeriod = updatePeriod;
            this.latencyMovingStandardDevitionPerformanceCounter = displayPixelCreatorLatencyMovingStandardDevitionPerformanceCounter;
        }

        public override void Update(TimeSpan timePoint, double rightValue)
        {
            base.Update(timePoint, rightValue);
            if (latencyMovingStandardDevitionPerformanceCounter != null)
            {
                // Example with updatePeriod 500: the first push happens at a time point of at
                // least 500 ms, and the next at least 500 ms after that.
                if ((timePoint - timeSpanLast).TotalMilliseconds >= updatePeriod)
                {
                    timeSpanLast = timePoint;
                    // Stddev can be up to one base interval old, and the cast truncates it, so 3.8
                    // is passed as 3.
                    latencyMovingStandardDevitionPerformanceCounter.IncrementBy((int)this.Stddev);
                }
            }
        }
    }
}
