using calnera.objectstore.features;
using calnera.objectstore.featureprovider.graph;
using System.Threading;

namespace calnera.objectstore.featureprovider
{
    /// <summary>
    /// Track-specific feature descriptor providing the straightness of a track
    /// </summary>
    public class TrackStraightnessFeatureDescriptor : FeatureDescriptor<TrackStraightnessFeature>
    {
        /// <summary>
        /// Static identifier of this feature
        /// </summary>
        public const string ID = "calnera.analysis.features.track.straightness";

        /// <summary>
        /// Create a new feature descriptor
        /// </summary>
        public TrackStraightnessFeatureDescriptor() : base(ID, "Track Straightness") { }

        /// <inheritdoc/>
        public override string Group => "Tracks";

        /// <inheritdoc/>
        public override ObjectParts GetRequiredParts()
        {
            // Same parts as the speed feature: positions come from the layout and scaling from the
            // properties.
            return ObjectParts.Layout
                 | ObjectParts.Properties;
        }

        /// <inheritdoc/>
        public override bool IsObjectSupported(byte objectTypeID)
        {
            return ObjectTypes.Track == objectTypeID;
        }

        /// <inheritdoc/>
        public override TrackStraightnessFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            // Returns no feature when no graph can be built, so callers must not treat a missing
            // value as zero straightness.
            TrackGraph? graph = TrackGraphLoader.Load(context, objectId);
            if (graph is null) return null;
            return graph.CalculateStraightness();
        }
    }
}
