/*
 * The tracking counterpart of the tracing plugin, tagged with the Tracking feature. It exposes
 * only the track and track-section wrapper types and no extensions.
 */
using System;
using calnera.browser.runtime;
using TeltaTec.Scripting;
using calnera.objectstore.scripting.calnera_objects;

namespace calnera.objectstore.scripting
{
	[PluginFeature(PluginFeatures.Tracking)]
	class TrackingScriptingPlugin : IPlugin, IScriptingPlugin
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
				typeof(ScriptTrack),
				typeof(ScriptTrackSection),
            };
        }
	}
}
