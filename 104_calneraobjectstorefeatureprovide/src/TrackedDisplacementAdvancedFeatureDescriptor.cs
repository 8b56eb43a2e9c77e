/*
 * Defines a record of twenty displacement statistics (minimum, maximum, mean and SD for X, Y, Z,
 * total and time) and a descriptor that builds it for one object. CreateInstance finds the
 * object's track, loads that track's graph and asks the graph to compute the statistics. It
 * returns null when either lookup finds nothing.
 */
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.graph;
using System.Linq;
using System.Threading;

namespace calnera.objectstore.featureprovider
{
	[GenerateIndexAccessor]
	public partial record TrackedDisplacementAdvancedFeature : IFeature
	{
		/// <summary>
		/// The second attribute argument runs 0 to 19 without gaps, in blocks of five per statistic
		/// (X, Y, Z, Total, Time).
		/// </summary>
		[LengthFeatureMember("X (Min)", 0)]
		public double MinX { get; init; }

		[LengthFeatureMember("Y (Min)", 1)]
		public double MinY { get; init; }

		[LengthFeatureMember("Z (Min)", 2)]
		public double MinZ { get; init; }

		[LengthFeatureMember("Total (Min)", 3)]
		public double MinTotal { get; init; }

		[TimeFeatureMember("Time (Min)", 4)]
		public double MinTime { get; init; }

		[LengthFeatureMember("X (Max)", 5)]
		public double MaxX { get; init; }

		[LengthFeatureMember("Y (Max)", 6)]
		public double MaxY { get; init; }

		[LengthFeatureMember("Z (Max)", 7)]
		public double MaxZ { get; init; }

		[LengthFeatureMember("Total (Max)", 8)]
		public double MaxTotal { get; init; }

		[TimeFeatureMember("Time (Max)", 9)]
		public double MaxTime { get; init; }

		[LengthFeatureMember("X (Mean)", 10)]
		public double AvgX { get; init; }

		[LengthFeatureMember("Y (Mean)", 11)]
		public double AvgY { get; init; }

		[LengthFeatureMember("Z (Mean)", 12)]
		public double AvgZ { get; init; }

		[LengthFeatureMember("Total (Mean)", 13)]
		public double AvgTotal { get; init; }

		[TimeFeatureMember("Time (Mean)", 14)]
		public double AvgTime { get; init; }

		[LengthFeatureMember("X (SD)", 15)]
		public double SDX { get; init; }

		[LengthFeatureMember("Y (SD)", 16)]
		public double SDY { get; init; }

		[LengthFeatureMember("Z (SD)", 17)]
		public double SDZ { get; init; }

		[LengthFeatureMember("Total (SD)", 18)]
		public double SDTotal { get; init; }

		[TimeFeatureMember("Time (SD)", 19)]
		public double SDTime { get; init; }
	}

	public class TrackedDisplacementAdvancedFeatureDescriptor : FeatureDescriptor<TrackedDisplacementAdvancedFeature>
	{
		public const string ID = "calnera.analysis.features.tracked.displacement-advanced";

		public override string Group => "Tracked Objects";

		public TrackedDisplacementAdvancedFeatureDescriptor()
			: base(ID, "Displacement to Prior (advanced)")
		{
			// This is set in the constructor body, so it applies after the base constructor has
			// received the ID and display name.
			Categories = [ "Advanced" ];
		}

		public override ObjectParts GetRequiredParts() => ObjectParts.Prior;

		public override bool IsObjectSupported(byte objectTypeID)
		{
			return objectTypeID == 10 || objectTypeID == 30;
		}

		public override TrackedDisplacementAdvancedFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
		{
			// get parent id
			var trackId = context.GetCommands().GetTrackParents(objectId).FirstOrDefault();

			// FirstOrDefault yields the default value when the object has no track parents, so
			// such objects get no feature. Only the first parent is used when there are several.
			if (trackId == default)
				return null;

			// build track graph
			var graph = TrackGraphLoader.Load(context, trackId);

			// A null graph from the loader also means no feature for this object, not an error.
			if (graph == null)
				return null;

			// calculate displacement
			return graph.CalculateDisplacementAdvanced(objectId);
		}
	}
}
