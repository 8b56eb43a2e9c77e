/*
 * Holds a fitted sphere's center X, Y, Z and radius as length feature members at indices 0 to 3,
 * with a diameter at index 4 computed as twice the radius.
 */
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;
[GenerateIndexAccessor]
public partial record LeastSquaredFitSphereFeature : IFeature
{
    [LengthFeatureMember("X", 0)]
    public double X { get; init; }

    [LengthFeatureMember("Y", 1)]
    public double Y { get; init; }

    [LengthFeatureMember("Z", 2)]
    public double Z { get; init; }

    [LengthFeatureMember("Radius", 3)]
    public double Radius { get; init; }

    [LengthFeatureMember("Diameter", 4)]
    public double Diameter => 2 * Radius;
}
