using System.Threading.Channels;

namespace ProducerConsumer.Channels;

/// <summary>
/// Extends the IProducerConsume API with the ability to add the sink stage.
/// </summary>
/// <typeparam name="TSelf">The type of the consumer utilizing this partial API.</typeparam>
/// <typeparam name="TSource">The type of the source data.</typeparam>
public interface IChannelSink<TSelf, TSource>
{
    /// <summary>
    /// Adds a stage that is run one or more times (parallelTask) in a thread to consume the output..
    /// </summary>
    /// <param name="func">The function to perform the sink.</param>
    /// <param name="parallelTasks">The number of parallel tasks to run.</param>
    /// <returns>TSelf</returns>
    TSelf WithSink(Func<ChannelReader<TSource>, ProducerConsumerState, Task> func, int parallelTasks = 1);
}
