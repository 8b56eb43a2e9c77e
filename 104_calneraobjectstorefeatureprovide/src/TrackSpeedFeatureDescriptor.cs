using calnera.objectstore.features;
using calnera.objectstore.featureprovider.graph;
using System.Threading;

namespace calnera.objectstore.featureprovider
{
    /// <summary>
    /// Track-specific feature descriptor providing the speed of a track
    /// </summary>
    public class TrackSpeedFeatureDescriptor : FeatureDescriptor<TrackSpeedFeature>
    {
        /// <summary>
        /// Static identifier of this feature
        /// </summary>
        public const string ID = "calnera.analysis.features.track.speed";

        /// <summary>
        /// Create a new feature descriptor
        /// </summary>
        public TrackSpeedFeatureDescriptor() : base(ID, "Track Speed") { }

        /// <inheritdoc/>
        public override string Group => "Tracks";

        /// <inheritdoc/>
        public override ObjectParts GetRequiredParts()
        {
            // Speed needs the spot layout for positions and the properties for the time and space
            // scaling.
            return ObjectParts.Layout
                 | ObjectParts.Properties;
        }

        /// <inheritdoc/>
        public override bool IsObjectSupported(byte objectTypeID)
        {
            return ObjectTypes.Track == objectTypeID;
        }

        /// <inheritdoc/>
        public override TrackSpeedFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            // A null graph means the track or its layout could not be loaded; the feature is then
            // absent rather than zero.
            TrackGraph? graph = TrackGraphLoader.Load(context, objectId);
            if (graph is null) return null;
            return graph.CalculateSpeed();
        }
    }
}
