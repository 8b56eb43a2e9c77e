using calnera.objectstore.features;
using calnera.objectstore.featureprovider.graph;
using System.Threading;

namespace calnera.objectstore.featureprovider
{
    /// <summary>
    /// Track-specific feature descriptor providing the mean squared displacement (MSD) between two consecutive track spots
    /// </summary>
    public class TrackSuccessiveMeanSquaredDisplacementFeatureDescriptor : FeatureDescriptor<TrackSuccessiveMeanSquaredDisplacementFeature>
    {
        /// <summary>
        /// Static identifier of this feature
        /// </summary>
        public const string ID = "calnera.analysis.features.track.successive-mean-squared-displacement";

        /// <summary>
        /// Create a new feature descriptor
        /// </summary>
        public TrackSuccessiveMeanSquaredDisplacementFeatureDescriptor() : base(ID, "Track Successive Mean Squared Displacement") { }

        /// <inheritdoc/>
        public override string Group => "Tracks";

        /// <inheritdoc/>
        public override ObjectParts GetRequiredParts()
        {
            // Displacement between consecutive spots needs spot positions from the layout and
            // calibration from the properties.
            return ObjectParts.Layout
                 | ObjectParts.Properties;
        }

        /// <inheritdoc/>
        public override bool IsObjectSupported(byte objectTypeID)
        {
            return ObjectTypes.Track == objectTypeID;
        }

        /// <inheritdoc/>
        public override TrackSuccessiveMeanSquaredDisplacementFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            // Loading goes through the shared graph loader, so a track it rejects yields no
            // feature here either.
            TrackGraph? graph = TrackGraphLoader.Load(context, objectId);
            if (graph is null) return null;
            // Each axis and the total are averaged over consecutive spot pairs, giving values in
            // squared units.
            return graph.CalculateSuccessiveMeanSquaredDisplacement();
        }
    }
}
