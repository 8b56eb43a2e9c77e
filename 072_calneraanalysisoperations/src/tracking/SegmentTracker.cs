/*
 * Maps motion types to and from their display names and holds the tracking settings that are
 * serialized with JSON. LongName and FromLongName use the same three constants, so a name written
 * by one is read back to the same type by the other. Unknown input becomes an empty string when
 * writing and BrownianMotion when reading. CreateDefault fills every field and reads the object
 * name pattern from the analysis preferences each time it is called.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using calnera.analysis.utils;
using calnera.units;
using System.Reflection;
using calnera.analysis.preferences;

namespace calnera.analysisoperations.tracking
{
	public static class MotionTypeExtensions
	{
		const string BrownianMotion = "Brownian Motion (Centroid)";
		const string LinearRegression = "Linear Regression (Centroid)";
		const string ConalAngle = "Conal Angle (Centroid)";

		public static string LongName(this MotionType type)
		{
			switch(type)
			{
				case MotionType.BrownianMotion: return BrownianMotion;
				case MotionType.ConalAngle: return ConalAngle;
				case MotionType.LinearRegression: return LinearRegression;
				// Any motion type outside the three named cases gives an empty string, which
				// FromLongName reads back as BrownianMotion.
				default: return string.Empty;
			}
		}

		public static MotionType FromLongName(string longName)
		{
			switch(longName)
			{
				case BrownianMotion: return MotionType.BrownianMotion;
				case LinearRegression: return MotionType.LinearRegression;
				case ConalAngle: return MotionType.ConalAngle;
				// An unrecognized or null name falls back to BrownianMotion, so reading a stored
				// name always produces a valid motion type.
				default: return MotionType.BrownianMotion;
			}
		}
	}

	[Obfuscation(Feature = "properties renaming", Exclude = true)]
	public class SegmentTrackerSettings
	{
		/// <summary>
		/// The converter writes the enum member's name as text instead of its numeric value.
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public MotionType MotionType;

		public double MaxDistance;
		public bool ComputeMaxDistance;

		public double MaxAngle;

		public int MaxTimePoints;

		public bool AllowFusions;
		public bool AllowDivisions;
		public int MinFusionTime;
		public bool LimitFusions;
		public int MaxFusions;
		public bool LimitDivisions;
		public int MaxDivisions;

		[JsonConverter(typeof(StringEnumConverter))]
		public CentroidStyle Centroid;
		public int Channel;
		public bool UseBoundingBoxForFeatures;

		public SimilarityFeatureReference[] SimilarityFeatures;

		public int MaxTimeGap;

		public bool DeleteZeroTracks;

		public string ObjectNamePattern;

		public static int DefaultMinFusionTime => 0;

		public static int DefaultMaxTimeGap => 0;

		public static Length DefaultMaxDistance => Length.Micrometers(100);

		public static double DefaultMaxAngle => 60.0;

		public static SegmentTrackerSettings CreateDefault()
		{
			return new SegmentTrackerSettings
			{
				MotionType = MotionType.BrownianMotion,
				MaxDistance = DefaultMaxDistance.Value,
				ComputeMaxDistance = false,
				MaxAngle = DefaultMaxAngle,
				MaxTimePoints = 1,
				AllowFusions = false,
				AllowDivisions = false,
				MinFusionTime = DefaultMinFusionTime,
				LimitFusions = true,
				LimitDivisions = true,
				MaxFusions = 2,
				MaxDivisions = 2,
				Centroid = CentroidStyle.Geometric,
				Channel = 0,
				UseBoundingBoxForFeatures = false,
				MaxTimeGap = DefaultMaxTimeGap,
				DeleteZeroTracks = true,
				SimilarityFeatures = null,
				ObjectNamePattern = AnalysisPreferences.Get().ObjectNamePattern
			};
		}
	}
}
