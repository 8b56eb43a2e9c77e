namespace Zenlelio.Micro.SharedPatterns.Collections;

using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Utilities and extension methods for <see cref="IReadOnlyList{T}"/> instances.
/// </summary>
public static class ReadOnlyListExtensions
{
    /// <summary>
    /// Executes the specified action if the list is empty, then returns the original list.
    /// </summary>
    /// <typeparam name="T">The type of elements in the list.</typeparam>
    /// <param name="source">The source list to check.</param>
    /// <param name="action">The action to execute if the list is empty.</param>
    /// <returns>The original list, regardless of whether the action was executed.</returns>
    [return: System.Diagnostics.CodeAnalysis.NotNull]
    public static IReadOnlyList<T> IfEmpty<T>([System.Diagnostics.CodeAnalysis.DisallowNull] this IReadOnlyList<T> source, Action action)
    {
        // Any() on a list still calls the LINQ extension; it does not read Count directly.
        if(!source.Any())
        {
            action();
        }
        return source;
    }

    /// <summary>
    /// Gets the first element of the list, or <c>default</c>(<typeparamref name="TSource"/>) if the list contains no elements.
    /// </summary>
    /// <typeparam name="TSource">The type of the elements.</typeparam>
    /// <param name="source">The list.</param>
    /// <returns>The first element of the list, or <c>default</c>(<typeparamref name="TSource"/>) if the list is empty.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="source"/> is <c>null</c>.</exception>
    public static TSource? FirstOrDefault<TSource>([System.Diagnostics.CodeAnalysis.DisallowNull] this IReadOnlyList<TSource> source)
    {
        ArgumentNullException.ThrowIfNull(source);

        // Indexing directly avoids enumeration. For value types an empty list returns the type's
        // zero value, which cannot be told apart from a stored default.
        return source.Count == 0 ? default! : source[0];
    }

    /// <summary>
    /// Gets the last element of the list, or <c>default</c>(<typeparamref name="TSource"/>) if the list contains no elements.
    /// </summary>
    /// <typeparam name="TSource">The type of the elements.</typeparam>
    /// <param name="source">The list.</param>
    /// <returns>The last element of the list, or <c>default</c>(<typeparamref name="TSource"/>) if the list is empty.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="source"/> is <c>null</c>.</exception>
    public static TSource? LastOrDefault<TSource>([System.Diagnostics.CodeAnalysis.DisallowNull] this IReadOnlyList<TSource> source)
    {
        ArgumentNullException.ThrowIfNull(source);

        return source.Count == 0 ? default! : source[source.Count - 1];
    }

    /// <summary>
    /// Gets the first element of the list.
    /// </summary>
    /// <typeparam name="TSource">The type of the elements.</typeparam>
    /// <param name="list">The list to enumerate</param>
    /// <returns>The first element of the list.</returns>
    public static TSource First<TSource>([System.Diagnostics.CodeAnalysis.DisallowNull] this IReadOnlyList<TSource> list)
    {
        ArgumentNullException.ThrowIfNull(list);
        if (list.Count == 0)
        {
            throw new InvalidOperationException("The list is empty.");
        }
        return list[0];
    }

    /// <summary>
    /// Gets the last element of the list.
    /// </summary>
    /// <typeparam name="TSource">The type of the elements.</typeparam>
    /// <param name="list">The list to enumerate</param>
    /// <returns>The last element of the list.</returns>
    public static TSource Last<TSource>([System.Diagnostics.CodeAnalysis.DisallowNull] this IReadOnlyList<TSource> list)
    {
        ArgumentNullException.ThrowIfNull(list);
        if (list.Count == 0)
        {
            throw new InvalidOperationException("The list is empty.");
        }
        return list[list.Count - 1];
    }
}
