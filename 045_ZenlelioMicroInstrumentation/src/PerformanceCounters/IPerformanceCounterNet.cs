using System.Diagnostics;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    /// <summary>
    /// Wrapper interface for <see cref="PerformanceCounter"/>
    /// </summary>
    public interface IPerformanceCounterNet
    {
        /// <summary>
        /// Setter/Getter for the raw value of the performance counter.
        /// </summary>
        long RawValue { get; set; }

        /// <summary>
        /// The type of the performance coounter.
        /// </summary>
        PerformanceCounterType CounterType { get; }

        /// <summary>
        /// Increments the performance counter value.
        /// </summary>
        /// <returns>The incremented value.</returns>
        long Increment();

        /// <summary>
        /// Decrements the performance counter value.
        /// </summary>
        /// <returns>The decremented value.</returns>
        long Decrement();

        /// <summary>
        /// Increments the performance counter value by a step.
        /// </summary>
        /// <param name="value">The additional value to increment.</param>
        /// <returns>The incremented value.</returns>
        long IncrementBy(long value);

        /// <inheritdoc cref="System.IDisposable" />
        void Dispose();
    }
}
