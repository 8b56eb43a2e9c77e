/*
 * Describes one column of aggregation results: its name, its position, optional measure and
 * gradient display data, and whether it holds numbers. Metadata columns are non-numeric and name a
 * metadata key.
 */
using calnera.objectstore.aggregation;
using calnera.objectstore.features.aggregation.json;

using calnera.units;

namespace calnera.objectstore.features.aggregation;


public abstract class AggregationDataColumn
{
    public int Index { get; internal set; } = -1;

    public required string Name { get; init; }

    public MeasureInfo? MeasureInfo { get; set; }

    public GradientInfo? Gradient { get; init; }

        public GradientRange? GradientRange { get; init; }

        public abstract bool IsNumeric { get; }
}

public class AggregationMetadataColumn: AggregationDataColumn
{
    public required string MetadataKey { get; init; }

        public override bool IsNumeric => false;
}
