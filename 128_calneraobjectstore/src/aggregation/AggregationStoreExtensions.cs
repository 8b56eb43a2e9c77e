/*
 * Adds object-based shortcuts to aggregation commands. Each one unpacks a run, feature, region or
 * statistics object into the id-and-string call, and the GetOrCreate forms write the returned id
 * back into the object passed in.
 */
using calnera.objectstore.aggregation;

namespace calnera.objectstore.aggregation;

public static class AggregationStoreExtensions
{
    public static void AddOrUpdateStatistics(this IAggregationStoreCommands commands, AggregationStatistics statistics)
    {
        commands.AddOrUpdateStatistics(statistics.Region.Id, statistics.Feature.Id, statistics.Tag, statistics);
    }

    public static void GetOrCreateRun(this IAggregationStoreCommands commands, AggregationRun run)
    {
        run.Id = commands.GetOrCreateRun(run.Identifier, run.Configuration, run.Setup);
    }

    public static void GetOrCreateFeature(this IAggregationStoreCommands commands, AggregationFeature feature)
    {
        feature.Id = commands.GetOrCreateFeature(feature.Identifier, feature.Value);
    }

    public static void GetOrCreateRegion(this IAggregationStoreCommands commands, AggregationRegion region)
    {
        // region.Run.Id is read here, so the run must already carry its id, for example from
        // GetOrCreateRun, before the region is created.
        region.Id = commands.GetOrCreateRegion(region.Run.Id, region.Region, region.Data);
    }

    public static IEnumerable<AggregationStatistics> GetStatistics(this IAggregationStoreCommands commands, AggregationRun run, AggregationFeature feature)
    {
        // Loads every statistic of the run and keeps those whose Feature equals the given one
        // under AggregationFeature's == operator. The filter runs lazily, when the result is
        // enumerated.
        return commands.GetStatistics(run).Where(s => s.Feature == feature);
    }
}
