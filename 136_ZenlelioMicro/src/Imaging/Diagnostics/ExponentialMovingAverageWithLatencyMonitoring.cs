/*
 * Wraps another exponential moving average and, after each calculation, feeds the resulting
 * average into a performance counter at most once per update period, measured on the caller's time
 * points rather than the wall clock.
 */
using System;
using Zenlelio.Micro.Instrumentation.PerformanceCounters;

namespace Zenlelio.Micro.Imaging.Diagnostics
{
    internal class ExponentialMovingAverageWithLatencyMonitoring : ExponentialMovingAverageDecorator
    {
        /// <summary>
        /// May be null; Calculate then only returns the decorated result.
        /// </summary>
        private readonly IPerformanceCounter latencyPerformanceCounter;
        // the last time point the performance counter was updated
        private TimeSpan timeSpanLast = new TimeSpan(0,0,0,0);
        private readonly int updatePeriod;

        public ExponentialMovingAverageWithLatencyMonitoring(IExponentialMovingAverage exponentialMovingAverage, int updatePeriod, IPerformanceCounter displayPixelCreatorLatencyPerformanceCounter) : base(exponentialMovingAverage)
        {
            this.updatePeriod = updatePeriod;
            this.latencyPerformanceCounter = displayPixelCreatorLatencyPerformanceCounter;
        }

        public override double Calculate(in TimeSpan timePoint, double dataPoint)
        {
            double emaValue = base.Calculate(in timePoint, dataPoint);
            if (latencyPerformanceCounter != null)
            {
                // Example with updatePeriod 500: calls at 300 ms and 600 ms update the counter
                // only at 600, since timeSpanLast starts at zero, and the next update needs a time
                // point of at least 1100 ms. The cast truncates, so 12.9 is passed as 12.
                if ((timePoint - timeSpanLast).TotalMilliseconds >= updatePeriod)
                {
                    timeSpanLast = timePoint;
                    latencyPerformanceCounter.IncrementBy((int)emaValue);
                }
            }
         
            return emaValue;
        }
    }
}
