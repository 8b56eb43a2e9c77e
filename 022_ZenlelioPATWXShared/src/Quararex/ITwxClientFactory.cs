namespace Zenlelio.PA.TWX.Shared.Quararex
{
  /// <summary>
  /// Exposes methods managing the ZenlelioClient creation.
  /// </summary>
  public interface ITwxClientFactory
  {
    /// <summary>
    /// Initializes a new ZenlelioClient instance.
    /// </summary>
    /// <param name="configFile">The path to the config file.</param>
    /// <param name="appSettings">The app settings instance to be used.</param>
    /// <returns>The zenlelio client instance.</returns>
    ZenlelioClient InitializeClient(string configFile, AppSettings appSettings);
  }
}
