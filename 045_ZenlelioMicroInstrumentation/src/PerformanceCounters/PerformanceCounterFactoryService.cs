using System;
using System.Diagnostics;

using Microsoft.Extensions.Logging;

using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Reflection.Loading;
using Zenlelio.Micro.Services;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    /// <summary>
    /// Service to create performance counters.
    /// </summary>
    [RegisterService(typeof(IService<IPerformanceCounterFactory>))]
    public class PerformanceCounterFactoryService : IService<IPerformanceCounterFactory>
    {
#pragma warning disable CA1707 // Identifiers should not contain underscores
        /// <summary>
        /// Optional option key to control if performance counters are created or not.
        ///
        /// See <see cref="SimpleOptionsServiceExtensions.GetValue{TService}(TService, string, bool)"/> to retrieve this value from <see cref="ISimpleOptionsService"/>.
        /// Default value - false
        /// Used by <see cref="ServiceLoader"/> while loading service.
        /// </summary>
        public const string OptionsPerformanceCountersKey = "OnlineProcessingCountersEnabled";
#pragma warning restore CA1707 // Identifiers should not contain underscores

        /// <summary>
        /// Creates a new instance of this type.
        /// </summary>
        /// <param name="optionsService">The options service instance.</param>
        /// <param name="createLoggerService">Createlogger service.</param>
        public PerformanceCounterFactoryService(ISimpleOptionsService optionsService, ICreateILoggerService createLoggerService)
            : this(
                new PerformanceCounterFactory(
                    createLoggerService?.GetLogger(typeof(PerformanceCounterFactory)),
                    counterPath => CreatePerformanceCounter(counterPath, createLoggerService?.GetLogger(typeof(PerformanceCounterFactoryService)))),
                optionsService)
        {
            // The chained constructor has already run with a null-tolerant logger lookup; the null
            // check only fires afterwards, so a null logger service still ends in this exception.
            if (createLoggerService == null)
            {
                throw new ArgumentNullException(nameof(createLoggerService));
            }
        }

        /// <summary>
        /// Internal constructor which expects an existing performance counter factory.
        /// </summary>
        /// <param name="core">The performance counter factory.</param>
        /// <param name="optionsService">The options service instance.</param>
        internal PerformanceCounterFactoryService(IPerformanceCounterFactory core, ISimpleOptionsService optionsService)
        {
            // The core is required even when the option is off and it would be replaced by the
            // null factory.
            ArgumentNullException.ThrowIfNull(core);
            var options = optionsService ?? throw new ArgumentNullException(nameof(optionsService));
            // The option is read once here; changing it later has no effect on this instance, and
            // a missing key counts as disabled.
            Core = GetEnabled(options) ? core : new NullPerformanceCounterFactory();
        }

        #region IService<IPerformanceCounterFactory>

        /// <inheritdoc />
        public IPerformanceCounterFactory Core { get; }

        #endregion

        #region Protected methods

        /// <summary>
        /// Creates an instance of the performance counter.
        /// </summary>
        /// <param name="counterPath">The performance counter path: (category, counterName, instanceName).</param>
        /// <param name="logger">The logger that can be null.</param>
        /// <returns>The wrapped performance counter.</returns>
        protected static IPerformanceCounterNet CreatePerformanceCounter((string, string, string) counterPath, ILogger? logger)
        {
            // The tuple order is category, counter name, instance name, matching the
            // PerformanceCounter constructor below.
            var (path, counterName, instanceName) = counterPath;

            logger?.Info($"{nameof(CreatePerformanceCounter)}(): (category, counterName, instanceName) = {counterPath}");

            // The last argument false opens the counter writable, which the Increment, Decrement
            // and RawValue setters need.
            var counter = new PerformanceCounter(path, counterName, instanceName, false);

            return new PerformanceCounterAdapter(counter);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The method that defines whether the service should be activated or not.
        /// </summary>
        /// <param name="optionsService">The simple options instance.</param>
        /// <returns>The value is <b>true</b> if the service should be activated.</returns>
        /// <remarks>Used by <see cref="ServiceLoader"/> during the loading phase.</remarks>
        private static bool GetEnabled(ISimpleOptionsService optionsService)
        {
            // Defaults to false, so counters stay off unless the option is set explicitly.
            return optionsService.GetValue(OptionsPerformanceCountersKey, false);
        }

        #endregion
    }
}
