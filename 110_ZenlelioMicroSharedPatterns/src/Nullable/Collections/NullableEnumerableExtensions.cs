/*
 * Extension methods that filter null elements out of a sequence and join the elements of a
 * sequence into a single string.
 */
namespace Zenlelio.Micro.SharedPatterns.Nullable.Collections;

public static class NullableEnumerableExtensions
{
    public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> enumerable)
    {
        // Cast<T> restores the element type after the filter; iteration stays deferred until the
        // result is enumerated.
        return enumerable.Where(o => o != null).Cast<T>();
    }

    public static string ToString<T>(
        this IEnumerable<T> elements,
        string separator,
        string? elementPattern = null,
        IFormatProvider? formatProvider = null)
    {
        // Without a pattern each element uses its own ToString; with a pattern string.Format fills
        // {0}, e.g. pattern "<{0}>" and separator "," turn [1, null] into "<1>,null".
        return string.IsNullOrEmpty(elementPattern) ?
            string.Join(separator, elements.Select(o => o == null ? "null" : o.ToString()!)) :
            string.Join(separator, elements.Select(o => o == null ? "null" : string.Format(formatProvider, elementPattern, o)));
    }

    public static string ToString<T>(
        this IEnumerable<T>? elements,
        Func<T?, string?> elementConverter,
        string separator)
    {
        // Any null that the converter returns is joined as an empty string by string.Join.
        return string.Join(separator, elements.Select(elementConverter)!);
    }
}
