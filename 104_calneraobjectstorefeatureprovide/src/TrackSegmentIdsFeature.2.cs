using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider
{
    /// <summary>
    /// Track-specific feature to provide the track spot IDs of a given segment
    /// </summary>
    [GenerateIndexAccessor]
    public partial record TrackSegmentIdsFeature : IFeature
    {
    }
}
