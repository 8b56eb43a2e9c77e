/*
 * Defines a record of twenty displacement-to-start statistics and a descriptor that builds it for
 * one object. The statistics are min, max, mean and SD for X, Y, Z and total length, plus time
 * since track start. The descriptor takes the object's first track parent and loads that track's
 * graph. It then hands the object id to the graph's CalculateDisplacementBackwardsAdvanced. If no
 * parent or no graph is found, it returns null instead of a feature.
 */
using System.Linq;
using calnera.objectstore.featureprovider.graph;
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;
[GenerateIndexAccessor]
public partial record TrackedDisplacementBackwardsAdvancedFeature : IFeature
{
    /// <summary>
    /// The second attribute argument is the member's index. Indices run from 0 to 19 in declaration
    /// order, and the time members sit at 12 to 14 and at 19, among the length groups.
    /// </summary>
    [LengthFeatureMember("X (Min)", 0)]
    public double MinX { get; init; }
    [LengthFeatureMember("Y (Min)", 1)]
    public double MinY { get; init; }
    [LengthFeatureMember("Z (Min)", 2)]
    public double MinZ { get; init; }
    [LengthFeatureMember("Total (Min)", 3)]
    public double MinTotal { get; init; }
    [LengthFeatureMember("X (Max)", 4)]
    public double MaxX { get; init; }
    [LengthFeatureMember("Y (Max)", 5)]
    public double MaxY { get; init; }
    [LengthFeatureMember("Z (Max)", 6)]
    public double MaxZ { get; init; }
    [LengthFeatureMember("Total (Max)", 7)]
    public double MaxTotal { get; init; }
    [LengthFeatureMember("X (Mean)", 8)]
    public double AvgX { get; init; }
    [LengthFeatureMember("Y (Mean)", 9)]
    public double AvgY { get; init; }
    [LengthFeatureMember("Z (Mean)", 10)]
    public double AvgZ { get; init; }
    [LengthFeatureMember("Total (Mean)", 11)]
    public double AvgTotal { get; init; }
    [TimeFeatureMember("Time since Track Start (Min)", 12)]
    public double MinTimeSinceTrackStart { get; init; }
    [TimeFeatureMember("Time since Track Start (Max)", 13)]
    public double MaxTimeSinceTrackStart { get; init; }
    [TimeFeatureMember("Time since Track Start (Mean)", 14)]
    public double AvgTimeSinceTrackStart { get; init; }
    [LengthFeatureMember("X (SD)", 15)]
    public double SDX { get; init; }
    [LengthFeatureMember("Y (SD)", 16)]
    public double SDY { get; init; }
    [LengthFeatureMember("Z (SD)", 17)]
    public double SDZ { get; init; }
    [LengthFeatureMember("Total (SD)", 18)]
    public double SDTotal { get; init; }
    [TimeFeatureMember("Time since Track Start (SD)", 19)]
    public double SDTimeSinceTrackStart { get; init; }
}

public class TrackedDisplacementBackwardsAdvancedFeatureDescriptor : FeatureDescriptor<TrackedDisplacementBackwardsAdvancedFeature>
{
    /// <summary>
    /// This identifier goes to the base constructor together with the display name "Displacement to
    /// Start (advanced)".
    /// </summary>
    public const string ID = "calnera.analysis.features.tracked.displacement-backwards-advanced";

    public TrackedDisplacementBackwardsAdvancedFeatureDescriptor() : base(ID, "Displacement to Start (advanced)")
    {
        // Only this descriptor sets a category; the basic displacement descriptor leaves
        // Categories untouched.
        Categories = ["Advanced"];
    }

    public override string Group => "Tracked Objects";

    public override ObjectParts GetRequiredParts()
        => ObjectParts.Common;

    /// <summary>
    /// Only type IDs 10 and 30 pass; every other byte value returns false.
    /// </summary>
    public override bool IsObjectSupported(byte objectTypeID)
        => objectTypeID == 10 || objectTypeID == 30;

    public override TrackedDisplacementBackwardsAdvancedFeature CreateInstance(IFeatureContext context, long objectId, System.Threading.CancellationToken token)
    {
        // With no track parent, FirstOrDefault yields 0, which the check below turns into null.
        // With several parents, only the first is used.
        var trackId = context.GetCommands().GetTrackParents(objectId).FirstOrDefault();
        if (trackId == 0)
        {
            return null;
        }
        var trackGraph = TrackGraphLoader.Load(context, trackId);
        // A missing graph for the track also yields null rather than a partly filled record.
        if (trackGraph == null)
        {
            return null;
        }
        // The graph computes all twenty values for this object within the loaded track.
        return trackGraph.CalculateDisplacementBackwardsAdvanced(objectId);
    }
}
