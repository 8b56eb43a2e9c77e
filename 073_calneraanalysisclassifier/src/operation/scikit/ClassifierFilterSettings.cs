/*
 * Holds the settings for a classifier filter operation. Newtonsoft.Json serializes them, and
 * OutputMode is written by its enum name. CreateDefault gives the starting values.
 */
using calnera.analysis.classifier.runner;
using calnera.analysis.core;
using calnera.analysis.imageProcessing;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.segmentation;
// using calnera.analysis.segmentation.regionPublishers;
using calnera.processing.execution;
// using calnera.TeltaTecCS;
using Newtonsoft.Json;

namespace calnera.analysis.classifier.operation.scikit
{
	[System.Reflection.Obfuscation]
	public class ClassifierFilterSettings : BaseClassifierSettings
	{
		/// <summary>
		/// CreateDefault sets this to -1.
		/// </summary>
		public int ExportClass { get; set; }
		/// <summary>
		/// Writes OutputMode to JSON as its name, such as TempDocument, not as its number.
		/// </summary>
		[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
		public VoxelOperationOutputMode OutputMode { get; set; }
		public string OutputFilePath{ get; set; }
		public bool CreateNewChannels { get; set; }

		/// <summary>
		/// Returns an instance with no output file path, set to write to a temporary document and
		/// create new channels.
		/// </summary>
		public static ClassifierFilterSettings CreateDefault()
		{
			return new ClassifierFilterSettings()
			{
				ExportClass = -1,
				OutputFilePath = null,
				OutputMode = VoxelOperationOutputMode.TempDocument,
				CreateNewChannels = true,
			};
		}
	}

}
