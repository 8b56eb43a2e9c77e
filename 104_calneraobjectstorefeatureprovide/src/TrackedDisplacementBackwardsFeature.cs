/*
 * Defines a five-value displacement-to-start record and its descriptor. The descriptor finds the
 * object's first track parent, loads that track's graph and asks the graph's
 * CalculateDisplacementBackwards for the object's values. If either lookup fails, it returns null.
 */
using System.Linq;
using calnera.objectstore.featureprovider.graph;
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;
[GenerateIndexAccessor]
public partial record TrackedDisplacementBackwardsFeature : IFeature
{
    /// <summary>
    /// Indices 0 to 4 follow declaration order, with the time member last.
    /// </summary>
    [LengthFeatureMember("X", 0)]
    public double X { get; init; }
    [LengthFeatureMember("Y", 1)]
    public double Y { get; init; }
    [LengthFeatureMember("Z", 2)]
    public double Z { get; init; }
    [LengthFeatureMember("Total", 3)]
    public double Total { get; init; }
    [TimeFeatureMember("Time since Track Start", 4)]
    public double TimeSinceTrackStart { get; init; }
}

public class TrackedDisplacementBackwardsFeatureDescriptor : FeatureDescriptor<TrackedDisplacementBackwardsFeature>
{
    public const string ID = "calnera.analysis.features.tracked.displacement-backwards";
    public TrackedDisplacementBackwardsFeatureDescriptor() : base(ID, "Displacement to Start") { }
    public override string Group => "Tracked Objects";
    public override ObjectParts GetRequiredParts()
        => ObjectParts.Common;

    /// <summary>
    /// Accepts the same two type IDs as the advanced descriptor.
    /// </summary>
    public override bool IsObjectSupported(byte objectTypeID)
        => objectTypeID == 10 || objectTypeID == 30;

    public override TrackedDisplacementBackwardsFeature CreateInstance(IFeatureContext context, long objectId, System.Threading.CancellationToken token)
    {
        // No parent gives 0 and therefore null; only the first of several parents counts.
        var trackId = context.GetCommands().GetTrackParents(objectId).FirstOrDefault();
        if (trackId == 0)
        {
            return null;
        }
        var trackGraph = TrackGraphLoader.Load(context, trackId);
        if (trackGraph == null)
        {
            return null;
        }
        // Unlike the advanced feature, this computes single values rather than statistics.
        return trackGraph.CalculateDisplacementBackwards(objectId);
    }
}
