/*
 * Registers the filter operation's settings descriptor with the analysis UI. The plugin returns
 * itself for any extension point id, and its registration hook adds one
 * FilterOperationSettingsDescriptor.
 */
using analysis.operations.ui.filter2d.voxel;

using calnera.analysis.ui;
using calnera.browser.runtime;

namespace analysis.operations.ui.filter2d;

[PluginFeature(36)]
public class Filter2DUIPlugin : IPlugin, IAnalysisUIExtension
{
    #region IPlugin

    object calnera.browser.runtime.IPlugin.getExtensionObject(string extensionPointId)
    {
        return this;
    }

    #endregion

    #region IAnalysisUIExtension

    void IAnalysisUIExtension.RegisterAnalysisUIExtension(AnalysisUIRegistry registry)
    {
        registry.registerOperationSettings(new FilterOperationSettingsDescriptor());
    }

    #endregion
}
