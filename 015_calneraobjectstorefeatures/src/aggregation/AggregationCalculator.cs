using System.Diagnostics.CodeAnalysis;

using calnera.objectstore.aggregation;

namespace calnera.objectstore.features.aggregation;

/// <summary>
/// aggregates values
/// </summary>
public class AggregationCalculator
{
    /// <summary>
    /// Statistics are keyed by tag, feature identifier, feature value and region name; a later
    /// entry with the same key replaces an earlier one.
    /// </summary>
    private readonly Dictionary<(string tag, string id, string value, string region), Statistics> m_lookup = new();
    private readonly HashSet<AggregationRegion> m_regions = [];
    private readonly HashSet<AggregationFeature> m_features = [];

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="statistics">statistics for aggregation</param>
    public AggregationCalculator(IEnumerable<AggregationStatistics> statistics)
    {
        foreach (var stat in statistics)
        {
            m_features.Add(stat.Feature);
            m_regions.Add(stat.Region);

            m_lookup[(stat.Tag, stat.Feature.Identifier, stat.Feature.Value, stat.Region.Region)] = Statistics.FromAggregationStatistics(stat);
        }
    }

    /// <summary>
    /// list of available features
    /// </summary>
    public IReadOnlyCollection<AggregationFeature> Features => m_features; // net48 has no IReadOnlySet: the set as a read-only collection

    /// <summary>
    /// list of available regions
    /// </summary>
    public IReadOnlyCollection<AggregationRegion> Regions => m_regions; // net48 has no IReadOnlySet: the set as a read-only collection

    /// <summary>
    /// aggregate on a group of aggregation items
    /// </summary>
    /// <param name="group">aggregation item group</param>
    /// <param name="tag">tag used for aggregation</param>
    /// <param name="feature">feature used for aggregation</param>
    /// <param name="aggregationValue">aggregation value</param>
    /// <param name="columnIndex">result column</param>
    public void Run(AggregationDataGroup group, string tag, AggregationFeature feature, AggregationValue aggregationValue, int columnIndex)
    {
        var list = new List<Statistics>(group.Items.Count);

        // Rows without statistics for this tag and feature keep their cell unset and do not count
        // toward the group value.
        foreach (var row in group.Items)
        {
            if (TryGetStatistics(tag, feature, row.Region, out var stats))
            {
                var value = Aggregation.GetValue(stats, aggregationValue);

                row.SetValue(columnIndex, value);

                list.Add(stats);
            }
        }

        // The group cell is set only when at least one row had statistics, which also keeps the
        // empty-sequence exception from RunMean out of reach.
        if (list.Any())
        {
            // The group value always uses the Overall mode, merging the rows' statistics.
            var value = Aggregation.GetValue(list, aggregationValue);

            group.SetValue(columnIndex, value);
        }

     }

    private bool TryGetStatistics(string tag, AggregationFeature feature, AggregationRegion region, [MaybeNullWhen(false)] out Statistics statistics)
    {
        return m_lookup.TryGetValue((tag, feature.Identifier, feature.Value, region.Region), out statistics);
    }
}
