using System;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    /// <summary>
    /// Null performance counter factory that creates performance counters which don't count anything.
    /// </summary>
    public class NullPerformanceCounterFactory : IPerformanceCounterFactory
    {
        /// <inheritdoc />
        public bool IsEnabled => false;

        /// <inheritdoc />
        public IPerformanceCounter CreateInstance<T>() where T : class, IPerformanceCounter => CreateInstance(typeof(T));

        /// <inheritdoc />
        public IPerformanceCounter CreateInstance(Type type) => new NullPerformanceCounter(new InternalNullPerformanceCounter());

        /// <inheritdoc />
        public bool CanCreate(Type type) => false;
    }
}
