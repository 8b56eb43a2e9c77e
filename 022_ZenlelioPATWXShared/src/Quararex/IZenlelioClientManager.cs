namespace Zenlelio.PA.TWX.Shared.Quararex
{
  using Zenlelio.PA.Shared.Resources;

  /// <summary>
  /// Exposes the basic management capabilities for objects of type <see cref="ZenlelioClient"/>.
  /// Similar to a singleton implementation, with that you can get and set an instance of 
  /// a zenlelio client. It is also possible to detect the already created instance first before setting
  /// a new one.
  /// </summary>
  public interface IZenlelioClientManager
  {
    /// <summary>
    /// Returns an already established <see cref="ZenlelioClient"/> instance.
    /// </summary>
    /// <exception cref="System.ArgumentNullException">If a client was not previously set. Use <see cref="SetClient(ZenlelioClient)"/> method first.</exception>
    ZenlelioClient GetClient();

    /// <summary>
    /// Sets a <see cref="ZenlelioClient"/> instance to be utilized by the instance implementing this interface.
    /// </summary>
    /// <param name="client">The zenlelio client instance.</param>
    /// <exception cref="System.ArgumentNullException">If <paramref name="client"/> is null.</exception>
    void SetClient(ZenlelioClient client);
  }
}
