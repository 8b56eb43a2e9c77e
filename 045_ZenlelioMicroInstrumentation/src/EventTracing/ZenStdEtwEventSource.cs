namespace Zenlelio.Micro.Instrumentation.EventTracing
{
    /// <summary>
    /// Event source for tracing events to selected event trace tools.
    ///
    /// The event source is constantly enabled at runtime since the configured options or specific features are observed
    /// in the <see cref="ILogService"/> which is introduced by a weaving aspect. This approach enables
    /// runtime configuration changes and doesn't require an application restart.
    /// </summary>
    /// <remarks>
    /// Event IDs, messages and keywords shall comply with the format that is used in Zen4 for the native event sources.
    /// Starting at 30000. Each change affects other tools like Data Trace Manager, the Task and Interrupt Analyzer.
    /// </remarks>
    internal sealed class ZenStdEtwEventSource : System.Diagnostics.Tracing.EventSource, ISelfDescribingEventWriter
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of this type with the name "ZENStdEventSource".
        /// </summary>
        public ZenStdEtwEventSource()
            : base("ZENStdEventSource")
        { }

        #endregion

        #region ISelfDescribingEventWriter

        /// <inheritdoc />
        public bool IsEnabled => true;

        /// <inheritdoc />
        public bool IsActive(System.Diagnostics.Tracing.EventLevel level) => base.IsEnabled(level, System.Diagnostics.Tracing.EventKeywords.All);

        /// <inheritdoc />
        void ISelfDescribingEventWriter.Write<TEventData>(string eventName, System.Diagnostics.Tracing.EventSourceOptions options, TEventData data) => base.Write<TEventData>(eventName, options, data);

        #endregion
    }
}
