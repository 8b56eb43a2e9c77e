/*
 * Holds six integer lineage counts for one tracked object, readable by position as a 64-bit
 * integer, a double or an invariant-culture string. The position is the index given in each
 * member's UnitlessFeatureMember attribute. TrackedLineageAdvancedFeatureDescriptor builds
 * instances from a loaded track graph, and init-only setters keep them unchanged after
 * construction.
 */
using calnera.objectstore.features;

using System.Globalization;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public record TrackedLineageAdvancedFeature : IFeature
{
    /// <summary>
    /// The second attribute argument is the accessor index. It must match this property's arm in
    /// all three switch methods below, and the indexes run 0 to 5 without gaps.
    /// </summary>
    [UnitlessFeatureMember("Generation", 0, ValueDataType.Int32)]
    public int Generation { get; init; }

    [UnitlessFeatureMember("# Following Generations", 1, ValueDataType.Int32)]
    public int FollowingGenerations { get; init; }

    [UnitlessFeatureMember("# Fusions", 2, ValueDataType.Int32)]
    public int MergeAmount { get; init; }

    [UnitlessFeatureMember("# Divisions", 3, ValueDataType.Int32)]
    public int SplitAmount { get; init; }

    [UnitlessFeatureMember("# Predecessors", 4, ValueDataType.Int32)]
    public int NumberOfPredecessors { get; init; }

    [UnitlessFeatureMember("# Successors", 5, ValueDataType.Int32)]
    public int NumberOfSuccessors { get; init; }

    /// <summary>
    /// Each int widens implicitly to long?, so a valid index never gives null. Any index outside 0
    /// to 5, such as 6 or -1, throws ArgumentOutOfRangeException.
    /// </summary>
    public long? GetInt64Value(int index)
    {
        return index switch
        {
            0 => Generation,
            1 => FollowingGenerations,
            2 => MergeAmount,
            3 => SplitAmount,
            4 => NumberOfPredecessors,
            5 => NumberOfSuccessors,
            _ => throw new ArgumentOutOfRangeException(nameof(index))
        };
    }

    /// <summary>
    /// The arms mirror GetInt64Value exactly; each int converts to double without loss.
    /// </summary>
    public double GetDoubleValue(int index)
    {
        return index switch
        {
            0 => Generation,
            1 => FollowingGenerations,
            2 => MergeAmount,
            3 => SplitAmount,
            4 => NumberOfPredecessors,
            5 => NumberOfSuccessors,
            _ => throw new ArgumentOutOfRangeException(nameof(index))
        };
    }

    /// <summary>
    /// InvariantCulture makes the text independent of the current thread culture.
    /// </summary>
    public string GetStringValue(int index)
    {
        return index switch
        {
            0 => Generation.ToString(CultureInfo.InvariantCulture),
            1 => FollowingGenerations.ToString(CultureInfo.InvariantCulture),
            2 => MergeAmount.ToString(CultureInfo.InvariantCulture),
            3 => SplitAmount.ToString(CultureInfo.InvariantCulture),
            4 => NumberOfPredecessors.ToString(CultureInfo.InvariantCulture),
            5 => NumberOfSuccessors.ToString(CultureInfo.InvariantCulture),
            _ => throw new ArgumentOutOfRangeException(nameof(index))
        };
    }
}
