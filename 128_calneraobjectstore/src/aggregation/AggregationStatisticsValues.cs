/*
 * Carries one set of summary statistics as an init-only record, so instances compare by value. It
 * stores a variance numerator but no variance.
 */
namespace calnera.objectstore.aggregation;

public record AggregationStatisticsValues
{
    public long Count { get; init; }
    public double Sum { get; init; }
    public double Min { get; init; }
    public double Max { get; init; }
    public double Mean { get; init; }
    public double VarianceNumerator { get; init; }
}
