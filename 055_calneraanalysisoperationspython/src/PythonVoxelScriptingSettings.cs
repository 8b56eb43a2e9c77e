/*
 * Settings for voxel scripting, which add an output mode, an output file path and a flag for
 * creating new channels. The default writes to a temporary document and creates new channels.
 */
using calnera.analysis.core;

using Newtonsoft.Json;

using System.Reflection;

using Newtonsoft.Json.Converters;

namespace calnera.analysis.operations.python
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
	class PythonVoxelScriptingSettings : PythonScriptingSettings
	{
		/// <summary>
		/// StringEnumConverter writes the enum by name in the JSON rather than as a number.
		/// </summary>
		[JsonConverter( typeof( StringEnumConverter ) )]
		public VoxelOperationOutputMode OutputMode;
		public string OutputFilePath;
		public bool CreateNewChannels;

		public static PythonVoxelScriptingSettings CreateDefault()
		{
			return new PythonVoxelScriptingSettings()
			{
				ScripFilePath = null,
				Parameters = null,
				OutputFilePath = null,
				OutputMode = VoxelOperationOutputMode.TempDocument,
				CreateNewChannels = true
			};
		}


    }
}
