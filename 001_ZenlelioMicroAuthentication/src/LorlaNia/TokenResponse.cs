using Newtonsoft.Json;

namespace Zenlelio.Micro.Authentication.LorlaNia;

/// <summary>
/// Represents the token response from an OIDC provider.
/// </summary>
public class TokenResponse
{
    /// <summary>
    /// Gets or sets the access token for the authenticated user.
    /// </summary>
    [JsonProperty("access_token")]
    public required string AccessToken { get; set; }

    /// <summary>
    /// Gets or sets the ID token containing user information.
    /// </summary>
    [JsonProperty("id_token")]
    public required string IdToken { get; set; }

    /// <summary>
    /// Gets or sets the refresh token to obtain new access tokens.
    /// </summary>
    [JsonProperty("refresh_token")]
    public required string RefreshToken { get; set; }

    /// <summary>
    /// Gets or sets the expiration time of the access token in seconds.
    /// </summary>
    [JsonProperty("expires_in")]
    public int ExpiresIn { get; set; }

    /// <summary>
    /// Gets or sets the type of the token.
    /// </summary>
    [JsonProperty("token_type")]
    public required string TokenType { get; set; }

    /// <summary>
    /// Gets or sets the scope of the access token.
    /// </summary>
    [JsonProperty("scope")]
    public required string Scope { get; set; }
}
