using System.Diagnostics;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    /// <summary>
    /// An internal null performance counter implementation that is used in unit tests.
    /// </summary>
    internal class InternalNullPerformanceCounter : IPerformanceCounterNet
    {
        /// <inheritdoc />
        public long RawValue
        {
            // Reads always give 0 and writes are dropped, so callers see no state change whatever
            // they set or add.
            get => 0;
            set
            {
                // Nothing to do here
            }
        }

        /// <inheritdoc />
        public PerformanceCounterType CounterType => PerformanceCounterType.NumberOfItems64;

        /// <inheritdoc />
        public long Increment() => 0;

        /// <inheritdoc />
        public long Decrement() => 0;

        /// <inheritdoc />
        public long IncrementBy(long value) => 0;

        /// <inheritdoc />
        public void Dispose()
        {
            // Nothing to do here
        }
    }
}
