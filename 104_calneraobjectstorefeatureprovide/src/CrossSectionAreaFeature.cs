/*
 * Holds four statistics of an object's per-plane cross-section area, each an area feature member
 * at fixed index 0 to 3 for the generated index accessor.
 */
namespace calnera.objectstore.featureprovider;

[calnera.objectstore.features.GenerateIndexAccessor]
public partial record CrossSectionAreaFeature : IFeature {
    [AreaFeatureMember("Area (Min)", 0)]
    public double AreaMin { get; init; }

    [AreaFeatureMember("Area (Max)", 1)]
    public double AreaMax { get; init; }

    [AreaFeatureMember("Area (Mean)", 2)]
    public double AreaAvg { get; init; }

    [AreaFeatureMember("Area (SD)", 3)]
    public double AreaSD { get; init; }
}
