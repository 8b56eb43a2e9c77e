/*
 * One subject serves both the broadcaster and the listener side, so each pushed string goes
 * straight to the current subscribers. Nothing is buffered for later subscribers.
 */
using System.Reactive.Subjects;
using Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction;

namespace Zenlelio.PA.Infrastructure.SignalR.Client.Core
{
    public class HubConnectionReceivedMediator : IHubConnectionReceivedBroadcaster, IHubConnectionReceivedListener
    {
        private ISubject<string> _whenReceived = new Subject<string>();

 public System.IObservable<string> WhenReceived => _whenReceived;

        public void Push(string message)
        {
            _whenReceived.OnNext(message);
        }
    }
}
