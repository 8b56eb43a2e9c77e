/*
 * Handle returned when a thread limit is registered; the default value, -1 threads, equals None
 * and means no limit.
 */
namespace calnera.processing.execution
{
    public readonly record struct ThreadLimit
    {
        public const int UseMaximumNumberOfThreads = -1;
        public static ThreadLimit None = new ThreadLimit();

        public ThreadLimit()
        {
            NumberOfThreads = UseMaximumNumberOfThreads;
        }

        internal int NumberOfThreads { get; init; }
    }
}
