using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider.polyline;

/// <summary>
/// A feature representing the length of a Polyline object.
/// </summary>
[GenerateIndexAccessor]
public partial record PolylineLengthFeature : IFeature
{
    /// <summary>
    /// The length value of the Polyline.
    /// </summary>
    [LengthFeatureMember("Length", 0)]
    public double Length { get; init; }
}
