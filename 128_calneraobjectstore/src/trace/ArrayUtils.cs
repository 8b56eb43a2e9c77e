/*
 * Array helpers that concatenate or subtract elements and skip copying when one side is null or
 * empty; in those cases an input array itself is returned, so a caller may get back the very array
 * it passed in.
 */
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.trace
{
    public static class ArrayUtils
    {
        public static T[] Add<T>(this T[] array, params T[] toAdd)
        {
            // Example: a null array with Add(1, 2) returns the params array {1, 2}, while
            // {3}.Add() returns {3} unchanged.
            if (array == null || array.Length == 0)
                return toAdd;

            if (toAdd == null || toAdd.Length == 0)
                return array;

            return array.Concat(toAdd).ToArray();
        }

        public static T[] Add<T>(T[] array, List<T> toAdd)
        {
            if (array == null || array.Length == 0)
                return toAdd?.ToArray();

            if (toAdd == null || toAdd.Count == 0)
                return array;

            return array.Concat(toAdd).ToArray();
        }

        public static T[] Add<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            // Null means absent here: one side null gives a copy of the other, both null gives
            // null, and every non-null result is a new array.
            if (first == null)
            {
                if (second == null)
                {
                    return null;
                }
                return second.ToArray();
            }

            if (second == null)
            {
                return first.ToArray();
            }

            return first.Concat(second).ToArray();
        }


        public static T[] Remove<T>(this T[] array, params T[] toRemove)
        {
            if (array == null || array.Length == 0 || toRemove == null || toRemove.Length == 0)
                return array;

            // Except also removes duplicates among the kept elements, so {1, 1, 2}.Remove(2) gives
            // {1}, not {1, 1}.
            return array.Except(toRemove).ToArray();
        }
        public static T[] Remove<T>(T[] array, List<T> toRemove)
        {
            if (array == null || array.Length == 0 || toRemove == null || toRemove.Count == 0)
                return array;

            return array.Except(toRemove).ToArray();
        }
    }
}
