using System;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    /// <summary>
    /// Provides common properties all performance counters need to implement.
    /// </summary>
    public abstract class PerformanceCounterBase : IPerformanceCounter
    {
        /// <summary>
        /// Every operation is passed to this counter. Sharing it with another owner would cause
        /// double disposal.
        /// </summary>
        private readonly IPerformanceCounterNet coreCounter;

        /// <summary>
        /// Creates a new PerformanceCounterBase instance.
        /// </summary>
        /// <param name="performanceCounter">Must not be null and is not allowed to be used outside this Performance-Counter.</param>
        protected PerformanceCounterBase(IPerformanceCounterNet performanceCounter)
        {
            coreCounter = performanceCounter ?? throw new ArgumentNullException(nameof(performanceCounter));
        }

        /// <summary>
        /// See: https://msdn.microsoft.com/en-us/library/windows/desktop/aa373006%28v=vs.85%29.aspx
        /// Important: We had trouble with the counters being reset from time to time when inspecting high u32 integers.
        /// </summary>
        public long RawValue
        {
            get => coreCounter.RawValue;
            set => coreCounter.RawValue = value;
        }

        /// <summary>
        /// Increments the current counter value.
        /// </summary>
        /// <returns>Incremented counter value.</returns>
        public long Increment()
        {
            return coreCounter.Increment();
        }

        /// <summary>
        /// Decrements the current counter value.
        /// </summary>
        /// <returns>Decremented counter value.</returns>
        public long Decrement()
        {
            return coreCounter.Decrement();
        }

        /// <summary>
        /// Increments the current counter value by the given value.
        /// </summary>
        /// <returns>Incremented counter value.</returns>
        public long IncrementBy(long value)
        {
            return coreCounter.IncrementBy(value);
        }

        /// <summary>
        /// Releases all resources and frees the counter for re-use.
        /// </summary>
        public void Dispose()
        {
            // Suppresses finalization before releasing the core counter.
            GC.SuppressFinalize(this);
            coreCounter.Dispose();
        }
    }
}
