/*
 * Holds four integer lineage counts for a tracked object: generation, following generations,
 * divisions and successors. Each is readable by position as a long, a double or an invariant
 * string. Next to TrackedLineageAdvancedFeature it lacks the fusion and predecessor counts, so its
 * indexes run 0 to 3 and differ from the advanced record's.
 */
using calnera.objectstore.features;

using System.Globalization;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public record TrackedLineageFeature : IFeature
{
    [UnitlessFeatureMember("Generation", 0, ValueDataType.Int32)]
    public int Generation { get; init; }

    [UnitlessFeatureMember("# Following Generations", 1, ValueDataType.Int32)]
    public int FollowingGenerations { get; init; }

    /// <summary>
    /// Index 2 here is divisions, while index 2 in the advanced record is fusions. Code that reads
    /// both records by index cannot share index numbers between them.
    /// </summary>
    [UnitlessFeatureMember("# Divisions", 2, ValueDataType.Int32)]
    public int SplitAmount { get; init; }

    [UnitlessFeatureMember("# Successors", 3, ValueDataType.Int32)]
    public int NumberOfSuccessors { get; init; }

    /// <summary>
    /// Any index outside 0 to 3 throws ArgumentOutOfRangeException. The same range applies to the
    /// double and string accessors.
    /// </summary>
    public long? GetInt64Value(int index)
    {
        return index switch
        {
            0 => Generation,
            1 => FollowingGenerations,
            2 => SplitAmount,
            3 => NumberOfSuccessors,
            _ => throw new ArgumentOutOfRangeException(nameof(index))
        };
    }

    public double GetDoubleValue(int index)
    {
        return index switch
        {
            0 => Generation,
            1 => FollowingGenerations,
            2 => SplitAmount,
            3 => NumberOfSuccessors,
            _ => throw new ArgumentOutOfRangeException(nameof(index))
        };
    }

    public string GetStringValue(int index)
    {
        return index switch
        {
            0 => Generation.ToString(CultureInfo.InvariantCulture),
            1 => FollowingGenerations.ToString(CultureInfo.InvariantCulture),
            2 => SplitAmount.ToString(CultureInfo.InvariantCulture),
            3 => NumberOfSuccessors.ToString(CultureInfo.InvariantCulture),
            _ => throw new ArgumentOutOfRangeException(nameof(index))
        };
    }
}
