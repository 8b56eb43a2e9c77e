using System;
using System.Linq;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    /// <summary>
    /// Provides methods and instances needed for setup and registration of Performance Counters.
    /// Especially the registration needs Administration-privileges.
    /// </summary>
    public class PerformanceCounterSetupFactory : IPerformanceCounterSetupFactory
    {
        private readonly IAttributeDetector<PerformanceCounterAttribute> attributeDetector;

        /// <summary>
        /// Constructs a new setup factory.
        /// </summary>
        /// <param name="attributeDetector">A detector to scan assemblies for Performance-Counter attributes.</param>
        public PerformanceCounterSetupFactory(IAttributeDetector<PerformanceCounterAttribute> attributeDetector)
        {
            this.attributeDetector = attributeDetector ?? throw new ArgumentNullException(nameof(attributeDetector));
        }

        /// <summary>
        /// Provides an instance that controls the registration or unregistration of ZEN-Performance Counters.
        /// </summary>
        /// <exception cref="InvalidOperationException">Environment is not 64-bit.</exception>
        /// <returns>An instance capable of registering or unregistering ZEN Performance Counters.</returns>
        public IPerformanceCounterSetup Create()
        {
            // Every attribute found becomes an UnknownPerformanceCounterInfo that keeps the
            // category taken from the attribute. Registration filters on that category, so
            // attributes whose category is not in AvailableCategories are never registered.
            var counters = attributeDetector.Detect()
                                            .Select(plugIn => new UnknownPerformanceCounterInfo(plugIn.Name, plugIn.Description, plugIn.Category, plugIn.CounterType))
                                            .ToList();
            // Always works against the real operating-system categories through
            // CategoryManagerAdapter. Creating and deleting categories needs administrator rights.
            return new PerformanceCounterRegistration(new CategoryManagerAdapter(), PerformanceCounterFactory.AvailableCategories, counters);
        }
    }
}
