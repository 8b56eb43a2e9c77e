/*
 * Record that carries an object's bounding-box centre twice, as lengths at indices 0 to 2 and as
 * unitless pixel coordinates stored as doubles at indices 3 to 5.
 */
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public partial record CenterBoundingBoxFeature : IFeature
{
    [LengthFeatureMember("X", 0)]
    public double LengthX { get; init; }

    [LengthFeatureMember("Y", 1)]
    public double LengthY { get; init; }

    [LengthFeatureMember("Z", 2)]
    public double LengthZ { get; init; }

    [UnitlessFeatureMember("X (px)", 3, ValueDataType.Double)]
    public double PixelX { get; init; }

    [UnitlessFeatureMember("Y (px)", 4, ValueDataType.Double)]
    public double PixelY { get; init; }

    [UnitlessFeatureMember("Z (px)", 5, ValueDataType.Double)]
    public double PixelZ { get; init; }
}
