/*
 * Defines a tracked-object feature holding X, Y, Z and total displacement plus a time value, and
 * the descriptor that produces it. The descriptor accepts only Track and BranchPoint object types.
 * For each object it takes the object's first track parent, loads the track graph rooted at that
 * parent and passes the calculation to the graph. It returns null when no parent is found or the
 * loader returns null.
 */
using calnera.objectstore.featureprovider.graph;
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public partial record TrackedDisplacementFeature : IFeature
{
    /// <summary>
    /// The second argument is the member's position, 0 to 4 here, and the first is its display
    /// label.
    /// </summary>
    [LengthFeatureMemberAttribute("X", 0)]
    public double X { get; init; }

    [LengthFeatureMemberAttribute("Y", 1)]
    public double Y { get; init; }

    [LengthFeatureMemberAttribute("Z", 2)]
    public double Z { get; init; }

    [LengthFeatureMemberAttribute("Total", 3)]
    public double Total { get; init; }

    [TimeFeatureMemberAttribute("Time", 4)]
    public double Time { get; init; }
}

public class TrackedDisplacementFeatureDescriptor : FeatureDescriptor<TrackedDisplacementFeature>
{
    public const string ID = "calnera.analysis.features.tracked.displacement";

    /// <summary>
    /// The base call repeats the literal in ID instead of using the constant, so a change to one
    /// must be copied to the other.
    /// </summary>
    public TrackedDisplacementFeatureDescriptor()
        : base("calnera.analysis.features.tracked.displacement", "Displacement to Prior")
    {
    }

    public override string Group => "Tracked Objects";

    public override ObjectParts GetRequiredParts() => ObjectParts.IndicesParts;

    public override bool IsObjectSupported(byte objectTypeID)
    {
        var c = (ObjectType)objectTypeID;

        if (c is ObjectType.Track or ObjectType.BranchPoint)
            return true;

        return false;
    }

    public override TrackedDisplacementFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
        var commands = context.GetCommands();

        // FirstOrDefault gives 0 when the object has no track parents, and the check below treats
        // that as "no parent". When several parents exist, only the first is used.
        var trackParentId = commands.GetTrackParents(objectId).FirstOrDefault();

        if (trackParentId == 0)
            return null;

        // The graph is loaded for the parent id, not for the object itself, and the object is then
        // located inside that graph.
        var graph = TrackGraphLoader.Load(context, trackParentId);

        if (graph is null)
            return null;

        return graph.CalculateDisplacement(objectId);
    }
}
