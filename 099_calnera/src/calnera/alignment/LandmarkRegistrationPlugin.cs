/*
 * Plugin entry point whose getExtensionObject returns the same shared extensions instance for
 * every extension point id.
 */
namespace calnera.alignment
{
    public class LandmarkRegistrationPlugin : calnera.browser.runtime.IPlugin
    {
        public virtual object getExtensionObject(string extensionPointId)
        {
            return LandmarkRegistrationPluginExtensions.Instance;
        }
    }
}
