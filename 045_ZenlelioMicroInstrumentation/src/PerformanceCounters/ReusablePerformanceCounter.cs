using System;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    /// <summary>
    /// Allows reusing of performance counters and notifies when the counter is no longer used.
    /// </summary>
    internal class ReusablePerformanceCounter : IReusablePerformanceCounter
    {
        /// <summary>
        /// Calls are passed to this counter. Dispose does not raise UsageFinished; only FinishUsage
        /// does.
        /// </summary>
        private readonly IPerformanceCounter performanceCounter;

        /// <summary>
        /// Creates a new ReusablePerformanceCounter instance.
        /// </summary>
        /// <param name="performanceCounter">Must not be null and forwards all methods.</param>
        /// <exception cref="ArgumentNullException">Given variable is null.</exception>
        public ReusablePerformanceCounter(IPerformanceCounter performanceCounter)
        {
            this.performanceCounter = performanceCounter ?? throw new ArgumentNullException(nameof(performanceCounter));
        }

        /// <summary>
        /// Provides an event that is raised when the performance counter is no longer used.
        /// </summary>
        public event EventHandler UsageFinished;

        /// <summary>Provides the value of the performance counter as current value.</summary>
        public long RawValue
        {
            get => performanceCounter.RawValue;
            set => performanceCounter.RawValue = value;
        }

        /// <summary>Disposes the performance counter.</summary>
        public void Dispose()
        {
            performanceCounter.Dispose();
        }

        /// <summary>Increments the Performance Counter by one.</summary>
        public long Increment()
        {
            return performanceCounter.Increment();
        }

        /// <summary>Decrements the Performance Counter by one.</summary>
        public long Decrement()
        {
            return performanceCounter.Decrement();
        }

        /// <summary>Increments the Performance Counter by the given value.</summary>
        public long IncrementBy(long value)
        {
            return performanceCounter.IncrementBy(value);
        }

        /// <summary>
        /// Triggers the UsageFinished event.
        /// Must be called after performance counter was used.
        /// </summary>
        public void FinishUsage()
        {
            UsageFinished?.Invoke(this, null);
        }
    }
}
