using TeltaTec.Scripting;

namespace calnera.analysis.operations.python
{
	/// <summary>
	/// The Python module scripts declare their operation parameters with (add_calnera_parameters,
	/// written in _pyOperations/api/calnera_parameter).
	/// </summary>
	[ScriptingModule("calnera_parameter")]
	[ScriptingDoc("This module provides the decorator Python operation scripts declare their parameters with.")]
	[ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
	internal class PyModule_calnera_parameter
	{
	}
}
