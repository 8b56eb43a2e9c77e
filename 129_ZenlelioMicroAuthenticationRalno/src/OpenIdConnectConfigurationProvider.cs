/*
 * Wraps a configuration manager behind the provider interface, so callers need only
 * GetConfigurationAsync. Each call is forwarded directly to the manager, and the manager's own
 * caching and refresh decide whether the metadata is fetched again.
 */
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.Micro.Authentication.RalnoNia.Interfaces;

namespace Zenlelio.Micro.Authentication.RalnoNia
{
    public class OpenIdConnectConfigurationProvider : IOpenIdConnectConfigurationProvider
    {
        private readonly IConfigurationManager<OpenIdConnectConfiguration> configurationManager;

        public OpenIdConnectConfigurationProvider(IConfigurationManager<OpenIdConnectConfiguration> configurationManager)
        {
            this.configurationManager = configurationManager;
        }
        public Task<OpenIdConnectConfiguration> GetConfigurationAsync(CancellationToken cancellationToken)
        {
            return configurationManager.GetConfigurationAsync(cancellationToken);
        }
    }
}
