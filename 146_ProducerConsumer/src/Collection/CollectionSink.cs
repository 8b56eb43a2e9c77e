using System.Collections.Concurrent;

namespace ProducerConsumer.Collection
{
    /// <summary>
    /// Step relating to a blocking collection.
    /// </summary>
    /// <typeparam name="T">The data type within the collection.</typeparam>
    internal class CollectionSink<T>
    {
        /// <summary>
        /// The function set during the completion of the configuration 
        /// of the producer consumer type that will enable
        /// the step in the processing.
        /// </summary>
        private Func<BlockingCollection<T>, ProducerConsumerState, Task>? m_func;
        /// <summary>
        /// The number of parallel tasks to execute for this step.
        /// </summary>
        private int m_count;

        /// <summary>
        /// The number of parallel tasks for this step.
        /// </summary>
        public int Count { get => m_count; }
        /// <summary>
        /// Initialize the step using a function to implement the step,
        /// the parallel count of tasks to complete the step, and
        /// the capacity of the collection associated with the step.
        /// </summary>
        /// <param name="func">The function to implement the step.</param>
        /// <param name="count">The number of parallel tasks to complete the step.</param>
        public void Init(Func<BlockingCollection<T>, ProducerConsumerState, Task> func, int count)
        {
            // Init only stores the values; Validate must be called before use to reject a count
            // below 1 or a missing function.
            m_func = func;
            m_count = count;
        }
        /// <summary>
        /// Generate the list of tasks.
        /// </summary>
        /// <param name="bc">The collection to pass to each task.</param>
        /// <returns>Returns the task list.</returns>
        public Task[] CreateTasks(BlockingCollection<T> bc, ProducerConsumerState state)
        {
            ArgumentNullException.ThrowIfNull(m_func);

            // One task per configured instance; a count of zero would yield no tasks, which
            // Validate forbids.
            Task[] rv = new Task[m_count];
            for (int i = 0; i < m_count; ++i)
            {
                rv[i] = Task.Run(() =>
                {
                    return m_func(bc, state);
                });
                // A faulted sink marks the input complete so upstream writers stop adding instead
                // of blocking on a full collection.
                rv[i].ContinueWith(_ =>
                {
                    bc.CompleteAdding();
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            return rv;
        }
        /// <summary>
        /// Make sure that the instance is properly configured.
        /// </summary>
        public void Validate()
        {
            ArgumentOutOfRangeException.ThrowIfLessThan(m_count, 1, nameof(m_count));
            ArgumentNullException.ThrowIfNull(m_func, nameof(m_func));
        }
    }
}
