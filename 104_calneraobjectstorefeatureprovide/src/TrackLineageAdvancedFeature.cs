/*
 * Describes an advanced lineage feature for track objects: the record holds five integer counts,
 * and the descriptor accepts only tracks, asks for layout and spots, and builds the record by
 * loading the track graph and having it calculate the advanced lineage. When no graph loads, no
 * feature is produced.
 */
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.graph;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public partial record TrackLineageAdvancedFeature : IFeature
{
	/// <summary>
	/// The second attribute argument numbers the members in display order from 0, here through 4.
	/// </summary>
	[UnitlessFeatureMember("# Divisions", 0, ValueDataType.Integer)]
	public int Splits { get; init; }
	[UnitlessFeatureMember("# Fusions", 1, ValueDataType.Integer)]
	public int Merges { get; init; }
	[UnitlessFeatureMember("# Generations", 2, ValueDataType.Integer)]
	public int Generations { get; init; }
	[UnitlessFeatureMember("# Branches (initial)", 3, ValueDataType.Integer)]
	public int Roots { get; init; }
	[UnitlessFeatureMember("# Branches (final)", 4, ValueDataType.Integer)]
	public int Leaves { get; init; }
}

public class TrackLineageAdvancedFeatureDescriptor
  : FeatureDescriptor<TrackLineageAdvancedFeature>
{
	public const string ID = "calnera.analysis.features.track.lineage-advanced";
	public TrackLineageAdvancedFeatureDescriptor() : base(ID, "Track Lineage (advanced)")
	{
		// Besides the shared lineage category, an extra "Advanced" category sets this apart from
		// the basic lineage descriptor.
		Categories = [nameof(FeatureDescriptorCategories.Lineage), "Advanced"];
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

	public override TrackLineageAdvancedFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
	{
		var graph = TrackGraphLoader.Load(context, objectId);

		// A null graph yields null instead of a record of zero counts.
		if (graph is null)
			return null;

		return graph.CalculateLineageAdvanced();
	}
}
