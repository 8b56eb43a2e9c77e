using System.Collections.Concurrent;

namespace ProducerConsumer;

/// <summary>
/// Represents a producer-consumer pipeline capable of executing a task that orchestrates the flow of data between producer
/// and consumer operations.
/// </summary>
/// <remarks>Implementations of IProducerConsumer are typically used to coordinate complex data processing
/// scenarios where one or more producers generate data and one or more consumers process it. This interface is
/// suitable for concurrent or asynchronous workloads where the lifetime of the pipeline can be controlled using a
/// cancellation mechanism. The design is extendable and allows the Producer/Consumer element (option) selections
/// to occur in an incremental manner.
/// </remarks>
public interface IProducerConsumer
{
    /// <summary>
    /// Asynchronously runs the process orchestrating the producer and consumer.
    /// </summary>
    /// <param name="cancellation">The cancellation token. The consumer listens to this cancellation token to determine 
    /// when the BlockingCollection.GetConsumingEnumerable is complete.</param>
    /// <returns>Task</returns>
    Task RunAsync(CancellationToken cancellation);
}
