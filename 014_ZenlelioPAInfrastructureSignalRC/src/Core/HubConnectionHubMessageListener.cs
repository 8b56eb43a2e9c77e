using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction;

namespace Zenlelio.PA.Infrastructure.SignalR.Client.Core
{
    /// <summary>
    /// Decodes each raw payload from the received listener into a HubMessage and republishes it.
    /// </summary>
    public class HubConnectionHubMessageListener : IHubConnectionHubMessageListener
    {
        private readonly IHubConnectionReceivedListener _listener;
        private ISubject<HubMessage> _whenReceived = new Subject<HubMessage>();

        public HubConnectionHubMessageListener(IHubConnectionReceivedListener listener)
        {
            _listener = listener;
            _listener.WhenReceived.Subscribe(WhenContentReceived);
        }

        /// <summary>
        /// Async void: a deserialization failure is not caught here and is not delivered to
        /// subscribers as OnError.
        /// </summary>
        private async void WhenContentReceived(string content)
        {
            // Decoding runs on the thread pool, so results may be published in a different order
            // than payloads arrived.
            HubMessage message = await Task.Run(() => JsonConvert.DeserializeObject<HubMessage>(content));
            _whenReceived.OnNext(message);
        }

        public System.IObservable<HubMessage> WhenReceived => _whenReceived;
    }
}
