/*
 * Settings for the segmenter and the object modifier; they add the object name pattern. Defaults
 * have a null parameter list, so the runner executes the script directly.
 */
using System.Reflection;

using calnera.analysis.preferences;

namespace calnera.analysis.operations.python
{
	[Obfuscation( Exclude = true, ApplyToMembers = true )]
	class PythonSegmentationScriptingSettings : PythonScriptingSettings
	{
		public string ObjectNamePattern { get; set; }

		public static PythonSegmentationScriptingSettings CreateDefault()
		{
			return new PythonSegmentationScriptingSettings()
			{
				ScripFilePath = null,
				Parameters = null,
				ObjectNamePattern = AnalysisPreferences.Get().ObjectNamePattern
			};
		}
	}
}
