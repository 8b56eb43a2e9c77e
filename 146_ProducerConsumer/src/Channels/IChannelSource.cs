using System.Threading.Channels;

namespace ProducerConsumer.Channels;

/// <summary>
/// Extends the IProducerConsume API with the ability to add the source stage.
/// </summary>
/// <typeparam name="TSelf">The type of the consumer utilizing this partial API.</typeparam>
/// <typeparam name="TSource">The type of the source data.</typeparam>
public interface IChannelSource<TSelf, TSource>
{
    /// <summary>
    /// Adds a stage that is run one or more times (parallelTask) in a thread to produce the input.
    /// </summary>
    /// <param name="func">The function to perform the source.</param>
    /// <param name="parallelTasks">The number of parallel tasks to run.</param>
    /// <param name="capacity">The capacity of the input channel.</param>
    /// <returns>TSelf</returns>
    TSelf WithSource(Func<ChannelWriter<TSource>, ProducerConsumerState, Task> func, int parallelTasks = 1, int capacity = 100);
}
