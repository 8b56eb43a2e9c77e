/*
 * Defines a tracked-object feature of twenty summary values: the minimum, maximum, mean and
 * standard deviation of X, Y, Z and total displacement, and of time to track end. Its descriptor
 * filters object types and resolves the graph the same way as the single-displacement feature,
 * takes the object's first track parent and loads that parent's track graph. It then calls the
 * graph's forwards-advanced calculation for the object. It returns null when there is no parent or
 * no graph, and it registers itself in the "Advanced" category.
 */
using calnera.objectstore.featureprovider.graph;
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public partial record TrackedDisplacementForwardsAdvancedFeature : IFeature
{
    /// <summary>
    /// Positions run 0 to 19. The values are grouped as minimums (0–3), maximums (4–7) and means
    /// (8–11), then the three time statistics (12–14), and finally the standard deviations (15–19).
    /// A new member must take an unused position.
    /// </summary>
    [LengthFeatureMemberAttribute("X (Min)", 0)]
    public double MinX { get; init; }

    [LengthFeatureMemberAttribute("Y (Min)", 1)]
    public double MinY { get; init; }

    [LengthFeatureMemberAttribute("Z (Min)", 2)]
    public double MinZ { get; init; }

    [LengthFeatureMemberAttribute("Total (Min)", 3)]
    public double MinTotal { get; init; }

    [LengthFeatureMemberAttribute("X (Max)", 4)]
    public double MaxX { get; init; }

    [LengthFeatureMemberAttribute("Y (Max)", 5)]
    public double MaxY { get; init; }

    [LengthFeatureMemberAttribute("Z (Max)", 6)]
    public double MaxZ { get; init; }

    [LengthFeatureMemberAttribute("Total (Max)", 7)]
    public double MaxTotal { get; init; }

    [LengthFeatureMemberAttribute("X (Mean)", 8)]
    public double AvgX { get; init; }

    [LengthFeatureMemberAttribute("Y (Mean)", 9)]
    public double AvgY { get; init; }

    [LengthFeatureMemberAttribute("Z (Mean)", 10)]
    public double AvgZ { get; init; }

    [LengthFeatureMemberAttribute("Total (Mean)", 11)]
    public double AvgTotal { get; init; }

    /// <summary>
    /// The time values carry the time attribute instead of the length attribute, so they are tagged
    /// as time quantities while the others are tagged as lengths.
    /// </summary>
    [TimeFeatureMemberAttribute("Time to Track End (Min)", 12)]
    public double MinTimeToTrackEnd { get; init; }

    [TimeFeatureMemberAttribute("Time to Track End (Max)", 13)]
    public double MaxTimeToTrackEnd { get; init; }

    [TimeFeatureMemberAttribute("Time to Track End (Mean)", 14)]
    public double AvgTimeToTrackEnd { get; init; }

    [LengthFeatureMemberAttribute("X (SD)", 15)]
    public double SDX { get; init; }

    [LengthFeatureMemberAttribute("Y (SD)", 16)]
    public double SDY { get; init; }

    [LengthFeatureMemberAttribute("Z (SD)", 17)]
    public double SDZ { get; init; }

    [LengthFeatureMemberAttribute("Total (SD)", 18)]
    public double SDTotal { get; init; }

    [TimeFeatureMemberAttribute("Time to Track End (SD)", 19)]
    public double SDTimeToTrackEnd { get; init; }
}

public class TrackedDisplacementForwardsAdvancedFeatureDescriptor : FeatureDescriptor<TrackedDisplacementForwardsAdvancedFeature>
{
    public const string ID = "calnera.analysis.features.tracked.displacement-forwards-advanced";

    /// <summary>
    /// As in the other descriptor, the base call duplicates the ID literal, so both strings must
    /// stay identical.
    /// </summary>
    public TrackedDisplacementForwardsAdvancedFeatureDescriptor()
        : base("calnera.analysis.features.tracked.displacement-forwards-advanced", "Displacement to End (advanced)")
    {
        // This is the only setting that separates this descriptor from the basic one apart from
        // its id, name and calculation. It places the feature under "Advanced".
        Categories = ["Advanced"];
    }

    public override string Group => "Tracked Objects";

    public override ObjectParts GetRequiredParts() => ObjectParts.IndicesParts;

    /// <summary>
    /// The raw byte is cast to ObjectType without a range check. Any value other than Track or
    /// BranchPoint, including an undefined one, yields false.
    /// </summary>
    public override bool IsObjectSupported(byte objectTypeID)
    {
        var c = (ObjectType)objectTypeID;

        if (c is ObjectType.Track or ObjectType.BranchPoint)
            return true;

        return false;
    }

    public override TrackedDisplacementForwardsAdvancedFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
        var commands = context.GetCommands();

        // A missing parent shows up as the default 0 from FirstOrDefault. Only the first parent is
        // used when there are several.
        var trackParentId = commands.GetTrackParents(objectId).FirstOrDefault();

        if (trackParentId == 0)
            return null;

        var graph = TrackGraphLoader.Load(context, trackParentId);

        if (graph is null)
            return null;

        // All statistics come from the graph's forwards-advanced calculation. This descriptor adds
        // no computation of its own beyond locating the graph.
        return graph.CalculateDisplacementForwardsAdvanced(objectId);
    }
}
