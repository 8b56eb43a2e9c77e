namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    /// <summary>
    /// This is a pretty cheesy but simple way of non-event driven notification
    /// of connection status changes.
    /// </summary>
    public interface IPlatformObserver
    {
        /// <summary>
        /// Callers report connection changes directly. WhenPlatformConnectedChanged relays them.
        /// </summary>
        void NotifyConnected(bool connected);

        System.IObservable<bool> WhenPlatformConnectedChanged { get; }
    }
}
