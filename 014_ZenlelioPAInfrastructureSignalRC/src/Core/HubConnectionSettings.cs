/*
 * Settable scheme and host, read when a connection URL is built from a port.
 */
using Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction;

namespace Zenlelio.PA.Infrastructure.SignalR.Client.Core
{
    public class HubConnectionSettings: IHubConnectionSettings
    {
        public string Scheme { get; set; }

        public string Host { get; set; }
    }
}
