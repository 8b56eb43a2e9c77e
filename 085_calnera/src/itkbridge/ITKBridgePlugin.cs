using calnera.itkbridge;
using calnera.browser.runtime;

namespace calnera.itkbridge
{
  /// <summary>
  /// The main plugin. This class is the starting point of the plugin.
  /// </summary>
  /// <seealso cref="calnera.browser.runtime.IPlugin" />
  public class ITKBridgePlugin : IPlugin
  {
    #region IPlugin Members

    /// <summary>
    /// Returns the same extensions singleton for every extension point id; the id is ignored.
    /// </summary>
    public virtual object getExtensionObject(string extensionPointId)
    {
      return ITKBridgePluginExtensions.Instance;
    }
    #endregion
  }
}
