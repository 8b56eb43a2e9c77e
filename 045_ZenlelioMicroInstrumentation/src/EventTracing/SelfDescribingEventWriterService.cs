using System;

using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Reflection.Loading;
using Zenlelio.Micro.Services;

namespace Zenlelio.Micro.Instrumentation.EventTracing
{
    /// <summary>
    /// Service to creates and bootstraps a <see cref="ISelfDescribingEventWriter"/> using configuration.
    ///
    /// A single instance of the <see cref="ISelfDescribingEventWriter"/> is cached with and technically shared with every
    /// method which is declared to be traceable.
    /// </summary>
    [RegisterService(typeof(IService<ISelfDescribingEventWriter>))]
    public sealed class SelfDescribingEventWriterService : IService<ISelfDescribingEventWriter>
    {
        #region Constants

#pragma warning disable CA1707 // Identifiers should not contain underscores
        /// <summary>
        /// Optional option key to control if event tracing is enabled or not.
        ///
        /// See <see cref="SimpleOptionsServiceExtensions.GetValue{TService}(TService, string, bool)"/> to retrieve this value from <see cref="ISimpleOptionsService"/>.
        /// The default value is false.
        /// Used by <see cref="ServiceLoader"/> while loading service.
        /// </summary>
        public const string OptionsEventTracingKey = "EnableEventTracing";
#pragma warning restore CA1707 // Identifiers should not contain underscores
        #endregion

        /// <summary>
        /// Creates a new instance of this type.
        /// </summary>
        /// <param name="optionsService">The options service instance.</param>
        public SelfDescribingEventWriterService(ISimpleOptionsService optionsService) : this(new ZenStdEtwEventSource(), optionsService)
        {
            // Nothing to do here
        }

        /// <summary>
        /// Internal constructor organized for the unit tests (white box tests) to replace the internal core.
        /// </summary>
        /// <param name="core">The mandatory internal core instance.</param>
        /// <param name="optionsService">The options service instance.</param>
        internal SelfDescribingEventWriterService(ISelfDescribingEventWriter core, ISimpleOptionsService optionsService)
        {
            // The core is required even when tracing is off and it is replaced by the null writer.
            ArgumentNullException.ThrowIfNull(core);
            // Options are read once at construction; turning tracing on or off later does not
            // change the returned Core.
            var options = optionsService ?? throw new ArgumentNullException(nameof(optionsService));
            // When the option is missing or false, Core is a writer whose IsEnabled and IsActive
            // are always false and whose Write does nothing, so callers need no null checks.
            Core = GetEnabled(options) ? core : new NullSelfDescribingEventWriter();
        }

        #region IService<ISelfDescribingEventWriter>

        /// <inheritdoc />
        public ISelfDescribingEventWriter Core {get;}

        #endregion

        #region Internal methods

        /// <summary>
        /// The method that defines whether the service should be activated or not.
        /// </summary>
        /// <param name="optionsService">The simple options instance.</param>
        /// <returns>The value is <b>true</b> if the service should be activated..</returns>
        /// <remarks>Used by <see cref="ServiceLoader"/> during the loading phase.</remarks>
        internal static bool GetEnabled(ISimpleOptionsService optionsService) => optionsService.GetValue(OptionsEventTracingKey, false);

        #endregion
    }
}
