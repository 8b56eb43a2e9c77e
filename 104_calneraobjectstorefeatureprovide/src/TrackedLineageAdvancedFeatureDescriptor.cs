/*
 * Describes the advanced lineage feature and computes it for one object. CreateInstance takes the
 * object's first track parent, loads that track's graph and asks the graph for the six-count
 * lineage record.
 */
using calnera.objectstore.featureprovider.graph;
using calnera.objectstore.features;

using System.Threading;

namespace calnera.objectstore.featureprovider;

public class TrackedLineageAdvancedFeatureDescriptor : FeatureDescriptor<TrackedLineageAdvancedFeature>
{
    public const string ID = "calnera.analysis.features.tracked.lineage-advanced";

    public TrackedLineageAdvancedFeatureDescriptor()
        : base(ID, "Lineage (advanced)")
    {
        Categories = ["Advanced"];
    }

    public override string Group => "Tracked Objects";

    public override ObjectParts GetRequiredParts() => ObjectParts.OutlinePoints;

    /// <summary>
    /// Only object type IDs 10 and 30 are accepted; every other byte value returns false.
    /// </summary>
    public override bool IsObjectSupported(byte objectTypeID)
    {
        if (objectTypeID == 10)
            return true;

        if (objectTypeID == 30)
            return true;

        return false;
    }

    public override TrackedLineageAdvancedFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
        // FirstOrDefault gives 0 when the object has no track parent. If there are several
        // parents, only the first is used.
        var track = context.GetCommands().GetTrackParents(objectId).FirstOrDefault();

        if (track == 0)
            return null;

        var graph = TrackGraphLoader.Load(context, track);

        // A null from the loader also makes the feature null rather than a record of zeros.
        if (graph is null)
            return null;

        return graph.CalculateLineageAdvanced(objectId);
    }
}
