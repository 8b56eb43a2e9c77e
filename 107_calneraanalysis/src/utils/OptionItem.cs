/*
 * Option entries carry a display name, group and flags, with a typed variant holding a value, and
 * an extension picks the entry whose value matches a given one or else the first entry.
 */
using System.Collections.Generic;
using System.Linq;

namespace calnera.analysis.utils
{
    public record OptionItem
    {
        public string Name { get; set; }
        public string Group { get; set; }
        public bool IsValid { get; set; } = true;
        public bool IsLatest { get; set; } = true;
        public int LatestIndex { get; set; } = 0;

        /// <summary>
        /// Returns only Name instead of the record's generated member listing.
        /// </summary>
        public override string ToString()
        {
                return Name;
        }
     }

    public record OptionItem<T> : OptionItem
    {
        public T Value { get; set; } = default!;

        public override string ToString()
        {
            return Name;
        }
    }

    public static class OptionItemExtensions
    {
        public static OptionItem<T> FindMatchingOrFirst<T>(
            this IEnumerable<OptionItem<T>> items,
            T value)
        {
            var comparer = EqualityComparer<T>.Default;

            // items.First() runs before the search, so an empty sequence throws
            // InvalidOperationException, and items is enumerated twice.
            return items.FirstOrDefault(
                item => comparer.Equals(item.Value, value),
                items.First());
        }
    }
}
