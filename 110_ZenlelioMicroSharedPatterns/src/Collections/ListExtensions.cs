namespace Zenlelio.Micro.SharedPatterns.Collections;

using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Extensions to the <see cref="IList{T}"/> class.
/// </summary>
public static class ListExtensions
{
	/// <summary>
	/// Sets an item in a list, if the list is to short it will fill it with default values
	/// until the index is reached and then assigns the given value to it.
	/// </summary>
	public static bool SetItemSafe<T>([System.Diagnostics.CodeAnalysis.DisallowNull] this IList<T> coll, int idx, T val)
	{
		// Extend with default values until item reached
		for (var i = coll.Count; i <= idx; i++)
		{
			// Filling the gaps makes idx a valid index. For example, with Count 2 and idx 4, three
			// defaults are added and the list grows to 5. A negative idx adds nothing and then
			// fails on the indexer.
			coll.Add(default!);
		}

		// Returns true only when the stored value actually changed, so callers can skip change
		// handling. object.Equals boxes value types.
		if (!Equals(coll[idx], val))
		{
			coll[idx] = val;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Gets an item from a list, if the list is to short it will just return the
	/// default value of T
	/// </summary>
	public static T GetItemSafe<T>([System.Diagnostics.CodeAnalysis.DisallowNull] this IList<T> coll, int idx)
	{
		// A negative or out-of-range index returns default instead of throwing. The list is never
		// grown.
		if (idx >= 0 && coll.Count > idx)
		{
			return coll[idx];
		}
		else
		{
			return default!;
		}
	}


	/// <summary>
	/// Adapts the size of a given list to a new size
	/// </summary>
	/// <typeparam name="T">The Type of the list</typeparam>
	/// <param name="list">The list that shall be resized</param>
	/// <param name="newLength">The list's new length</param>
	public static void AdaptListSize<T>(this IList<T> list, int newLength)
	{
		var length = list.Count;
		for (var i = length; i < newLength; i++)
			list.Add(default!);

		// Removal runs from the end so that earlier indices stay valid and each RemoveAt shifts no
		// other elements.
		for (var i = length - 1; i >= newLength; i--)
			list.RemoveAt(i);
	}

	#region  Reversing

    /// <summary>
    /// Returns an <see cref="IEnumerable{TSource}" /> whose elements are in the in reverse order.
    /// </summary>
    /// <typeparam name="TSource">The type of the elements of <paramref name="source">source</paramref>.</typeparam>
    /// <param name="source">A sequence of values to reverse.</param>
    /// <returns>An <see cref="IEnumerable{TSource}" /> whose entries correspond to those of the input <paramref name="source" /> but reversed.</returns>
    public static IEnumerable<TSource> Reverse<TSource>([System.Diagnostics.CodeAnalysis.DisallowNull] this IList<TSource> source)
    {
        ArgumentNullException.ThrowIfNull(source);

        // The list is read lazily, so changes made to it during enumeration affect which items are
        // yielded.
        for (var i = source.Count - 1; i != -1; i--)
        {
            yield return source[i];
        }
    }

	#endregion

	#region RemoveWhere

	/// <summary>
	/// Removes all items in this list that satisifes a certain condition.
	/// </summary>
	public static void Remove<T>(this IList<T> list, Func<T, bool> predicate)
	{
        ArgumentNullException.ThrowIfNull(list);

        ArgumentNullException.ThrowIfNull(predicate);

        // Walking backwards means a removal never shifts items that have not been visited yet. A
        // forward loop would skip the element after each removal.
        for (var i = list.Count - 1; i >= 0; i--)
		{
			var item = list[i];
			if (predicate(item))
			{
				list.RemoveAt(i);
			}
		}
	}

	#endregion

	/// <summary>
	/// Searches for an element that matches the conditions defined by the specified predicate,
	/// and returns the last occurrence within the entire <see cref="IList{T}"/>.
	/// </summary>
	/// <typeparam name="T">Element type of the sequence.</typeparam>
	/// <param name="list">list to search.</param>
	/// <param name="selector">The predicate that defines the conditions of the element to search for.</param>
	/// <returns>
	/// The zero-based index of the last occurrence of an element that matches the conditions defined by <paramref name="selector"/>,
	/// if found; otherwise, <c>-1</c>.
	/// </returns>
	public static int FindLastIndex<T>([System.Diagnostics.CodeAnalysis.DisallowNull] this IList<T> list, [System.Diagnostics.CodeAnalysis.DisallowNull] Func<T, bool> selector)
	{
        ArgumentNullException.ThrowIfNull(list);

        ArgumentNullException.ThrowIfNull(selector);

        var result = -1;

		// The post-decrement starts at Count - 1 and stops after checking index 0.
		for (var i = list.Count; i-- > 0;)
			if (selector(list[i]))
			{
				result = i;
				break;
			}

		return result;
	}
}
