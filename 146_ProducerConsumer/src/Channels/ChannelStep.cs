/*
 * Runs one middle stage of a pipeline, with parallel tasks that share a delegate reading an input
 * channel and writing an output channel that this class creates. The output is completed after
 * every step task ends. A fault in any task completes both writers, which stops upstream producers
 * and lets downstream readers finish.
 */
using System.Threading.Channels;

namespace ProducerConsumer.Channels
{
  internal class ChannelStep<T1, T2>
  {
    private Func<ChannelReader<T1>, ChannelWriter<T2>, ProducerConsumerState, Task>? m_func = null;
    private int m_count;
    private int m_capacity;

    public int Count => m_count;

    public void Init(Func<ChannelReader<T1>, ChannelWriter<T2>, ProducerConsumerState, Task> func, int count, int capacity)
    {
      m_func = func;
      m_count = count;
      m_capacity = capacity;
    }

    public Channel<T2> CreateChannel(int readerCount)
    {
      ArgumentOutOfRangeException.ThrowIfLessThan(readerCount, 1);

      // readerCount is the next stage's task count, and it decides whether the output channel may
      // assume a single reader.
      return Channel.CreateBounded<T2>(new BoundedChannelOptions(m_capacity) { SingleWriter = m_count == 1, SingleReader = readerCount == 1 });
    }

    public Task[] CreateTasks(Channel<T1> inputChannel, Channel<T2> outputChannel, ProducerConsumerState state)
    {
      ArgumentNullException.ThrowIfNull(m_func);

      Task[] tasks = new Task[m_count];

      for (int i = 0; i < m_count; ++i)
      {
        tasks[i] = Task.Run(() => m_func(inputChannel.Reader, outputChannel.Writer, state));

        _ = tasks[i].ContinueWith(_ =>
        {
          // Completing the input writer makes upstream writes fail, so sources stop feeding a
          // stage that has lost a task.
          inputChannel.Writer.TryComplete();

          // Completing the output writer lets downstream readers drain what is buffered and then
          // end.
          outputChannel.Writer.TryComplete();
        }, TaskContinuationOptions.OnlyOnFaulted);
      }

      // The output is completed only after every step task has ended, so one task finishing early
      // does not cut off the writes of the others.
      _ = Task.WhenAll(tasks).ContinueWith(_ => outputChannel.Writer.TryComplete());

      return tasks;
    }

    public void Validate()
    {
      ArgumentOutOfRangeException.ThrowIfLessThan(m_count, 1);
      ArgumentOutOfRangeException.ThrowIfLessThan(m_capacity, 1);
      ArgumentNullException.ThrowIfNull(m_func);
    }
  }
}
