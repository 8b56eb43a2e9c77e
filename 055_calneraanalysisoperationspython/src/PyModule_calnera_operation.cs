using TeltaTec.Scripting;

namespace calnera.analysis.operations.python
{
	/// <summary>
	/// The Python module of the pipeline operation API: the context a Python operation runs in,
	/// its operation and its input and output storages.
	/// </summary>
	[ScriptingModule("calnera_operation")]
	[ScriptingDoc("This module provides access to the context, the inputs and the outputs of a Python operation of an analysis pipeline.")]
	[ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
	internal class PyModule_calnera_operation
	{
	}
}
