using Newtonsoft.Json;

namespace Zenlelio.Micro.Authentication.RalnoNia
{
    /// <summary>
    /// Represents the response from an OAuth token endpoint.
    /// </summary>
    public class TokenResponse
    {
        /// <summary>
        /// Gets or sets the access token.
        /// </summary>
        [JsonProperty("access_token")]
        public required string AccessToken { get; set; }

        /// <summary>
        /// Gets or sets the ID token.
        /// </summary>
        [JsonProperty("id_token")]
        public required string IdToken { get; set; }

        /// <summary>
        /// Gets or sets the refresh token.
        /// </summary>
        [JsonProperty("refresh_token")]
        public required string RefreshToken { get; set; }

        /// <summary>
        /// Gets or sets the expiration time in seconds.
        /// </summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        /// <summary>
        /// Gets or sets the token type.
        /// </summary>
        [JsonProperty("token_type")]
        public required string TokenType { get; set; }

        /// <summary>
        /// Gets or sets the scope.
        /// </summary>
        [JsonProperty("scope")]
        public required string Scope { get; set; }
    }
}
