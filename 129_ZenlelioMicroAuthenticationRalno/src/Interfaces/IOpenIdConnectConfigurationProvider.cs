/*
 * Declares an asynchronous, cancellable source of the OpenID Connect discovery configuration.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;

namespace Zenlelio.Micro.Authentication.RalnoNia.Interfaces;

public interface IOpenIdConnectConfigurationProvider
{
  Task<OpenIdConnectConfiguration> GetConfigurationAsync(CancellationToken cancellationToken);
}
