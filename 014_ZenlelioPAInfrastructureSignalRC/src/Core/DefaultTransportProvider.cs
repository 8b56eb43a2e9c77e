/*
 * Supplies the default SignalR transports in preference order: WebSockets first, then long
 * polling, then server-sent events. The factory tries them in that order and stops at the first
 * one that connects.
 */
namespace Zenlelio.PA.Infrastructure.SignalR.Client.Core
{
    using Microsoft.AspNet.SignalR.Client.Transports;
    using Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction;
    using System.Collections.Generic;

    public class DefaultTransportProvider : IHubTransportProvider
    {
        /// <inheritdoc />
        public IEnumerable<IClientTransport> GetTransports()
        {
            yield return new WebSocketTransport();
            yield return new LongPollingTransport();
            yield return new ServerSentEventsTransport();
        }
    }
}
