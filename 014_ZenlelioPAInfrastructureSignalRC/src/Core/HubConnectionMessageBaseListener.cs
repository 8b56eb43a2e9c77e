/*
 * Second decoding stage: it takes hub message envelopes from the hub message listener and
 * republishes the single argument of each as a protocol message. It subscribes in its constructor
 * and publishes synchronously, so subscribers run on the thread that delivered the envelope.
 * Envelopes that do not fit, including a null argument, are dropped rather than surfaced as
 * errors.
 */
using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol;

namespace Zenlelio.PA.Infrastructure.SignalR.Client.Core
{
    public class HubConnectionMessageBaseListener : IHubConnectionMessageBaseListener
    {
        private readonly IHubConnectionHubMessageListener _hubMessageListener;
        private ISubject<MessageBase> _whenReceived = new Subject<MessageBase>();

        public HubConnectionMessageBaseListener(IHubConnectionHubMessageListener hubMessageListener)
        {
            _hubMessageListener = hubMessageListener;
            _hubMessageListener.WhenReceived.Subscribe(WhenMessageReceived);
        }

        private void WhenMessageReceived(HubMessage obj)
        {
            // Messages with zero or several arguments, or none at all, are dropped silently.
            if (obj?.Arguments?.Length == 1)
            {
                object arg = obj.Arguments[0];

                if (arg == null)
                {
                    return;
                }

                MessageBase message;
                try
                {
                    // Parsing the argument's ToString text covers both a JSON string argument and
                    // a nested object, which Json.NET holds as a token whose ToString is its JSON.
                    // A JsonException skips the message.
                    message = JsonConvert.DeserializeObject<MessageBase>(arg.ToString());
                }
                catch (JsonException)
                {
                    return;
                }
                _whenReceived.OnNext(message);
            }
        }

        public System.IObservable<MessageBase> WhenReceived => _whenReceived;
    }
}
