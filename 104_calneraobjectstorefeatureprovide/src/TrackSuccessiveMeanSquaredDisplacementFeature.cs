using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider
{
    /// <summary>
    /// Track-specific feature providing the mean squared displacement (MSD) between two consecutive track spots
    /// </summary>
    [GenerateIndexAccessor]
    public partial record TrackSuccessiveMeanSquaredDisplacementFeature : IFeature
    {
        /// <summary>
        /// Successive mean squared displacement in X direction (in µm²)
        /// </summary>
        [AreaFeatureMember("X Displacement", 0)]
        public required double X { get; init; }
        /// <summary>
        /// Successive mean squared displacement in Y direction (in µm²)
        /// </summary>
        [AreaFeatureMember("Y Displacement", 1)]
        public required double Y { get; init; }
        /// <summary>
        /// Successive mean squared displacement in Z direction (in µm²)
        /// </summary>
        [AreaFeatureMember("Z Displacement", 2)]
        public required double Z { get; init; }
        /// <summary>
        /// Successive mean squared displacement in all directions (in µm²)
        /// </summary>
        [AreaFeatureMember("Total Displacement", 3)]
        public required double Total { get; init; }
    }
}
