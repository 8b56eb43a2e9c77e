/*
 * Builds the objects for one login: an authentication client that uses an OpenID Connect
 * configuration source, a PKCE helper, a new HttpClient and the shared logger factory, and a
 * browser flow bound to the same options. The flow's LoginAsync takes such a client as its
 * argument.
 */
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using System.Net.Http;
using Zenlelio.Micro.Authentication.RalnoNia.Interfaces;

namespace Zenlelio.Micro.Authentication.RalnoNia
{
    public class AuthenticationFactory : IAuthenticationFactory
    {
        private readonly ILoggerFactory loggerFactory;

        public AuthenticationFactory(ILoggerFactory loggingFactory) => loggerFactory = loggingFactory;
        /// <summary>
        /// Each call builds a new configuration manager, so clients do not share cached discovery
        /// metadata; options.OpenIdConfiguration is the address that manager fetches from.
        /// </summary>
        public IRalnoNiaAuthentication CreateAuthentication(RalnoNiaAuthenticationOptions options)
        {
            // Create cofiguration manager.
            var configurationManager = new ConfigurationManager<OpenIdConnectConfiguration>(
                options.OpenIdConfiguration,
                new OpenIdConnectConfigurationRetriever());

            var openIdConnectConfigurationProvider = new OpenIdConnectConfigurationProvider(configurationManager);

            return new RalnoNiaAuthentication(
                options,
                openIdConnectConfigurationProvider,
                new PkceHelper(loggerFactory),
                new HttpClient(),
                loggerFactory);
        }

        public IAuthenticationFlow CreateDefaultBrowserFlow(RalnoNiaAuthenticationOptions options)
        {
            return new DefaultBrowserFlow(options, loggerFactory);
        }
    }
}
