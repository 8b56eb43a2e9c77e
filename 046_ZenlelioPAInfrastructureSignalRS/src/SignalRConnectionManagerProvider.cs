/*
 * Returns GlobalHost's connection manager, through which hub contexts such as the one used in
 * TrayIconHub.SendAll can be obtained.
 */
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Infrastructure;

namespace Zenlelio.PA.Infrastructure.SignalR.Server
{
    /// <inheritdoc />
    public class SignalRConnectionManagerProvider : ISignalRConnectionManagerProvider
    {
        /// <inheritdoc />
        public IConnectionManager GetConnectionManager()
        {
            return GlobalHost.ConnectionManager;
        }
    }
}
