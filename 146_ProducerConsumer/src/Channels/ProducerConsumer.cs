/*
 * Provides three fluent pipeline builders over bounded channels: source to sink, source through
 * one step to sink, and source through two steps to sink. The With methods store each stage's
 * delegate and settings and return the same instance for chaining. RunAsync then validates every
 * stage, creates one channel per link through the stage that writes it, starts all stage tasks,
 * and returns a task that finishes when all of them do. A single ProducerConsumerState holding the
 * caller's token is shared by every stage of a run. Stage objects live in fields, so each RunAsync
 * call reuses the latest configuration but builds fresh channels and state.
 */
using System.Threading.Channels;

namespace ProducerConsumer.Channels
{
  /// <summary>
  /// Two-stage pipeline: producers write T items into one channel that consumers read.
  /// </summary>
  internal class ProducerConsumer<T> : IChannelProducerConsumer<T>
  {
    public Task RunAsync(CancellationToken cancellation)
    {
      // All checks run before any channel or task exists, so a missing delegate or a count or
      // capacity below 1 throws here with nothing started.
      m_source.Validate();
      m_sink.Validate();

      ProducerConsumerState state = new() { CancellationToken = cancellation };

      // Passing the sink count lets the channel be single-reader when only one consumer exists,
      // for example WithSink(f) with the default of 1.
      Channel<T> channel = m_source.CreateChannel(m_sink.Count);

      // Source tasks start before sink tasks exist; their writes buffer or wait until consumers
      // begin reading.
      Task[] sourceTasks = m_source.CreateTasks(channel, state);
      Task[] sinkTasks = m_sink.CreateTasks(channel, state);

      // The combined task faults if any stage task faults and gathers all their exceptions; it
      // completes only after consumers have drained the completed channel.
      return Task.WhenAll([.. sourceTasks, .. sinkTasks]);
    }

    public IChannelProducerConsumer<T> WithSource(Func<ChannelWriter<T>, ProducerConsumerState, Task> func, int parallelTasks = 1, int capacity = 100)
    {
      // The defaults give one producer and a channel holding up to 100 items.
      m_source.Init(func, parallelTasks, capacity);
      return this;
    }

    public IChannelProducerConsumer<T> WithSink(Func<ChannelReader<T>, ProducerConsumerState, Task> func, int parallelTasks = 1)
    {
      m_sink.Init(func, parallelTasks);
      return this;
    }

    private readonly ChannelSource<T> m_source = new();
    private readonly ChannelSink<T> m_sink = new();
  }

  /// <summary>
  /// Three-stage pipeline: a step turns TInput items from the source's channel into TOutput items
  /// on a channel that the sink reads.
  /// </summary>
  internal class ProducerConsumer<TInput, TOutput> : IChannelProducerConsumer<TInput, TOutput>
  {
    public Task RunAsync(CancellationToken cancellation)
    {
      m_source.Validate();
      m_step.Validate();
      m_sink.Validate();

      ProducerConsumerState state = new() { CancellationToken = cancellation };

      // Each channel is created by the stage that writes it and is told how many tasks of the next
      // stage read it.
      Channel<TInput> inputchannel = m_source.CreateChannel(m_step.Count);
      Channel<TOutput> outputChannel = m_step.CreateChannel(m_sink.Count);

      Task[] sourceTasks = m_source.CreateTasks(inputchannel, state);
      // Step tasks receive both channels, so a step fault can complete the input writer that the
      // source tasks use.
      Task[] stepTasks = m_step.CreateTasks(inputchannel, outputChannel, state);
      Task[] sinkTasks = m_sink.CreateTasks(outputChannel, state);

      return Task.WhenAll([.. sourceTasks, .. stepTasks, .. sinkTasks]);
    }

    public IChannelProducerConsumer<TInput, TOutput> WithSource(Func<ChannelWriter<TInput>, ProducerConsumerState, Task> func, int parallelTasks = 1, int capacity = 100)
    {
      m_source.Init(func, parallelTasks, capacity);
      return this;
    }

    public IChannelProducerConsumer<TInput, TOutput> WithStep(Func<ChannelReader<TInput>, ChannelWriter<TOutput>, ProducerConsumerState, Task> func, int parallelTasks = 1, int capacity = 100)
    {
      m_step.Init(func, parallelTasks, capacity);
      return this;
    }

    public IChannelProducerConsumer<TInput, TOutput> WithSink(Func<ChannelReader<TOutput>, ProducerConsumerState, Task> func, int parallelTasks = 1)
    {
      m_sink.Init(func, parallelTasks);
      return this;
    }

    private readonly ChannelSource<TInput> m_source = new();
    private readonly ChannelStep<TInput, TOutput> m_step = new();
    private readonly ChannelSink<TOutput> m_sink = new();

  }

  /// <summary>
  /// Four-stage pipeline in which two steps are chained through midChannel, of type T2.
  /// </summary>
  internal class ProducerConsumer<T1, T2, T3> : IChannelProducerConsumer<T1, T2, T3>
  {
    public Task RunAsync(CancellationToken cancellation)
    {
      m_source.Validate();
      m_step1.Validate();
      m_step2.Validate();
      m_sink.Validate();

      ProducerConsumerState state = new() { CancellationToken = cancellation };

      Channel<T1> inputchannel = m_source.CreateChannel(m_step1.Count);
      Channel<T2> midChannel = m_step1.CreateChannel(m_step2.Count);
      Channel<T3> outputChannel = m_step2.CreateChannel(m_sink.Count);

      Task[] sourceTasks = m_source.CreateTasks(inputchannel, state);
      Task[] step1Tasks = m_step1.CreateTasks(inputchannel, midChannel, state);
      Task[] step2Tasks = m_step2.CreateTasks(midChannel, outputChannel, state);
      Task[] sinkTasks = m_sink.CreateTasks(outputChannel, state);

      // The list yields the same combined task as the spread form used in the shorter pipelines.
      List<Task> tasks = [];

      tasks.AddRange(sourceTasks);
      tasks.AddRange(step1Tasks);
      tasks.AddRange(step2Tasks);
      tasks.AddRange(sinkTasks);

      return Task.WhenAll([.. tasks]);
    }

    public IChannelProducerConsumer<T1, T2, T3> WithSink(Func<ChannelReader<T3>, ProducerConsumerState, Task> func, int parallelTasks = 1)
    {
      m_sink.Init(func, parallelTasks);
      return this;
    }

    public IChannelProducerConsumer<T1, T2, T3> WithSource(Func<ChannelWriter<T1>, ProducerConsumerState, Task> func, int parallelTasks = 1, int capacity = 100)
    {
      m_source.Init(func, parallelTasks, capacity);
      return this;
    }

    public IChannelProducerConsumer<T1, T2, T3> WithStep(Func<ChannelReader<T1>, ChannelWriter<T2>, ProducerConsumerState, Task> func, int parallelTasks = 1, int capacity = 100)
    {
      m_step1.Init(func, parallelTasks, capacity);
      return this;
    }

    /// <summary>
    /// WithStep configures the first step (T1 to T2); this method configures the second step (T2 to
    /// T3).
    /// </summary>
    public IChannelProducerConsumer<T1, T2, T3> WithStep2(Func<ChannelReader<T2>, ChannelWriter<T3>, ProducerConsumerState, Task> func, int parallelTasks = 1, int capacity = 100)
    {
      m_step2.Init(func, parallelTasks, capacity);
      return this;
    }

    private readonly ChannelSource<T1> m_source = new();
    private readonly ChannelStep<T1, T2> m_step1 = new();
    private readonly ChannelStep<T2, T3> m_step2 = new();
    private readonly ChannelSink<T3> m_sink = new();
  }
}
