/*
 * Exposes received traffic as a stream of protocol messages rather than raw hub envelopes.
 */
using System;
using System.Reactive.Subjects;
using Newtonsoft.Json;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol;

namespace Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction
{
    public interface IHubConnectionMessageBaseListener
    {
        IObservable<MessageBase> WhenReceived { get; }
    }
}
