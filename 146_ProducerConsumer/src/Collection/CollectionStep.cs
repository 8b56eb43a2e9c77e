using System.Collections.Concurrent;

namespace ProducerConsumer.Collection
{
    /// <summary>
    /// Step relating to a blocking collection.
    /// </summary>
    /// <typeparam name="T1">The source data type of the collection.</typeparam>
    /// <typeparam name="T2">The output data type of the collection.</typeparam>
    internal class CollectionStep<T1, T2>
    {
        /// <summary>
        /// The function set during the completion of the configuration 
        /// of the producer consumer type that will enable
        /// the step in the processing.
        /// </summary>
        private Func<BlockingCollection<T1>, BlockingCollection<T2>, ProducerConsumerState, Task>? m_func;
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
        public void Init(Func<BlockingCollection<T1>, BlockingCollection<T2>, ProducerConsumerState, Task> func, int count, int capacity)
        {
            // Stores the values only; Validate checks count, capacity and function.
            m_func = func;
            m_count = count;
            m_capacity = capacity;
        }
        /// <summary>
        /// Create a blocking collection used by the next step.
        /// </summary>
        /// <returns>Returns the next step's collection.</returns>
        public BlockingCollection<T2> CreateCollection()
        {
            // The output collection is bounded by this step's capacity and feeds the next stage.
            return new BlockingCollection<T2>(m_capacity);
        }
        /// <summary>
        /// Generate the list of tasks.
        /// </summary>
        /// <param name="bc1">The input collection.</param>
        /// <param name="bc2">The output collection.</param>
        /// <returns>Returns the task list.</returns>
        public Task[] CreateTasks(BlockingCollection<T1> bc1, BlockingCollection<T2> bc2, ProducerConsumerState state)
        {
            ArgumentNullException.ThrowIfNull(m_func);

            Task[] rv = new Task[m_count];
            for (int i = 0; i < m_count; ++i)
            {
                rv[i] = Task.Run(() =>
                {
                    return m_func(bc1, bc2, state);
                });
                // On failure both sides are completed: the input so upstream stops producing, and
                // the output so downstream stops waiting.
                rv[i].ContinueWith(_ =>
                {
                    bc1.CompleteAdding();
                    bc2.CompleteAdding();
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            // The output is completed only after every parallel instance ends, so no instance
            // writes to a completed collection during normal finish.
            Task.WhenAll(rv).ContinueWith(_ =>
            {
                bc2.CompleteAdding();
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
