/*
 * Provides three fluent pipeline builders that link stages with BlockingCollection instances:
 * source to sink, source through one step to sink, and source through two steps to sink. The With
 * methods hand each delegate, task count and capacity to a stage object and return the builder for
 * chaining. RunAsync validates all stages, asks each writing stage for its collection, and starts
 * every stage's tasks with one shared ProducerConsumerState carrying the caller's token. It
 * returns a task that completes when all stage tasks have. RunAsync itself completes no collection
 * and does not react to faults; it only wires the stages together.
 */
using System.Collections.Concurrent;

namespace ProducerConsumer.Collection
{
  /// <summary>
  /// Two-stage form: every source task and every sink task receives the same collection.
  /// </summary>
  internal class CollectionProducerConsumer<T> : ICollectionProducerConsumer<T>
  {
    public Task RunAsync(CancellationToken cancellation)
    {
      // Every stage is validated first, so a misconfigured stage throws before any collection is
      // built or any task is started.
      m_source.Validate();
      m_sink.Validate();

      ProducerConsumerState state = new() { CancellationToken = cancellation };

      // Unlike the channel pipeline, no reader count is passed here; the collection depends only
      // on the source's settings.
      BlockingCollection<T> collection = m_source.CreateCollection();

      // Sources start before sinks, but since both sides share the collection, the order only
      // decides which tasks are created first.
      Task[] sourceTasks = m_source.CreateTasks(collection, state);
      Task[] sinkTasks = m_sink.CreateTasks(collection, state);

      // The returned task completes only when every stage task has, and it faults if any of them
      // faulted.
      return Task.WhenAll([.. sourceTasks, .. sinkTasks]);
    }

    /// <summary>
    /// The capacity goes to the source, which creates the collection that the sinks read.
    /// </summary>
    public ICollectionProducerConsumer<T> WithSource(Func<BlockingCollection<T>, ProducerConsumerState, Task> func, int parallelTasks = 1, int capacity = 100)
    {
      m_source.Init(func, parallelTasks, capacity);
      return this;
    }

    public ICollectionProducerConsumer<T> WithSink(Func<BlockingCollection<T>, ProducerConsumerState, Task> func, int parallelTasks = 1)
    {
      m_sink.Init(func, parallelTasks);
      return this;
    }

    private readonly CollectionSource<T> m_source = new();
    private readonly CollectionSink<T> m_sink = new();
  }

  /// <summary>
  /// Three-stage form: the step reads TInput from the source's collection and writes TOutput to its
  /// own collection, which the sink reads.
  /// </summary>
  internal class CollectionProducerConsumer<TInput, TOutput> : ICollectionProducerConsumer<TInput, TOutput>
  {
    public Task RunAsync(CancellationToken cancellation)
    {
      m_source.Validate();
      m_step.Validate();
      m_sink.Validate();

      ProducerConsumerState state = new() { CancellationToken = cancellation };

      BlockingCollection<TInput> input = m_source.CreateCollection();
      // The step builds the output collection, so the capacity given to WithStep applies to that
      // link; the sink has no capacity setting.
      BlockingCollection<TOutput> output = m_step.CreateCollection();

      Task[] sourceTasks = m_source.CreateTasks(input, state);
      // Items reach the sink only through what the step tasks add to output.
      Task[] stepTasks = m_step.CreateTasks(input, output, state);
      Task[] sinkTasks = m_sink.CreateTasks(output, state);

      return Task.WhenAll([.. sourceTasks, .. stepTasks, .. sinkTasks]);
    }

    public ICollectionProducerConsumer<TInput, TOutput> WithSource(Func<BlockingCollection<TInput>, ProducerConsumerState, Task> func, int parallelTasks = 1, int capacity = 100)
    {
      m_source.Init(func, parallelTasks, capacity);
      return this;
    }

    public ICollectionProducerConsumer<TInput, TOutput> WithStep(Func<BlockingCollection<TInput>, BlockingCollection<TOutput>, ProducerConsumerState, Task> func, int parallelTasks = 1, int capacity = 100)
    {
      m_step.Init(func, parallelTasks, capacity);
      return this;
    }

    public ICollectionProducerConsumer<TInput, TOutput> WithSink(Func<BlockingCollection<TOutput>, ProducerConsumerState, Task> func, int parallelTasks = 1)
    {
      m_sink.Init(func, parallelTasks);
      return this;
    }

    private readonly CollectionSource<TInput> m_source = new();
    private readonly CollectionStep<TInput, TOutput> m_step = new();
    private readonly CollectionSink<TOutput> m_sink = new();
  }

  /// <summary>
  /// Four-stage form in which two steps are chained through the midput collection, of type T2.
  /// </summary>
  internal class CollectionProducerConsumer<T1, T2, T3> : ICollectionProducerConsumer<T1, T2, T3>
  {
    public Task RunAsync(CancellationToken cancellation)
    {
      m_source.Validate();
      m_step1.Validate();
      m_step2.Validate();
      m_sink.Validate();

      ProducerConsumerState state = new() { CancellationToken = cancellation };

      // Each collection comes from the stage that fills it: the source fills input, step1 fills
      // midput and step2 fills output.
      BlockingCollection<T1> input = m_source.CreateCollection();
      BlockingCollection<T2> midput = m_step1.CreateCollection();
      BlockingCollection<T3> output = m_step2.CreateCollection();

      Task[] sourceTasks = m_source.CreateTasks(input, state);
      Task[] step1Tasks = m_step1.CreateTasks(input, midput, state);
      Task[] step2Tasks = m_step2.CreateTasks(midput, output, state);
      Task[] sinkTasks = m_sink.CreateTasks(output, state);

      // The list yields the same combined task as the spread form used in the shorter pipelines.
      List<Task> tasks = [];

      tasks.AddRange(sourceTasks);
      tasks.AddRange(step1Tasks);
      tasks.AddRange(step2Tasks);
      tasks.AddRange(sinkTasks);

      return Task.WhenAll([.. tasks]);
    }

    public ICollectionProducerConsumer<T1, T2, T3> WithSink(Func<BlockingCollection<T3>, ProducerConsumerState, Task> func, int parallelTasks = 1)
    {
      m_sink.Init(func, parallelTasks);
      return this;
    }

    public ICollectionProducerConsumer<T1, T2, T3> WithSource(Func<BlockingCollection<T1>, ProducerConsumerState, Task> func, int parallelTasks = 1, int capacity = 100)
    {
      m_source.Init(func, parallelTasks, capacity);
      return this;
    }

    /// <summary>
    /// Configures the first step (T1 to T2); WithStep2 configures the second step.
    /// </summary>
    public ICollectionProducerConsumer<T1, T2, T3> WithStep(Func<BlockingCollection<T1>, BlockingCollection<T2>, ProducerConsumerState, Task> func, int parallelTasks = 1, int capacity = 100)
    {
      m_step1.Init(func, parallelTasks, capacity);
      return this;
    }

    public ICollectionProducerConsumer<T1, T2, T3> WithStep2(Func<BlockingCollection<T2>, BlockingCollection<T3>, ProducerConsumerState, Task> func, int parallelTasks = 1, int capacity = 100)
    {
      m_step2.Init(func, parallelTasks, capacity);
      return this;
    }

    /// <summary>
    /// Each stage keeps its settings in these fields, so RunAsync can be called again with the same
    /// configuration.
    /// </summary>
    private readonly CollectionSource<T1> m_source = new();
    private readonly CollectionStep<T1, T2> m_step1 = new();
    private readonly CollectionStep<T2, T3> m_step2 = new();
    private readonly CollectionSink<T3> m_sink = new();
  }
}
