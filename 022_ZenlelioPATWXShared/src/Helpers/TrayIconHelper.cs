using Zenlelio.PA.Infrastructure.SignalR.Server.Hubs;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.V1;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.TrayIcon.V1.Agent;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.TrayIcon.V1.Agent.Connection;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.TrayIcon.V1.Agent.RemoteSession;
using Zenlelio.PA.TWX.Shared.Domain.Configuration;
using NLog;

namespace Zenlelio.PA.TWX.Shared.Helpers
{
    public class TrayIconHelper
    {
        private static readonly ILogger Log = LogManager.GetLogger("TrayIconHelper");

        /// <summary>
        /// The reason tells the tray icon why the platform went offline; the default marks a normal
        /// close.
        /// </summary>
        public static void SendDisconnectedStatus(DisconnectionReason reason = DisconnectionReason.OFFLINE)
        {
            TrayIconHub.PushPlatformStatus(
                new Status(PlatformConnectionState.DISCONNECTED, reason)
            );
        }

        /// <summary>
        /// The reason parameter is not used; an online status always carries TryReconnect.
        /// </summary>
        public static void SendConnectedStatus(DisconnectionReason reason = DisconnectionReason.OFFLINE)
        {
            TrayIconHub.PushPlatformStatus(
                new Status(PlatformConnectionState.CONNECTED, DisconnectionReason.NOT_SET)
            );
        }

        /// <summary>
        /// Forwards a remote-support request to every connected tray icon client; job fields must
        /// be non-null because ToString is called on them.
        /// </summary>
        public static void SendTeamViewerRequest(RemoteServiceRequestJob job)
        {
            var message = new Request(
                job.endCustomerLink.ToString(),
                job.id.ToString(),
                job.user,
                job.timeout
            );

            TrayIconHub.SendAll(MessageType.REMOTE_SESSION_REQUEST, message);
        }

        public static void SendTeamViewerResponse(Response response)
        {
            TrayIconHub.SendAll(MessageType.REMOTE_SESSION_RESPONSE, response);
        }
    }
}
