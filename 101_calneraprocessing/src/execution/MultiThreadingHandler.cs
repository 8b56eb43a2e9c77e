/*
 * Tracks how many threads a processing object may use: a maximum set once at initialization,
 * lowered by temporary limits that callers register and later release. All registered limits share
 * one list guarded by a lock, so registering, releasing and querying the effective count can run
 * from different threads. The effective count is the smallest of the maximum and every active
 * limit.
 */
using System.Linq;
using System.Collections.Generic;
using System;

namespace calnera.processing.execution
{
    public class MultiThreadingHandler
    {
        private object m_lock = new object();
        private List<int> m_threadLimits = new List<int>();
        /// <summary>
        /// Stays 1 until InitializeNumberOfThreads is called.
        /// </summary>
        private int m_maximumNumberOfThreads = 1;

        public void InitializeNumberOfThreads(int maximumNumberOfThreads = -1)
        {
            // -1 means use every processor; any other non-positive value is logged and clamped to
            // 1.
            if (maximumNumberOfThreads == -1)
            {
                maximumNumberOfThreads = Environment.ProcessorCount;
            }

            if (maximumNumberOfThreads <= 0)
            {
                Microsoft.Extensions.Logging.LoggerExtensions.LogError(ProcessingRegistry.Registry().Logger, "The maximum number of threads has to be positive.");
                maximumNumberOfThreads = 1;
            }

            m_maximumNumberOfThreads = maximumNumberOfThreads;
        }

        /// <summary>
        /// -1 registers nothing and returns ThreadLimit.None; any other non-positive value is
        /// logged and registered as 1.
        /// </summary>
        public ThreadLimit LimitNumberOfThreads(int numberOfThreads)
        {
            if (numberOfThreads == -1)
                return ThreadLimit.None;

            if (numberOfThreads <= 0)
            {
                Microsoft.Extensions.Logging.LoggerExtensions.LogError(ProcessingRegistry.Registry().Logger, "The number of threads has to be positive.");
                numberOfThreads = 1;
            }

            lock (m_lock)
            {
                m_threadLimits.Add(numberOfThreads);
            }

            ThreadLimit limit = new ThreadLimit { NumberOfThreads = numberOfThreads };
            return limit;
        }

        public void ReleaseNumberOfThreadsLimit(ThreadLimit limit)
        {
            if (limit == ThreadLimit.None)
                return;

            if (limit.NumberOfThreads <= 0)
            {
                Microsoft.Extensions.Logging.LoggerExtensions.LogError(ProcessingRegistry.Registry().Logger, "The number of threads has to be positive.");
                return;
            }

            lock (m_lock)
            {
                // Removes one entry equal to the number, so two callers holding the same limit
                // value are interchangeable.
                if (!m_threadLimits.Remove(limit.NumberOfThreads))
                {
                    Microsoft.Extensions.Logging.LoggerExtensions.LogError(ProcessingRegistry.Registry().Logger, "Released limit that has not been set.");
                }
            }
        }

        public int GetNumberOfThreadsLimit()
        {
            lock (m_lock)
            {
                int numberOfThreads = m_maximumNumberOfThreads;

                if (m_threadLimits.Count > 0)
                {
                    // Example: maximum 8 with limits 4 and 2 active gives 2; once both are
                    // released it returns 8 again.
                    numberOfThreads = Math.Min(numberOfThreads, m_threadLimits.Min());
                }

                return numberOfThreads;
            }
        }
    }
}
