/*
 * Keeps one process-wide MultiThreadingHandler and copies its current limit into ITK's native
 * thread settings after every change. InitializeNumberOfThreads sets the ceiling,
 * LimitNumberOfThreads returns a ThreadLimit that is later passed back to
 * ReleaseNumberOfThreadsLimit, and each of the three calls reapplies the resulting value natively.
 */
using System;
using calnera.processing.execution;

namespace calnera.processing.itk
{
    internal static class ItkMultiThreadingHandler
    {
        private static readonly MultiThreadingHandler s_threadLimits = new MultiThreadingHandler();

        public static void InitializeNumberOfThreads(int maximumNumberOfThreads = -1)
        {
            // -1 means use ITK's global default. Either way the value is then capped at ITK's
            // global maximum; for example, a request for 64 threads with a maximum of 16 becomes
            // 16.
            if (maximumNumberOfThreads == -1)
            {
                maximumNumberOfThreads = NativeMethods.ITKGetGlobalDefaultNumberOfThreads();
            }
            maximumNumberOfThreads = Math.Min(maximumNumberOfThreads, NativeMethods.ITKGetGlobalMaximumNumberOfThreads());

            s_threadLimits.InitializeNumberOfThreads(maximumNumberOfThreads);

            ApplyLimit();
        }

        public static ThreadLimit LimitNumberOfThreads(int numberOfThreads)
        { 
            var threadLimit = s_threadLimits.LimitNumberOfThreads(numberOfThreads);
            
            ApplyLimit();

            return threadLimit;
        }

        public static void ReleaseNumberOfThreadsLimit(ThreadLimit limit)
        {
            s_threadLimits.ReleaseNumberOfThreadsLimit(limit);

            ApplyLimit();
        }

        private static void ApplyLimit()
        {
            var numberOfThreads = s_threadLimits.GetNumberOfThreadsLimit();
            // The same count is passed as both arguments.
            NativeMethods.ITKSetNumberOfThreads(numberOfThreads, numberOfThreads);
        }

    }
}
