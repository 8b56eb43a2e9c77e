/*
 * Connects the filter operations to the host: the same object is returned for any extension point,
 * and the analysis registry it receives is handed to FilterOperationDescriptor.RegisterAll.
 */
using calnera.analysis;
using calnera.browser.runtime;

namespace analysisoperations.filter2d
{
    public class AnalysisOperationsPlugin : IPlugin, AnalysisExtensionProvider
    {
        #region IPlugin Members

        /// <summary>
        /// The extension point id is ignored, so this instance answers every request.
        /// </summary>
        object IPlugin.getExtensionObject(string extensionPointId)
        {
            return this;
        }

        #endregion IPlugin Members

        #region AnalysisExtensionProvider Members

        void AnalysisExtensionProvider.RegisterAnalysisExtensions(AnalysisExtensionRegistry analysisRegistry)
        {
            FilterOperationDescriptor.RegisterAll(analysisRegistry);
        }

        #endregion AnalysisExtensionProvider Members
    };
}
