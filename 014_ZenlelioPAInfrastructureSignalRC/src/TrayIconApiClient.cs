/*
 * Typed client for the tray icon hub. Outbound calls go through InvokeAsync on the hub proxy and
 * report success as a bool. Inbound hub messages arrive through a message listener, and
 * AgentEvents deserializes them and fans them out into one observable per payload type.
 * Request/reply methods subscribe for the next matching event, invoke the hub method that prompts
 * it, then await that event through a TaskCompletionSource. Disposal tears down the events first,
 * then the connection, then the base client.
 */
namespace Zenlelio.PA.Infrastructure.SignalR.Client
{
    using Microsoft.AspNet.SignalR.Client;
    using NLog;
    using Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction;
    using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.Serializer;
    using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.TrayIcon.V1.Agent.Connection;
    using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.TrayIcon.V1.Agent.CurrentSettings;
    using RemoteSession = Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.TrayIcon.V1.Agent.RemoteSession;
    using Zenlelio.PA.Toolkit.Common;
    using Zenlelio.PA.TWX.Shared.Domain.Configuration;
    using System;
    using System.Reactive.Linq;
    using System.Threading.Tasks;

    public class TrayIconApiClient : TypedApiClient, ITrayIconApiClient
    {
        private static readonly ILogger Log = LogManager.GetLogger("TrayIconApiClient");
        /// <summary>
        /// Held only to report IsConnected and to be disposed with the client; the calls themselves
        /// go through the proxy.
        /// </summary>
        private readonly HubConnection _connection;

#pragma warning disable S107
        internal TrayIconApiClient([NotNull] IHubProxy proxy, HubConnection connection, IHubConnectionMessageBaseListener messageListener)
            : base(proxy)
#pragma warning restore S107
        {
            _connection = connection;
            // AgentEvents subscribes to the listener right away, so messages are routed from
            // construction onward.
            Events = new AgentEvents(messageListener);
        }

        /// <inheritdoc />
        public AgentEvents Events { get; set; }

        /// <inheritdoc />
        public async Task<ProxySettings> RequestProxySettingsAsync()
        {
            // Bridges the pushed Request event to this awaitable method, because the hub's reply
            // arrives as a separate message rather than as the invoke result.
            var tcs = new TaskCompletionSource<Request>();

            try
            {
                // The subscription is made before the invoke so a reply pushed quickly is not
                // missed, since the subject does not replay; Take(1) ends it after the first
                // Request.
                _ = Events.WhenCurrentSettingsRequested
                    .Take(1)
                    .Subscribe(d =>
                    {
                        tcs.TrySetResult(d);
                        Log.Debug("RequestProxySettings: successfully set result on TaskCompletionSource.");
                    }, ex =>
                    {
                        tcs.SetException(ex);
                        Log.Debug("Exception in task RequestProxySettings {}", ex.Message);
                    });

                // InvokeAsync returns false for most failures but rethrows one specific SignalR
                // failure as TimeoutException, which the catch below turns into null.
                var rv = await InvokeAsync("RequestApplicationConfiguration").ConfigureAwait(false);

                if (!rv)
                {
                    Log.Error("An error occoured while loading the requesting proxy settings. Check logs for details.");
                    return null;
                }

                // Waits until the hub pushes a Request or the event stream reports an error; an
                // error rethrows here and lands in the catch.
                await tcs.Task.ConfigureAwait(false);

                // The task has completed by now, so Result returns at once; only the ProxySettings
                // part of the Request is handed back.
                return tcs.Task.Result.ProxySettings;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                tcs.SetException(ex);
                return null;
            }
        }

        /// <inheritdoc />
        public async Task<bool> SendAsync(RemoteSession.Response response)
        {
            return await InvokeAsync("ReceiveRemoteSessionResponse", response).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<bool> SendAsync(ProxySettings settings)
        {
            return await InvokeAsync("SaveConfiguration", settings).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends the credentials as two separate hub arguments, user first and then password.
        /// </summary>
        public async Task<bool> SendProxyCredentialsAsync(string user, string password)
        {
            return await this.InvokeAsync("SetAuthenticationCredentials", user, password).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<bool> SendAsync(CustomerInformation information)
        {
            return await InvokeAsync("SetCustomerInformation", information).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<bool> SendAsync(LegalPermissions permissions)
        {
            return await InvokeAsync("UpdateClientPermissions", permissions).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<CustomerInformation> GetCustomerInformationAsync()
        {
            // Same pattern as RequestProxySettingsAsync: subscribe for the next
            // CustomerInformationRequest, invoke GetCustomerInformation, then await the pushed
            // reply and return its Value.
            var tcs = new TaskCompletionSource<CustomerInformation>();
            try
            {
                _ = Events.WhenCustomerInformationRequested
                    .Take(1)
                    .Subscribe(d =>
                    {
                        tcs.TrySetResult(d.Value);
                        Log.Debug("GetCustomerInformation: successfully set result on TaskCompletionSource.");
                    }, ex =>
                    {
                        tcs.SetException(ex);
                        Log.Debug("Exception in task GetCustomerInformation {}", ex.Message);
                    });

                var rv = await InvokeAsync("GetCustomerInformation").ConfigureAwait(false);

                if (!rv)
                {
                    Log.Error("An error occoured while loading the request customer informations. Check logs for details.");
                    return null;
                }
                await tcs.Task.ConfigureAwait(false); // Wrap it in ConfigureAwait to prevent possible deadlocks

                return tcs.Task.Result;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An exception occured during GetCustomerInformation.");
                // Any failure is logged and reported as null, including a TimeoutException from
                // InvokeAsync.
                return null;
            }
        }

        /// <inheritdoc />
        protected override void Dispose(bool dispose)
        {
            // Events is disposed first, which stops routing listener messages and completes its
            // streams; the connection follows, then the base class.
            Events?.Dispose();
            _connection?.Dispose();
            base.Dispose(dispose);
        }

        /// <inheritdoc />
        public override bool IsConnected => _connection.State.Equals(ConnectionState.Connected);

        /// <inheritdoc />
        public override string GetHubName()
        {
            // This is the same name the factory passes to CreateHubProxy when it builds this
            // client's proxy.
            return "TrayIconAPIHubV1";
        }

        /// <inheritdoc />
        public override void Subscribe(IHubProxy hubProxy)
        {
        }

        /// <summary>
        /// Turns raw MessageBase items from the listener into typed streams. Each message is
        /// deserialized by its MessageType and pushed to every stream whose payload type it
        /// matches. Disposing the instance stops the listener subscription and completes all four
        /// streams.
        /// </summary>
        public class AgentEvents : IDisposable
        {
            private readonly IHubConnectionMessageBaseListener _messageListener;
            private readonly System.Reactive.Subjects.ISubject<Status> _whenStatusReceived = new System.Reactive.Subjects.Subject<Status>();
            private readonly System.Reactive.Subjects.ISubject<RemoteSession.Request> _whenRemoteSessionRequested = new System.Reactive.Subjects.Subject<RemoteSession.Request>();
            private readonly System.Reactive.Subjects.ISubject<Request> _whenCurrentSettingsRequested = new System.Reactive.Subjects.Subject<Request>();
            private readonly System.Reactive.Subjects.ISubject<CustomerInformationRequest> _whenCustomerInformationRequested = new System.Reactive.Subjects.Subject<CustomerInformationRequest>();
            /// <summary>
            /// Listener subscription, disposed first in Dispose so that no message is pushed after
            /// the streams complete.
            /// </summary>
            private IDisposable _subscription;

            internal AgentEvents(IHubConnectionMessageBaseListener messageListener)
            {
                _messageListener = messageListener;

                // DistinctUntilChanged drops a message only when MessageBaseComparer finds it
                // equal to the message just before it; equal messages separated by a different one
                // still pass.
                _subscription = _messageListener.WhenReceived
                    .DistinctUntilChanged(Shared.Protocol.MessageBase.MessageBaseComparer)
                    .Subscribe(ListenerMessageReceived);
            }

            /// <summary>
            /// IHubConnectionMessageListener.WhenReceived exposes just MessageBase instance. They must be decompressed and translated to its original representation.
            /// </summary>
            private void ListenerMessageReceived(Shared.Protocol.MessageBase obj)
            {
                try
                {
                    // Deserialization is keyed by MessageType; a KeyNotFoundException from the
                    // serializer is logged below and that message is dropped.
                    var payload = TrayIconAPISerializer.Deserialize(obj.Payload, obj.MessageType);

                    // These checks are independent rather than else-if, so a payload matching
                    // several types is pushed to each matching stream, and one matching none is
                    // ignored.
                    if (payload is Status statePayload)
                    {
                        _whenStatusReceived.OnNext(statePayload);
                    }

                    if (payload is RemoteSession.Request remoteSessionRequest)
                    {
                        _whenRemoteSessionRequested.OnNext(remoteSessionRequest);
                    }

                    if (payload is Request currentSettings)
                    {
                        _whenCurrentSettingsRequested.OnNext(currentSettings);
                    }

                    if (payload is CustomerInformationRequest customerInformationRequested)
                    {
                        _whenCustomerInformationRequested.OnNext(customerInformationRequested);
                    }
                }
                catch (System.Collections.Generic.KeyNotFoundException ex)
                {
                    // Only KeyNotFoundException is caught; other exceptions from deserialization
                    // or from subscriber callbacks escape this method.
                    Log.Error(ex, "Serializer failed to deserlialize message type {MessageType}", obj.MessageType);
                }
            }

            public IObservable<Status> WhenStatusReceived => _whenStatusReceived;

            public IObservable<RemoteSession.Request> WhenRemoteSessionRequested => _whenRemoteSessionRequested;

            public IObservable<Request> WhenCurrentSettingsRequested => _whenCurrentSettingsRequested;

            public IObservable<CustomerInformationRequest> WhenCustomerInformationRequested => _whenCustomerInformationRequested;

            /// <inheritdoc />
            public void Dispose()
            {
                // The listener subscription is dropped first so that no value follows completion.
                // Completing the subjects then ends every subscriber's sequence.
                _subscription.Dispose();
                _whenStatusReceived.OnCompleted();
                _whenRemoteSessionRequested.OnCompleted();
                _whenCurrentSettingsRequested.OnCompleted();
                _whenCustomerInformationRequested.OnCompleted();
            }
        }
    }
}
