/*
 * Record linking one run to a region's JSON description and optional JSON data, keyed by Id.
 */
using System.ComponentModel.DataAnnotations;

namespace calnera.objectstore.aggregation
{
    public record class AggregationRegion
    {
        [Key]
        public long Id { get; set; }
        public required AggregationRun Run { get; init; }
        public required string Region { get; init; }
        public string? Data { get; init; }
    }
}
