/*
 * Registers the intensity profiler as a browser plugin whose action provider adds the profiler
 * action, paired with a DocumentAvailableActionEnabler.
 */
using calnera.browser.runtime;
using calnera.browser;

namespace calnera.IntensityProfiler
{
    [PluginFeature(20)]
    public class IntensityProfilerPlugin : IPlugin, IActionProvider
    {
        object IPlugin.getExtensionObject(string extensionPointId)
        {
            // Returns itself for every extension point id.
            return this;
        }

        void IActionProvider.registerActions(ActionManager actionManager)
        {
            actionManager.addAction(new IntensityProfilerAction(), new DocumentAvailableActionEnabler());
        }
        
    }
}
