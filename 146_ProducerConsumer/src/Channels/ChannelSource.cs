/*
 * Creates the bounded channel at the head of a pipeline and runs a configured number of producer
 * tasks that write to it through one shared delegate. CreateChannel sizes the channel, and
 * CreateTasks starts the producers and completes the writer once all of them have ended or any one
 * has faulted.
 */
using System.Threading.Channels;

namespace ProducerConsumer.Channels
{
  internal class ChannelSource<T>
  {
    private Func<ChannelWriter<T>, ProducerConsumerState, Task>? m_func = null;
    private int m_count;
    private int m_capacity;

    public int Count => m_count;

    public void Init(Func<ChannelWriter<T>, ProducerConsumerState, Task> func, int count, int capacity)
    {
      m_func = func;
      m_count = count;
      m_capacity = capacity;
    }

    public Channel<T> CreateChannel(int readerCount)
    {
      ArgumentOutOfRangeException.ThrowIfLessThan(readerCount, 1);

      // With the default full mode, writers wait while the channel holds m_capacity items; the
      // single-writer and single-reader flags are set only when exactly one task uses that side.
      return Channel.CreateBounded<T>(new BoundedChannelOptions(m_capacity) { SingleWriter = m_count == 1, SingleReader = readerCount == 1 });
    }

    public Task[] CreateTasks(Channel<T> channel, ProducerConsumerState state)
    {
      ArgumentNullException.ThrowIfNull(m_func);

      Task[] tasks = new Task[m_count];

      for (int i = 0; i < m_count; ++i)
      {
        tasks[i] = Task.Run(() => m_func(channel.Writer, state));

        _ = tasks[i].ContinueWith(_ =>
        {
          // The fault is recorded on the shared state first, then the writer is completed so
          // readers stop after draining what is buffered.
          state.NotifySourceFailed();

          channel.Writer.TryComplete();
        }, TaskContinuationOptions.OnlyOnFaulted);
      }

      // This runs however the producers end, so readers see completion only after the last one; if
      // a fault already completed the writer, TryComplete returns false.
      _ = Task.WhenAll(tasks).ContinueWith(_ => channel.Writer.TryComplete());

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
