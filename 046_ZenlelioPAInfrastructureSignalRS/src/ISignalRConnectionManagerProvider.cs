using Microsoft.AspNet.SignalR.Infrastructure;

namespace Zenlelio.PA.Infrastructure.SignalR.Server
{
    /// <summary>
    /// Abstraction for SignalR parts we need to control
    /// </summary>
    public interface ISignalRConnectionManagerProvider
    {
        /// <summary>
        /// Provides access to SignalR connection manager
        /// </summary>
        /// <returns>Returns the <see cref="IConnectionManager"/> instance of type <see cref="IConnectionManager"/></returns>
        IConnectionManager GetConnectionManager();
    }
}
