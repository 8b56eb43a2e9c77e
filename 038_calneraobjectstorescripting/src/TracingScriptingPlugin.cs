/*
 * Registers the tracing wrapper types with the scripting host. The class is tagged with the
 * Tracing plugin feature, adds no extension types, and returns itself for every extension point,
 * like the object-store plugin does.
 */
using System;
using calnera.browser.runtime;
using TeltaTec.Scripting;
using calnera.objectstore.scripting.calnera_tracing;
using calnera.objectstore.scripting.calnera_objects;

namespace calnera.objectstore.scripting
{
	[PluginFeature(PluginFeatures.Tracing)]
	class TracingScriptingPlugin : IPlugin, IScriptingPlugin
	{
		public object getExtensionObject(string extensionPointId)
		{
			return this;
		}

		public Type[] GetScriptingExtensions()
		{
			return new Type[]
			{};
		}

		public Type[] GetScriptingTypes()
        {
            return new Type[]
            {
				typeof(AssemblyDescriptorForScripting_calnera_tracing),
				typeof(PyModule_calnera_tracing),
				typeof(ScriptTrace),
				typeof(ScriptTraceComparer)
            };
        }
	}
}
