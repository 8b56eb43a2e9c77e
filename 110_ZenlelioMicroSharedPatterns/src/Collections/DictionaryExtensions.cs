/*
 * Reads dictionary entries without throwing on a missing key, returning Option or nullable
 * results, and compares two dictionaries by content.
 */
using Zenlelio.Micro.SharedPatterns.Functional;

namespace Zenlelio.Micro.SharedPatterns.Collections;

public static class DictionaryExtensions {
    /// <summary>
    /// A found value is cast to Option&lt;TValue&gt; and a missing key yields Factories.None. The
    /// next overload covers IReadOnlyDictionary, which IDictionary does not extend.
    /// </summary>
    public static Option<TValue> Get<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) =>
        dictionary.TryGetValue(key, out var val) switch {
            true => (Option<TValue>)val,
            false => Factories.None,
        };

    public static Option<TValue> Get<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key) =>
        dictionary.TryGetValue(key, out var val) switch {
            true => (Option<TValue>)val,
            false => Factories.None,
        };

    /// <summary>
    /// Limited to value types so that a missing key returns null rather than default(TValue), such
    /// as 0 for int.
    /// </summary>
    public static TValue? GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) where TValue : struct =>
        dictionary.TryGetValue(key, out var val) switch {
            true => val,
            false => null,
        };

    public static bool HasSameEntriesAs<TKey, TValue>(this IDictionary<TKey, TValue> dict1, IDictionary<TKey, TValue> dict2) {
        if (dict1 == null && dict2 == null) {
            return true;
        }
        if(dict1 == null || dict2 == null) {
            return false;
        }
        // The pairs go into hash sets that use default equality on both key and value, so entry
        // order is ignored and only identical key-value pairs match.
        var set1 = new HashSet<KeyValuePair<TKey, TValue>>(dict1);
        var set2 = new HashSet<KeyValuePair<TKey, TValue>>(dict2);
        return set1.SetEquals(set2);
    }
}
