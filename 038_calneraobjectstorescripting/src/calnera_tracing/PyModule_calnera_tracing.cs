using TeltaTec.Scripting;

namespace calnera.objectstore.scripting.calnera_tracing
{
	/// <summary>
	/// The Python module of the trace comparison.
	/// </summary>
	[ScriptingModule("calnera_tracing")]
	[ScriptingDoc("This module compares traces of an object store.")]
	[ScriptingTypeScope(ScriptingTypeScope.FullAPI)]
	[ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
	internal class PyModule_calnera_tracing
	{
	}
}
