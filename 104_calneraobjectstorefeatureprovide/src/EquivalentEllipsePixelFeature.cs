/*
 * Holds the ellipse result as plain pixel-space numbers: the centre X and Y, the angle and the two
 * semi-axes, all unitless scalars. They use the same names and index order 0 to 4 as
 * EquivalentEllipseFeature.
 */
namespace calnera.objectstore.featureprovider;

[calnera.objectstore.features.GenerateIndexAccessor]
public partial record EquivalentEllipsePixelFeature : IFeature {
    [UnitlessFeatureMember("X", 0, ValueDataType.Scalar)]
    public double X { get; init; }

    [UnitlessFeatureMember("Y", 1, ValueDataType.Scalar)]
    public double Y { get; init; }

    [UnitlessFeatureMember("Angle", 2, ValueDataType.Scalar)]
    public double Angle { get; init; }

    [UnitlessFeatureMember("Semi-Minor Axis", 3, ValueDataType.Scalar)]
    public double MinorAxis { get; init; }

    [UnitlessFeatureMember("Semi-Major Axis", 4, ValueDataType.Scalar)]
    public double MajorAxis { get; init; }
}
