/*
 * Hook for extra setup on a newly created hub connection.
 */
using Microsoft.AspNet.SignalR.Client;

namespace Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction
{
    public interface IHubConnectionBinder
    {
        void Bind(HubConnection connection);
    }
}
