/*
 * Describes the viewer's scripting assembly to the scripting framework: it declares no abstract
 * types and no Python data-class mappings, whitelists one member, and points the lookup of
 * embedded Python files at this class's namespace.
 */
using TeltaTec.Scripting;
using System;

namespace calnera.eveviewer.scripting
{
    /// <summary>
	/// Describes the viewer's scripting assembly and the members that scripts may access.
	/// </summary>
	[ScriptingTypeScope(ScriptingTypeScope.Framework)]
    internal class CalneraAssemblyDescriptor : IScriptingAssemblyDescriptor
    {
        public Type[] KnownAbstractTypes
        {
			get { return null; }
        }

        public MappedDotNetTypeToPythonDataClass[] Mappings
        {
			get { return null; }
        }

        public ScriptingTypeWhiteListEntry[] ObjectWhiteList
        {
			get
            {
				// A new array is built on each read, and its single entry admits
				// get_lighting_properties on PyViewer4D.
				return new ScriptingTypeWhiteListEntry[]
                {
					new ScriptingTypeWhiteListEntry(typeof(PyViewer4D).FullName, "get_lighting_properties"),
                };
            }
        }

        public string LocationOfEmbeddedPyFiles
        {
			get { return typeof(CalneraAssemblyDescriptor).Namespace; }
        }

    }
}
