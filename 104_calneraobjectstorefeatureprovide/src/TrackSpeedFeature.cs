using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider
{
    /// <summary>
    /// Track-specific feature provide the speed of a track
    /// </summary>
    [GenerateIndexAccessor]
    public partial record TrackSpeedFeature : IFeature
    {
        /// <summary>
        /// Minimum speed (in µm/s)
        /// </summary>
        [SpeedFeatureMember("Min", 0)]
        public double Min { get; init; }
        /// <summary>
        /// Maximum speed (in µm/s)
        /// </summary>
        [SpeedFeatureMember("Max", 1)]
        public double Max { get; init; }
        /// <summary>
        /// Average speed (in µm/s)
        /// </summary>
        [SpeedFeatureMember("Mean", 2)]
        public double Average { get; init; }
        /// <summary>
        /// Standard deviation of the speed (in µm/s)
        /// </summary>
        [SpeedFeatureMember("SD", 3)]
        public double SD { get; init; }
    }
}
