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
        /// A payload that cannot be decoded is skipped and is not delivered to
        /// subscribers as OnError.
        /// </summary>
        private void WhenContentReceived(string content)
        {
            // Decoding runs on the receiving thread, so results are published in the order
            // payloads arrived.
            HubMessage message;
            try
            {
                message = JsonConvert.DeserializeObject<HubMessage>(content);
            }
            catch (JsonException)
            {
                return;
            }
            _whenReceived.OnNext(message);
        }

        public System.IObservable<HubMessage> WhenReceived => _whenReceived;
    }
}
