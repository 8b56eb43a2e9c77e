/*
 * Immutable record naming one aggregation selection: an object tag, a feature id, and the feature
 * member given by Value.
 */
using calnera.objectstore.features;
using calnera.objectstore.features.aggregation;

namespace calnera.analysisoperations.aggregatefeatures {
    public record AggregateFeatureInfo {
        public required ObjectTagInfo Tag { get; init; }
        public required string FeatureId { get; init; }
        public required string Value { get; init; }
    }
}
