using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Zenlelio.Micro.SharedPatterns.Collections;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>Provides helpers to create a make space aggregate easily.</summary>
    public static class MakeSpace
    {
        /// <summary>Creates a make space aggregate from items.</summary>
        /// <param name="items">The items to aggregate for make space requests.</param>
        /// <exception cref="ArgumentNullException">Is thrown when items is null.</exception>
        /// <returns>An object which aggregates all make space requests from the given items.</returns>
        [return: NotNull]
        public static IMakeSpace Aggregate([DisallowNull] params IMakeSpace[] items)
        {
            return new MakeSpaceAggregate(items);
        }

        /// <summary>Creates a make space aggregate from items.</summary>
        /// <param name="items">The items to aggregate for make space requests.</param>
        /// <exception cref="ArgumentNullException">Is thrown when items is null.</exception>
        /// <returns>An object which aggregates all make space requests from the given items.</returns>
        [return: NotNull]
        public static IMakeSpace AggregateMakeSpace([DisallowNull] this IEnumerable<IMakeSpace> items)
        {
            return new MakeSpaceAggregate(items);
        }

        /// <summary>
        /// Presents several IMakeSpace objects as one by summing their results.
        /// </summary>
        private sealed class MakeSpaceAggregate : IMakeSpace
        {
            /// <summary>Initializes a new instance of the <see cref="MakeSpaceAggregate" /> class.</summary>
            /// <param name="items">the list of plugins, which should be aggregated to MakeSpaceAggregate class.</param>
            /// <exception cref="ArgumentNullException">Is thrown when items is null.</exception>
            public MakeSpaceAggregate([DisallowNull] IEnumerable<IMakeSpace> items)
            {
                if (items is null)
                {
                    throw new ArgumentNullException(nameof(items));
                }

                // Null items are dropped, and the sequence is copied now, so later changes to the
                // source do not affect the aggregate. An empty input gives sums of 0.
                this.Items = items.WhereNotNull().ToArray();
            }

            public IEnumerable<IMakeSpace> Items { get; }

            public long PhysicalMemoryUsageBytes => this.Items.Sum(x => x.PhysicalMemoryUsageBytes);

            public long? MakeSpace(int level)
            {
                // Every item is asked with the same level. A null answer counts as 0, so the
                // aggregate returns a number even when all items return null.
                return this.Items.Sum(x => x.MakeSpace(level) ?? 0L);
            }
        }
    }
}
