/*
 * Holds a segment's maximum inscribed sphere as length-typed center coordinates and radius,
 * indexed 0 to 4, with Diameter derived as twice the radius rather than stored.
 */
using System.Runtime.CompilerServices;
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.utils;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public partial record InnerSphereFeature : IFeature {
    [LengthFeatureMember("Center X", 0)]
    public double CenterX { get; init; }

    [LengthFeatureMember("Center Y", 1)]
    public double CenterY { get; init; }

    [LengthFeatureMember("Center Z", 2)]
    public double CenterZ { get; init; }

    [LengthFeatureMember("Radius", 3)]
    public double Radius { get; init; }

    [LengthFeatureMember("Diameter", 4)]
    public double Diameter => 2 * Radius;
}
