/*
 * Carries the watershed operation's settings as JSON, with connectivity written as its enum name.
 * CreateDefault takes the name pattern, connectivity and hole handling from the analysis
 * preferences and fixes every other value.
 */
using calnera.analysis.preferences;
using calnera.analysis.segmentation;
using calnera.analysis.utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Reflection;

namespace calnera.analysis.segmentation.operations
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	internal class SimpleWatershedOperationSettings
	{
		public string ObjectNamePattern;

		[JsonConverter(typeof(StringEnumConverter))]
		public ConnectivityType Connectivity;

		public bool PerformPlaneWise;

		public bool AllowHoles;

		public bool ObjectBased { get; set; }

		public bool BrightObjects { get; set; }

		public double Threshold { get; set; }

		public double MaximumDistance { get; set; }

		public double Level { get; set; }

		/// <summary>
		/// MaximumDistance defaults to 63.5 here, while the labeler's constructor uses 63. Settings
		/// built from these defaults therefore give a diameter of 127 rather than 126.
		/// </summary>
		public static SimpleWatershedOperationSettings CreateDefault()
		{
			AnalysisPreferences analysisPreferences = AnalysisPreferences.Get();
			return new SimpleWatershedOperationSettings
			{
				ObjectNamePattern = analysisPreferences.ObjectNamePattern,
				Connectivity = analysisPreferences.Connectivity,
				PerformPlaneWise = false,
				AllowHoles = analysisPreferences.AllowHoles,
				ObjectBased = false,
				BrightObjects = true,
				MaximumDistance = 63.5,
				Threshold = 128.0,
				Level = SplitSensitivityConverter.ToLevel(0.5, 25.0)
			};
		}
	}
}
