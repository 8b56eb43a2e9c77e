/*
 * Puts the static PerformanceCounterCategory API behind ICategoryManager. Deleting a missing
 * category does nothing here, and listing turns the registered counters of a category into
 * UnknownPerformanceCounterInfo objects that carry name, help and type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Zenlelio.Micro.SharedPatterns.Collections;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    internal class CategoryManagerAdapter : ICategoryManager
    {
        public void Create(string categoryName, string categoryHelp, PerformanceCounterCategoryType categoryType, CounterCreationDataCollection counterData)
        {
            PerformanceCounterCategory.Create(categoryName, categoryHelp, categoryType, counterData);
        }

        public bool Exists(string categoryName)
        {
            return PerformanceCounterCategory.Exists(categoryName);
        }

        public void Delete(string categoryName)
        {
            // Checking first makes deleting an absent category a no-op, so Register can delete
            // before creating even when the category was never installed.
            if (Exists(categoryName))
            {
                PerformanceCounterCategory.Delete(categoryName);
            }
        }

        public IReadOnlyList<UnknownPerformanceCounterInfo> QueryRegisteredPerformanceCounters(string categoryName)
        {
            // Searches all categories by exact ordinal name; when none matches, categoryToQuery is
            // null and the result is an empty list.
            var categoryToQuery = PerformanceCounterCategory.GetCategories()
                                                            .FirstOrDefault(c => c.CategoryName.Equals(categoryName, StringComparison.Ordinal));

            var performanceCounters = GetCountersFromPerformanceCounterCategory(categoryToQuery);

            var mapCountersToPerformanceCounterInfos = performanceCounters.Select(counter => new UnknownPerformanceCounterInfo(counter.CounterName, counter.CounterHelp, counter.CounterType));
            return mapCountersToPerformanceCounterInfos.ToList();
        }

        private static IEnumerable<PerformanceCounter> GetCountersFromPerformanceCounterCategory(PerformanceCounterCategory? category)
        {
            if (category is null)
            {
                return Enumerable.Empty<PerformanceCounter>();
            }

            var instanceNames = category.GetInstanceNames();
            // A category with no instances makes FirstOrDefault return null; when the
            // IsNullOrEmpty check holds, counters are read without an instance name.
            if (instanceNames.FirstOrDefault().IsNullOrEmpty())
            {
                return category.GetCounters();
            }

            // Otherwise the counters of every instance are concatenated, so each name repeats once
            // per instance: two instances with three counters yield six entries.
            return instanceNames.Select(category.GetCounters)
                                .SelectMany(x => x)
                                .ToArray();
        }
    }
}
