/*
 * Entry point that hands out the same plugin instance for every extension point. It registers two
 * document-dependent actions with the action manager and five operation-settings descriptors with
 * the analysis UI registry, one of which is the object classification descriptor.
 */
using calnera.browser.runtime;
using calnera.analysis.classifier;
using calnera.analysis.ui.classifier.imageML;
using calnera.analysis.ui.classifier.imageML_deprecated;

namespace calnera.analysis.ui.classifier
{
    using calnera.analysis.ui.classifier.util;
    using calnera.analysis.ui.settings;

    [PluginFeature(calnera.browser.runtime.PluginRuntimeKeywords.AnalysisUIExtension)]
    public class Plugin : IPlugin, calnera.browser.IActionProvider, IAnalysisUIExtension
    {
        object IPlugin.getExtensionObject(string extensionPointId)
        {
            // The extension point id is ignored, so this one object serves as plugin, action
            // provider and analysis UI extension.
            return this;
        }

        public void registerActions(calnera.browser.ActionManager actionManager)
        {
            // Both actions share the DocumentAvailableActionEnabler, which ties their enabled
            // state to whether a document is available.
            actionManager.addAction(new OpenTrainingInPipeline(), new calnera.browser.DocumentAvailableActionEnabler());
            actionManager.addAction(new CloseMLTrainer(), new calnera.browser.DocumentAvailableActionEnabler());
        }

        public void RegisterAnalysisUIExtension(AnalysisUIRegistry registry)
        {
            registry.registerOperationSettings(new IlastikFilterControlDescriptor());
            registry.registerOperationSettings(new IlastikControlDescriptor());
            registry.registerOperationSettings(new MLFilterControlDescriptor());
            registry.registerOperationSettings(new MLSegmenterControlDescriptor());
            registry.registerOperationSettings(new ObjectClassificationControlDescriptor());
        }
    }
}
