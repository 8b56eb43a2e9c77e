/*
 * Defines the cell cycle statistics of a track as a feature and computes them. The record holds
 * twenty numbers: the minimum, maximum, mean and standard deviation of time and of per-axis and
 * total displacement. Each number is tagged with a display name, a unit kind and an index, and the
 * record returns the values by index as doubles or as text. The descriptor accepts only objects of
 * type 40. It loads the track graph for the given object and asks that graph for the cell cycle
 * values, returning null when no graph loads.
 */
using System;
using System.Threading;

using calnera.objectstore.featureprovider.graph;
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public record TrackCellCycleFeature : IFeature
{
    [TimeFeatureMember("Time (Min)", 0)]
    public double MinTime { get; init; }

    [TimeFeatureMember("Time (Max)", 1)]
    public double MaxTime { get; init; }

    [TimeFeatureMember("Time (Mean)", 2)]
    public double AvgTime { get; init; }


    [LengthFeatureMember("X Displacement (Min)", 3)]
    public double DisplacementMinX { get; init; }

    [LengthFeatureMember("Y Displacement (Min)", 4)]
    public double DisplacementMinY { get; init; }

    [LengthFeatureMember("Z Displacement (Min)", 5)]
    public double DisplacementMinZ { get; init; }

    [LengthFeatureMember("Total Displacement (Min)", 6)]
    public double DisplacementMinTotal { get; init; }


    [LengthFeatureMember("X Displacement (Max)", 7)]
    public double DisplacementMaxX { get; init; }

    [LengthFeatureMember("Y Displacement (Max)", 8)]
    public double DisplacementMaxY { get; init; }

    [LengthFeatureMember("Z Displacement (Max)", 9)]
    public double DisplacementMaxZ { get; init; }

    [LengthFeatureMember("Total Displacement (Max)", 10)]
    public double DisplacementMaxTotal { get; init; }


    [LengthFeatureMember("X Displacement (Mean)", 11)]
    public double DisplacementAvgX { get; init; }

    [LengthFeatureMember("Y Displacement (Mean)", 12)]
    public double DisplacementAvgY { get; init; }

    [LengthFeatureMember("Z Displacement (Mean)", 13)]
    public double DisplacementAvgZ { get; init; }

    [LengthFeatureMember("Total Displacement (Mean)", 14)]
    public double DisplacementAvgTotal { get; init; }


    [TimeFeatureMember("Time (SD)", 15)]
    public double SDTime { get; init; }


    [LengthFeatureMember("X Displacement (SD)", 16)]
    public double DisplacementSDX { get; init; }

    [LengthFeatureMember("Y Displacement (SD)", 17)]
    public double DisplacementSDY { get; init; }

    [LengthFeatureMember("Z Displacement (SD)", 18)]
    public double DisplacementSDZ { get; init; }

    [LengthFeatureMember("Total Displacement (SD)", 19)]
    public double DisplacementSDTotal { get; init; }

    /// <summary>
    /// The record has no integer members, so every index, including 0 to 19, is rejected here.
    /// </summary>
    public long? GetInt64Value(int index) => throw new ArgumentOutOfRangeException(nameof(index));

    /// <summary>
    /// Maps an attribute index to its property. For example, index 15 returns SDTime, which sits
    /// after the mean group rather than beside the other time values. Any index outside 0 to 19
    /// throws.
    /// </summary>
    public double GetDoubleValue(int index)
    {
        return index switch
        {
            0 => MinTime,
            1 => MaxTime,
            2 => AvgTime,
            3 => DisplacementMinX,
            4 => DisplacementMinY,
            5 => DisplacementMinZ,
            6 => DisplacementMinTotal,
            7 => DisplacementMaxX,
            8 => DisplacementMaxY,
            9 => DisplacementMaxZ,
            10 => DisplacementMaxTotal,
            11 => DisplacementAvgX,
            12 => DisplacementAvgY,
            13 => DisplacementAvgZ,
            14 => DisplacementAvgTotal,
            15 => SDTime,
            16 => DisplacementSDX,
            17 => DisplacementSDY,
            18 => DisplacementSDZ,
            19 => DisplacementSDTotal,
            _ => throw new ArgumentOutOfRangeException(nameof(index))
        };
    }

    /// <summary>
    /// Uses the same mapping as GetDoubleValue, formatted with the invariant culture so the text
    /// does not depend on the machine's locale. A mean time of 1.5 gives "1.5" even where the local
    /// decimal separator is a comma.
    /// </summary>
    public string? GetStringValue(int index)
    {
        return index switch
        {
            0 => MinTime.ToString(System.Globalization.CultureInfo.InvariantCulture),
            1 => MaxTime.ToString(System.Globalization.CultureInfo.InvariantCulture),
            2 => AvgTime.ToString(System.Globalization.CultureInfo.InvariantCulture),
            3 => DisplacementMinX.ToString(System.Globalization.CultureInfo.InvariantCulture),
            4 => DisplacementMinY.ToString(System.Globalization.CultureInfo.InvariantCulture),
            5 => DisplacementMinZ.ToString(System.Globalization.CultureInfo.InvariantCulture),
            6 => DisplacementMinTotal.ToString(System.Globalization.CultureInfo.InvariantCulture),
            7 => DisplacementMaxX.ToString(System.Globalization.CultureInfo.InvariantCulture),
            8 => DisplacementMaxY.ToString(System.Globalization.CultureInfo.InvariantCulture),
            9 => DisplacementMaxZ.ToString(System.Globalization.CultureInfo.InvariantCulture),
            10 => DisplacementMaxTotal.ToString(System.Globalization.CultureInfo.InvariantCulture),
            11 => DisplacementAvgX.ToString(System.Globalization.CultureInfo.InvariantCulture),
            12 => DisplacementAvgY.ToString(System.Globalization.CultureInfo.InvariantCulture),
            13 => DisplacementAvgZ.ToString(System.Globalization.CultureInfo.InvariantCulture),
            14 => DisplacementAvgTotal.ToString(System.Globalization.CultureInfo.InvariantCulture),
            15 => SDTime.ToString(System.Globalization.CultureInfo.InvariantCulture),
            16 => DisplacementSDX.ToString(System.Globalization.CultureInfo.InvariantCulture),
            17 => DisplacementSDY.ToString(System.Globalization.CultureInfo.InvariantCulture),
            18 => DisplacementSDZ.ToString(System.Globalization.CultureInfo.InvariantCulture),
            19 => DisplacementSDTotal.ToString(System.Globalization.CultureInfo.InvariantCulture),
            _ => throw new ArgumentOutOfRangeException(nameof(index))
        };
    }
}

public class TrackCellCycleFeatureDescriptor : FeatureDescriptor<TrackCellCycleFeature>
{
    /// <summary>
    /// This public constant is passed to the base descriptor as the feature's identifier, so
    /// changing its text changes that identifier.
    /// </summary>
    public const string ID = "calnera.analysis.features.track.cell-cylce";

    public TrackCellCycleFeatureDescriptor() :
      base(ID, "Track Cell Cycle")
    {
        // Files the feature under the Lineage category, while Group places it under Tracks.
        Categories = new[] { "Lineage" };
    }
    public override string Group => @"Tracks";

    /// <summary>
    /// Asks for both the mask and the parent parts, combined as flags, for each object this feature
    /// is computed for.
    /// </summary>
    public override ObjectParts GetRequiredParts() => ObjectParts.Mask | ObjectParts.Parent;

    /// <summary>
    /// Only type ID 40 returns true; every other type ID returns false.
    /// </summary>
    public override bool IsObjectSupported(byte objectTypeID)
    {
        return objectTypeID switch
        {
            40 => true,
            _ => false
        };
    }

    public override TrackCellCycleFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
        // The object id itself is passed to the graph loader, unlike the tracked-object
        // descriptor, which first looks up the parent track. A missing graph gives null instead of
        // a feature.
        var graph = TrackGraphLoader.Load(context, objectId);
        if (graph == null)
            return null;

        var result = graph.CalculateCellCycle();

        return result;
    }
}
