using System.Windows;

using calnera.browser.runtime;

using calnera.analysis;

namespace calnera.analysisoperations.labelimage
{
    /// <summary>
    /// Plugin for the label image export
    /// </summary>
    [PluginFeature(40)]
    public class ExportLabelImagePlugin : IPlugin, AnalysisExtensionProvider
    {
        /// <summary>
        /// Extend plugin
        /// </summary>
        /// <param name="extensionPointId">ID of the extension point</param>
        /// <returns>the extension implementation</returns>
        public object getExtensionObject(string extensionPointId)
        {
            // The plugin serves as its own extension object for every extension point id, which is
            // how the registry reaches RegisterAnalysisExtensions.
            return this;
        }
        /// <summary>
        /// Register the operation.
        /// </summary>
        /// <param name="analysisRegistry">the analysis registry</param>
        void AnalysisExtensionProvider.RegisterAnalysisExtensions(AnalysisExtensionRegistry analysisRegistry)
        {
            // Registering the type makes the operation available under the id given in its
            // Operation attribute.
            analysisRegistry.RegisterOperation(typeof(ExportLabelImageOperation));
        }
    }
}
