using System.Threading.Channels;

namespace ProducerConsumer.Channels;

/// <summary>
/// Extends the IProducerConsume API with the ability to add the 2nd step.
/// </summary>
/// <typeparam name="TSelf">The type of the consumer utilizing this partial API.</typeparam>
/// <typeparam name="TInput">The input type.</typeparam>
/// <typeparam name="TOutput">the output type.</typeparam>
public interface IChannelStep2<TSelf, TInput, TOutput>
{
    /// <summary>
    /// Adds a stage that is run one or more times (parallelTask) in a thread to ISolveTheInput and optional produce an output.
    /// </summary>
    /// <param name="func">The function to perform the step.</param>
    /// <param name="parallelTasks">The number of parallel tasks to run.</param>
    /// <param name="capacity">The capacity of the input channel.</param>
    /// <returns>TSelf</returns>
    TSelf WithStep2(Func<ChannelReader<TInput>, ChannelWriter<TOutput>, ProducerConsumerState, Task> func, int parallelTasks = 1, int capacity = 100);
}
