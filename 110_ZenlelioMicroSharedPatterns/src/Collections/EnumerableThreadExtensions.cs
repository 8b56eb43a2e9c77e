namespace Zenlelio.Micro.SharedPatterns.Collections;

using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;

public static class EnumerableThreadExtensions
{
    /// <summary>
    /// Enumerates the collection in a parallel fashion.
    /// </summary>
    /// <typeparam name="TSource">The type found in the collection.</typeparam>
    /// <param name="source">the collection.</param>
    /// <param name="action">The action that should be performed on each item.</param>
    public static void ParallelForEach<TSource>([System.Diagnostics.CodeAnalysis.DisallowNull] this IEnumerable<TSource> source, [System.Diagnostics.CodeAnalysis.DisallowNull] Action<TSource> action)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(action);

        // Items are processed concurrently in no fixed order, so action must be thread-safe.
        // Exceptions from the actions are rethrown together as an AggregateException.
        Parallel.ForEach(source, action);
    }
}
