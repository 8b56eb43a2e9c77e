/*
 * Time-span values for an object: first and last frame, plus start, end, middle time, count and
 * duration.
 */
using calnera.objectstore.features;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public partial record FrameFeature : IFeature {
	[UnitlessFeatureMember("First", 0)]
	public int T1 { get; init; }

	[UnitlessFeatureMember("Last", 1)]
	public int T2 { get; init; }

	[TimeFeatureMember("Start Time", 3)]
	public double StartTime { get; init; }

	[TimeFeatureMember("End Time", 4)]
	public double EndTime { get; init; }

	/// <summary>
	/// Count includes both ends. With T1 = 3 and T2 = 5 it is 3.
	/// </summary>
	[UnitlessFeatureMember("Count", 2)]
	public int Count => this.T2 - this.T1 + 1;

	/// <summary>
	/// Middle time and duration are derived from the stored start and end times on every read.
	/// </summary>
	[TimeFeatureMember("Middle Time", 5)]
	public double MiddleTime => (this.StartTime + this.EndTime) * 0.5;

	[TimeFeatureMember("Duration", 6)]
	public double Duration => this.EndTime - this.StartTime;
}
