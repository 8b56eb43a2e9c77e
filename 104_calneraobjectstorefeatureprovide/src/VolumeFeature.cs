/*
 * Holds the result of a volume measurement: a physical volume, a raw voxel count stored as Int64,
 * and a relative volume, exposed in index order 0 to 2.
 */
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.utils;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public partial record VolumeFeature : IFeature
{
    [VolumeFeatureMember("Volume", 0)]
    public required double Volume { get; init; }

    [UnitlessFeatureMember("VoxelCount", 1, ValueDataType.Int64)]
    public required Int64 VoxelCount { get; init; }

    [UnitlessFeatureMember("RelativeVolume", 2)]
    public required Double RelativeVolume { get; init; }
}
