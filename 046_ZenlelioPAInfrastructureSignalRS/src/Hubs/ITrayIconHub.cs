using System.Threading.Tasks;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.TrayIcon.V1.Agent.RemoteSession;
using Zenlelio.PA.TWX.Shared.Domain.Configuration;

namespace Zenlelio.PA.Infrastructure.SignalR.Server.Hubs
{
    /// <summary>
    /// Abstraction layer for TrayIconHub
    /// </summary>
    public interface ITrayIconHub
    {
        /// <summary>
        /// A client willing to receive RemoteSession responses
        /// </summary>
        void ReceiveRemoteSessionResponse(Response response);

        /// <summary>
        /// Requests the application configuration
        /// </summary>
        void RequestApplicationConfiguration();

        /// <summary>
        /// Save new application configuration
        /// </summary>
        Task SaveConfiguration(ProxySettings settings);

        /// <summary>
        /// Sets the authentication credential if kerberus in use
        /// </summary>
        Task SetAuthenticationCredentials(string user, string password);

        /// <summary>
        /// Sets the current location information of the assistance provider
        /// </summary>
        Task SetCustomerInformation(CustomerInformation information);

        /// <summary>
        /// Trigger TrayIcons to send their known CustomerInformation
        /// </summary>
        /// <returns>Sends the current CustomerInformation if known by TrayIcon to all connected TrayIcons</returns>
        Task GetCustomerInformation();

        /// <summary>
        /// Update client permissions and notify all connected TrayIcons
        /// </summary>
        /// <param name="legalPermissions">The TrayIcon permissions to update</param>
        Task UpdateClientPermissions(LegalPermissions legalPermissions);

        /// <summary>
        /// When connected 
        /// </summary>
        Task OnConnected();

        /// <summary>
        /// Called when a client disconnects; stopCalled is true when the client stopped explicitly.
        /// </summary>
        Task OnDisconnected(bool stopCalled);

        /// <summary>
        /// Called when a client reconnects after a transport interruption.
        /// </summary>
        Task OnReconnected();
    }
}
