/*
 * Statistic values tagged for one feature within one region; the run is not stored separately but
 * read through the region.
 */
using System.ComponentModel.DataAnnotations;

namespace calnera.objectstore.aggregation
{
    public record class AggregationStatistics: AggregationStatisticsValues
    {
        public AggregationRun Run { get => Region.Run; }
        public required AggregationRegion Region { get; init; }
        public required AggregationFeature Feature { get; init; }
        public required string Tag { get; init; }
    }
}
