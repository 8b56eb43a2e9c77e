/*
 * Adds, replaces and removes items on any ICollection. When the target is a List it uses List<T>'s
 * bulk methods, and otherwise it falls back to one Add or Remove per item; ReplaceItems clears the
 * target and then reuses AddRange.
 */
namespace Zenlelio.Micro.SharedPatterns.Collections;

public static class CollectionExtensions {
    public static void AddRange<T>(this ICollection<T> destination, IEnumerable<T> source) {
        ArgumentNullException.ThrowIfNull(destination);
        ArgumentNullException.ThrowIfNull(source);

        if (destination is List<T> list) {
            list.AddRange(source);
        }
        else {
            foreach (var item in source) {
                destination.Add(item);
            }
        }
    }

    public static void ReplaceItems<T>(this ICollection<T> destination, IEnumerable<T> source) {
        ArgumentNullException.ThrowIfNull(destination);
        ArgumentNullException.ThrowIfNull(source);

        destination.Clear();
        destination.AddRange(source);
    }

    public static void RemoveAll<T>(this ICollection<T> collection, Func<T, bool> predicate) {
        ArgumentNullException.ThrowIfNull(predicate);
        if (collection is List<T> list) {
            list.RemoveAll(predicate.Invoke);
        } else {
            // The collection is copied with ToList before removing, because removing while
            // enumerating the live collection would invalidate the enumerator. Each matching item
            // in the copy triggers one Remove, so duplicates are removed too.
            foreach (var item in collection.ToList().Where(predicate)) {
                collection.Remove(item);
            }
        }
    }
}
