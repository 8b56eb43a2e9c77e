/*
 * Serves tray icon clients over SignalR and passes their calls to an ITrayHubIntegration backend.
 * Most calls simply delegate to that backend; others fetch data from it and broadcast the result.
 * All outgoing traffic goes through the static SendAll, which wraps a serialized message in a
 * MessageBase and calls Receive on every connected client. State that must outlive a single hub
 * instance is static: the last platform status, replayed on each new connection, and the subject
 * that publishes remote session responses to outside observers.
 */
using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.AspNet.SignalR.Infrastructure;
using NLog;
using Zenlelio.PA.Infrastructure.SignalR.Server.Environment;
using Zenlelio.PA.Infrastructure.SignalR.Server.Services;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.TrayIcon;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.TrayIcon.V1.Agent.Connection;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.TrayIcon.V1.Agent.RemoteSession;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.TrayIcon.V1.Agent.CurrentSettings;
using Request = Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.TrayIcon.V1.Agent.CurrentSettings.Request;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.V1;
using Zenlelio.PA.TWX.Shared.Domain.Configuration;
using Zenlelio.PA.Toolkit.Common.Extensions;

namespace Zenlelio.PA.Infrastructure.SignalR.Server.Hubs
{
    [AuthorizeCertificate]
    [HubName("TrayIconAPIHubV1")]
    public class TrayIconHub : Hub, ITrayIconHub
    {
        private static readonly ILogger Log = LogManager.GetLogger("TrayIconHub");

        /// <summary>
        /// Last status passed to PushPlatformStatus, shared by all hub instances and cleared only
        /// by Cleanup.
        /// </summary>
        private static Status _storedLastPlatformStatus;

        private readonly ITrayHubIntegration _trayHubIntegration;

        /// <summary>
        /// Static so that responses arriving through any hub instance reach the same subscribers of
        /// WhenRemoteSessionResponseArrived.
        /// </summary>
        private static ISubject<Response> _whenRemoteSessionResponseArrived = new Subject<Response>();


        public TrayIconHub(ITrayHubIntegration trayHubIntegration)
        {
            _trayHubIntegration = trayHubIntegration;
        }

        /// <summary>
        /// Occurs when a RemoteSession Response from the trayicon is arrived
        /// </summary>
        public static IObservable<Response> WhenRemoteSessionResponseArrived => _whenRemoteSessionResponseArrived;

        public static void PushPlatformStatus(Status status)
        {
            Log.Trace("Pushing platform status {@Status}", status);

            // Stored before broadcasting so that a client connecting later still gets this status
            // in OnConnected.
            _storedLastPlatformStatus = status;

            SendAll(MessageType.STATUS_UPDATE, status);
        }


        public void ReceiveRemoteSessionResponse(Response response)
        {
            Log.Trace("Received RemoteSessionResponse {@Response}", response);


            // Observers are notified before the backend update, so they still see the response if
            // parsing the id below throws.
            _whenRemoteSessionResponseArrived.OnNext(response);


            // Only TIMEOUT or ACCEPTED sets a flag; any other state passes both as false.
            bool timeout = response.Status == RemoteSessionState.TIMEOUT;
            bool accepted = response.Status == RemoteSessionState.ACCEPTED;
            // Guid.Parse throws a FormatException when Uuid is not a GUID string.
            _trayHubIntegration.UpdateRemoteSessionRequest(Guid.Parse(response.Uuid), timeout, accepted);
        }

        /// <summary>
        /// Called by a trayicon to request the current configuration
        /// </summary>
        public void RequestApplicationConfiguration()
        {
            Log.Trace("Application configuration has been requested.");

            // The proxy settings are wrapped in a CurrentSettings Request and broadcast to every
            // connected tray icon, not only the caller.
            var proxySettings = new Request(_trayHubIntegration.GetProxySettings());
            SendAll(MessageType.APPLICATION_CONFIGURATION_REQUEST, proxySettings);
        }


        public async Task SaveConfiguration(ProxySettings settings)
        {
            Log.Trace("Received new configuration {@Settings}", settings);
            await _trayHubIntegration.SaveProxySettings(settings);
        }

        public async Task SetAuthenticationCredentials(string user, string password)
        {
            Log.Trace("SetAuthenticationCredentials for user {User}", user);
            await _trayHubIntegration.SetAuthenticationCredentialsAsync(user, password);
        }

        public async Task SetCustomerInformation(CustomerInformation information)
        {
            Log.Trace("SetCustomerInformation {@Information}", information);
            await _trayHubIntegration.SetCustomerInformation(information);
        }

        public async Task GetCustomerInformation()
        {
            Log.Trace("GetCustomerInformation");

            CustomerInformation customerInformation = await _trayHubIntegration.GetCustomerInformation();
            // The fetched information goes to all connected tray icons.
            SendAll(MessageType.CustomerInformationRequest, new CustomerInformationRequest(customerInformation));
        }

        public async Task UpdateClientPermissions(LegalPermissions legalPermissions)
        {
            Log.Trace("UpdateClientPermissions");
            await _trayHubIntegration.UpdateClientPermissions(legalPermissions);
        }

        public static void SendAll(MessageType messageType, ITrayIconMessage message)
        {
            // Both conversions run outside the try, so a failure here reaches the caller instead
            // of being logged.
            var messageTypeDescription = messageType.GetDescriptionValue();
            var serialized = message.Serialize();

            try
            {
                Log.Trace("Sending {MessageType} - {@Message} to connected TrayIcons", messageType, message);
                // The hub context is looked up by name, which must equal the HubName attribute on
                // this class. Because it is resolved through the global resolver, SendAll works
                // from static code without a hub instance.
                var context = GlobalHost.DependencyResolver.Resolve<ISignalRConnectionManagerProvider>().GetConnectionManager()
                    .GetHubContext("TrayIconAPIHubV1");
                context.Clients.All.Receive(new MessageBase(messageTypeDescription, serialized));
            }
            catch (Exception ex)
            {
                // Send failures are logged and swallowed; the caller is not told that the message
                // was lost.
                Log.Error(ex, "Error sending message to try icon. Error: {Message}", ex.Message);
                Log.Debug("Message failed: Type {Description}, Message: {Serialized}", messageTypeDescription, message.SerializeToString());
            }
        }

        public override Task OnConnected()
        {
            Log.Info("New trayicon client connected {Id} through {Url}", Context.ConnectionId, Context.Request.Url);

            // Replaying through PushPlatformStatus broadcasts to all clients, so tray icons that
            // were already connected receive the status again too.
            if (_storedLastPlatformStatus != null)
            {
                Log.Trace("Sending last saved state to new connected client");
                PushPlatformStatus(_storedLastPlatformStatus);
            }

            return base.OnConnected();
        }

        /// <summary>
        /// Drops the replayed status, so later connections receive none until the next
        /// PushPlatformStatus.
        /// </summary>
        public static void Cleanup()
        {
            _storedLastPlatformStatus = null;
        }
    }
}
