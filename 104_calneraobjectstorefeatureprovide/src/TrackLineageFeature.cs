/*
 * Basic counterpart of the advanced lineage feature: it reports three counts (divisions,
 * generations, branches) for track objects. It uses the same load-graph-then-calculate path and
 * returns null when the graph cannot be loaded.
 */
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.graph;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public partial record TrackLineageFeature : IFeature
{
	[UnitlessFeatureMember("# Divisions", 0, ValueDataType.Integer)]
	public int Splits { get; init; }
	[UnitlessFeatureMember("# Generations", 1, ValueDataType.Integer)]
	public int Generations { get; init; }
	[UnitlessFeatureMember("# Branches", 2, ValueDataType.Integer)]
	public int Leaves { get; init; }
}

public class TrackLineageFeatureDescriptor
  : FeatureDescriptor<TrackLineageFeature>
{
	public const string ID = "calnera.analysis.features.track.lineage";
	public TrackLineageFeatureDescriptor() : base(ID, "Track Lineage")
	{
		// Only the lineage category is set, without the "Advanced" one.
		Categories = [nameof(FeatureDescriptorCategories.Lineage)];
	}
	public override string Group
	  => "Tracks";

	public override ObjectParts GetRequiredParts()
	  => ObjectParts.Layout | ObjectParts.Spots;

	public override bool IsObjectSupported(byte objectTypeID)
	{
		// supported by tracks
		if (objectTypeID == (byte)ObjectTypes.Track)
			return true;

		// not supported
		return false;
   }

	public override TrackLineageFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
	{
		// The property pattern null-checks and binds the loaded graph in one step.
		if (TrackGraphLoader.Load(context, objectId) is not { } graph)
			return null;

		return graph.CalculateLineage();
	}
}
