namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    /// <summary>
    /// Internal helper class which acts like the performance counter but internally doesn't count anything
    ///
    /// Used in unit tests and for enable/disable.
    /// </summary>
    internal class NullPerformanceCounter : PerformanceCounterBase
    {
        /// <summary>
        /// Creates a new instance of this type.
        /// </summary>
        /// <param name="performanceCounter">The performance counter.</param>
        public NullPerformanceCounter(IPerformanceCounterNet performanceCounter) : base(performanceCounter)
        {
        }
    }
}
