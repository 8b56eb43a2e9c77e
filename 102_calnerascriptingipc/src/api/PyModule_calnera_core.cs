using TeltaTec.Scripting;

namespace calnera.scripting.ipc.api
{
	/// <summary>
	/// Registers the Python module that the core script-facing types (documents, image sets) are
	/// exposed in.
	/// </summary>
	[ScriptingModule("calnera_core")]
	[ScriptingDoc("This module provides access to the documents and image sets open in calnera.")]
	[ScriptingTypeScope(ScriptingTypeScope.FullAPI)]
	[ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
	internal class PyModule_calnera_core
	{
	}
}
