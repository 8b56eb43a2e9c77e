/*
 * Describes the mean squared displacement feature. It computes the value for one object by loading
 * the graph of the object's first track parent and calling CalculateMeanSquaredDisplacement.
 * Unlike the lineage descriptors, it sets no Categories.
 */
using calnera.objectstore.featureprovider.graph;
using calnera.objectstore.features;

using System.Threading;

namespace calnera.objectstore.featureprovider;

public class TrackedMeanSquaredDisplacementFeatureDescriptor : FeatureDescriptor<TrackedMeanSquaredDisplacementFeature>
{
    public const string ID = "calnera.analysis.feature.tracked.mean-squared-displacement";

    public TrackedMeanSquaredDisplacementFeatureDescriptor()
        : base(ID, "Mean Squared Displacement")
    {
    }

    public override string Group => "Tracked Objects";

    public override ObjectParts GetRequiredParts() => ObjectParts.OutlinePoints;

    /// <summary>
    /// Accepts the same two object type IDs, 10 and 30, as the lineage descriptors.
    /// </summary>
    public override bool IsObjectSupported(byte objectTypeID)
    {
        if (objectTypeID == 10)
            return true;

        if (objectTypeID == 30)
            return true;

        return false;
    }

    public override TrackedMeanSquaredDisplacementFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
        // Returns null when the object has no track parent (0) or when the loader returns null, so
        // callers must handle a missing value.
        var track = context.GetCommands().GetTrackParents(objectId).FirstOrDefault();

        if (track == 0)
            return null;

        var graph = TrackGraphLoader.Load(context, track);

        if (graph is null)
            return null;

        return graph.CalculateMeanSquaredDisplacement(objectId);
    }
}
