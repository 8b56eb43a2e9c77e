using System.Collections.Generic;
using System.Reflection;

namespace calnera.analysis.operations.python
{
    /// <summary>
    /// Base of the persisted script settings: the script file path and parameter list, both
    /// serialized to JSON.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
	abstract class PythonScriptingSettings
    {
		public string ScripFilePath { get; set; }
		public List<ParameterDefinition> Parameters { get; set; }
    }
}
