/*
 * Describes the basic lineage feature. CreateInstance follows the same track-parent and
 * graph-loading path as the advanced descriptor but calls CalculateLineage to get the four-count
 * record.
 */
using calnera.objectstore.featureprovider.graph;
using calnera.objectstore.features;

using System.Threading;

namespace calnera.objectstore.featureprovider;

public class TrackedLineageFeatureDescriptor : FeatureDescriptor<TrackedLineageFeature>
{
    public const string ID = "calnera.analysis.features.tracked.lineage";

    public TrackedLineageFeatureDescriptor()
        : base(ID, "Lineage")
    {
        // The category is Lineage here, while the advanced descriptor uses Advanced.
        Categories = ["Lineage"];
    }

    public override string Group => "Tracked Objects";

    public override ObjectParts GetRequiredParts() => ObjectParts.OutlinePoints;

    public override bool IsObjectSupported(byte objectTypeID)
    {
        if (objectTypeID == 10)
            return true;

        if (objectTypeID == 30)
            return true;

        return false;
    }

    public override TrackedLineageFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
        // A parent ID of 0 is treated as no track, so the object yields no feature.
        var track = context.GetCommands().GetTrackParents(objectId).FirstOrDefault();

        if (track == 0)
            return null;

        var graph = TrackGraphLoader.Load(context, track);

        if (graph is null)
            return null;

        return graph.CalculateLineage(objectId);
    }
}
