using System.Diagnostics.Tracing;

namespace Zenlelio.Micro.Instrumentation.EventTracing
{
    /// <summary>
    /// Null object pattern impelementation for the <see cref="SelfDescribingEventWriterService"/> service instance.
    ///
    /// The main intention is to avoid code generation and dynamic proxies.
    /// </summary>
    public sealed class NullSelfDescribingEventWriter : ISelfDescribingEventWriter
    {
        #region ISelfDescribingEventWriter Members

        /// <inheritdoc />
        public bool IsEnabled => false;

        /// <inheritdoc />
        public bool IsActive(EventLevel level) => false;

        /// <inheritdoc />
        public void Write<TEventData>(string eventName, EventSourceOptions options, TEventData data) {
            // Nothing to do here
        }

        #endregion ISelfDescribingEventWriter Members
    }
}
