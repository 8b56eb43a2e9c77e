using System;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    /// <summary>
    /// An reusable performance counter interface.
    ///
    /// The main intention is creating performance counter instances, available for reusage.
    /// </summary>
    public interface IReusablePerformanceCounter : IPerformanceCounter
    {
        /// <summary>
        /// Signals that the component isn't using performance counter anymore.
        ///
        /// The performance counter can be reused by another component.
        /// </summary>
        event EventHandler UsageFinished;

        /// <summary>
        /// Finishes current performance counter usage.
        /// </summary>
        void FinishUsage();
    }
}
