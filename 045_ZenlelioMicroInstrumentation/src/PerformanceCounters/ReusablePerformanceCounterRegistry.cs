using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    /// <summary>
    /// A registry class for reusable performance counters.
    /// </summary>
    public class ReusablePerformanceCounterRegistry : IReusablePerformanceCounterRegistry
    {
        #region Fields

        /// <summary>
        /// The performance counter factory that create instances.
        /// </summary>
        private readonly IPerformanceCounterFactory performanceCounterFactory;

        /// <summary>
        /// A list of currently used performance counters
        /// </summary>
        private readonly IList<PerformanceCounterComponent> usedPerformanceCounters = new List<PerformanceCounterComponent>();

        /// <summary>
        /// A list of currently free and available performance counters
        /// </summary>
        private readonly IList<PerformanceCounterComponent> freePerformanceCounters = new List<PerformanceCounterComponent>();

        /// <summary>
        /// A simple lock object
        /// </summary>
        private readonly object lockObject = new object();
        #endregion

        /// <summary>
        /// Creates a new instance of this type.
        /// </summary>
        /// <param name="performanceCounterFactory">The mandatory performance counter factory.</param>
        public ReusablePerformanceCounterRegistry(IPerformanceCounterFactory performanceCounterFactory)
        {
            // The factory is held for the registry's lifetime, so IsEnabled follows whatever the
            // factory reports, including a null factory that always reports false.
            this.performanceCounterFactory = performanceCounterFactory ?? throw new ArgumentNullException(nameof(performanceCounterFactory));
        }

        #region IReusablePerformanceCounterRegistry

        /// <inheritdoc />
        public bool IsEnabled => performanceCounterFactory.IsEnabled;

        /// <inheritdoc />
        public IReusablePerformanceCounter GetNextOrCreateNewPerformanceCounter(string componentName, Type type)
        {
            // One lock guards both lists, so handing out a counter and releasing one never
            // interleave and a counter is never in both lists at once.
            lock (lockObject)
            {
                // Reuse matches on the component name, compared ordinally and case-sensitively,
                // and on the requested type, so a freed counter is only handed back for the type
                // it was created for.
                var freePerformanceCounter = freePerformanceCounters.FirstOrDefault(x => x.ComponentName.Equals(componentName, StringComparison.Ordinal) && x.CounterType == type);
                if (freePerformanceCounter != null)
                {
                    // Moving the entry to the used list is what later lets OnUsageFinished find it
                    // and return it to the free list.
                    usedPerformanceCounters.Add(freePerformanceCounter);
                    freePerformanceCounters.Remove(freePerformanceCounter);
                    return freePerformanceCounter.PerformanceCounter;
                }

                // This may return a counter that does nothing when the factory is disabled; it is
                // still wrapped and tracked like a real one.
                var counterOrNull = performanceCounterFactory.CreateInstance(type);
                var counter = new ReusablePerformanceCounter(counterOrNull);
                // Only counters created here are subscribed, so the handler is attached once per
                // counter however many times it is reused.
                counter.UsageFinished += OnUsageFinished;
                usedPerformanceCounters.Add(new PerformanceCounterComponent(componentName, counter) { CounterType = type });

                return counter;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Event handler that is called, when some client is finished with the performance counter usage.
        /// </summary>
        /// <param name="sender">The performance counter sender is expected.</param>
        /// <param name="args">Not used event arguments.</param>
        private void OnUsageFinished(object sender, EventArgs args)
        {
            // Raised by the counter, possibly from another thread, so it takes the same lock as
            // the lookup.
            lock (lockObject)
            {
                var reusablePerformanceCounter = sender as IReusablePerformanceCounter;
                if (reusablePerformanceCounter == null)
                {
                    return;
                }

                // If the counter is not in the used list, value is null, Remove returns false and
                // nothing is added, so finishing twice never puts the same counter in the free
                // list twice.
                var value = usedPerformanceCounters.FirstOrDefault(x => x.PerformanceCounter.Equals(reusablePerformanceCounter));
                var current = usedPerformanceCounters.Remove(value);
                if (current)
                {
                    freePerformanceCounters.Add(value);
                }
            }
        }

        #endregion

        #region Nested classes

        /// <summary>
        /// Pairs a counter with the name it is reused under; both are required, so an empty
        /// component name is allowed but null is not.
        /// </summary>
        private class PerformanceCounterComponent
        {
            public PerformanceCounterComponent(string componentName, IReusablePerformanceCounter performanceCounter)
            {
                ComponentName = componentName ?? throw new ArgumentNullException(nameof(componentName));
                PerformanceCounter = performanceCounter ?? throw new ArgumentNullException(nameof(performanceCounter));
            }

            public string ComponentName { get; }
            public IReusablePerformanceCounter PerformanceCounter { get; }
            public Type CounterType { get; set; }
        }

        #endregion
    }
}
