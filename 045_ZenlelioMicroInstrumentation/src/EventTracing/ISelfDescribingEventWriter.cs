using System.Diagnostics.Tracing;

namespace Zenlelio.Micro.Instrumentation.EventTracing
{
    /// <summary>
    /// Provides functionality to create arbitrary events in the <see cref="EventSource"/> ecosystem.
    /// </summary>
    /// <remarks><see cref="EventSource"/> is not designed to be mocked easily by unit test frameworks. As soon as the interface is
    /// widened e.g. to rename the type to <i>SelfDescribingEvent</i> or to define methods for <see cref="EventSourceOptions"/>.
    /// </remarks>
    public interface ISelfDescribingEventWriter
    {
        /// <summary>
        /// Indicates whether ETW events should be written at all.
        /// </summary>
        bool IsEnabled {get;}

        /// <summary>
        /// Determines whether an event with the specified level will be written to the event stream.
        /// </summary>
        /// <param name="level">The event level.</param>
        /// <returns>True if the event will be written to the event stream.</returns>
        bool IsActive(EventLevel level);

        /// <summary>
        /// Writes an event that is self describing.
        /// </summary>
        /// <typeparam name="TEventData">The arbitrary structure of the information to write.</typeparam>
        /// <param name="eventName">The name of the write event.</param>
        /// <param name="options">Options for the write event.</param>
        /// <param name="data">The information to write.</param>
        void Write<TEventData>(string eventName, EventSourceOptions options, TEventData data);
    }
}
