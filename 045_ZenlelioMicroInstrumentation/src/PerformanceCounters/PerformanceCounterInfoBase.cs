/*
 * Describes one counter by name, help text, category kind and counter type, and each subclass
 * decides what instance name a new counter gets. The factory, registration and the category
 * listing all work on these descriptions.
 */
using System;
using System.Diagnostics;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    internal abstract class PerformanceCounterInfoBase
    {
        public abstract string CreateInstanceName();

        protected PerformanceCounterInfoBase(string counterName, string counterHelp, PerformanceCounterCategories category, PerformanceCounterType counterType)
        {
            CounterName = counterName ?? throw new ArgumentNullException(nameof(counterName));
            CounterHelp = counterHelp ?? throw new ArgumentNullException(nameof(counterHelp));
            Category = category;
            CounterType = counterType;
        }

        public string CounterName { get; }

        public string CounterHelp { get; }

        public PerformanceCounterCategories Category { get; }

        public PerformanceCounterType CounterType { get; }

        /// <summary>
        /// Besides the four fields, equality requires the runtime types to have equal hash codes, a
        /// check that tells apart subclasses carrying the same field values.
        /// </summary>
        public override bool Equals(object? obj)
        {
            var hashObject = obj as PerformanceCounterInfoBase;

            return (hashObject != null) && CounterName.Equals(hashObject.CounterName, StringComparison.Ordinal)
                && Category.Equals(hashObject.Category)
                && CounterHelp.Equals(hashObject.CounterHelp, StringComparison.Ordinal)
                && CounterType.Equals(hashObject.CounterType)
                && GetType().GetHashCode().Equals(hashObject.GetType().GetHashCode());
        }

        public override int GetHashCode()
        {
            // The hash leaves the runtime type out, so equal objects still hash alike, while
            // different subclasses with the same fields share a hash.
            var hash = CounterName is not null ? CounterName.GetHashCode() : 0;
            hash = (hash * 397) ^ (CounterHelp is not null ? CounterHelp.GetHashCode() : 0);
            hash = (hash * 397) ^ (int)Category;
            hash = (hash * 397) ^ (int)CounterType;
            return hash;
        }
    }
}
