/*
 * Wraps one aggregation command object, taken from a store or factory and released by Dispose, to
 * find runs and read their statistics filtered by feature and region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.objectstore.aggregation;

namespace calnera.objectstore.features.aggregation
{
    public class AggregationLoader : IDisposable
    {
        /// <summary>
        /// Owned by this loader and disposed with it.
        /// </summary>
        private IAggregationStoreCommands m_commands;

        public AggregationLoader(IAggregationStore store)
        {
            m_commands = store.CreateCommands();
        }
        public AggregationLoader(IAggregationStoreFactory factory)
        {
            m_commands = factory.CreateCommands();
        }

        /// <summary>
        /// Get all runs with identifier
        /// </summary>
        public IEnumerable<AggregationRun> GetRun(string identifier)
        {
            return m_commands.GetRuns(identifier);
        }

        /// <summary>
        /// Get specific run with identifier
        /// </summary>
        public AggregationRun? GetRun(string identifier, string configuration)
        {
            // Returns the first run whose Configuration equals configuration, or null if none
            // does.
            return m_commands.GetRuns(identifier).FirstOrDefault(x => x.Configuration == configuration);
        }

        /// <summary>
        /// Load all data for a specific run
        /// </summary>
        public IEnumerable<AggregationStatistics> LoadData(AggregationRun run, Func<AggregationFeature, bool> featureFilter, Func<AggregationRegion, bool> regionFilter)
        {
            // Filtering is deferred until the result is enumerated. Filter results are cached per
            // distinct feature and region, using the key types' equality, so each filter runs once
            // per key for the life of the returned sequence. The region filter runs only for
            // statistics whose feature passed.
            Dictionary<AggregationFeature, bool> includedFeatures = new Dictionary<AggregationFeature, bool>();
            Dictionary<AggregationRegion, bool> includedRegions = new Dictionary<AggregationRegion, bool>();

            return m_commands.GetStatistics(run).Where(s =>
            {
                if (!includedFeatures.TryGetValue(s.Feature, out var selected))
                {
                    includedFeatures[s.Feature] = selected = featureFilter(s.Feature);
                }
                if (!selected)
                {
                    return false;
                }
                if (!includedRegions.TryGetValue(s.Region, out var regionSelected))
                {
                    includedRegions[s.Region] = regionSelected = regionFilter(s.Region);
                }
                return regionSelected;
            });
        }

        public void Dispose()
        {
            m_commands.Dispose();
        }
    }
}
