/*
 * Exposes received payloads as a stream of decoded hub message envelopes.
 */
using System;
using Zenlelio.PA.Infrastructure.SignalR.Client.Core;

namespace Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction
{
    public interface IHubConnectionHubMessageListener
    {
        IObservable<HubMessage> WhenReceived { get; }
    }
}
