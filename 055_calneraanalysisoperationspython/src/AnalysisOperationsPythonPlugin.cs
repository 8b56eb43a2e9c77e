using System;

using calnera.analysis.design;

using TeltaTec.Scripting;
using calnera.browser.runtime;

namespace calnera.analysis.operations.python
{
	/// <summary>
	/// Registers this type both as the plug-in entry and as the provider of analysis extensions and
	/// scripting types.
	/// </summary>
	[PluginFeature("7a02d4f5-c063-4ce9-8821-970549f74465", "Analysis Operations (Python)", "Operations for storage and image analysis scripting based on python", "4.6.0",FeatureAttribute.IA_BROWSER_FEATURE)]
	public class AnalysisOperationsPythonPlugin : IPlugin, AnalysisExtensionProvider, IScriptingPlugin
	{
		/// <summary>
		/// The same instance serves every extension point, whatever id is asked for.
		/// </summary>
		public object getExtensionObject(string extensionPointId)
		{
			return this;
		}

        public Type[] GetScriptingExtensions()
		{
            // Null means no extension types are contributed; callers must accept null rather than
            // an empty array.
            return null; // the Python scripting interface does not allow to be extended (of course you can provide additional fuctions)!
		}

        /// <summary>
        /// Provides the types that make up the scripting context of the plug-in for Python scripting.
        /// </summary>
        /// <returns>A list of specific scripting interfaces making the scripting context for the plug-in smaller.</returns>
        public Type[] GetScriptingTypes()
        {
            // Only these types are exposed to scripts, which keeps the scripting context of the
            // plug-in small.
            return new Type[] {
				typeof(PyModule_calnera_operation),
                typeof(PyModule_calnera_parameter),
                typeof(PyOperationContext),
                typeof(PyOperation),
                typeof(PyVoxelStorage),
                typeof(PyObjectStorage),
                typeof(PySegmentBuilder),
                typeof(ManualCodeForOperatorAPI),
            };
        }

        /// <summary>
        /// Each operation type is wrapped in a Python descriptor, which throws if the type is not
        /// an Operation implementing IPythonScriptingOperation.
        /// </summary>
        void AnalysisExtensionProvider.RegisterAnalysisExtensions(AnalysisExtensionRegistry analysisRegistry)
		{
			// VOXEL OPERATIONS
			analysisRegistry.RegisterOperation(PythonScriptingOperationDescriptor.CreateFromType(typeof(PythonVoxelScriptingOperation)));
            // SEGMENTATION OPERATIONS
            analysisRegistry.RegisterOperation(PythonScriptingOperationDescriptor.CreateFromType(typeof(PythonSegmentationScriptingOperation)));
			// OBJECT MODIFICATION OPERATIONS
            analysisRegistry.RegisterOperation(PythonScriptingOperationDescriptor.CreateFromType(typeof(PythonObjectModificationScriptingOperation)));
		}
	}
}
