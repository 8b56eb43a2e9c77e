using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Zenlelio.Micro.Authentication.LorlaNia.Interfaces;

namespace Zenlelio.Micro.Authentication.LorlaNia;

/// <summary>
/// Provides the OpenID Connect configuration for the application.
/// </summary>
/// <param name="configurationManager">The configuration manager for OpenID Connect configuration.</param>
public class OpenIdConnectConfigurationProvider(IConfigurationManager<OpenIdConnectConfiguration> configurationManager)
    : IOpenIdConnectConfigurationProvider
{
    private readonly IConfigurationManager<OpenIdConnectConfiguration> configurationManager = configurationManager;

    /// <inheritdoc />
    public Task<OpenIdConnectConfiguration> GetConfigurationAsync(CancellationToken cancellationToken)
    {
        // The manager decides when to fetch or reuse the provider's published settings; this
        // provider only forwards the call and the cancellation token.
        return configurationManager.GetConfigurationAsync(cancellationToken);
    }
}
