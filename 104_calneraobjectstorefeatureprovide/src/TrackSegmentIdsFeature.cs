/*
 * Holds a track's segment ids and shows them as one comma-separated string.
 */
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public partial record TrackSegmentIdsFeature : IFeature
{
	public long[] SegmentIdsValues { get; init; } = null!;

	[UnitlessFeatureMember("Segment Ids", 0, ValueDataType.String)]
	public string SegmentIds => string.Join(", ", SegmentIdsValues);

	/// <summary>
	/// Joins with "," and no space, unlike SegmentIds.
	/// </summary>
	public override string ToString()
	  => string.Join(",", SegmentIdsValues);
}
