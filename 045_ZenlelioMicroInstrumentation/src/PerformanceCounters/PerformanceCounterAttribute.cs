using System;
using System.Diagnostics;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    /// <summary>
    /// Provides a named performance counter that can be registered in Windows OS.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PerformanceCounterAttribute : Attribute
    {
        /// <param name="name">Name of the performance counter.</param>
        /// <param name="description">Description of the performance counter.</param>
        /// <param name="counterType">Type of the performance counter.</param>
        /// <param name="category">Describes of the performance counter which category it belongs to.</param>
        /// <exception cref="ArgumentNullException">One of the given objects is null.</exception>
        public PerformanceCounterAttribute(string name, string description, PerformanceCounterType counterType, PerformanceCounterCategories category)
        {
            // A null name or description fails when the attribute is read, because attribute
            // arguments are bound at that point.
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Description = description ?? throw new ArgumentNullException(nameof(description));
            CounterType = counterType;
            Category = category;
        }

        /// <summary>
        /// Name of the performance counter.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Description of the performance counter.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Type of the performance counter.
        /// </summary>
        public PerformanceCounterType CounterType { get; }

        /// <summary>
        /// Describes if the performance counter is used single or multi instance.
        /// </summary>
        public PerformanceCounterCategories Category { get; }

        /// <summary>
        /// Determines whether two PerformanceCounterAttribute instances are equal.
        /// </summary>
        /// <param name="obj">The PerformanceCounterAttribute instance with which to compare the current instance.</param>
        /// <returns>True if the values of each property of the instances are equal, otherwise false.</returns>
        public override bool Equals(object? obj)
        {
            // The factory uses this equality as a dictionary key. Two classes with identical
            // attribute values therefore share one counter info, and with it one instance counter.
            if (obj is not PerformanceCounterAttribute other)
            {
                return false;
            }

            return Name.Equals(other.Name, StringComparison.Ordinal)
                && Description.Equals(other.Description, StringComparison.Ordinal)
                && CounterType.Equals(other.CounterType)
                && Category.Equals(other.Category);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>Returns the hash code for this instance.</returns>
        public override int GetHashCode()
        {
            // The arithmetic may overflow, which wraps silently in unchecked context and still
            // gives a consistent hash. The "!" operators only silence nullability warnings.
            const int BasePrime = 17;
            const int Factor = 31;
            var hash = BasePrime;
            hash = (hash * Factor) + Name!.GetHashCode();
            hash = (hash * Factor) + Description!.GetHashCode();
            hash = (hash * Factor) + CounterType!.GetHashCode();
            hash = (hash * Factor) + Category!.GetHashCode();
            return hash;
        }
    }
}
