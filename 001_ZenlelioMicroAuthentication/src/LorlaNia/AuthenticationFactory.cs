/*
 * Builds the two objects a login needs from one options object: an authentication client wired to
 * an OpenID Connect configuration manager that reads discovery metadata from
 * options.OpenIdConfiguration, and a browser flow that drives that client. The factory holds only
 * the logger factory and passes it to everything it creates. AuthenticationSession is an immutable
 * holder for the state, nonce, PKCE verifier and challenge of one request, stamped with its UTC
 * creation time.
 */
using System;
using System.Net.Http;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Zenlelio.Micro.Authentication.LorlaNia.Interfaces;

namespace Zenlelio.Micro.Authentication.LorlaNia
{
    /// <summary>
    /// Class AuthenticationFactory.
    /// </summary>
    /// <seealso cref="Interfaces.IAuthenticationFactory" />
    public class AuthenticationFactory : IAuthenticationFactory
    {
        private readonly ILoggerFactory loggerFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationFactory" /> class.
        /// </summary>
        /// <param name="loggingFactory">The loggingFactory</param>
        public AuthenticationFactory(ILoggerFactory loggingFactory)
        {
            loggerFactory = loggingFactory;
        }

        /// <inheritdoc />
        public IRalnoNiaAuthentication CreateAuthentication(RalnoNiaAuthenticationOptions options)
        {
            // Each call creates its own configuration manager, so discovery metadata cached by one
            // authentication instance is not shared with another.
            var openIdConnectConfigurationProvider = new OpenIdConnectConfigurationProvider(
                new ConfigurationManager<OpenIdConnectConfiguration>(
                    options.OpenIdConfiguration,
                    new OpenIdConnectConfigurationRetriever()));
            // Each authentication instance gets its own HttpClient and PkceHelper; the result is
            // what LoginAsync on a flow from CreateDefaultBrowserFlow expects as its first
            // argument.
            return new RalnoNiaAuthentication(options, openIdConnectConfigurationProvider, new PkceHelper(loggerFactory, null), new HttpClient(), loggerFactory);
        }

        /// <summary>
        /// The flow reads RedirectUri from these options to decide where to listen for the
        /// callback.
        /// </summary>
        public IAuthenticationFlow CreateDefaultBrowserFlow(RalnoNiaAuthenticationOptions options)
        {
            return new DefaultBrowserFlow(options, loggerFactory);
        }
    }

    internal sealed class AuthenticationSession
    {
        public AuthenticationSession(string state, string nonce, string codeVerifier, string codeChallenge)
        {
            // A null for any of the four values is rejected, so every session holds non-null
            // strings; empty strings are accepted.
            State = state ?? throw new ArgumentNullException(nameof(state));
            Nonce = nonce ?? throw new ArgumentNullException(nameof(nonce));
            CodeVerifier = codeVerifier ?? throw new ArgumentNullException(nameof(codeVerifier));
            CodeChallenge = codeChallenge ?? throw new ArgumentNullException(nameof(codeChallenge));

            // Taken once at construction in UTC, so session ages can be compared without time-zone
            // conversion.
            CreatedAt = DateTime.UtcNow;
        }

        public string State { get; }

        public string Nonce { get; }

        public string CodeVerifier { get; }

        public string CodeChallenge { get; }

        public DateTime CreatedAt { get; }
    }
}
