/*
 * Runs a configured number of parallel consumer tasks on one channel, each calling the same
 * delegate with the channel's reader and the shared run state; a faulting consumer completes the
 * channel's writer.
 */
using System.Threading.Channels;


namespace ProducerConsumer.Channels
{
  internal class ChannelSink<T>
  {
    private Func<ChannelReader<T>, ProducerConsumerState, Task>? m_func = null;
    private int m_count;

    public int Count => m_count;

    public void Init(Func<ChannelReader<T>, ProducerConsumerState, Task> func, int count)
    {
      m_func = func;
      m_count = count;
    }

    public Task[] CreateTasks(Channel<T> channel, ProducerConsumerState state)
    {
      ArgumentNullException.ThrowIfNull(m_func);

      Task[] tasks = new Task[m_count];

      for (int i = 0; i < m_count; ++i)
      {
        tasks[i] = Task.Run(() => m_func(channel.Reader, state));

        // When a consumer faults, completing the writer makes later writes fail, so producers stop
        // instead of feeding a channel with fewer readers; TryComplete does nothing if the writer
        // is already completed.
        _ = tasks[i].ContinueWith(_ => channel.Writer.TryComplete(), TaskContinuationOptions.OnlyOnFaulted);
      }

      return tasks;
    }

    public void Validate()
    {
      ArgumentOutOfRangeException.ThrowIfLessThan(m_count, 1);
      ArgumentNullException.ThrowIfNull(m_func);
    }
  }
}
