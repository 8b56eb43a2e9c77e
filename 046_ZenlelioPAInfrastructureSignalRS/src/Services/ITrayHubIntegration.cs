using System;
using System.Threading.Tasks;
using Zenlelio.PA.TWX.Shared.Domain.Configuration;

namespace Zenlelio.PA.Infrastructure.SignalR.Server.Services
{
    /// <summary>
    /// Abstraction to handle/communication with local configuration database
    /// </summary>
    public interface ITrayHubIntegration
    {
        /// <summary>
        /// Returns the proxy configuration
        /// </summary>
        ProxySettings GetProxySettings();

        /// <summary>
        /// Save the proxy configuration
        /// </summary>
        Task SaveProxySettings(ProxySettings settings);

        /// <summary>
        /// Set the authentication credentials
        /// </summary>
        Task SetAuthenticationCredentialsAsync(string user, string password);

        /// <summary>
        /// Set and save the customer Information
        /// </summary>
        Task SetCustomerInformation(CustomerInformation information);

        /// <summary>
        /// Update and save the client permissions
        /// </summary>
        /// <param name="permissions">The client permissions</param>
        Task UpdateClientPermissions(LegalPermissions permissions);

        /// <summary>
        /// Update either the timeout or the accepted flag of the remote screen share prompting
        /// </summary>
        Task UpdateRemoteSessionRequest(Guid id, bool timeout, bool accepted);

        /// <summary>
        /// Retrieve the CustomerInformation
        /// </summary>
        Task<CustomerInformation> GetCustomerInformation();
    }
}
