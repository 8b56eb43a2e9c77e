/*
 * Plugin that registers the tracing preference page and returns itself for any extension point id.
 */
using calnera.browser;
using calnera.browser.runtime;
using calnera.objectstoreui.traces.preferences;

namespace calnera.objectstoreui.traces
{
    [PluginFeature(20)]
    class TracesPreferencePlugin : IPlugin, IPreferencePageProvider
    {
        object IPlugin.getExtensionObject(string extensionPointId)
        {
            return this;
        }

        void IPreferencePageProvider.registerPreferencePages(PreferencePageRegistry registry)
        {
            registry.registerPreferencePage(new TracingPreferencePage());
        }
    }
}
