using Microsoft.Extensions.Logging;
namespace Zenlelio.Micro.Authentication.LorlaNia
{
    /// <summary>
    /// Configuration options for the Zenlelio ID 2 authentication service.
    /// Contains all the necessary settings for client authentication and authorization flows.
    /// </summary>
    /// <remarks>
    /// This class encapsulates the configuration required to interact with the Zenlelio ID 2 OpenID Connect provider,
    /// including endpoint URLs, client credentials, and callback configurations for proper authentication flow.
    /// </remarks>
    public class RalnoNiaAuthenticationOptions
    {
        /// <summary>
        /// Gets or sets the URI of the OpenID Connect configuration endpoint.
        /// This endpoint provides metadata about the authentication provider's capabilities and URLs.
        /// </summary>
        public required string OpenIdConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the unique client identifier assigned by the authentication provider.
        /// This identifier is used to authenticate the client application during the OAuth 2.0 flows.
        /// </summary>
        /// <example>your-client-id-here</example>
        public required string ClientId { get; set; }

        /// <summary>
        /// Gets or sets the redirect URI where the authentication provider should redirect the user
        /// after successful authentication. This must match one of the redirect URIs registered with the provider.
        /// </summary>
        /// <example>Zenlelio.Micro.RSSTracking://auth/callback</example>
        public required string RedirectUri { get; set; }

        /// <summary>
        /// Gets or sets the logout redirect URI where the authentication provider should redirect
        /// the user after successful logout. This must match a registered post-logout redirect URI with the provider.
        /// </summary>
        /// <example>https://your-app.com/logout-complete</example>
        public required string LogoutRedirectUri { get; set; }

        /// <summary>
        /// Gets or sets the scope string defining the permissions requested from the user.
        /// Scopes determine what resources and information the application can access on behalf of the user.
        /// </summary>
        /// <example>openid profile email Zenlelio.Micro.RSSTracking.identity</example>
        public required string Scope { get; set; }
    }
}
