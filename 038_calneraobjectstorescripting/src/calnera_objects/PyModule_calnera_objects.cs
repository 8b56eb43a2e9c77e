using TeltaTec.Scripting;

namespace calnera.objectstore.scripting.calnera_objects
{
	/// <summary>
	/// The Python module of the object store types: stores, stored objects, features and their
	/// descriptors, styles and tracks.
	/// </summary>
	[ScriptingModule("calnera_objects")]
	[ScriptingDoc("This module provides access to the objects of a document's object stores, their features, styles and tracks.")]
	[ScriptingTypeScope(ScriptingTypeScope.FullAPI)]
	[ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
	internal class PyModule_calnera_objects
	{
	}
}
