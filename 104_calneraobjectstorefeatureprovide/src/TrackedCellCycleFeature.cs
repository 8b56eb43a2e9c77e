/*
 * Provides a per-object cell-cycle feature made of twelve double values: times since the first and
 * the previous division, a normalized time, the current cycle length, and X/Y/Z/total
 * displacements to the first and previous divisions. The record exposes these values by index, and
 * the descriptor builds the record for one object. To do so it finds the object's first track
 * parent, loads that track's graph and asks the graph to calculate the cycle for the object. When
 * the object has no track parent or the graph cannot be loaded, no feature is produced.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using calnera.objectstore.featureprovider.graph;
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public record TrackedCellCycleFeature : IFeature
{
    /// <summary>
    /// The second attribute argument is the member's index, and GetDoubleValue and GetStringValue
    /// switch on those same indices, so adding or reordering a member means updating the attribute
    /// and both switches together.
    /// </summary>
    [TimeFeatureMember("Time since First Division", 0)]
    public double TimeSinceFirstDivision { get; init; } = 0.0;

    [TimeFeatureMember("Time since Previous Division", 1)]
    public double TimeSincePreviousDivision { get; init; } = 0.0;

    [UnitlessFeatureMember("Time since Previous Division (normalized)", 2)]
    public double TimeSincePreviousDivisionNormalized { get; init; } = 0.0;

    [TimeFeatureMember("Overall Time of Current Cycle", 3)]
    public double TimeOfCurrentCycle { get; init; } = 0.0;

    [LengthFeatureMember("X Displacement to First Division", 4)]
    public double FirstDisplacementX { get; init; } = 0.0;
    [LengthFeatureMember("Y Displacement to First Division", 5)]
    public double FirstDisplacementY { get; init; } = 0.0;
    [LengthFeatureMember("Z Displacement to First Division", 6)]
    public double FirstDisplacementZ { get; init; } = 0.0;
    [LengthFeatureMember("Total Displacement to First Division", 7)]
    public double FirstDisplacementTotal { get; init; } = 0.0;

    [LengthFeatureMember("X Displacement to Previous Division", 8)]
    public double PreviousDisplacementX { get; init; } = 0.0;
    [LengthFeatureMember("Y Displacement to Previous Division", 9)]
    public double PreviousDisplacementY { get; init; } = 0.0;
    [LengthFeatureMember("Z Displacement to Previous Division", 10)]
    public double PreviousDisplacementZ { get; init; } = 0.0;
    [LengthFeatureMember("Total Displacement to Previous Division", 11)]
    public double PreviousDisplacementTotal { get; init; } = 0.0;
    
    /// <summary>
    /// No member here is integer-valued, so every index, including 0 through 11, throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public long? GetInt64Value(int index)
    {
        throw new System.ArgumentOutOfRangeException(nameof(index));
    }
    public double GetDoubleValue(int index)
    {
        // Indices 0–11 map to the properties in attribute order; any other value, such as 12 or
        // -1, throws.
        return index switch
        {
            0 => TimeSinceFirstDivision,
            1 => TimeSincePreviousDivision,
            2 => TimeSincePreviousDivisionNormalized,
            3 => TimeOfCurrentCycle,
            4 => FirstDisplacementX,
            5 => FirstDisplacementY,
            6 => FirstDisplacementZ,
            7 => FirstDisplacementTotal,
            8 => PreviousDisplacementX,
            9 => PreviousDisplacementY,
            10 => PreviousDisplacementZ,
            11 => PreviousDisplacementTotal,
            _ => throw new System.ArgumentOutOfRangeException(nameof(index))
        };
    }

    public string GetStringValue(int index)
    {
        // Invariant culture keeps the output independent of locale, so 2.5 renders as "2.5" even
        // under a locale that uses a decimal comma.
        return index switch
        {
            0 => TimeSinceFirstDivision.ToString(CultureInfo.InvariantCulture),
            1 => TimeSincePreviousDivision.ToString(CultureInfo.InvariantCulture),
            2 => TimeSincePreviousDivisionNormalized.ToString(CultureInfo.InvariantCulture),
            3 => TimeOfCurrentCycle.ToString(CultureInfo.InvariantCulture),
            4 => FirstDisplacementX.ToString(CultureInfo.InvariantCulture),
            5 => FirstDisplacementY.ToString(CultureInfo.InvariantCulture),
            6 => FirstDisplacementZ.ToString(CultureInfo.InvariantCulture),
            7 => FirstDisplacementTotal.ToString(CultureInfo.InvariantCulture),
            8 => PreviousDisplacementX.ToString(CultureInfo.InvariantCulture),
            9 => PreviousDisplacementY.ToString(CultureInfo.InvariantCulture),
            10 => PreviousDisplacementZ.ToString(CultureInfo.InvariantCulture),
            11 => PreviousDisplacementTotal.ToString(CultureInfo.InvariantCulture),
            _ => throw new System.ArgumentOutOfRangeException(nameof(index))
        };
    }
}

public class TrackedCellCycleFeatureDescriptor : FeatureDescriptor<TrackedCellCycleFeature>
{
    public const string ID = "calnera.analysis.features.tracked.cell-cycle";

    public TrackedCellCycleFeatureDescriptor()
        : base(ID, "Cell Cycle")
    {
        Categories = ["Lineage"];
    }

    public override string Group => "Tracked Objects";

    /// <summary>
    /// No object parts are requested, because CreateInstance reads its values from the track graph
    /// and not from the object's own data.
    /// </summary>
    public override ObjectParts GetRequiredParts()
    {
        return ObjectParts.None;
    }

    public override bool IsObjectSupported(byte objectTypeID)
    {
        // Only object type IDs 10 and 30 are accepted; any other ID is reported as unsupported.
        return objectTypeID is 10 or 30;
    }

    public override TrackedCellCycleFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
        // Only the first track parent is used; when the object has none, FirstOrDefault yields the
        // default value, which the next line turns into a null result.
        var trackContainerId = context.GetCommands().GetTrackParents(objectId).FirstOrDefault();
        if (trackContainerId == default) return null;

        // The graph is loaded anew on every call, and a load that returns null also yields no
        // feature.
        var trackGraph = TrackGraphLoader.Load(context, trackContainerId);

        if (trackGraph == null) return null;

        // The graph computes all twelve values for this object, so the descriptor adds nothing
        // beyond locating the graph.
        return trackGraph.CalculateCellCycle(objectId);
    }
}
