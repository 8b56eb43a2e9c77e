/*
 * Bundles the base URL, OAuth client, identity configuration and redirect settings for one Copilot
 * deployment. Plugin reads these values to build both the Copilot options and the authentication
 * options.
 */
namespace calnera.CopilotIntegration;

internal record CopilotEnvironment
{
    internal required string BaseUrl { get; init; }
    internal required string ClientId { get; init; }
    internal required string Name { get; init; }
    internal required string OpenIdConfiguration { get; init; }
    internal required string RedirectUriFormat { get; init; }
    internal required int DefaultRedirectPort { get; init; }

    /// <summary>
    /// Both presets are expression-bodied, so each access builds a new record.
    /// </summary>
    internal static CopilotEnvironment Staging => new()
    {
        BaseUrl = "https://staging.copilot.example",
        ClientId = "<staging-client-id>",
        Name = "stage",
        OpenIdConfiguration = "https://stage.identity.example/auth/oauth2/realms/root/realms/customer/.well-known/openid-configuration",
        RedirectUriFormat = "http://127.0.0.1:{0}/",
        DefaultRedirectPort = 28817
    };

    internal static CopilotEnvironment Production => new()
    {
        BaseUrl = "https://copilot.example/",
        ClientId = "<production-client-id>",
        Name = "prod",
        OpenIdConfiguration = "https://identity.example/auth/oauth2/realms/root/realms/customer/.well-known/openid-configuration",
        RedirectUriFormat = "http://127.0.0.1:{0}/",
        DefaultRedirectPort = 28817
    };
}
