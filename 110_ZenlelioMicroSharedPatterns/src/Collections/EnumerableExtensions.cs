#pragma warning disable IDE1006

namespace Zenlelio.Micro.SharedPatterns.Collections;

using System.Diagnostics;

using System.Diagnostics.CodeAnalysis;

#nullable enable

public static class EnumerableExtensions
{
    /// <summary>
    /// Creates an enumerable that enumerates the single given value.
    /// </summary>
    /// <typeparam name="T">The type of single value.</typeparam>
    /// <param name="value">The value to enumerate.</param>
    /// <returns>An enumerable that enumerates the given value.</returns>
    [return: System.Diagnostics.CodeAnalysis.NotNull]
    public static IEnumerable<T> ToEnumerable<T>(this T value)
    {
        // As an iterator, a null value is still yielded as a single null element.
        yield return value;
    }

    /// <summary>
    /// Converts a sequence of tuples <see cref="Tuple"/> to a dictionary.
    /// </summary>
    /// <typeparam name="TKey">The type of the first item of the <see cref="Tuple"/>.</typeparam>
    /// <typeparam name="TValue">The type of the second item of the <see cref="Tuple"/>.</typeparam>
    /// <param name="this">The source sequence of tuples <see cref="Tuple"/>.</param>
    /// <returns>The resulting dictionary instance.</returns>
    [return: System.Diagnostics.CodeAnalysis.NotNull]
    public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>([System.Diagnostics.CodeAnalysis.DisallowNull] this IEnumerable<Tuple<TKey, TValue>> @this)
    {
        // A repeated Item1 makes Enumerable.ToDictionary throw ArgumentException.
        return @this.ToDictionary(x => x.Item1, x => x.Item2);
    }

    /// <summary>
    /// Converts a sequence of items into a dictionary keyed by their index in the sequence.
    /// </summary>
    /// <typeparam name="TValue">The type of item in <paramref name="this"/>.</typeparam>
    /// <param name="this">The sequence to build the dictionary from.</param>
    /// <param name="startIndex">The index to start key counting at.</param>
    /// <returns>The resulting dictionary instance.</returns>
    [return: System.Diagnostics.CodeAnalysis.NotNull]
    public static Dictionary<int, TValue> ToDictionary<TValue>([System.Diagnostics.CodeAnalysis.DisallowNull] this IEnumerable<TValue> @this, int startIndex = 0)
    {
        // The keys are the positions shifted by startIndex. For example, with startIndex 5 the
        // items a, b map to 5→a and 6→b. A large startIndex can overflow int and wrap to negative
        // keys.
        return @this.Select((value, index) => (value, index))
            .ToDictionary(pair => pair.index + startIndex, pair => pair.value);
    }

    /// <summary>
    /// Flattens a sequence of sequences into one sequence.
    /// </summary>
    /// <typeparam name="T">The type of item in the sequences.</typeparam>
    /// <param name="source">The sequence of sequences to flatten.</param>
    /// <returns>The resulting flattened sequence instance.</returns>
    [return: System.Diagnostics.CodeAnalysis.NotNull]
    public static IEnumerable<T> Flatten<T>([System.Diagnostics.CodeAnalysis.DisallowNull] this IEnumerable<IEnumerable<T>> source)
    {
        return source.SelectMany(x => x);
    }

    /// <summary>
    /// Converts a sequence into a read-only list.
    /// </summary>
    /// <param name="source">The sequence to convert.</param>
    /// <typeparam name="T">The type of item in the sequence.</typeparam>
    /// <returns>A read-only list containing the items of the sequence.</returns>
    [return: System.Diagnostics.CodeAnalysis.NotNull]
    public static IReadOnlyList<T> ToReadOnlyList<T>([System.Diagnostics.CodeAnalysis.DisallowNull] this IEnumerable<T> source)
    {
        // ToList copies the items, so later changes to the source are not visible through the
        // result. AsReadOnly stops callers from casting back and mutating it.
        return source.ToList().AsReadOnly();
    }

    /// <summary>
    /// Extension method to rethrow an <see cref="InvalidOperationException"/> with a reason as to why <see cref="Enumerable.SingleOrDefault{TSource}(IEnumerable{TSource})"/> could fail.
    /// </summary>
    /// <typeparam name="T">The type of the <paramref name="source"/>.</typeparam>
    /// <param name="source">The source <see cref="IEnumerable"/>.</param>
    /// <param name="predicate">The predicate to apply to the <see cref="IEnumerable"/> input.</param>
    /// <param name="reason">The reason for the failure.</param>
    /// <returns>Returns the single result from <see cref="Enumerable.SingleOrDefault{TSource}(IEnumerable{TSource})"/>.</returns>
    public static T SingleOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate, string reason)
    {
        try
        {
            // The predicate runs over the whole sequence, because a second match must be detected
            // before a result is returned.
            return source.SingleOrDefault(predicate);
        }
        catch (InvalidOperationException e)
        {
            // Only InvalidOperationException, raised for more than one match, is wrapped, with the
            // original kept as the inner exception. Zero matches still return default(T).
            throw new InvalidOperationException(reason, e);
        }
    }

    /// <summary>
    /// Performs the specified action on each element of the <see cref="IEnumerable{T}"/>.
    /// </summary>
    /// <param name="source">The <see cref="IEnumerable{T}"/> to perform the action on.</param>
    /// <param name="action">The <see cref="Action{T}"/> delegate to perform on each element of the <see cref="IEnumerable{T}"/>.</param>
    public static void ForEach<TSource>([System.Diagnostics.CodeAnalysis.DisallowNull] this IEnumerable<TSource> source, [System.Diagnostics.CodeAnalysis.DisallowNull] Action<TSource> action)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(action);

        foreach (var item in source)
        {
            action(item);
        }
    }

    #region WhereNotEqualTo

    /// <summary>
    /// Returns <see cref="IEnumerable{T}" /> that contains all items of this collection <paramref name="self"/> except
    /// those that are equal to <paramref name="value"/> (<see cref="object.Equals(object, object)" />)
    /// </summary>
    /// <typeparam name="T">Type of the items.</typeparam>
    /// <param name="self">Something that is <see cref="IEnumerable{T}" />.</param>
    /// <param name="value">Value that are compared (<see cref="object.Equals(object, object)" />) with items.</param>
    /// <returns>
    /// the collection <paramref name="self"/> that contains all items of this collection except those that are equal to <paramref name="value"/>
    /// </returns>
    [return: System.Diagnostics.CodeAnalysis.NotNull]
    public static IEnumerable<T> WhereNotEqualTo<T>(this IEnumerable<T> self, T value)
        => self.WhereNotEqualTo(value, null);

    /// <summary>
    /// Returns <see cref="IEnumerable{T}" /> that contains all items of this collection <paramref name="self"/>
    /// except those that are equal to <paramref name="value"/> (<see cref="IEqualityComparer{T}.Equals(T, T)" />)
    /// </summary>
    /// <typeparam name="T">Type of the items.</typeparam>
    /// <param name="self">Something that is <see cref="IEnumerable{T}" />.</param>
    /// <param name="value">Value that are compared (<see cref="IEqualityComparer{T}.Equals(T, T)" />) with items.</param>
    /// <param name="equalityComparer">The <see cref="IEqualityComparer{T}" /> (if <c>null</c> the <see cref="EqualityComparer{T}.Default" /> is used.</param>
    /// <returns>
    /// the collection <paramref name="self"/> that contains all items of this collection except those that are equal to <paramref name="value"/>
    /// </returns>
    [return: System.Diagnostics.CodeAnalysis.NotNull]
    public static IEnumerable<T> WhereNotEqualTo<T>(this IEnumerable<T> self, T value, IEqualityComparer<T>? equalityComparer)
    {
        // The check is outside the iterator so a null source throws immediately. Inside the yield
        // block it would only throw once the result is enumerated.
        ArgumentNullException.ThrowIfNull(self);

        var actualEqualityComparer = equalityComparer ?? EqualityComparer<T>.Default;
        // The comparer is resolved once here and captured by the iterator, not looked up for each
        // item.
        return Iterator();

        IEnumerable<T> Iterator()
        {
            foreach (var item in self)
            {
                if (actualEqualityComparer.Equals(item, value))
                {
                    continue;
                }

                yield return item;
            }
        }
    }

    #endregion WhereNotEqualTo

    #region NullableExtensions

    /// <summary>
    /// Creates an enumerable where all items are wrapped as nullable objects.
    /// </summary>
    /// <param name="source">The source for the enumerable..</param>
    /// <typeparam name="TItem">Type of the item being wrapped (value type).</typeparam>
    public static IEnumerable<TItem?>? AsNullable<TItem>(this IEnumerable<TItem>? source)
        where TItem : struct
    {
        if (source == null)
        {
            return null;
        }

        // The result is null only when source is null; an empty source still gives an empty
        // sequence.
        return source.Select(x => new TItem?(x));
    }

    #endregion NullableExtensions

    /// <summary>
    /// Tests whether the enumerable is null or has no items
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public static bool IsNullOrEmpty<T>([System.Diagnostics.CodeAnalysis.MaybeNull] this IEnumerable<T>? enumerable) =>
        enumerable == null || !enumerable.Any();

    /// <summary>
    /// Gives the list where the member for sure is not null!
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [return: System.Diagnostics.CodeAnalysis.NotNull]
    public static IEnumerable<T> WhereNotNull<T>([System.Diagnostics.CodeAnalysis.DisallowNull] this IEnumerable<T> enumerable)
        where T : class =>
        enumerable.Where(f => f != null);

    /// <summary>
    /// Returns given enumerable or an empty one, if enumerable is null.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [return: System.Diagnostics.CodeAnalysis.NotNull]
    public static IEnumerable<T> EmptyIfNull<T>([System.Diagnostics.CodeAnalysis.MaybeNull] this IEnumerable<T>? enumerable) =>
        enumerable ?? [];

    #region Duplicates

    public static IEnumerable<T> Duplicates<T>([System.Diagnostics.CodeAnalysis.DisallowNull] this IEnumerable<T> source, IEqualityComparer<T>? comparer = null)
    {
        // Equal items fall into one group, so each value that occurs two or more times is yielded
        // exactly once. For example, 1, 2, 1, 1, 3 yields a single 1. A null comparer makes
        // GroupBy use the default equality comparer.
        foreach (var group in source.GroupBy(x => x, comparer))
        {
            // Skip(1) drops the first occurrence, so only groups with a second member produce
            // anything.
            foreach (var item in group.Skip(1)) // extract duplicate elements (keeping 1 of 'em)
            {
                yield return item;
                // Leaving after the first extra element keeps a value seen three times from being
                // reported twice. Removing the break would yield every repeat beyond the first.
                break; // pull only 1 extra element
            }
        }
    }

    #endregion Duplicates

    #region ExactlyOneOrDefault

    /// <summary>
    /// Returns exactly one element located in the <see cref="IEnumerable{T}" /> or the default value (<see cref="default"/>) of <see cref="IEnumerable{T}"/>.
    /// </summary>
    /// <typeparam name="T">Element of the <see cref="IEnumerable{T}" />.</typeparam>
    /// <param name="source">Previously initialized <see cref="IEnumerable{T}"/>.</param>
    /// <param name="defaultValue">The default value.</param>
    /// <returns>Only element located in the <see cref="IEnumerable{T}" /> or
    /// default value (<see cref="default"/>) if the does not contain exactly one element.
    /// </returns>
    public static T? ExactlyOneOrDefault<T>(this IEnumerable<T> source, T? defaultValue = default)
    {
        // Reading at most two elements lets this work on infinite or expensive sequences. Unlike
        // SingleOrDefault, a sequence with several elements returns defaultValue instead of
        // throwing.
        using var enumerator = source.GetEnumerator();
        if (!enumerator.MoveNext())
        {
            return defaultValue;
        }

        var result = enumerator.Current;
        // A second element means the sequence does not hold exactly one item, so the first value
        // is discarded.
        if (enumerator.MoveNext())
        {
            return defaultValue;
        }

        return result;
    }

    #endregion ExactlyOneOrDefault

    #region Find/IndexOf

    /// <summary>
    /// Finds all elements in an <see cref="IEnumerable{T}" /> that match the specified predicate.
    /// </summary>
    /// <typeparam name="T">The type of the <see cref="IEnumerable{T}" />.</typeparam>
    /// <param name="collection">The <see cref="IEnumerable" /> to search.</param>
    /// <param name="match">The predicate to match elements against.</param>
    /// <returns>A <see cref="List{T}" /> containing all elements that match the specified <paramref name="match" />.</returns>
    public static List<T> FindAll<T>(this IEnumerable<T> collection, Func<T, bool> match)
    {
        ArgumentNullException.ThrowIfNull(match);

        return collection.Where(match).ToList();
    }

    /// <summary>
    /// Finds the 0-based index of the first element of an <see cref="IEnumerable{T}" /> that matches the specified predicate.
    /// </summary>
    /// <typeparam name="T">The type of the <see cref="IEnumerable{T}" />.</typeparam>
    /// <param name="collection">The <see cref="IEnumerable{T}" /> to search.</param>
    /// <param name="match">The predicate to match elements against.</param>
    /// <returns>The 0-based index of the first element of the <paramref name="collection" />
    /// that matches the specified <paramref name="match" />. If not found, returns -1.</returns>
    public static int FindIndex<T>(this IEnumerable<T> collection, Func<T, bool> match)
    {
        ArgumentNullException.ThrowIfNull(collection);

        ArgumentNullException.ThrowIfNull(match);

        var index = 0;

        foreach (var item in collection)
        {
            if (match(item))
            {
                return index;
            }

            index++;
        }

        return -1;
    }

    /// <summary>
    /// Returns an enumerable of items paired with their index in the collection, starting at <paramref name="startIndex"/>.
    /// </summary>
    /// <typeparam name="T">The type of the source collection.</typeparam>
    /// <param name="source">The source collection.</param>
    /// <param name="startIndex">The index to start at.</param>
    /// <returns>An enumerable of items paired with their index.</returns>
    public static IEnumerable<(T item, int index)> WithIndex<T>(this IEnumerable<T> source, int startIndex = 0)
    {
        // The index is relative to startIndex. For example, startIndex 1 numbers the items 1, 2,
        // 3.
        return source.Select((item, index) => (item, index + startIndex));
    }

    #endregion Find/IndexOf

    #region Peek

    /// <summary>
    /// Peek performs the given action on each enumerated element.
    /// </summary>
    /// <param name="enumerable">The enumerable to enumerate over.</param>
    /// <param name="action">The action to run on each enumerated element.</param>
    /// <typeparam name="T">The type the enumerable contains.</typeparam>
    /// <returns>The same enumerable again.</returns>
    public static IEnumerable<T> Peek<T>(this IEnumerable<T> enumerable, Action<T> action) =>
        enumerable.Select(o =>
        {
            action(o);
            return o;
        });

    /// <summary>
    /// Peek performs the given action on each enumerated element.
    /// </summary>
    /// <param name="enumerable">The enumerable to enumerate over.</param>
    /// <param name="action">
    /// The action to run on each enumerated element along with
    /// the index of the current enumeration.
    /// </param>
    /// <typeparam name="T">The type the enumerable contains.</typeparam>
    /// <returns>The same enumerable again.</returns>
    public static IEnumerable<T> Peek<T>(this IEnumerable<T> enumerable, Action<T, int> action) =>
        enumerable.Select((o, idx) =>
        {
            action(o, idx);
            return o;
        });

    #endregion Peek

    #region Max, Min

    /// <summary>
    /// Finds the maximum using the provided <paramref name="comparison"/> and 
    /// also has the index related to the maximum as an out parameter
    /// </summary>
    /// <typeparam name="T">Type contained in the <paramref name="source"/>.</typeparam>
    /// <param name="source">Sequence in which to find the maximum of.</param>
    /// <param name="comparison">The comparison methods to use.</param>
    /// <param name="index">The index of the maximum value.</param>
    /// <returns>The maximum value found in <paramref name="source"/>.</returns>
    public static T Max<T>(this IEnumerable<T> source, Comparison<T> comparison, out int index)
    {
        ArgumentNullException.ThrowIfNull(source);

        ArgumentNullException.ThrowIfNull(comparison);

        // Negating the comparison turns the minimum search into a maximum search. Ties still
        // resolve to the earliest index. A comparison that returns int.MinValue cannot be negated
        // and stays negative.
        return MinWithIndex(source, (a, b) => -comparison(a, b), out index);
    }

    /// <summary>
    /// Finds the minimum using the provided <paramref name="comparison"/> and 
    /// also has the index related to the minimum as an out parameter
    /// </summary>
    /// <typeparam name="T">Type contained in the <paramref name="source"/>.</typeparam>
    /// <param name="source">Sequence in which to find the minimum of.</param>
    /// <param name="comparison">The comparison methods to use.</param>
    /// <param name="index">The index of the minimum value.</param>
    /// <returns>The minimum value found in <paramref name="source"/>.</returns>
    public static T Min<T>(this IEnumerable<T> source, Comparison<T> comparison, out int index)
    {
        ArgumentNullException.ThrowIfNull(source);

        ArgumentNullException.ThrowIfNull(comparison);
        return MinWithIndex(source, comparison, out index);
    }

    /// <summary>
    /// Finds the maximum using the provided <paramref name="comparison"/> and 
    /// also has the index related to the maximum as an out parameter
    /// </summary>
    /// <typeparam name="T">Type contained in the <paramref name="source"/>.</typeparam>
    /// <param name="source">Sequence in which to find the maximum of.</param>
    /// <param name="comparison">The comparison methods to use.</param>
    /// <param name="defaultValue">A default value to return if the sequence is empty.</param>
    /// <param name="index">The index of the maximum value.</param>
    /// <returns>The maximum value found in <paramref name="source"/>.</returns>
    public static T MaxOrDefault<T>([System.Diagnostics.CodeAnalysis.DisallowNull] this IEnumerable<T> source, [System.Diagnostics.CodeAnalysis.DisallowNull] Comparison<T> comparison, T defaultValue, out int index)
    {
        ArgumentNullException.ThrowIfNull(source);

        ArgumentNullException.ThrowIfNull(comparison);

        // defaultValue is wrapped in a lambda, so it is only used when the sequence turns out to
        // be empty.
        return MinWithIndexOrDefault(source, (a, b) => -comparison(a, b), () => defaultValue, out index);
    }

    /// <summary>
    /// Finds the minimum using the provided <paramref name="comparison"/> and 
    /// also has the index related to the minimum as an out parameter
    /// </summary>
    /// <typeparam name="T">Type contained in the <paramref name="source"/>.</typeparam>
    /// <param name="source">Sequence in which to find the minimum of.</param>
    /// <param name="comparison">The comparison methods to use.</param>
    /// <param name="defaultValue">A default value to return if the sequence is empty.</param>
    /// <param name="index">The index of the minimum value.</param>
    /// <returns>The minimum value found in <paramref name="source"/>.</returns>
    public static T MinOrDefault<T>(this IEnumerable<T> source, Comparison<T> comparison, T defaultValue, out int index)
    {
        ArgumentNullException.ThrowIfNull(source);

        ArgumentNullException.ThrowIfNull(comparison);
        return MinWithIndexOrDefault(source, comparison, () => defaultValue, out index);
    }

	#region Utilities

	/// <summary>
	/// Finds the maximum and 
	/// also has the index related to the maximum as an out parameter
	/// </summary>
	/// <typeparam name="T">Type contained in the <paramref name="source"/>.</typeparam>
	/// <param name="source">Sequence in which to find the maximum of.</param>
	/// <param name="index">The index of the maximum value.</param>
	/// <returns>The maximum value found in <paramref name="source"/>.</returns>
	public static T Max<T>(this IEnumerable<T> source, out int index) where T : IComparable
    {
        ArgumentNullException.ThrowIfNull(source);

        return source.Min((a, b) => -a.CompareTo(b), out index);
    }

    /// <summary>
    /// Finds the maximum using the provided comparator.
    /// </summary>
    /// <typeparam name="T">Type contained in the <paramref name="source"/>.</typeparam>
    /// <param name="source">Sequence in which to find the maximum of.</param>
    /// <param name="comparison">The equality comparitor to use.</param>
    /// <returns>The maximum value found in <paramref name="source"/>.</returns>
    public static T Max<T>(this IEnumerable<T> source, Comparison<T> comparison)
    {
        ArgumentNullException.ThrowIfNull(source);

        ArgumentNullException.ThrowIfNull(comparison);

        return source.Min((a, b) => -comparison(a, b));
    }

    /// <summary>
    /// Finds the minimum and 
    /// also has the index related to the minimum as an out parameter
    /// </summary>
    /// <typeparam name="T">Type contained in the <paramref name="source"/>.</typeparam>
    /// <param name="source">Sequence in which to find the minimum of.</param>
    /// <param name="index">The index of the minimum value.</param>
    /// <returns>The minimum value found in <paramref name="source"/>.</returns>
    public static T Min<T>(this IEnumerable<T> source, out int index) where T : IComparable
    {
        ArgumentNullException.ThrowIfNull(source);
        return source.Min((a, b) => a.CompareTo(b), out index);
    }

    /// <summary>
    /// Finds the minimum using the provided comparator.
    /// </summary>
    /// <typeparam name="T">Type contained in the <paramref name="source"/>.</typeparam>
    /// <param name="source">Sequence in which to find the minimum of.</param>
    /// <param name="comparison">The equality comparitor to use.</param>
    /// <returns>The minimum value found in <paramref name="source"/>.</returns>
    public static T Min<T>(this IEnumerable<T> source, Comparison<T> comparison)
    {
        ArgumentNullException.ThrowIfNull(source);

        ArgumentNullException.ThrowIfNull(comparison);
        // Throwing from the default factory gives an empty sequence the same
        // InvalidOperationException as Enumerable.Min.
        return MinWithIndexOrDefault(source, comparison, () => throw new InvalidOperationException("Enumerable is empty."), out var _);
    }

    /// <summary>
    /// Finds the maximum using the provided <paramref name="comparison"/>.
    /// </summary>
    /// <typeparam name="T">Type contained in the <paramref name="source"/>.</typeparam>
    /// <param name="source">Sequence in which to find the maximum of.</param>
    /// <param name="comparison">The comparison methods to use.</param>
    /// <param name="defaultValue">A default value to return if the sequence is empty.</param>
    /// <returns>The maximum value found in <paramref name="source"/>.</returns>
    public static T MaxOrDefault<T>(this IEnumerable<T> source, Comparison<T> comparison, T defaultValue)
    {
        ArgumentNullException.ThrowIfNull(source);

        ArgumentNullException.ThrowIfNull(comparison);

        return source.MinOrDefault((a, b) => -comparison(a, b), defaultValue);
    }

    /// <summary>
    /// Finds the minimum using the provided <paramref name="comparison"/>.
    /// </summary>
    /// <typeparam name="T">Type contained in the <paramref name="source"/>.</typeparam>
    /// <param name="source">Sequence in which to find the minimum of.</param>
    /// <param name="comparison">The comparison methods to use.</param>
    /// <param name="defaultValue">A default value to return if the sequence is empty.</param>
    /// <returns>The minimum value found in <paramref name="source"/>.</returns>
    public static T MinOrDefault<T>(this IEnumerable<T> source, Comparison<T> comparison, T defaultValue)
    {
        ArgumentNullException.ThrowIfNull(source);

        ArgumentNullException.ThrowIfNull(comparison);

        return source.MinOrDefault(comparison, defaultValue, out _);
    }

    #endregion

    #region Private methods

    private static T MinWithIndex<T>(System.Collections.Generic.IEnumerable<T> source, Comparison<T> comparison, out int index) =>
        MinWithIndexOrDefault(source, comparison, () => throw new InvalidOperationException("Enumerable is empty"), out index);

    /// <summary>
    /// Makes a single pass. The index is the 0-based position of the first element that compares
    /// lowest, because only a strictly smaller value replaces the current minimum. For example, 3,
    /// 1, 1 gives index 1. On an empty sequence index stays -1 and defaultValue is invoked, which
    /// may throw.
    /// </summary>
    private static T MinWithIndexOrDefault<T>(IEnumerable<T> source, Comparison<T> comparison, Func<T> defaultValue, out int index)
    {
        index = -1;

        var i = 0;
        var isValueSet = false;

        // This placeholder is never returned. isValueSet guards against that, since default(T)
        // could otherwise be mistaken for a real minimum.
        var min = default(T)!;

        foreach (var value in source)
        {
            // The first element is taken without calling comparison, so a one-element sequence
            // never invokes the delegate.
            if (!isValueSet)
            {
                min = value;
                index = i;
                isValueSet = true;
            }
            else if (comparison(value, min) < 0)
            {
                min = value;
                index = i;
            }

            i++;
        }

        if (!isValueSet)
        {
            return defaultValue();
        }

        return min;
    }

    #endregion

    #endregion Max, Min

    #region Merging of elements

    /// <summary>
    /// For given two sorted collections merges all the items in a sorted order
    /// as if all items came from the single source.
    /// </summary>
    /// <param name="sorted1">First sorted collection.</param>
    /// <param name="sorted2">Second sorted collection.</param>
    /// <typeparam name="T">Items type, must be of <see cref="IComparable{T}"/>.</typeparam>
    /// <returns>Enumerated sorted items.</returns>
    public static IEnumerable<T> MergeTwoSortedCollections<T>
        (IEnumerable<T> sorted1, IEnumerable<T> sorted2)
    {
        return MergeTwoSortedCollections(sorted1, sorted2, Comparer<T>.Default.Compare);
    }

    /// <summary>
    /// For given two sorted collections merges all the items in a sorted order
    /// as if all items came from the single source.
    /// </summary>
    /// <param name="sorted1">First sorted collection.</param>
    /// <param name="sorted2">Second sorted collection.</param>
    /// <param name="compareItems">
    /// The method to be used while comparing current items from each of the collections.
    /// </param>
    /// <typeparam name="T">Items type.</typeparam>
    /// <returns>Enumerated sorted items.</returns>
    public static IEnumerable<T> MergeTwoSortedCollections<T>
        (IEnumerable<T> sorted1, IEnumerable<T> sorted2, Comparison<T> compareItems)
    {
        // These checks run at call time rather than on first MoveNext, because the iterator body
        // is split off into the local function.
        if (sorted1 == null)
        {
            throw new ArgumentNullException(nameof(sorted1));
        }

        if (sorted2 == null)
        {
            throw new ArgumentNullException(nameof(sorted2));
        }

        if (compareItems == null)
        {
            throw new ArgumentNullException(nameof(compareItems));
        }

        return Iterator();

        IEnumerable<T> Iterator()
        {
            // Both enumerators are owned by the iterator and disposed when enumeration ends or is
            // abandoned early.
            using var enumerator1 = sorted1.GetEnumerator();
            using var enumerator2 = sorted2.GetEnumerator();

            var hasItem1 = enumerator1.MoveNext();
            var hasItem2 = enumerator2.MoveNext();

            while (hasItem1 || hasItem2)
            {
                // Ties go to the first sequence, because of the 0 >= comparison, so equal items
                // keep their source order and the merge stays stable. Once one side runs dry, the
                // other is drained unchanged. Neither input is checked for being sorted; unsorted
                // input yields an unsorted result without any error.
                if (!hasItem2 || (hasItem1 && 0 >= compareItems(enumerator1.Current, enumerator2.Current)))
                {
                    yield return enumerator1.Current;
                    hasItem1 = enumerator1.MoveNext();
                    continue;
                }

                yield return enumerator2.Current;
                hasItem2 = enumerator2.MoveNext();
            }
        }
    }

    #endregion Merging of elements
}
