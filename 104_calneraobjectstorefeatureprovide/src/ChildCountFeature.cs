/*
 * A single unitless value holding how many child objects an object has.
 */
using calnera.objectstore.features;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public partial record ChildCountFeature : IFeature {
	[UnitlessFeatureMember("# Children", 0)]
	public int Count { get; init; }
}
