/*
 * Registers three operation-settings descriptors with the analysis UI registry, and returns itself
 * for every extension point that is requested.
 */
using calnera.analysis.ui;
using calnera.browser.runtime;

namespace calnera.analysis.ui.dl;

[PluginFeature(PluginFeatureType.cDLOperations)]
public class AnalysisOperationsUIDLPlugin : IPlugin, IAnalysisUIExtension
{
    #region IPlugin
    /// <summary>
    /// The extensionPointId is ignored, so any id yields this same instance.
    /// </summary>
    object IPlugin.getExtensionObject(string extensionPointId)
    {
        return this;
    }
    #endregion
    #region IAnalysisUIExtension
    public void RegisterAnalysisUIExtension(AnalysisUIRegistry registry)
    {
        registry.registerOperationSettings(new DLImageToImageControlDescriptor());
        registry.registerOperationSettings(new DLSegmentationControlDescriptor());
        registry.registerOperationSettings(new CellposeControlDescriptor());
    }
    #endregion
}
