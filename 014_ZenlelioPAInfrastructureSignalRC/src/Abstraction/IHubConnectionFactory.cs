/*
 * Builds a hub connection for a given server URL.
 */
using Microsoft.AspNet.SignalR.Client;

namespace Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction
{
    public interface IHubConnectionFactory
    {
        HubConnection Create(string url);
    }
}
