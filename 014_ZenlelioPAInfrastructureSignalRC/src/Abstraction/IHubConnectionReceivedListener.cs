/*
 * Exposes raw text received from hub connections as an observable stream.
 */
using System;

namespace Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction
{
    public interface IHubConnectionReceivedListener
    {
        IObservable<string> WhenReceived { get; }
    }
}
