/*
 * Record of one named feature, an Identifier with its string Value, keyed by a numeric Id.
 */
using System.ComponentModel.DataAnnotations;

namespace calnera.objectstore.aggregation
{
    public record class AggregationFeature
    {
        [Key]
        public long Id { get; set; }
        public required string Identifier { get; init; }
        public required string Value { get; init; }
    }
}
