using System.Collections.Concurrent;

namespace ProducerConsumer.Collection;

/// <summary>
/// Extends the IProducerConsume API with the ability to add the 1st step.
/// </summary>
/// <typeparam name="TSelf">The type of the consumer utilizing this partial API.</typeparam>
/// <typeparam name="TInput">The type of the source data.</typeparam>
/// <typeparam name="TOutput">Type type of the intermediate output data.</typeparam>
public interface ICollectionStep<TSelf, TInput, TOutput>
{
    /// <summary>
    /// Adds a stage that is run one or more times (parallelTask) in a thread to ISolveTheInput and optional produce an output.
    /// </summary>
    /// <param name="func">The function to perform the step.</param>
    /// <param name="parallelTasks">The number of parallel tasks to run.</param>
    /// <param name="capacity">The capacity of the output collection.</param>
    /// <returns>TSelf</returns>
    TSelf WithStep(Func<BlockingCollection<TInput>, BlockingCollection<TOutput>, ProducerConsumerState, Task> func, int parallelTasks = 1, int capacity = 100);
}
