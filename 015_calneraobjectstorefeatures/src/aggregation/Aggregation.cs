/*
 * Reduces Statistics to one double picked by an AggregationValue, from a single Statistics or from
 * a sequence. For a sequence the mode chooses the path. Overall merges everything through
 * Statistics.Merge and reads the value from the merged result. Mean reads the value from each
 * element and averages the results.
 */
namespace calnera.objectstore.features.aggregation;

public static class Aggregation
{
    public const string ImageTypeAttribute = "ImageType";

    /// <summary>
    /// Maps each AggregationValue member to the matching Statistics property. A value outside the
    /// enum, such as a cast integer, throws ArgumentOutOfRangeException.
    /// </summary>
    public static double GetValue(Statistics statistics, AggregationValue value)
    {
        return value switch
        {
            AggregationValue.Min   => statistics.Min,
            AggregationValue.Max   => statistics.Max,
            AggregationValue.Sum   => statistics.Sum,
            AggregationValue.Mean  => statistics.Mean,
            AggregationValue.Count => statistics.Count,
            AggregationValue.SD    => statistics.SD,
            AggregationValue.Variance => statistics.Variance,
            _                      => throw new ArgumentOutOfRangeException(nameof(value), value, null)
        };
    }

    public static double GetValue(IEnumerable<Statistics> statistics, AggregationValue value, AggregationMode mode = AggregationMode.Overall)
    {
        return mode switch
        {
            AggregationMode.Overall => RunOverall(statistics, value),
            AggregationMode.Mean => RunMean(statistics, value),
            _                       => throw new ArgumentOutOfRangeException(nameof(mode), mode, null)
        };
    }

    /// <summary>
    /// Averages per-element values, so Max values 2 and 6 give 4. Average throws
    /// InvalidOperationException on an empty sequence, and that is rewrapped as an
    /// ArgumentException on statistics.
    /// </summary>
    private static double RunMean(IEnumerable<Statistics> statistics, AggregationValue value)
    {
        try
        {
            return statistics.Select(s => GetValue(s, value)).Average();
        }
        catch (InvalidOperationException e)
        {
            throw new ArgumentException("Sequence must not be empty.", nameof(statistics), e);
        }
    }

    private static double RunOverall(IEnumerable<Statistics> statistics, AggregationValue value)
    {
        var overall = Statistics.Merge(statistics);

        return GetValue(overall, value);
    }

}
