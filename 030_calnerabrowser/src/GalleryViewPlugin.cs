/*
 * Viewer plugin that returns the shared gallery extensions object for every extension point id.
 */
using calnera.browser.runtime;

namespace calnera.browser
{
    [PluginFeature(EPluginFeature.VIEWER)]
    public class GalleryViewPlugin : IPlugin
    {
		public virtual object getExtensionObject(string extensionPointId)
		{
			return GalleryViewPluginExtensions.Instance;
		}
    }
}
