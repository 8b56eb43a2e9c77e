using System;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    /// <summary>
    /// Used to create performance counters and checks whether a performance counter type can be created.
    /// </summary>
    public interface IPerformanceCounterFactory
    {
        /// <summary>
        /// Indicates if the performance counter factory is active or not.
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// Creates a new instance of a specified performance counter using its type.
        /// </summary>
        /// <param name="type">The performance counter type.</param>
        /// <returns>The performance counters.</returns>
        IPerformanceCounter CreateInstance(Type type);

        /// <summary>
        /// Creates a new instance of a specified performance counter.
        /// </summary>
        /// <typeparam name="T">The type of the performance counter to create.</typeparam>
        IPerformanceCounter CreateInstance<T>() where T : class, IPerformanceCounter;

        /// <summary>
        /// Returns whether the performance counter factory is capable of creating the passed performance counter or not.
        /// </summary>
        /// <param name="type">The performance counter type.</param>
        bool CanCreate(Type type);
    }
}
