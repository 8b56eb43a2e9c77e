using System;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    /// <summary>
    /// Describes an attribute for group performance counters.
    /// Performance counters can derive from other performance counters.
    /// The derived counter is a special, more specified type of the base counter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ComplexPerformanceCounterAttribute : Attribute
    {
        /// <summary>
        /// Creates a new <see cref="ComplexPerformanceCounterAttribute"/> with the provided types as specialized type and base type.
        /// </summary>
        /// <param name="derivedPerformanceCounter">The derived performance counter; cannot be null; must be decorated with <see cref="PerformanceCounterAttribute"/></param>
        /// <param name="basePerformanceCounter">The more general performance counter; cannot be null; must be decorated with <see cref="PerformanceCounterAttribute"/></param>
        /// <exception cref="ArgumentNullException">Given variable is null</exception>
        /// <exception cref="ArgumentException">The given type is not decorated with the <see cref="PerformanceCounterAttribute"/></exception>
        public ComplexPerformanceCounterAttribute(Type derivedPerformanceCounter, Type basePerformanceCounter)
        {
            DerivedPerformanceCounter = derivedPerformanceCounter ?? throw new ArgumentNullException(nameof(derivedPerformanceCounter));
            BasePerformanceCounter = basePerformanceCounter ?? throw new ArgumentNullException(nameof(basePerformanceCounter));
            // The check runs when the attribute is constructed, that is whenever its attributes
            // are read through reflection. An undecorated type then throws ArgumentException at
            // that read.
            CheckTypesForAttribute();
        }

        /// <summary>
        /// Returns the type of the derived, more specialized performance counter.
        /// </summary>
        public Type DerivedPerformanceCounter { get; }

        /// <summary>
        /// Returns the type of the base performance counters.
        /// </summary>
        public Type BasePerformanceCounter { get; }

        private void CheckTypesForAttribute()
        {
            // Only the PerformanceCounterAttribute marker is checked. The derived type is not
            // checked to inherit from the base type.
            if (Attribute.GetCustomAttribute(DerivedPerformanceCounter, typeof(PerformanceCounterAttribute)) == null)
            {
                throw new ArgumentException($"The given type {DerivedPerformanceCounter} must be decorated with the {nameof(PerformanceCounterAttribute)}.");
            }

            if (Attribute.GetCustomAttribute(BasePerformanceCounter, typeof(PerformanceCounterAttribute)) == null)
            {
                throw new ArgumentException($"The given type {BasePerformanceCounter} must be decorated with the {nameof(PerformanceCounterAttribute)}.");
            }
        }
    }
}
