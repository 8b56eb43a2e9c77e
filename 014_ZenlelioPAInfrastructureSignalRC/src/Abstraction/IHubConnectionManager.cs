/*
 * Starts a hub connection over a chosen transport and reports success as a flag, and resolves the
 * server URL asynchronously under a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;

namespace Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction
{
    public interface IHubConnectionManager
    {
        Task<bool> StartConnectionAsync(HubConnection connection, IClientTransport transport);

        Task<string> GetConnectionUrlAsync(CancellationToken token);
    }
}
