/*
 * Plugin entry point that returns the one shared TileSorterPluginExtensions object for every
 * extension point id.
 */
namespace calnera.browser
{
[runtime.PluginFeature(20)]
public class TileSorterPlugin : calnera.browser.runtime.IPlugin
  {
    public virtual object getExtensionObject(string extensionPointId)
    {
      return (object) TileSorterPluginExtensions.Instance;
    }
  }
}
