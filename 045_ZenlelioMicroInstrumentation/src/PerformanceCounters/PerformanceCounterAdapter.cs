using System.Diagnostics;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    /// <summary>
    /// Thin wrapper that owns the given PerformanceCounter and disposes it in Dispose.
    /// </summary>
    internal class PerformanceCounterAdapter : IPerformanceCounterNet
    {
        private readonly PerformanceCounter counter;

        /// <summary>
        /// Creates a new instance. Incoming <see cref="PerformanceCounter"/> must be uninitialized!
        /// This instance will assume all management and will eventually dispose the incoming <see cref="PerformanceCounter"/>.
        /// </summary>
        /// <param name="counter">A non null <see cref="PerformanceCounter"/> instance.</param>
        public PerformanceCounterAdapter(PerformanceCounter counter)
        {
            this.counter = counter ?? throw new System.ArgumentNullException(nameof(counter));
        }

        public long RawValue
        {
            get => counter.RawValue;
            set => counter.RawValue = value;
        }

        public PerformanceCounterType CounterType => counter.CounterType;

        public long Increment()
        {
            return counter.Increment();
        }

        public long Decrement()
        {
            return counter.Decrement();
        }

        public long IncrementBy(long value)
        {
            return counter.IncrementBy(value);
        }

        public void Dispose()
        {
            counter.Dispose();
        }
    }
}
