using System;

using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Services;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    /// <summary>
    /// The service that instantiates the core <see cref="IReusablePerformanceCounterRegistry"/>.
    /// </summary>
    [RegisterService(typeof(IService<IReusablePerformanceCounterRegistry>))]
    public class ReusablePerformanceCounterRegistryService : IService<IReusablePerformanceCounterRegistry>
    {
        /// <summary>
        /// Creates a new instance of this type.
        /// </summary>
        public ReusablePerformanceCounterRegistryService()
            : this(
                ApplicationServiceProvider.Instance
                .GetService<IService<IPerformanceCounterFactory>>().Core)
        {
        }

        /// <summary>
        /// Creates a new instance of this type.
        /// </summary>
        /// <param name="performanceCounterFactory">The performance counter factory.</param>
        internal ReusablePerformanceCounterRegistryService(IPerformanceCounterFactory performanceCounterFactory)
        {
            // Reached with a null factory only through the internal constructor; the public one
            // passes the resolved service's Core.
            if (performanceCounterFactory == null)
            {
                throw new ArgumentNullException(nameof(performanceCounterFactory));
            }

            // Each service instance builds its own registry, so counters are only reused among
            // callers of the same Core.
            Core = new ReusablePerformanceCounterRegistry(performanceCounterFactory);
        }

        #region IService<IReusablePerformanceCounterRegistry>

        /// <inheritdoc />
        public IReusablePerformanceCounterRegistry Core { get; }

        #endregion
    }
}
