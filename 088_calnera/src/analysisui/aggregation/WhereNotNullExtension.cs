/*
 * Lazily filters a sequence of nullable references, yielding only the non-null elements, typed as
 * non-nullable.
 */
using System.Collections.Generic;

namespace calnera.analysisui.aggregation;

static class WhereNotNullExtension
{
    public static IEnumerable<TSource> WhereNotNull<TSource>(this IEnumerable<TSource?> source) where TSource : class
    {
        foreach (var s in source)
        {
            if (s is not null) yield return s;
        }
    }
}
