/*
 * Registers the object-store scripting support with the plugin host. The plugin returns itself for
 * every extension point, then reports one extension type and the list of wrapper types the
 * scripting layer exposes. Both lists come from explicitly implemented IScriptingPlugin members,
 * so callers reach them only through that interface.
 */
using System;
using calnera.browser.runtime;
using TeltaTec.Scripting;

namespace calnera.objectstore.scripting
{
	public class ObjectStoreScriptingPlugin : IPlugin, IScriptingPlugin
	{
		/// <summary>
		/// Ignores extensionPointId and returns the same instance for every id, so one object
		/// answers both IPlugin and IScriptingPlugin lookups.
		/// </summary>
		public object getExtensionObject(string extensionPointId)
		{
			return this;
		}

		#region IScriptingPlugin Members
		
		/// <summary>
		/// DocumentExtension is the only extension type this plugin contributes.
		/// </summary>
		Type[] IScriptingPlugin.GetScriptingExtensions()
		{
			return new Type[]
			       	{
			       		typeof(DocumentExtension),
			       	};
		}

		/// <summary>
		/// Each wrapper type that scripts should reach is named here. PyStore needs no namespace
		/// prefix because it sits in this file's namespace.
		/// </summary>
		Type[] IScriptingPlugin.GetScriptingTypes()
		{
			//NOTE: update this list of types to have the scripting module work!
			return new Type[]
			       	{
			       		typeof(calnera.objectstore.scripting.calnera_objects.AssemblyDescriptorForScripting_calnera_objects),
			       		typeof(calnera.objectstore.scripting.calnera_objects.PyModule_calnera_objects),
			       		typeof(PyStore),
			       		typeof(calnera.objectstore.scripting.calnera_objects.PyStorageObject),
			       		typeof(calnera.objectstore.scripting.calnera_objects.PyGroup),
			       		typeof(calnera.objectstore.scripting.calnera_objects.PyMarker),
			       		typeof(calnera.objectstore.scripting.calnera_objects.PyRegion),
			       		typeof(calnera.objectstore.scripting.calnera_objects.PyRegionMask),
			       		typeof(calnera.objectstore.scripting.calnera_objects.PySegment),
			       		typeof(calnera.objectstore.scripting.calnera_objects.PyPolyline),
			       		typeof(calnera.objectstore.scripting.calnera_objects.PyPolygon),
			       		typeof(calnera.objectstore.scripting.calnera_objects.PyIsoSurface),
			       		typeof(calnera.objectstore.scripting.calnera_objects.PyValueType),
			       		typeof(calnera.objectstore.scripting.calnera_objects.PyUnitType),
			       		typeof(calnera.objectstore.scripting.calnera_objects.PyFeature),
			       		typeof(calnera.objectstore.scripting.calnera_objects.PyFeatureDescriptor),
			       		typeof(calnera.objectstore.scripting.calnera_objects.PyValueDescriptor),
					};
		}

		#endregion
	}
}
