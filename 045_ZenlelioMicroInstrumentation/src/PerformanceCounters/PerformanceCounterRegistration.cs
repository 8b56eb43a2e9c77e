/*
 * Brings the operating system's counter categories in line with a list of counter descriptions, or
 * removes them. Register handles one category at a time. It reads what is already registered,
 * merges that by counter name with the wanted counters of that category, then deletes and
 * recreates the category with the merged set. Unregister deletes every category in the map, and
 * both methods refuse to run outside a 64-bit process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Nito.Comparers;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    internal class PerformanceCounterRegistration : IPerformanceCounterSetup
    {
        private readonly ICategoryManager counterCategoryManager;
        private readonly IReadOnlyDictionary<PerformanceCounterCategories, CategoryInformation> counterCategoriesToRegister;
        private readonly IReadOnlyList<PerformanceCounterInfoBase> performanceCounterInfos;

        public PerformanceCounterRegistration(ICategoryManager counterCategoryManager, IReadOnlyDictionary<PerformanceCounterCategories, CategoryInformation> counterCategoriesToRegister, IReadOnlyList<PerformanceCounterInfoBase> performanceCounterInfos)
        {
            this.counterCategoryManager = counterCategoryManager ?? throw new ArgumentNullException(nameof(counterCategoryManager));
            this.counterCategoriesToRegister = counterCategoriesToRegister ?? throw new ArgumentNullException(nameof(counterCategoriesToRegister));
            this.performanceCounterInfos = performanceCounterInfos ?? throw new ArgumentNullException(nameof(performanceCounterInfos));
        }

        /// <summary>
        /// Reports progress as a fraction between 0 and 1; a skipped category raises only two
        /// reports, and 1 is raised only when the last category is recreated.
        /// </summary>
        public event EventHandler<double>? ProgressChanged;

        public void Register()
        {
            ThrowIf32BitProcess();

            for (var i = 0; i < counterCategoriesToRegister.Count; i++)
            {
                var categoryInfo = counterCategoriesToRegister.ElementAt(i);
                ProgressChanged?.Invoke(this, ComputePercentage(0, i, counterCategoriesToRegister.Count));

                // Only descriptions whose Category equals this key take part, so a description in
                // a category missing from the map is never registered.
                var performanceCounterInfosForThisCategory = performanceCounterInfos.Where(c => c.Category == categoryInfo.Key);
                // Registered counters come first in the union, so a counter that already exists is
                // kept as registered and only counters with new names are added.
                var newCounters = MergeCounterCreationData(GetRegisteredPerformanceCounters(categoryInfo.Value), ToCounterCreationData(performanceCounterInfosForThisCategory));
                ProgressChanged?.Invoke(this, ComputePercentage(1.0 / 3, i, counterCategoriesToRegister.Count));

                // The merged set includes what is already registered, so a category is skipped
                // only when nothing is registered and nothing is wanted. Otherwise it is deleted
                // and recreated, even if the merge equals the current registration.
                if (newCounters.Count <= 0)
                {
                    continue;
                }

                ProgressChanged?.Invoke(this, ComputePercentage(2.0 / 3, i, counterCategoriesToRegister.Count));
                // A category's counter set is fixed when the category is created, so adding
                // counters means deleting and creating the category anew.
                counterCategoryManager.Delete(categoryInfo.Value.CategoryName);
                CreatePerformanceCounterCategoryWithCounters(categoryInfo.Value, newCounters);
                // The final report of 1 is raised only on the last iteration, so it does not
                // appear when the last category was skipped above.
                if (i < counterCategoriesToRegister.Count - 1)
                {
                    continue;
                }

                ProgressChanged?.Invoke(this, ComputePercentage(1, i, counterCategoriesToRegister.Count));
            }
        }

        public void Unregister()
        {
            ThrowIf32BitProcess();

            // Deletes every category in the map whatever the counter descriptions list, including
            // counters in those categories that are not in the list.
            var categoryInformationToUnregister = counterCategoriesToRegister.Values;
            foreach (var categoryInfo in categoryInformationToUnregister)
            {
                counterCategoryManager.Delete(categoryInfo.CategoryName);
            }
        }

        private static void ThrowIf32BitProcess()
        {
            if (!Environment.Is64BitProcess)
            {
                throw new InvalidOperationException("ZEN-Performance Counters are only intended to be used with a 64-bit process.");
            }
        }

        private static IReadOnlyList<CounterCreationData> ToCounterCreationData(IEnumerable<PerformanceCounterInfoBase> listCounterInfos)
        {
            var creationDataEnumerable = listCounterInfos.Select(info => new CounterCreationData(info.CounterName, info.CounterHelp, info.CounterType));
            return creationDataEnumerable.ToList();
        }

        /// <summary>
        /// Two entries count as the same when their names match ordinally, so each counter name
        /// appears only once.
        /// </summary>
        private static CounterCreationDataCollection MergeCounterCreationData(IReadOnlyList<CounterCreationData> existingCounters, IReadOnlyList<CounterCreationData> newCounters)
        {
            var comparer = EqualityComparerBuilder.For<CounterCreationData>()
                .EquateBy(x => x.CounterName, StringComparer.Ordinal);

            // Union also drops repeated names within each list, so the per-instance duplicates
            // from the category listing collapse to one entry each, as do two wanted counters with
            // the same name.
            var mergedCounterCreationData = existingCounters.Union(newCounters, comparer);

            return new CounterCreationDataCollection(mergedCounterCreationData.ToArray());
        }

        private static double ComputePercentage(double value, int iterationNumber, int numberOfIterations)
        {
            // Gives (value + i) / n for step fraction value of iteration i out of n: with two
            // categories the second reports 0.5, about 0.67, about 0.83 and 1.
            return (value / numberOfIterations) + ((double)iterationNumber / numberOfIterations);
        }

        private void CreatePerformanceCounterCategoryWithCounters(CategoryInformation categoryInfo, CounterCreationDataCollection counterCreationDataCollection)
        {
            counterCategoryManager.Create(categoryInfo.CategoryName, categoryInfo.CategoryHelp, categoryInfo.CategoryType, counterCreationDataCollection);
        }

        private IReadOnlyList<CounterCreationData> GetRegisteredPerformanceCounters(CategoryInformation categoryInfo)
        {
            // A category that does not exist yet gives an empty list, so the merge then holds only
            // the wanted counters.
            var performanceCounters = counterCategoryManager.QueryRegisteredPerformanceCounters(categoryInfo.CategoryName);
            var creationData = performanceCounters.Select(counter => new CounterCreationData(counter.CounterName, counter.CounterHelp, counter.CounterType));
            return creationData.ToList();
        }
    }
}
