/*
 * Declares aggregation storage operations. Runs, features and regions are fetched or created from
 * their identifying strings and come back as long ids. Regions are created under a run id, and
 * statistics are stored per region id, feature id and tag string.
 */
using System.Collections.Generic;

namespace calnera.objectstore.aggregation;

public interface IAggregationStoreCommands : IDisposable
{
    AggregationRun GetRun(long id);
    IEnumerable<AggregationRun> GetRuns();
    IEnumerable<AggregationRun> GetRuns(string identifier);
    long GetOrCreateRun(string identifier, string configuration, string setup);
    void RemoveRun(long runId);
    void UpdateRunSetup(long runId, string setup);

    long GetOrCreateFeature(string identifier, string value);
    void RemoveFeature(long id);

    long GetOrCreateRegion(long runId, string region, string data);
    void RemoveRegion(long id);

    void AddOrUpdateStatistics(long regionId, long featureId, string tag, AggregationStatisticsValues statistics);

    IEnumerable<AggregationFeature> GetFeatures(AggregationRun run);
    IEnumerable<AggregationRegion> GetRegions(AggregationRun run);
    IEnumerable<AggregationStatistics> GetStatistics(AggregationRun run);
}
