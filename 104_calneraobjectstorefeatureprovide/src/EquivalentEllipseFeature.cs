/*
 * Holds the ellipse result in world units: the centre X and Y and both semi-axes are length
 * members, and the angle stays a unitless scalar, in index order 0 to 4.
 */
namespace calnera.objectstore.featureprovider;

[calnera.objectstore.features.GenerateIndexAccessor]
public partial record EquivalentEllipseFeature : IFeature {
    [LengthFeatureMember("X", 0)]
    public double X { get; init; }

    [LengthFeatureMember("Y", 1)]
    public double Y { get; init; }

    [UnitlessFeatureMember("Angle", 2, ValueDataType.Scalar)]
    public double Angle { get; init; }

    [LengthFeatureMember("Semi-Minor Axis", 3)]
    public double MinorAxis { get; init; }

    [LengthFeatureMember("Semi-Major Axis", 4)]
    public double MajorAxis { get; init; }
}
