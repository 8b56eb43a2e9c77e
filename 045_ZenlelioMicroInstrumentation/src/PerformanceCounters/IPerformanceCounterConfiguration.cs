namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    /// <summary>
    /// Provides information about whether the usage of performance counters in general
    /// and especially performance counters of a specific category are enabled or not.
    /// </summary>
    public interface IPerformanceCounterConfiguration
    {
        /// <summary>
        /// Returns whether instrumentation with performance counters is enabled in general or not.
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// Returns whether performance counters with the specified counterId should be active or not.
        /// </summary>
        /// <param name="performanceCounterId">
        /// Identifier of the performance counter that uniquely identifies a counter implementation.
        /// </param>
        /// <returns>
        /// <c>true</c> if performance counters using the specified counterId should be active; otherwise <c>false</c>.
        /// </returns>
        bool IsActive(string performanceCounterId);
    }
}
