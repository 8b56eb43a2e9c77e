using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider
{
    /// <summary>
    /// Track-specific feature providing the straightness of a track
    /// </summary>
    [GenerateIndexAccessor]
    public partial record TrackStraightnessFeature : IFeature
    {
        /// <summary>
        /// Minimum straightness
        /// </summary>
        [UnitlessFeatureMember("Straightness (Min)", 0)]
        public required double MinStraightness { get; init; }
        /// <summary>
        /// Maximum straightness
        /// </summary>
        [UnitlessFeatureMember("Straightness (Max)", 1)]
        public required double MaxStraightness { get; init; }
    }
}
