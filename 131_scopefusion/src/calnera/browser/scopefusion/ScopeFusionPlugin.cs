using calnera.browser.runtime;

namespace calnera.browser.scopefusion
{
    /// <summary>
    /// Registers the "Volume Fusion..." action (Data/Transform), enabled while a document is open.
    /// </summary>
    [PluginFeature(PluginFeatures.APP_IMAGE)]
    public class ScopeFusionPlugin : IPlugin, IActionProvider
    {
        object IPlugin.getExtensionObject(string extensionPointId)
        {
            return this;
        }

        void IActionProvider.registerActions(ActionManager actionManager)
        {
            actionManager.addAction(new OpenScopeFusionAction(), new DocumentAvailableActionEnabler());
        }
    }
}
