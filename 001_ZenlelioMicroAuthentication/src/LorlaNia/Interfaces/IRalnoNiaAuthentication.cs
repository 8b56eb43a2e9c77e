namespace Zenlelio.Micro.Authentication.LorlaNia.Interfaces
{
    /// <summary>
    /// Interface for Zenlelio ID 2 authentication operations.
    /// </summary>
    public interface IRalnoNiaAuthentication : IDisposable
    {
        /// <summary>
        /// Completes the authentication process by exchanging the authorization code for tokens and validating the responses.
        /// </summary>
        /// <param name="authorizationCodeUrl">The authorization code URL received from the authorization endpoint.</param>
        /// <param name="cancellationToken">Token to cancel the operation.</param>
        /// <returns>Token response containing access token and ID token for further user authentication.</returns>
        Task <TokenResponse> CompleteAuthenticationAsync(string authorizationCodeUrl,  CancellationToken cancellationToken);
        /// <summary>
        /// Performs a complete authentication flow including browser launch, callback handling, and token response.
        /// </summary>
        /// <param name="cancellationToken">Token to cancel the operation.</param>
        /// <returns>Token response containing access token and ID token for further user authentication.</returns>
        Task<TokenResponse> LoginViaDefaultBrowserAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Creates an authorization request URI for the OpenID Connect flow.
        /// </summary>
        /// <param name="cancellationToken">Token to cancel the operation.</param>
        /// <returns>The authorization request URI as a string.</returns>
        Task<string> CreateAuthorizationRequestAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Creates a logout request URI for silent logout.
        /// </summary>
        /// <param name="idToken">The current ID token to be used for logout.</param>
        /// <returns>The logout URI.</returns>
        Task<string> CreateLogoutRequestAsync(string idToken);

        /// <summary>
        /// Performs a silent logout by navigating to the logout URI in an invisible browser window.
        /// </summary>
        /// <param name="idToken">The current ID token to be used for logout.</param>
        /// <param name="cancellationToken">Token to cancel the operation.</param>
        /// <returns>True if logout completed successfully; otherwise, false.</returns>
        Task<bool> LogoutSilentlyAsync(string idToken, CancellationToken cancellationToken);
        /// <summary>
        /// Works like LogoutSilentlyAsync but also takes the current access token alongside the ID
        /// token. Returns true if logout completed successfully; otherwise, false.
        /// </summary>
        Task<bool> LogoutSilentlyWithValidationAsync(string idToken, string accessToken, CancellationToken cancellationToken);
        
        /// <summary>
        /// Revokes the specified token using the token revocation endpoint.
        /// </summary>
        /// <param name="token">The token to revoke.</param>
        /// <param name="tokenTypeHint">Optional hint about the token type (access_token, refresh_token).</param>
        /// <param name="cancellationToken">Token to cancel the operation.</param>
        /// <returns>True if the token was successfully revoked; otherwise, false.</returns>
        Task<bool> RevokeTokenAsync(string token, string? tokenTypeHint = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Parses the response URL to extract the authorization code.
        /// </summary>
        /// <param name="responseUrl">The complete response URL returned from the authorization endpoint.</param>
        /// <returns>The authorization code extracted from the response URL.</returns>
        string ParseAuthorizationCodeFromResponse(string responseUrl);

        /// <summary>
        /// Exchanges an authorization code for access and ID tokens using PKCE.
        /// </summary>
        /// <param name="authorizationCode">The authorization code to exchange.</param>
        /// <param name="cancellationToken">Token to cancel the operation.</param>
        /// <returns>The token response containing the access token, ID token, and other token information.</returns>
        Task<TokenResponse> ExchangeAuthorizationCodeForTokensAsync(string authorizationCode, CancellationToken cancellationToken);

        /// <summary>
        /// Validates the access token and retrieves user information from the UserInfo endpoint.
        /// </summary>
        /// <param name="accessToken">The access token to validate.</param>
        /// <param name="cancellationToken">Token to cancel the operation.</param>
        /// <returns>An object containing the validated user information.</returns>
        Task<UserInfoResponse> ValidateAccessTokenAndRetrieveUserInfoAsync(string accessToken, CancellationToken cancellationToken);
        /// <summary>
        /// Checks an access token and returns a yes or no answer.
        /// </summary>
        Task<bool> ValidateAccessToken(string accessToken, CancellationToken cancellationToken);
        /// <summary>
        /// Checks a URL that the authentication server redirected to after logout. Returns true if
        /// the response is accepted and false otherwise.
        /// </summary>
        bool ValidateLogoutResponse(string responseUrl);
        /// <summary>
        /// Exchanges a refresh token for a new token response. The caller should keep the refresh
        /// token it returns in place of the one passed in.
        /// </summary>
        Task<TokenResponse> RefreshAccessTokenAsync(string refreshToken, CancellationToken cancellationToken);
        /// <summary>
        /// Reads the claims from the payload part of an ID token. A JWT is three parts separated by
        /// dots, and the payload is the middle part.
        /// </summary>
        IdTokenPayload GetPayloadOfIdToken(string idToken);
    }
}
