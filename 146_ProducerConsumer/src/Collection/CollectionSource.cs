using System.Collections.Concurrent;

namespace ProducerConsumer.Collection
{
    /// <summary>
    /// Step relating to a blocking collection.
    /// </summary>
    /// <typeparam name="T">The data type within the collection.</typeparam>
    internal class CollectionSource<T>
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
        /// The number of entries to permit the collection to support.
        /// </summary>
        private int m_capacity;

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
        /// <param name="capacity">The number of entries permitted by the collection.</param>
        public void Init(Func<BlockingCollection<T>, ProducerConsumerState, Task> func, int count, int capacity)
        {
            // Stores the values only; Validate checks that count and capacity are at least 1 and
            // the function is set.
            m_func = func;
            m_count = count;
            m_capacity = capacity;
        }
        /// <summary>
        /// Create a blocking collection used by the next step.
        /// </summary>
        /// <returns>Returns the next step's collection.</returns>
        public BlockingCollection<T> CreateCollection()
        {
            // Bounded by capacity, so producers block once it holds that many items.
            return new BlockingCollection<T>(m_capacity);
        }
        /// <summary>
        /// Generate the list of tasks.
        /// </summary>
        /// <param name="bc">The collection to pass to each task.</param>
        /// <returns>Returns the task list.</returns>
        public Task[] CreateTasks(BlockingCollection<T> bc, ProducerConsumerState state)
        {
            ArgumentNullException.ThrowIfNull(m_func);

            Task[] rv = new Task[m_count];
            for (int i = 0; i < m_count; ++i)
            {
                rv[i] = Task.Run(() =>
                {
                    return m_func(bc, state);
                });
                // One failing source completes the collection at once so consumers stop waiting
                // even while other sources still run.
                rv[i].ContinueWith(_ =>
                {
                    bc.CompleteAdding();
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            // The collection is completed only after every source task ends, so a fast source
            // cannot close it while others still add items.
            Task.WhenAll(rv).ContinueWith(_ =>
            {
                bc.CompleteAdding();
            });
            return rv;
        }
        /// <summary>
        /// Make sure that the instance is properly configured.
        /// </summary>
        public void Validate()
        {
            ArgumentOutOfRangeException.ThrowIfLessThan(m_count, 1, nameof(m_count));
            ArgumentOutOfRangeException.ThrowIfLessThan(m_capacity, 1, nameof(m_capacity));
            ArgumentNullException.ThrowIfNull(m_func, nameof(m_func));
        }
    }
}
