/*
 * Record of one run: an Identifier, a required Configuration string and optional Setup, keyed by a
 * numeric Id.
 */
using System.ComponentModel.DataAnnotations;

namespace calnera.objectstore.aggregation
{
    public record class AggregationRun
    {
        [Key]
        public long Id { get; set; }
        public required string Identifier { get; init; }
        public required string Configuration { get; init; }
        public string? Setup { get; init; }
    }
}
