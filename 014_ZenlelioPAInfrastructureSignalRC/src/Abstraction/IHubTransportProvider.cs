/*
 * Supplies the client transports that can be used to start a hub connection.
 */
using System.Collections.Generic;
using Microsoft.AspNet.SignalR.Client.Transports;

namespace Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction
{
    public interface IHubTransportProvider
    {
        IEnumerable<IClientTransport> GetTransports();
    }
}
