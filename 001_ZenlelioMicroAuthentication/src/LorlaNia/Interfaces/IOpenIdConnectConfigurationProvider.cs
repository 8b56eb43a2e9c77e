using Microsoft.IdentityModel.Protocols.OpenIdConnect;
namespace Zenlelio.Micro.Authentication.LorlaNia.Interfaces
{
    /// <summary>
    /// Interface for providing OpenID Connect configuration from a remote endpoint.
    /// </summary>
    public interface IOpenIdConnectConfigurationProvider
    {
        /// <summary>
        /// Retrieves the OpenID Connect configuration.
        /// </summary>
        /// <param name="cancellationToken">Token to cancel the operation.</param>
        /// <returns>The OpenID Connect configuration.</returns>
        Task<OpenIdConnectConfiguration> GetConfigurationAsync(CancellationToken cancellationToken);
    }
}
