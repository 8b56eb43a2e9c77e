/*
 * Counts a track's spots per layout section without building a graph. The descriptor fetches the
 * track object and its layout, then walks each section. It fills the record with the total spot
 * count, the number of non-empty sections and the smallest and largest section size. The mean is
 * derived on read.
 */
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public partial record TrackSegmentCountFeature : IFeature
{
	[UnitlessFeatureMember("# Segments", 0, ValueDataType.Integer)]
	public int Segments { get; init; }
	[UnitlessFeatureMember("# Sections", 1, ValueDataType.Integer)]
	public int Sections { get; init; }
	[UnitlessFeatureMember("Min/Section", 2, ValueDataType.Integer)]
	public int Min { get; init; }
	[UnitlessFeatureMember("Max/Section", 3, ValueDataType.Integer)]
	public int Max { get; init; }

	/// <summary>
	/// The zero check keeps a track with no spots at 0 instead of NaN; sections of 3, 0 and 5 spots
	/// give 8 / 2 = 4.
	/// </summary>
	[UnitlessFeatureMember("Mean/Section", 4, ValueDataType.Double)]
	public double Avg
		=> Sections == 0 ? 0 : (double)Segments / Sections;
}

public class TrackSegmentCountFeatureDescriptor
  : FeatureDescriptor<TrackSegmentCountFeature>
{
	public const string ID = "calnera.analysis.features.track.segment-count";
	public TrackSegmentCountFeatureDescriptor() : base(ID, "Segment Count")
	{
	}
	public override string Group
	  => "Tracks";

	public override ObjectParts GetRequiredParts()
	  => ObjectParts.Layout;

	public override bool IsObjectSupported(byte objectTypeID)
	{
		// supported by tracks
		if (objectTypeID == (byte)ObjectTypes.Track)
			return true;

		// not supported
		return false;
   }

	public override TrackSegmentCountFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
	{
		if (context is null || objectId == 0)
			return null;

		if (context.GetObject(objectId) is not TrackObject obj)
			return null;

		// Uses the layout already on the object, else fetches it through the context commands.
		if ((obj.Layout ?? context.GetCommands().GetTrackLayout(objectId)) is not { } layout)
			return null;

		// Stores the layout on the object and links it back to the track, so a later call finds it
		// without fetching.
		obj.Layout = layout;
		layout.Track = obj;

		int cSegments = 0;
		int cSections = 0;
		// The minimum starts at int.MaxValue so the first non-empty section sets it.
		int cMin = int.MaxValue;
		int cMax = 0;

		foreach (var section in layout.Sections)
		{
			var l = section.Spots.Length;
			// Empty sections are skipped, so they change neither the section count nor the
			// minimum.
			if (l == 0)
				continue;

			++cSections;
			cSegments += l;
			if (l < cMin)
				cMin = l;
			if (l > cMax)
				cMax = l;
		}

		// Without this reset, a track with no non-empty sections would report int.MaxValue as its
		// minimum.
		if (cSections == 0)
			cMin = 0;

		var ret = new TrackSegmentCountFeature()
		{
			Segments = cSegments,
			Sections = cSections,
			Min = cMin,
			Max = cMax,
		};
		return ret;
	}
}
