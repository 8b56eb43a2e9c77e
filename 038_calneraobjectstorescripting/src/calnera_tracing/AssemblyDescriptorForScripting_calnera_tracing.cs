/*
 * Describes the calnera_tracing module to the scripting host by pointing it at the module's
 * embedded Python resources. It declares no mappings, whitelist entries or abstract types and
 * returns null for each. It carries the same two scope attributes as the objects descriptor.
 */
using System;
using TeltaTec.Scripting;

namespace calnera.objectstore.scripting.calnera_tracing
{
	[ScriptingTypeScopeAttribute(ScriptingTypeScope.FullAPI)]
	[ScriptingTypeScopeAttribute(ScriptingTypeScope.OperationAPI)]
	internal class AssemblyDescriptorForScripting_calnera_tracing : IScriptingAssemblyDescriptor
	{
		/// <summary>
		/// Resource namespace holding the embedded Python files for the calnera_tracing module.
		/// </summary>
		public string LocationOfEmbeddedPyFiles
        {
            get { return "calnera.objectstore.scripting.calnera_tracing"; }
        }

		public MappedDotNetTypeToPythonDataClass[] Mappings
		{
			get { return null; }
		}
		
		public ScriptingTypeWhiteListEntry[] ObjectWhiteList
        {
        	get { return null; }
        }
		
		public Type[] KnownAbstractTypes
        {
			get { return null; }
        }
	}
}
