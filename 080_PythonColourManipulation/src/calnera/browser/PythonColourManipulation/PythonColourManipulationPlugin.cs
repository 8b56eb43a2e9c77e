/*
 * Registers the colour scripting API with the host. ImageSet and App get added methods, and the
 * standalone colour classes are listed as scripting types.
 */
using calnera.browser.runtime;
using TeltaTec.Scripting;
using System;

namespace calnera.browser.PythonColourManipulation
{
    public class PythonColourManipulationPlugin : IPlugin, IScriptingPlugin
    {
        public object getExtensionObject(string extensionPointId)
        {
            // The extension point id is not examined; the plugin itself is returned for every id.
            return this;
        }

        public Type[] GetScriptingExtensions()
        {
            return new []{typeof(ImageSetExtension), typeof(AppExtension)};
        }

        public Type[] GetScriptingTypes()
        {
            // PyModule_calnera_color is registered together with the standalone classes exposed
            // to scripts.
            return new []{typeof(PyModule_calnera_color), typeof(PyGradientRegistry), typeof(PyColorGradient), typeof(PyHistogram), typeof(PyColorSettings)};
        }
    }
}
