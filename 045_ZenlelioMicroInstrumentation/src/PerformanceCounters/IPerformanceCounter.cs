using System;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    /// <summary>
    /// Wrapper interface for <see cref="System.Diagnostics.PerformanceCounter"/>
    /// </summary>
    public interface IPerformanceCounter : IDisposable
    {
        #region Properties

        /// <summary>
        /// Setter/Getter for the raw value of the performance counter.
        /// </summary>
        long RawValue { get; set; }
        #endregion

        #region Methods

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
        /// <param name="value">A step.</param>
        /// <returns>The incremented value.</returns>
        long IncrementBy(long value);
        #endregion
    }
}
