/*
 * Reports a track's mean squared displacement along X, Y and Z and in total, as four area-valued
 * members, since squared distances carry squared length units. The descriptor accepts only track
 * objects and needs layout and spots. It hands the calculation to the loaded track graph and
 * returns null if no graph is available.
 */
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.graph;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public partial record TrackMeanSquaredDisplacementFeature : IFeature
{
	[AreaFeatureMember("X Displacement", 0)]
	public double X { get; init; }
	[AreaFeatureMember("Y Displacement", 1)]
	public double Y { get; init; }
	[AreaFeatureMember("Z Displacement", 2)]
	public double Z { get; init; }
	[AreaFeatureMember("Total Displacement", 3)]
	public double Total { get; init; }
}

public class TrackMeanSquaredDisplacementFeatureDescriptor
  : FeatureDescriptor<TrackMeanSquaredDisplacementFeature>
{
	public const string ID = "calnera.analysis.features.track.mean-squared-displacement";
	/// <summary>
	/// Unlike the lineage descriptors, this one sets no categories.
	/// </summary>
	public TrackMeanSquaredDisplacementFeatureDescriptor() : base(ID, "Track Mean Squared Displacement")
	{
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

	public override TrackMeanSquaredDisplacementFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
	{
		var graph = TrackGraphLoader.Load(context, objectId);

		if (graph is null)
			return null;

		return graph.CalculateMeanSquaredDisplacement();
	}
}
