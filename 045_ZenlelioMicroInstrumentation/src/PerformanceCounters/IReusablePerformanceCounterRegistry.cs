using System;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    /// <summary>
    /// An simple performance counter registry that is responsible for performance counter creation and registration of them.
    ///
    /// The name "reusable" says for itself.
    /// </summary>
    public interface IReusablePerformanceCounterRegistry
    {
        /// <summary>
        /// Indicates if the performance counter factory is active or not.
        /// </summary>
        bool IsEnabled {get;}

        /// <summary>
        /// Returns the next available or new performance counter.
        /// </summary>
        /// <param name="componentName">The mandatory name of the consuming component.</param>
        /// <param name="type">The performance counter interface type.</param>
        /// <returns>The reusable performance counter instance.</returns>
        IReusablePerformanceCounter GetNextOrCreateNewPerformanceCounter(string componentName, Type type);
    }
}
