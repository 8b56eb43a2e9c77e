/*
 * Once started with a cancellation token, it publishes server port numbers as an observable
 * stream.
 */
using System;
using System.Threading;

namespace Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction
{
    public interface IServerPortListener
    {
        void Start(CancellationToken cancellationToken);

        IObservable<int> WhenPortReceived { get; }
    }
}
