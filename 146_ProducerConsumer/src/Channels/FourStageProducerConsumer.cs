/*
 * Builds a four-stage pipeline of a source, three transform steps and a sink, with each stage
 * passing items to the next through a channel. The With* methods configure their stage and return
 * this same instance, so calls can chain and must come before RunAsync, which validates every
 * stage first. RunAsync then creates the channels, starts each stage's tasks over its reader and
 * writer, and returns one task covering them all. Every task shares one ProducerConsumerState that
 * carries the caller's cancellation token.
 */
using System.Threading.Channels;

namespace ProducerConsumer.Channels;

/// <summary>
/// Implementation of IProducerConsumer API using 4 stages with channels to communicate between stages.
/// </summary>
/// <typeparam name="T1">The type of the source data.</typeparam>
/// <typeparam name="T2">The type of the first step output.</typeparam>
/// <typeparam name="T3">The type of the second step output.</typeparam>
/// <typeparam name="T4">The type of the ultimate sink type.</typeparam>
internal class ProducerConsumer<T1, T2, T3, T4> : IChannelProducerConsumer<T1, T2, T3, T4>
{
    private readonly ChannelSource<T1> m_source = new();
    private readonly ChannelStep<T1, T2> m_step1 = new();
    private readonly ChannelStep<T2, T3> m_step2 = new();
    private readonly ChannelStep<T3, T4> m_step3 = new();
    private readonly ChannelSink<T4> m_sink = new();

    /// <inheritdoc/>
    public Task RunAsync(CancellationToken cancellation)
    {
        // Stage DI objects.
        m_source.Validate();
        m_step1.Validate();
        m_step2.Validate();
        m_step3.Validate();
        m_sink.Validate();

        // Stage externals.
        var state = new ProducerConsumerState
        {
            CancellationToken = cancellation
        };

        // Each channel is created by the stage that writes it, but is given the Count of the stage
        // that reads it: source feeds step 1, input feeds step 2, interm feeds step 3, and output
        // feeds the sink.
        var source  = m_source.CreateChannel(m_step1.Count);
        var input  = m_step1.CreateChannel(m_step2.Count);
        var interm = m_step2.CreateChannel(m_step3.Count);
        var output = m_step3.CreateChannel(m_sink.Count);

        // Adjacent stages are linked by handing the same channel object to the stage that writes
        // it and to the stage that reads it.
        var sourceTasks = m_source.CreateTasks(source, state);
        var tasks1 = m_step1.CreateTasks(source, input, state);
        var tasks2 = m_step2.CreateTasks(input, interm, state);
        var tasks3 = m_step3.CreateTasks(interm, output, state);
        var tasks4 = m_sink.CreateTasks(output, state);

        // Make list of all tasks.
        List<Task> all = [];
        all.AddRange(sourceTasks);
        all.AddRange(tasks1);
        all.AddRange(tasks2);
        all.AddRange(tasks3);
        all.AddRange(tasks4);

        // Completes only after every stage task has completed, and a fault in any one of them
        // surfaces on the returned task.
        return Task.WhenAll(all.ToArray());
    }

    /// <inheritdoc/>
    public IChannelProducerConsumer<T1, T2, T3, T4> WithSink(
        Func<ChannelReader<T4>, ProducerConsumerState, Task> func, int parallelTasks = 1)
    {
        m_sink.Init(func, parallelTasks);
        // Returning this lets the stage configuration chain fluently before RunAsync.
        return this;
    }

    /// <inheritdoc/>
    public IChannelProducerConsumer<T1, T2, T3, T4> WithSource(
        Func<ChannelWriter<T1>, ProducerConsumerState, Task> func, int parallelTasks = 1, int capacity = 100)
    {
        m_source.Init(func, parallelTasks, capacity);
        return this;
    }

    /// <inheritdoc/>
    public IChannelProducerConsumer<T1, T2, T3, T4> WithStep(
        Func<ChannelReader<T1>, ChannelWriter<T2>, ProducerConsumerState, Task> func, int parallelTasks = 1, int capacity = 100)
    {
        m_step1.Init(func, parallelTasks, capacity);
        return this;
    }

    /// <inheritdoc/>
    public IChannelProducerConsumer<T1, T2, T3, T4> WithStep2(
        Func<ChannelReader<T2>, ChannelWriter<T3>, ProducerConsumerState, Task> func, int parallelTasks = 1, int capacity = 100)
    {
        m_step2.Init(func, parallelTasks, capacity);
        return this;
    }

    /// <inheritdoc/>
    public IChannelProducerConsumer<T1, T2, T3, T4> WithStep3(
        Func<ChannelReader<T3>, ChannelWriter<T4>, ProducerConsumerState, Task> func, int parallelTasks = 1, int capacity = 100)
    {
        m_step3.Init(func, parallelTasks, capacity);
        return this;
    }
}
