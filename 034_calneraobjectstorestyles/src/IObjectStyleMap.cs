/*
 * Treats a style map as a dictionary from object ID to ObjectStyle. It adds lookups that return a
 * fallback value instead of throwing when an ID is absent.
 */
using calnera.objectstore.features;
using calnera.objectstore.styles.intern;
using System.Collections.Generic;

namespace calnera.objectstore.styles
{
    public interface IObjectStyleMap : IDictionary<long, ObjectStyle>
    {
    }

    public static class ObjectStyleMapExtensions
    {
        /// <summary>
        /// An empty map (a static interface member does not compile for net48).
        /// </summary>
        public static IObjectStyleMap Empty()
        {
            return new ObjectStyleMap();
        }

        /// <summary>
        /// An ID with no entry gives StyleColor.Invalid.
        /// </summary>
        public static StyleColor GetColor(this IObjectStyleMap styles, long id)
        {
            if (styles.TryGetValue(id, out ObjectStyle style))
                return style.Color;
            else
                return StyleColor.Invalid;
        }

        /// <summary>
        /// An ID with no entry gives a z-index of 0.
        /// </summary>
        public static int GetZIndex(this IObjectStyleMap styles, long id)
        {
            if (styles.TryGetValue(id, out ObjectStyle style))
                return style.ZIndex;
            else
                return 0;
        }
    }
}
