namespace Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Models;

/// <summary>
///     Represents a row of the statistics table.
/// </summary>
public record Statistics
{
    /// <summary>
    ///     Identifier of the corresponding region.
    /// </summary>
    public required long RegionId { get; init; }

    /// <summary>
    ///     Identifier of the corresponding feature.
    /// </summary>
    public required long FeatureId { get; init; }

    /// <summary>
    ///     A tag that can be used for distinct features named equally.
    /// </summary>
    public required string Tag { get; init; }

    /// <summary>
    ///     The number of elements that were aggregated.
    /// </summary>
    public required long Count { get; init; }

    /// <summary>
    ///     The sum of all elements.
    /// </summary>
    public required double Sum { get; init; }

    /// <summary>
    ///     The minimum over all elements.
    /// </summary>
    public required double? Min { get; init; }

    /// <summary>
    ///     The maximum over all elements.
    /// </summary>
    public required double? Max { get; init; }

    /// <summary>
    ///     The arithmetic mean of all elements.
    /// </summary>
    public required double? Mean { get; init; }

    /// <summary>
    ///     The numerator (sum over squares) of the variance.
    /// </summary>
    public required double VarianceNumerator { get; init; }
}
