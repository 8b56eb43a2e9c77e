/*
 * Tells the scripting host where the calnera_objects module's embedded Python sources live, how
 * PyStyleRule maps to a Python data class, and which extra members of PyFeature and PySegment
 * scripts may call. The class carries both the full and the operation API scope attributes.
 */
using System;
using TeltaTec.Scripting;

namespace calnera.objectstore.scripting.calnera_objects
{
	/// <summary>
	/// Describes the calnera_objects module, its embedded Python sources, and how data classes map
	/// between Python and .NET.
	/// </summary>
	[ScriptingTypeScopeAttribute(ScriptingTypeScope.FullAPI)]
	[ScriptingTypeScopeAttribute(ScriptingTypeScope.OperationAPI)]
	internal class AssemblyDescriptorForScripting_calnera_objects : IScriptingAssemblyDescriptor
	{
		public string LocationOfEmbeddedPyFiles
        {
            get { return "calnera.objectstore.scripting.calnera_objects"; }
        }

		/// <summary>
		/// Each tuple pairs a .NET member name with its Python field name; for example, TagName
		/// becomes tag.
		/// </summary>
		public MappedDotNetTypeToPythonDataClass[] Mappings
		{
			get
			{
				return new MappedDotNetTypeToPythonDataClass[]
				{
					new MappedDotNetTypeToPythonDataClass(typeof(PyStyleRule), "calnera_objects.StyleRule",
					                                      Tuple.Create("Id", "id"),
					                                      Tuple.Create("Order", "order"),
					                                      Tuple.Create("TagName", "tag"),
					                                      Tuple.Create("Style", "style"))
				};
			}
		}
		
		/// <summary>
		/// Each entry pairs a type's full name with a member name. Most entries are
		/// dictionary-style accessors on PyFeature, plus get_mask on PySegment.
		/// </summary>
		public ScriptingTypeWhiteListEntry[] ObjectWhiteList
        {
        	get
        	{
        		return new ScriptingTypeWhiteListEntry[] 
        		{
					new ScriptingTypeWhiteListEntry(typeof(PyFeature).FullName, "__setitem__"),
					new ScriptingTypeWhiteListEntry(typeof(PyFeature).FullName, "__getitem__"),
					new ScriptingTypeWhiteListEntry(typeof(PyFeature).FullName, "get"),
					new ScriptingTypeWhiteListEntry(typeof(PyFeature).FullName, "values"),
					new ScriptingTypeWhiteListEntry(typeof(PyFeature).FullName, "items"),
					new ScriptingTypeWhiteListEntry(typeof(PySegment).FullName, "get_mask"),
					new ScriptingTypeWhiteListEntry(typeof(PyFeature).FullName, "set_value"),
					new ScriptingTypeWhiteListEntry(typeof(PyFeature).FullName, "get_value"),
					new ScriptingTypeWhiteListEntry(typeof(PyFeature).FullName, "get_values"),
				};
        	}
        }
		
		/// <summary>
		/// Returns null rather than an empty array, declaring no abstract types.
		/// </summary>
		public Type[] KnownAbstractTypes
        {
			get { return null; }
        }
	}
}
