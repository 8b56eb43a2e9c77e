using calnera.objectstore.features;
using calnera.units;

namespace calnera.objectstore.featureprovider.polyline;

/// <summary>
/// Feature describing the displacement of start and end point for a polyline object.
/// </summary>
[GenerateIndexAccessor]
public partial record PolylineDisplacementFeature : IFeature
{

    /// <summary>
    /// The displacement in x.
    /// </summary>
    [LengthFeatureMember("X", 0)]
    public double X { get; init; }

    /// <summary>
    /// The displacement in y.
    /// </summary>
    [LengthFeatureMember("Y", 1)]
    public double Y { get; init; }

    /// <summary>
    /// The displacement in z.
    /// </summary>
    [LengthFeatureMember("Z", 2)]
    public double Z { get; init; }

    /// <summary>
    /// The total displacement.
    /// </summary>
    [LengthFeatureMember("Total", 3)]
    public double Total => Math.Sqrt(X*X + Y*Y + Z*Z);
}
