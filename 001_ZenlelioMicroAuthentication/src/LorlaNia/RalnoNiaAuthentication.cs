using System;
using System.Collections.Generic;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Security.Authentication;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;

using Newtonsoft.Json;

using Zenlelio.Micro.Authentication.LorlaNia.Interfaces;
using Zenlelio.Micro.Authentication.LorlaNia.Resources;

namespace Zenlelio.Micro.Authentication.LorlaNia
{
    /// <summary>
    /// Represents the authentication service for connecting with Zenlelio ID.
    /// </summary>
    public class RalnoNiaAuthentication : IRalnoNiaAuthentication, IDisposable
    {
        private readonly ILogger logger;
        private readonly RalnoNiaAuthenticationOptions options;
        private readonly IOpenIdConnectConfigurationProvider configProvider;
        private readonly IPkceHelper pkceHelper;
        private readonly HttpClient httpClient;
        private readonly AuthenticationFactory authenticationFactory;

        // OIDC Configuration
        private OpenIdConnectConfiguration? oidcConfig;

        // Thread-safe authentication state management
        private readonly object authenticationLock = new();
        private readonly Dictionary<string, DateTime> activeLogoutStates = new();
        private AuthenticationSession? currentLoginSession;
        private CancellationTokenSource? currentCancellationSource;
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="RalnoNiaAuthentication"/> class.
        /// </summary>
        /// <param name="optionsAccessor">The options containing configuration parameters for the Zenlelio ID service.</param>
        /// <param name="configProvider">Provides configuration for OpenID Connect.</param>
        /// <param name="pkceHelper">Helper for PKCE (Proof Key for Code Exchange).</param>
        /// <param name="httpClient">The HTTP client dependency for making HTTP requests.</param>
        /// <param name="loggerFactory">The logger factory for creating logger instances.</param>
        /// <exception cref="ArgumentNullException">Thrown when one of the required parameters is null.</exception>
        public RalnoNiaAuthentication(
            RalnoNiaAuthenticationOptions optionsAccessor,
            IOpenIdConnectConfigurationProvider configProvider,
            IPkceHelper pkceHelper,
            HttpClient httpClient,
            ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<RalnoNiaAuthentication>();
            logger.LogDebug("RalnoNiaAuthentication(): Initializing Zenlelio ID authentication");
            options = optionsAccessor ?? throw new ArgumentNullException(nameof(optionsAccessor));
            this.configProvider = configProvider ?? throw new ArgumentNullException(nameof(configProvider));
            this.pkceHelper = pkceHelper ?? throw new ArgumentNullException(nameof(pkceHelper));
            logger.LogInformation("RalnoNiaAuthentication(): Zenlelio ID authentication initialized successfully");
            this.httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            authenticationFactory = new AuthenticationFactory(loggerFactory);
        }


        /// <summary>
        /// Cancels the current authentication process if one is in progress.
        /// Thread-safe method that can be called from any thread.
        /// </summary>
        public void CancelAuthentication()
        {
            lock (authenticationLock)
            {
                CancelCurrentAuthenticationCore();
            }
        }


        /// <summary>
        /// Disposes the authentication service and performs cleanup.
        /// </summary>
        public void Dispose()
        {
            // A repeated Dispose skips the cancellation work but still calls SuppressFinalize.
            if (!disposed)
            {
                // disposed is set under the same lock that cancels the running flow. After this,
                // ThrowIfDisposed rejects new logins and logouts. Methods without that call keep
                // working.
                lock (authenticationLock)
                {
                    CancelCurrentAuthenticationCore();
                    disposed = true;
                }
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Initiates the login process by opening the default system browser.
        /// </summary>
        /// <param name="cancellationToken">Token used to cancel the authentication flow.</param>
        /// <returns>
        /// A task representing the login operation.
        /// The task result contains a <see cref="TokenResponse"/> with the authentication tokens received after successful login.
        /// </returns>
        /// <exception cref="AuthenticationException">Thrown when authentication fails or is canceled.</exception>
        public async Task<TokenResponse> LoginViaDefaultBrowserAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();

            CancellationTokenSource linkedSource;
            CancellationToken linkedToken;
            lock (authenticationLock)
            {
                // Starting a login cancels any flow already running, whether from this call or
                // another, before creating the new source.
                CancelCurrentAuthenticationCore(); // Cancel any existing flows
                // The linked source is cancelled by either the caller's token or
                // CancelAuthentication, Dispose, or a later login. The catch filters below tell
                // these two cases apart.
                currentCancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                linkedSource = currentCancellationSource;
                linkedToken = linkedSource.Token;
            }

            try
            {
                using IAuthenticationFlow flow = authenticationFactory.CreateDefaultBrowserFlow(options);
                TokenResponse tokenResponse = await flow.LoginAsync(this, linkedToken);
                logger.LogInformation("LoginViaDefaultBrowserAsync(): Login via default browser completed successfully.");
                return tokenResponse;
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                logger.LogInformation("LoginViaDefaultBrowserAsync(): Authentication was canceled by external request");
                throw; // Re-throw original external cancellation
            }
            catch (OperationCanceledException)
            {
                logger.LogInformation("LoginViaDefaultBrowserAsync(): Authentication was canceled internally");
                throw new AuthenticationException("Authentication was canceled");
            }
            finally
            {
                lock (authenticationLock)
                {
                    // This runs on success too. Unless a later login has replaced this one, the
                    // session is gone once this method returns and CompleteAuthenticationAsync
                    // would report no active session.
                    if (ReferenceEquals(currentCancellationSource, linkedSource))
                    {
                        CleanupCurrentAuthentication();
                    }
                }
            }
        }

        /// <summary>
        /// Completes the authentication process by exchanging the authorization code retrieved from a response URL for tokens.
        /// </summary>
        /// <param name="authorizationCodeUrl">The response URL containing the authorization code.</param>
        /// <param name="cancellationToken">Token used to cancel the authentication flow.</param>
        /// <returns>
        /// A task representing the authentication completion operation.
        /// The task result contains a <see cref="TokenResponse"/> with the authentication tokens received after successful login.
        /// </returns>
        /// <exception cref="AuthenticationException">Thrown when authentication fails or is canceled.</exception>
        /// <exception cref="ArgumentNullException">Thrown when token parameters cannot be validated.</exception>
        public async Task<TokenResponse> CompleteAuthenticationAsync(string authorizationCodeUrl, CancellationToken cancellationToken = default)
        {
            logger.LogDebug("CompleteAuthenticationAsync(): Starting authentication with URL: {AuthorizationCodeUrl}", authorizationCodeUrl);

            try
            {
                if (string.IsNullOrWhiteSpace(authorizationCodeUrl))
                {
                    throw new ArgumentException(ResourceStrings.CompleteAuthenticationAsync_AuthorizationCodeUrlInvalid, nameof(authorizationCodeUrl));
                }

                // Besides extracting the code, this rejects provider errors and checks the
                // returned state against the current session.
                var authorizationCode = ParseAuthorizationCodeFromResponse(authorizationCodeUrl);
                logger.LogDebug("CompleteAuthenticationAsync(): Retrieved authorization code: {AuthorizationCode}", authorizationCode);

                AuthenticationSession loginSession;
                lock (authenticationLock)
                {
                    if (currentLoginSession == null)
                    {
                        logger.LogError("CompleteAuthenticationAsync(): No active login session found");
                        throw new AuthenticationException("No active login session found. Please initiate login first.");
                    }
                    // A local reference to the session is taken under the lock. The exchange and
                    // the nonce check then use the same verifier and nonce, even if another thread
                    // replaces or clears the session meanwhile.
                    loginSession = currentLoginSession;
                }

                // The steps run in this order: code exchange, userinfo call, then ID token
                // signature and lifetime, nonce, and scopes. The nonce is read only from a
                // principal whose signature has already been validated.
                var tokenResponse = await ExchangeAuthorizationCodeForTokensAsync(authorizationCode, loginSession.CodeVerifier, cancellationToken).ConfigureAwait(false);
                logger.LogInformation("CompleteAuthenticationAsync(): Exchanged authorization code for tokens");

                // Validate access token using userinfo endpoint
                if (await ValidateAccessToken(tokenResponse.AccessToken, cancellationToken))
                {
                    logger.LogInformation("CompleteAuthenticationAsync(): Access token validated successfully");
                }
                else
                {
                    logger.LogError("CompleteAuthenticationAsync(): Access token validation failed");
                    throw new AuthenticationException(ResourceStrings.CompleteAuthenticationAsync_AccessTokenValidationFailed);
                }

                TokenValidationParameters tokenValidationParameters = await CreateTokenValidationParametersAsync(cancellationToken).ConfigureAwait(false);
                logger.LogDebug("CompleteAuthenticationAsync(): Created token validation parameters");

                ClaimsPrincipal claimsPrincipal = ValidateToken(tokenResponse.IdToken, tokenValidationParameters);
                logger.LogDebug("CompleteAuthenticationAsync(): ID token validated successfully");

                // A missing nonce claim counts as a mismatch, because the stored nonce is never
                // empty.
                var nonceClaim = claimsPrincipal.FindFirst("nonce")?.Value;

                // Verify the returned nonce claim against the stored nonce for this session
                if (string.IsNullOrEmpty(nonceClaim) || !string.Equals(nonceClaim, loginSession.Nonce, StringComparison.Ordinal))
                {
                    logger.LogError("CompleteAuthenticationAsync(): Nonce parameter mismatch");
                    throw new AuthenticationException(ResourceStrings.CompleteAuthenticationAsync_StateMismatch);
                }

                // Validate granted scopes against requested scopes
                ValidateTokenScope(tokenResponse, options.Scope);

                return tokenResponse;
            }
            catch (HttpRequestException ex)
            {
                logger.LogError(ex, "CompleteAuthenticationAsync(): Network error during token exchange");
                throw new AuthenticationException(ResourceStrings.CompleteAuthenticationAsync_NetworkError, ex);
            }
            catch (SecurityTokenException ex)
            {
                logger.LogError(ex, "CompleteAuthenticationAsync(): Token validation failed");
                throw new AuthenticationException(ResourceStrings.CompleteAuthenticationAsync_TokenValidationFailed, ex);
            }
            catch (OperationCanceledException ex)
            {
                logger.LogError(ex, "CompleteAuthenticationAsync(): Authentication was canceled");
                throw new AuthenticationException(ResourceStrings.CompleteAuthenticationAsync_AuthenticationCanceled, ex);
            }
            catch (AuthenticationException ex)
            {
                logger.LogError(ex, "CompleteAuthenticationAsync(): Authentication exception");
                throw;
            }
        }

        /// <summary>
        /// Creates an authorization request URL based on OpenID Connect configuration and PKCE.
        /// </summary>
        /// <returns>
        /// A task representing the operation to create an authorization request.
        /// The task result contains the authorization request URL.
        /// </returns>
        public async Task<string> CreateAuthorizationRequestAsync(CancellationToken cancellationToken = default)
        {
            logger.LogDebug("CreateAuthorizationRequestAsync(): Creating authorization request URL");

            // Get OpenID configuration if not already done
            if (oidcConfig == null)
            {
                // After this await, oidcConfig is set unless the provider call threw.
                await GetOpenIdConfig(cancellationToken);
            }

            // Check for cancellation
            cancellationToken.ThrowIfCancellationRequested();

            // Generate state, nonce, PKCE code verifier and code challenge
            var state = Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture);
            // The "N" format gives 32 lowercase hex digits with no hyphens. The value therefore
            // passes through EscapeDataString unchanged.
            var nonce = Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture);
            // The verifier stays only in the session until the code exchange. The challenge
            // derived from it is sent with method S256, so the exchange must post this exact
            // verifier.
            var codeVerifier = pkceHelper.CreateCodeVerifier(64);
            var codeChallenge = pkceHelper.CreateCodeChallenge(codeVerifier);

            logger.LogDebug("CreateAuthorizationRequestAsync(): Generated state: {State}, nonce: {Nonce}", state, nonce);
            logger.LogDebug("CreateAuthorizationRequestAsync(): Generated code verifier and challenge");

            // Thread-safe session storage
            lock (authenticationLock)
            {
                // Each call replaces the previous session. Its state, nonce and verifier are
                // discarded, so a redirect answering an earlier authorization URL fails the state
                // check.
                currentLoginSession = new AuthenticationSession(state, nonce, codeVerifier, codeChallenge);
            }

            // Build the authorization URL
            var authUrlBuilder = new StringBuilder();
            authUrlBuilder.Append(oidcConfig?.AuthorizationEndpoint);
            authUrlBuilder.Append("?response_type=code");
            // The ClientId, RedirectUri and Scope values are escaped individually, so spaces in
            // the scope become %20.
            authUrlBuilder.Append("&client_id=" + Uri.EscapeDataString(options.ClientId));
            authUrlBuilder.Append("&redirect_uri=" + Uri.EscapeDataString(options.RedirectUri));
            authUrlBuilder.Append("&scope=" + Uri.EscapeDataString(options.Scope));
            authUrlBuilder.Append("&state=" + Uri.EscapeDataString(state));
            authUrlBuilder.Append("&nonce=" + Uri.EscapeDataString(nonce));
            // prompt=login asks the provider to authenticate the user again, even when it already
            // holds a session.
            authUrlBuilder.Append("&prompt=login");
            authUrlBuilder.Append("&code_challenge=" + Uri.EscapeDataString(codeChallenge));
            authUrlBuilder.Append("&code_challenge_method=S256");

            logger.LogInformation("CreateAuthorizationRequestAsync(): Authorization request URL created successfully");
            return authUrlBuilder.ToString();
        }

        /// <summary>
        /// Creates a logout request URL based on OpenID Connect configuration.
        /// </summary>
        /// <param name="idToken">The ID token to include as a hint in the logout request.</param>
        /// <returns>
        /// A task representing the operation to create a logout request.
        /// The task result contains the logout request URL.
        /// </returns>
        public async Task<string> CreateLogoutRequestAsync(string idToken)
        {
            if (string.IsNullOrWhiteSpace(idToken))
            {
                throw new ArgumentException(ResourceStrings.CreateLogoutRequestAsync_IdTokenInvalid, nameof(idToken));
            }

            // Get OpenID configuration if not already done
            if (oidcConfig == null)
            {
                await GetOpenIdConfig().ConfigureAwait(false);
            }

            // Generate a state parameter for CSRF protection
            var logoutState = Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture);

            // Thread-safe state storage for logout validation
            lock (authenticationLock)
            {
                // Clean up old logout states (older than 10 minutes)
                CleanupExpiredLogoutStates();
                // Expired entries are purged before the new state is added. The dictionary only
                // shrinks when a new logout request is created.
                activeLogoutStates[logoutState] = DateTime.UtcNow;
            }

            logger.LogDebug("CreateLogoutRequestAsync(): Generated logout state: {LogoutState}", logoutState);

            // Build the logout URL with encoded parameters
            var logoutUrlBuilder = new StringBuilder();
            logoutUrlBuilder.Append(oidcConfig?.EndSessionEndpoint);
            logoutUrlBuilder.Append("?id_token_hint=" + Uri.EscapeDataString(idToken));
            logoutUrlBuilder.Append("&client_id=" + Uri.EscapeDataString(options.ClientId));
            logoutUrlBuilder.Append("&state=" + Uri.EscapeDataString(logoutState));
            logoutUrlBuilder.Append("&post_logout_redirect_uri=" + Uri.EscapeDataString(options.LogoutRedirectUri));

            logger.LogInformation("CreateLogoutRequestAsync(): Logout request URL created successfully");
            return logoutUrlBuilder.ToString();
        }

        /// <summary>
        /// Logs out the user silently using a GET request with construct query string.
        /// The response from this request will contain pure HTML (html&lt; head&gt; based on the Zenlelio ID design) 
        /// that notifies users that it was successfully logged out.
        /// </summary>
        /// <param name="idToken">The ID token to include as a hint in the logout request.</param>
        /// <param name="cancellationToken">Token used to cancel the logout operation.</param>
        /// <returns>
        /// A task representing the silent logout operation.
        /// The task result indicates whether the logout was successful.
        /// </returns>
        public async Task<bool> LogoutSilentlyAsync(string idToken, CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();
            logger.LogDebug("LogoutSilentlyAsync(): Starting silent logout via HTTP request.");

            try
            {
                if (string.IsNullOrWhiteSpace(idToken))
                {
                    throw new ArgumentException(ResourceStrings.CreateLogoutRequestAsync_IdTokenInvalid, nameof(idToken));
                }

                // Get OpenID configuration if not already done
                if (oidcConfig == null)
                {
                    await GetOpenIdConfig(cancellationToken).ConfigureAwait(false);
                }

                // Generate a state parameter for CSRF protection
                string logoutState = Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture);

                // Thread-safe state storage for logout validation
                lock (authenticationLock)
                {
                    // Clean up old logout states (older than 10 minutes)
                    CleanupExpiredLogoutStates();
                    // A state is registered even though this method does not read the response's
                    // state. The entry stays until the ten-minute purge removes it.
                    activeLogoutStates[logoutState] = DateTime.UtcNow;
                }

                logger.LogDebug("LogoutSilentlyAsync(): Generated logout state: {LogoutState}", logoutState);

                // Construct the URL with query parameters directly
                var queryParameters = new Dictionary<string, string>
                {
                    ["id_token_hint"] = idToken,
                    ["client_id"] = options.ClientId,
                    ["state"] = logoutState,
                    ["post_logout_redirect_uri"] = options.LogoutRedirectUri
                };

                // Each key and value is escaped separately before being joined with '&'.
                string queryString = string.Join("&", queryParameters.Select(kvp =>
                    Uri.EscapeDataString(kvp.Key) + "=" + Uri.EscapeDataString(kvp.Value)));

                string logoutUrl = oidcConfig?.EndSessionEndpoint + "?" + queryString;

                logger.LogDebug("LogoutSilentlyAsync(): Sending logout request to: {EndSessionEndpoint}", oidcConfig?.EndSessionEndpoint);

                // Send the request - the response contents will be pure HTML
                using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, logoutUrl);
                using HttpResponseMessage response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);

                // For logout requests, we consider success if we get any response
                if (response.IsSuccessStatusCode || (response.StatusCode >= System.Net.HttpStatusCode.Redirect && response.StatusCode < System.Net.HttpStatusCode.BadRequest))
                {
                    logger.LogInformation("LogoutSilentlyAsync(): Silent logout request sent successfully.");
                    return true;
                }

                logger.LogWarning("LogoutSilentlyAsync(): Logout request returned status: {StatusCode}", response.StatusCode);
                return false;
            }
            catch (HttpRequestException ex)
            {
                logger.LogError(ex, "LogoutSilentlyAsync(): Network error during silent logout");
                return false;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "LogoutSilentlyAsync(): Error during silent logout");
                return false;
            }
        }

        /// <summary>
        /// Logs out silently and validates that the token has been invalidated.
        /// </summary>
        /// <param name="idToken">The ID token to use for logout.</param>
        /// <param name="accessToken">The access token to validate after logout.</param>
        /// <param name="cancellationToken">Token used to cancel the operation.</param>
        /// <returns>
        /// A task representing the operation to log out silently with validation.
        /// The task result is true if logout was successful and token is invalidated, false otherwise.
        /// </returns>
        public async Task<bool> LogoutSilentlyWithValidationAsync(string idToken, string accessToken, CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();
            logger.LogDebug("LogoutSilentlyWithValidationAsync(): Starting silent logout with validation.");

            try
            {
                // Validate parameters
                if (string.IsNullOrWhiteSpace(idToken))
                {
                    throw new ArgumentException("ID token cannot be null or empty.", nameof(idToken));
                }

                if (string.IsNullOrWhiteSpace(accessToken))
                {
                    throw new ArgumentException("Access token cannot be null or empty.", nameof(accessToken));
                }

                // Execute silent logout
                bool logoutRequestSuccessful = await LogoutSilentlyAsync(idToken, cancellationToken).ConfigureAwait(false);
                if (!logoutRequestSuccessful)
                {
                    logger.LogWarning("LogoutSilentlyWithValidationAsync(): Failed to send logout request.");
                    return false;
                }

                // Wait a moment for the logout to propagate
                await Task.Delay(TimeSpan.FromSeconds(2), cancellationToken).ConfigureAwait(false);

                // Validate that the token is now invalid
                bool isStillValid = await ValidateAccessToken(accessToken, cancellationToken).ConfigureAwait(false);
                if (isStillValid)
                {
                    logger.LogWarning("LogoutSilentlyWithValidationAsync(): Access token is still valid after logout attempt.");
                    return false;
                }

                logger.LogInformation("LogoutSilentlyWithValidationAsync(): Silent logout verified successfully - token is now invalid.");
                return true;
            }
            catch (ArgumentException ex)
            {
                logger.LogError(ex, "LogoutSilentlyWithValidationAsync(): Invalid argument: {Message}", ex.Message);
                throw;
            }
            catch (OperationCanceledException ex)
            {
                logger.LogInformation("LogoutSilentlyWithValidationAsync(): Operation was canceled: {Message}", ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "LogoutSilentlyWithValidationAsync(): Error during silent logout with validation");
                return false;
            }
        }

        /// <summary>
        /// Revokes an access or refresh token on the authorization server.
        /// </summary>
        /// <param name="token">The token to revoke (access token or refresh token).</param>
        /// <param name="tokenTypeHint">Hint about the type of token being revoked ("access_token" or "refresh_token").</param>
        /// <param name="cancellationToken">Token used to cancel the revocation operation.</param>
        /// <returns>True if the token was successfully revoked, false otherwise.</returns>
        public async Task<bool> RevokeTokenAsync(string token, string? tokenTypeHint = null, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                throw new ArgumentException("Token cannot be null or empty.", nameof(token));
            }

            // Get OpenID configuration if not already done
            if (oidcConfig == null)
            {
                await GetOpenIdConfig(cancellationToken).ConfigureAwait(false);
            }

            // Check if revocation endpoint is available
            if (string.IsNullOrEmpty(oidcConfig?.RevocationEndpoint?.ToString()))
            {
                logger.LogWarning("RevokeTokenAsync(): Revocation endpoint not available");
                return false;
            }

            var content = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("token", token),
                new KeyValuePair<string, string>("client_id", options.ClientId)
            };

            // token_type_hint is sent only when supplied. Otherwise the server has to work out the
            // token type itself.
            if (!string.IsNullOrEmpty(tokenTypeHint))
            {
                content.Add(new KeyValuePair<string, string>("token_type_hint", tokenTypeHint));
            }

            try
            {
                var formContent = new FormUrlEncodedContent(content);
                using var response = await httpClient.PostAsync(oidcConfig.RevocationEndpoint.ToString(), formContent, cancellationToken).ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    logger.LogInformation("RevokeTokenAsync(): Token revoked successfully");
                    return true;
                }

                logger.LogWarning("RevokeTokenAsync(): Token revocation failed with status: {StatusCode}", response.StatusCode);
                return false;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "RevokeTokenAsync(): Error during token revocation");
                return false;
            }
        }

        /// <summary>
        /// Validates that a logout response contains a valid state parameter to prevent CSRF under open redirect attacks.
        /// </summary>
        /// <param name="responseUrl">The complete response URL from the logout redirect.</param>
        /// <returns>True if the state is valid and matches a pending logout request, false otherwise.</returns>
        /// <exception cref="ArgumentException">Thrown when the response URL is null or empty.</exception>
        public bool ValidateLogoutResponse(string responseUrl)
        {
            if (string.IsNullOrWhiteSpace(responseUrl))
            {
                throw new ArgumentException("Response URL cannot be null or empty.", nameof(responseUrl));
            }

            // new Uri throws UriFormatException for a relative or malformed address. That
            // exception is not caught here.
            var uri = new Uri(responseUrl);
            var queryParams = QueryHelpers.ParseQuery(uri.Query);

            // Extract state parameter from the response
            var returnedState = queryParams.TryGetValue("state", out var stateValue) ? stateValue.ToString() : null;

            if (string.IsNullOrEmpty(returnedState))
            {
                logger.LogError("ValidateLogoutResponse(): State parameter not found in logout response");
                throw new AuthenticationException("State parameter not found in logout response");
            }

            // Thread-safe validation against active logout states
            lock (authenticationLock)
            {
                // Age is not checked here. An entry is dropped only by the purge in the next
                // logout request or by a successful match below.
                if (!activeLogoutStates.ContainsKey(returnedState))
                {
                    logger.LogError("ValidateLogoutResponse(): Invalid or expired logout state");
                    throw new AuthenticationException("Invalid or expired logout state");
                }

                // Remove the validated state to prevent replay attacks
                activeLogoutStates.Remove(returnedState);
                logger.LogDebug("ValidateLogoutResponse(): Logout state validated and removed: {ReturnedState}", returnedState);
            }

            return true;
        }

        /// <summary>
        /// Parses the authorization code from the response URL.
        /// </summary>
        /// <param name="responseUrl">The response URL containing the authorization code.</param>
        /// <returns>The authorization code extracted from the response URL.</returns>
        /// <exception cref="AuthenticationException">Thrown when the authorization code is not found in the response.</exception>
        /// <exception cref="ArgumentException">Thrown when the response URL is null or empty.</exception>
        /// <exception cref="UriFormatException">Thrown when the response URL is invalid format.</exception>
        public string ParseAuthorizationCodeFromResponse(string responseUrl)
        {
            if (string.IsNullOrWhiteSpace(responseUrl))
            {
                throw new ArgumentException(ResourceStrings.ParseAuthorizationCodeFromResponse_ResponseUrlInvalid, nameof(responseUrl));
            }

            var uri = new Uri(responseUrl);
            var queryParams = QueryHelpers.ParseQuery(uri.Query);

            // Missing keys give null rather than an empty string.
            var authorizationCode = queryParams.TryGetValue("code", out var codeValue) ? codeValue.ToString() : null;
            var returnedState = queryParams.TryGetValue("state", out var stateValue) ? stateValue.ToString() : null;
            var error = queryParams.TryGetValue("error", out var errorValue) ? errorValue.ToString() : null;
            var errorDescription = queryParams.TryGetValue("error_description", out var errorDescValue) ? errorDescValue.ToString() : null;
            var errorUri = queryParams.TryGetValue("error_uri", out var errorUriValue) ? errorUriValue.ToString() : null;

            // Sanitize error parameters to prevent log injection attacks
            error = SanitizeErrorParameter(error ?? string.Empty);
            // Sanitizing runs before the switch below, so matching happens on the stripped value.
            // Example: "access_denied\r\n" still matches the access_denied case. Null parameters
            // become empty strings here, so the later emptiness checks cover both absent and empty
            // values.
            errorDescription = SanitizeErrorParameter(errorDescription ?? string.Empty);
            errorUri = SanitizeErrorUriParameter(errorUri ?? string.Empty);

            // Check for OAuth2 error parameters first
            if (!string.IsNullOrEmpty(error))
            {
                // An error takes precedence over a code. A redirect carrying both an error and a
                // code throws and never reaches the state check. Only the seven listed error
                // values get their own message.
                switch (error)
                {
                    case "access_denied":
                        logger.LogError("ParseAuthorizationCodeFromResponse(): OAuth error: {Error}, Description: {ErrorDescription}, Uri: {ErrorUri}", error, errorDescription, errorUri);
                        throw new OAuthException(error, ResourceStrings.ParseAuthorizationCodeFromResponse_AccessDenied, errorUri);
                    case "invalid_request":
                        logger.LogError("ParseAuthorizationCodeFromResponse(): OAuth error: {Error}, Description: {ErrorDescription}, Uri: {ErrorUri}", error, errorDescription, errorUri);
                        throw new OAuthException(error, ResourceStrings.ParseAuthorizationCodeFromResponse_InvalidRequest, errorUri);
                    case "unauthorized_client":
                        logger.LogError("ParseAuthorizationCodeFromResponse(): OAuth error: {Error}, Description: {ErrorDescription}, Uri: {ErrorUri}", error, errorDescription, errorUri);
                        throw new OAuthException(error, ResourceStrings.ParseAuthorizationCodeFromResponse_UnauthorizedClient, errorUri);
                    case "unsupported_response_type":
                        logger.LogError("ParseAuthorizationCodeFromResponse(): OAuth error: {Error}, Description: {ErrorDescription}, Uri: {ErrorUri}", error, errorDescription, errorUri);
                        throw new OAuthException(error, ResourceStrings.ParseAuthorizationCodeFromResponse_UnsupportedResponseType, errorUri);
                    case "invalid_scope":
                        logger.LogError("ParseAuthorizationCodeFromResponse(): OAuth error: {Error}, Description: {ErrorDescription}, Uri: {ErrorUri}", error, errorDescription, errorUri);
                        throw new OAuthException(error, ResourceStrings.ParseAuthorizationCodeFromResponse_InvalidScope, errorUri);
                    case "server_error":
                        logger.LogError("ParseAuthorizationCodeFromResponse(): OAuth error: {Error}, Description: {ErrorDescription}, Uri: {ErrorUri}", error, errorDescription, errorUri);
                        throw new OAuthException(error, ResourceStrings.ParseAuthorizationCodeFromResponse_ServerError, errorUri);
                    case "temporarily_unavailable":
                        logger.LogError("ParseAuthorizationCodeFromResponse(): OAuth error: {Error}, Description: {ErrorDescription}, Uri: {ErrorUri}", error, errorDescription, errorUri);
                        throw new OAuthException(error, ResourceStrings.ParseAuthorizationCodeFromResponse_TemporarilyUnavailable, errorUri);
                    default:
                        logger.LogError("ParseAuthorizationCodeFromResponse(): Unknown OAuth error: {Error}", error);
                        // Unknown errors are reported as "unknown_error" with an empty URI. The
                        // sanitized provider value appears only in the log.
                        throw new OAuthException("unknown_error", ResourceStrings.ParseAuthorizationCodeFromResponse_UnknownError, string.Empty);
                }
            }

            // Validate authorization code is present
            if (string.IsNullOrEmpty(authorizationCode))
            {
                logger.LogError("ParseAuthorizationCodeFromResponse(): Authorization code not found in the response");
                throw new AuthenticationException(ResourceStrings.ParseAuthorizationCodeFromResponse_AuthorizationCodeNotFound);
            }

            // Thread-safe state validation
            lock (authenticationLock)
            {
                // This holds only while a session exists. A session is created by
                // CreateAuthorizationRequestAsync and cleared by cancellation, Dispose and the end
                // of LoginViaDefaultBrowserAsync. A redirect arriving after any of those fails
                // here.
                if (currentLoginSession == null)
                {
                    logger.LogError("ParseAuthorizationCodeFromResponse(): No active login session found");
                    throw new AuthenticationException("No active login session found");
                }

                // The comparison is ordinal and done under the lock against the session current at
                // this moment. The stored state is always 32 hex digits, so an empty or missing
                // returned state can never match. When the query holds duplicate "state" entries,
                // ToString joins them with commas, so they are rejected too.
                if (string.IsNullOrEmpty(returnedState) || !string.Equals(returnedState, currentLoginSession.State, StringComparison.Ordinal))
                {
                    logger.LogError("ParseAuthorizationCodeFromResponse(): State parameter mismatch");
                    throw new AuthenticationException(ResourceStrings.ParseAuthorizationCodeFromResponse_StateMismatch);
                }
            }

            logger.LogDebug("ParseAuthorizationCodeFromResponse(): Authorization code retrieved: {Code}", authorizationCode);
            return authorizationCode;
        }

        /// <summary>
        /// Exchanges an authorization code for tokens, performing all necessary steps.
        /// </summary>
        /// <param name="authorizationCode">The authorization code to exchange.</param>
        /// <param name="cancellationToken">Token used to cancel the operation.</param>
        /// <returns>TokenResponse containing the exchanged tokens.</returns>
        /// <exception cref="AuthenticationException">Thrown when authentication fails or is canceled.</exception>
        /// <exception cref="HttpRequestException">Thrown on network errors during token exchange.</exception>
        public async Task<TokenResponse> ExchangeAuthorizationCodeForTokensAsync(string authorizationCode, CancellationToken cancellationToken)
        {
            // Thread-safe code verifier retrieval
            AuthenticationSession loginSession;
            lock (authenticationLock)
            {
                if (currentLoginSession == null)
                {
                    logger.LogError("ExchangeAuthorizationCodeForTokensAsync(): No active login session found");
                    throw new AuthenticationException("No active login session found. Please initiate login first.");
                }
                loginSession = currentLoginSession;
            }

            // The verifier comes from the session present at call time. No state or nonce check is
            // done on this path.
            return await ExchangeAuthorizationCodeForTokensAsync(authorizationCode, loginSession.CodeVerifier, cancellationToken);
        }

        /// <summary>
        /// Validates an access token by attempting to retrieve user information from the userinfo endpoint.
        /// </summary>
        /// <param name="accessToken">The access token to validate.</param>
        /// <param name="cancellationToken">Token used to cancel the validation operation.</param>
        /// <returns>User information containing both id_token_payload and userinfo sections.</returns>
        /// <exception cref="ArgumentNullException">Thrown when access token is null or empty.</exception>
        /// <exception cref="AuthenticationException">Thrown when token validation fails or token is invalid.</exception>
        /// <exception cref="HttpRequestException">Thrown on network errors during userinfo request.</exception>
        public async Task<UserInfoResponse> ValidateAccessTokenAndRetrieveUserInfoAsync(string accessToken, CancellationToken cancellationToken = default)
        {
            logger.LogDebug("ValidateAccessTokenAndRetrieveUserInfoAsync(): Retrieving user info from userinfo endpoint.");

            if (string.IsNullOrWhiteSpace(accessToken))
            {
                throw new ArgumentException(ResourceStrings.ValidateAccessTokenAndRetrieveUserInfoAsync_AccessTokenInvalid, nameof(accessToken));
            }

            // Get OpenID configuration if not already done.
            if (oidcConfig == null)
            {
                await GetOpenIdConfig(cancellationToken);
            }

            // Prepare the HTTP request for the userinfo endpoint.
            var request = new HttpRequestMessage(HttpMethod.Get, oidcConfig?.UserInfoEndpoint);
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);

            HttpResponseMessage response;
            try
            {
                response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
                logger.LogDebug("ValidateAccessTokenAndRetrieveUserInfoAsync(): Userinfo endpoint response received, Status Code: {StatusCode}", response.StatusCode);
            }
            catch (HttpRequestException ex)
            {
                logger.LogError(ex, "ValidateAccessTokenAndRetrieveUserInfoAsync(): Network error during userinfo request");
                throw new AuthenticationException(ResourceStrings.ValidateAccessTokenAndRetrieveUserInfoAsync_NetworkError, ex);
            }

            // Read and validate the response content.
            string content = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            // The body is read before the status check so it can appear in the error log.
            if (!response.IsSuccessStatusCode)
            {
                logger.LogError("ValidateAccessTokenAndRetrieveUserInfoAsync(): Userinfo endpoint returned HTTP error: {StatusCode}, Content: {Content}",
                    response.StatusCode, content);
                throw new AuthenticationException(ResourceStrings.ValidateAccessTokenAndRetrieveUserInfoAsync_UserInfoEndpointHttpError);
            }

            // Deserialize the userinfo response.
            UserInfoResponse? userInfoResponse = JsonConvert.DeserializeObject<UserInfoResponse>(content);
            if (userInfoResponse == null)
            {
                logger.LogError("ValidateAccessTokenAndRetrieveUserInfoAsync(): Failed to deserialize userinfo response.");
                throw new AuthenticationException(ResourceStrings.ValidateAccessTokenAndRetrieveUserInfoAsync_UserInfoDeserializationFailed);
            }

            // User info is available.
            logger.LogInformation("ValidateAccessTokenAndRetrieveUserInfoAsync(): User info retrieved successfully.");
            return userInfoResponse;
        }

        /// <summary>
        /// Validates an access token by attempting to retrieve user information from the userinfo endpoint.
        /// </summary>
        /// <param name="accessToken">The access token to validate.</param>
        /// <param name="cancellationToken">Token used to cancel the validation operation.</param>
        /// <returns>True if userinfo endpoint returns successful response, false otherwise.</returns>
        /// <exception cref="ArgumentNullException">Thrown when access token is null or empty.</exception>
        /// <exception cref="AuthenticationException">Thrown when token validation fails or token is invalid.</exception>
        /// <exception cref="HttpRequestException">Thrown on network errors during userinfo request.</exception>
        public async Task<bool> ValidateAccessToken(string accessToken, CancellationToken cancellationToken = default)
        {
            logger.LogDebug("IsAccessTokenValidAsync(): Validating access token.");

            if (string.IsNullOrWhiteSpace(accessToken))
            {
                throw new ArgumentException(ResourceStrings.IsAccessTokenValidAsync_AccessTokenInvalid, nameof(accessToken));
            }

            // Get OpenID configuration if not already done.
            if (oidcConfig == null)
            {
                await GetOpenIdConfig(cancellationToken);
            }

            // Prepare the HTTP request for the userinfo endpoint.
            var request = new HttpRequestMessage(HttpMethod.Get, oidcConfig?.UserInfoEndpoint);
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);

            HttpResponseMessage response;
            try
            {
                response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
                logger.LogDebug("IsAccessTokenValidAsync(): Userinfo endpoint response received, Status Code: {StatusCode}", response.StatusCode);
            }
            catch (HttpRequestException ex)
            {
                logger.LogError(ex, "IsAccessTokenValidAsync(): Network error during userinfo request");
                throw new AuthenticationException(ResourceStrings.IsAccessTokenValidAsync_NetworkError, ex);
            }

            // Read and validate the response content.
            string content = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            // A non-success status gives false. A network failure throws AuthenticationException
            // instead, so callers must handle both outcomes.
            if (!response.IsSuccessStatusCode)
            {
                logger.LogError("IsAccessTokenValidAsync(): Userinfo endpoint returned HTTP error: {StatusCode}, Content: {Content}",
                    response.StatusCode, content);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Retrieves the payload from the ID token.
        /// </summary>
        /// <param name="idToken">The ID token string.</param>
        /// <returns>The payload from the ID token.</returns>
        /// <exception cref="ArgumentException">Thrown when token is null, empty, or cannot be read.</exception>
        /// <exception cref="SecurityTokenException">Thrown when token is malformed or payload cannot be extracted.</exception>
        public IdTokenPayload GetPayloadOfIdToken(string idToken)
        {
            if (string.IsNullOrWhiteSpace(idToken))
            {
                throw new ArgumentException(ResourceStrings.GetPayloadOfIdToken_IdTokenInvalid, nameof(idToken));
            }

            // GetPayloadOfIdToken decodes the token without validating it, so the result must not
            // be treated as verified.
            JwtSecurityToken jwtToken = ReadJwtToken(idToken);
            return DeserializePayload(jwtToken);
        }

        /// <summary>
        /// Validates the provided token using the specified validation parameters.
        /// </summary>
        /// <param name="token">The token to validate.</param>
        /// <param name="validationParameters">Token validation parameters.</param>
        /// <returns>A ClaimsPrincipal representing the validated token.</returns>
        /// <exception cref="ArgumentException">Thrown when token is null or empty.</exception>
        /// <exception cref="ArgumentNullException">Thrown when validationParameters is null.</exception>
        /// <exception cref="TokenValidationException">Thrown when token validation fails.</exception>
        public ClaimsPrincipal ValidateToken(string token, TokenValidationParameters validationParameters)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                throw new ArgumentException(ResourceStrings.ValidateToken_TokenInvalid, nameof(token));
            }

            if (validationParameters == null)
            {
                throw new ArgumentNullException(nameof(validationParameters), ResourceStrings.ValidateToken_ValidationParametersNull);
            }

            // A new handler is created per call, so no handler settings are shared between calls.
            JwtSecurityTokenHandler tokenHandler = new();

            try
            {
                // A successful validation returns the principal. The validated token object itself
                // is discarded.
                ClaimsPrincipal validatedToken = tokenHandler.ValidateToken(token, validationParameters, out SecurityToken _);
                logger.LogDebug("ValidateToken(): Token validated successfully");
                return validatedToken;
            }
            catch (SecurityTokenException ex)
            {
                logger.LogError(ex, "ValidateToken(): Token validation failed");
                throw new TokenValidationException(ResourceStrings.ValidateToken_TokenValidationFailed, ex);
            }
            catch (ArgumentException ex)
            {
                logger.LogError(ex, "ValidateToken(): Token is malformed");
                throw new TokenValidationException(ResourceStrings.ValidateToken_TokenMalformed, ex);
            }
            catch (UriFormatException ex)
            {
                logger.LogError(ex, "ValidateToken(): URI format exception");
                throw new TokenValidationException(ResourceStrings.ValidateToken_UriFormatException, ex);
            }

        }

        /// <summary>
        /// Refreshes an access token using a stored refresh token.
        /// </summary>
        /// <param name="refreshToken">The refresh token to use for obtaining a new access token.</param>
        /// <param name="cancellationToken">Token used to cancel the refresh operation.</param>
        /// <returns>TokenResponse containing the new tokens.</returns>
        /// <exception cref="ArgumentException">Thrown when refresh token is null or empty.</exception>
        /// <exception cref="HttpRequestException">Thrown on network errors during token refresh.</exception>
        /// <exception cref="AuthenticationException">Thrown when token refresh fails.</exception>
        public async Task<TokenResponse> RefreshAccessTokenAsync(string refreshToken, CancellationToken cancellationToken = default)
        {
            logger.LogDebug("RefreshAccessTokenAsync(): Refreshing access token using refresh token.");

            if (string.IsNullOrWhiteSpace(refreshToken))
            {
                throw new ArgumentException("Refresh token cannot be null or empty.", nameof(refreshToken));
            }

            if (oidcConfig == null)
            {
                await GetOpenIdConfig(cancellationToken);
            }

            // Prepare the token request with 'refresh_token' grant type.
            var content = new FormUrlEncodedContent(new[]
            {
            new KeyValuePair<string, string>("grant_type", "refresh_token"),
            new KeyValuePair<string, string>("refresh_token", refreshToken),
            new KeyValuePair<string, string>("client_id", options.ClientId)
        });

            HttpResponseMessage response;
            try
            {
                response = await httpClient.PostAsync(oidcConfig?.TokenEndpoint, content, cancellationToken);
                logger.LogDebug("RefreshAccessTokenAsync(): Token endpoint response received, Status Code: {StatusCode}", response.StatusCode);
            }
            catch (HttpRequestException ex)
            {
                logger.LogError(ex, "RefreshAccessTokenAsync(): Network error during token refresh");
                throw new AuthenticationException("A network error occurred when refreshing the token.", ex);
            }

            // The body is read before the status check so it can be logged on failure.
            var formContent = await response.Content.ReadAsStringAsync(cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogError("RefreshAccessTokenAsync(): Token endpoint returned HTTP error: {StatusCode}, Content: {Content}",
                    response.StatusCode, formContent);
                throw new AuthenticationException("Token refresh failed due to an HTTP error from the token endpoint.");
            }

            // The refreshed tokens are only deserialized. No ID token, nonce or scope check is
            // applied here.
            TokenResponse? tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(formContent);
            if (tokenResponse == null)
            {
                logger.LogError("RefreshAccessTokenAsync(): Failed to deserialize the token refresh response.");
                throw new AuthenticationException("Token refresh failed due to an unexpected response format.");
            }

            logger.LogInformation("RefreshAccessTokenAsync(): New tokens received and deserialized successfully.");
            return tokenResponse;
        }

        /// <summary>
        /// Throws an ObjectDisposedException if the service has been disposed.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                // Login and the silent logout methods call this first. The other public methods do
                // not.
                throw new ObjectDisposedException(nameof(RalnoNiaAuthentication));
            }
        }

        /// <summary>
        /// Sanitizes OAuth2 error parameters to prevent log injection and XSS attacks.
        /// </summary>
        /// <param name="input">The input string to sanitize.</param>
        /// <returns>A sanitized string with only allowed characters according to RFC 6749.</returns>
        private static string SanitizeErrorParameter(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            // OAuth2 error parameter character set according to RFC 6749:
            // error = 1*NQSCHAR
            // NQSCHAR = %x20-21 / %x23-5B / %x5D-7E
            // This allows: space(0x20), !(0x21), #(0x23)-[(0x5B), ](0x5D)-~(0x7E)
            // Excludes: " (0x22) and \ (0x5C)
            var allowedChars = new HashSet<char>(
                Enumerable.Range(0x20, 0x7E - 0x20 + 1)        // All printable ASCII from space to ~
                          .Except(new[] { 0x22, 0x5C })        // Remove double quote and backslash
                          .Select(i => (char)i)                // Convert ints back to chars
            );

            // Enumerable.Range(0x20, 0x7E - 0x20 + 1) yields 95 values, 0x20 through 0x7E, minus
            // '"' and '\'. Control characters such as CR and LF are removed, so a provider value
            // cannot start a new log line. Example: "bad\"x\r\n" becomes "badx".
            return new string(input.Where(c => allowedChars.Contains(c)).ToArray());
        }

        /// <summary>
        /// Sanitizes OAuth2 error_uri parameters to prevent log injection and XSS attacks.
        /// </summary>
        /// <param name="input">The input string to sanitize as a URI.</param>
        /// <returns>A sanitized string with only allowed characters.</returns>
        private static string SanitizeErrorUriParameter(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            // Allows printable ASCII from !(0x21) to }(0x7D)
            // Excludes: backslash (0x5C) which could enable path traversal
            var allowedChars = new HashSet<char>(
                Enumerable.Range(0x21, 0x7E - 0x21)           // All printable ASCII from ! to }
                          .Except(new[] { 0x5C })             // Remove backslash 
                          .Select(i => (char)i)               // Convert ints back to chars
            );

            return new string(input.Where(c => allowedChars.Contains(c)).ToArray());
        }

        private IdTokenPayload DeserializePayload(JwtSecurityToken jwtToken)
        {
            // The payload dictionary is serialized back to JSON so it can be mapped onto
            // IdTokenPayload. ReadJwtToken only decodes the token, so these claims have not been
            // checked for signature or lifetime.
            string payloadJson = JsonConvert.SerializeObject(jwtToken.Payload);
            try
            {
                IdTokenPayload? payload = JsonConvert.DeserializeObject<IdTokenPayload>(payloadJson);
                if (payload == null)
                {
                    throw new SecurityTokenException(ResourceStrings.GetPayloadOfIdToken_InvalidIdTokenPayload);
                }
                return payload;
            }
            catch (JsonException ex)
            {
                // Only JsonException is mapped to SecurityTokenException here. A null result is
                // mapped the same way above.
                logger.LogError(ex, "DeserializePayload(): Failed to deserialize ID token payload.");
                throw new SecurityTokenException(ResourceStrings.GetPayloadOfIdToken_InvalidIdTokenPayload, ex);
            }
        }

        private JwtSecurityToken ReadJwtToken(string idToken)
        {
            JwtSecurityTokenHandler tokenHandler = new();
            try
            {
                // Any read failure, including a malformed token, is rethrown as
                // SecurityTokenException.
                return tokenHandler.ReadJwtToken(idToken);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "ReadJwtToken(): Failed to read ID token.");
                throw new SecurityTokenException(ResourceStrings.GetPayloadOfIdToken_InvalidIdTokenFormat, ex);
            }
        }

        private async Task<TokenValidationParameters> CreateTokenValidationParametersAsync(CancellationToken cancellationToken)
        {
            logger.LogDebug("CreateTokenValidationParametersAsync(): Creating token validation parameters");

            // Get OpenID config if not already done
            if (oidcConfig == null)
            {
                await GetOpenIdConfig(cancellationToken);
            }

            // Issuer, signing keys and audience all come from the cached configuration and
            // options. Audience is the client id.
            var validationParameters = new TokenValidationParameters
            {
                ValidateIssuer = true,
                ValidIssuer = oidcConfig?.Issuer,

                ValidateAudience = true,
                ValidAudience = options.ClientId,

                ValidateIssuerSigningKey = true,
                IssuerSigningKeys = oidcConfig?.SigningKeys,

                RequireSignedTokens = true,

                ValidateLifetime = true,
                ClockSkew = TimeSpan.FromMinutes(5)
            };

            logger.LogDebug("CreateTokenValidationParametersAsync(): Token validation parameters created successfully");
            return validationParameters;
        }

        private async Task GetOpenIdConfig(CancellationToken cancellationToken = default)
        {
            logger.LogDebug("GetOpenIdConfig(): Loading OpenID Connect configuration");
            OpenIdConnectConfiguration config =  await configProvider.GetConfigurationAsync(cancellationToken).ConfigureAwait(false);
            // The configuration is kept for the lifetime of this instance and is not reloaded by
            // the code here. Concurrent first calls may each load it, and the last one to finish
            // wins.
            oidcConfig = config;
            logger.LogInformation("GetOpenIdConfig(): OpenID Connect configuration loaded");
        }

        /// <summary>
        /// Cancels the current authentication process and cleans up resources.
        /// Internal method that performs the actual cancellation work.
        /// </summary>
        private void CancelCurrentAuthenticationCore()
        {
            if (currentCancellationSource != null)
            {
                // Cancel is skipped when already requested. The source is still disposed and the
                // session cleared in the cleanup below.
                if (!currentCancellationSource.Token.IsCancellationRequested)
                {
                    logger.LogInformation("CancelCurrentAuthenticationCore(): Canceling active authentication");
                    currentCancellationSource.Cancel();
                }
            }

            // Clean up session state
            CleanupCurrentAuthentication();
        }

        /// <summary>
        /// Cleans up current authentication resources safely.
        /// </summary>
        private void CleanupCurrentAuthentication()
        {
            // Clearing the session makes any pending state check or code exchange fail with "No
            // active login session".
            currentLoginSession = null;

            try
            {
                // Dispose is wrapped so a failure here cannot stop the field from being reset to
                // null.
                currentCancellationSource?.Dispose();
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "CleanupCurrentAuthentication(): Error disposing cancellation source");
            }

            currentCancellationSource = null;
        }

        /// <summary>
        /// Cleans up expired logout states to prevent memory leaks.
        /// </summary>
        private void CleanupExpiredLogoutStates()
        {
            // The cutoff is ten minutes before now. Example: at 12:10:00 UTC, a state stored at
            // 11:59:59 is removed and one stored at 12:00:01 is kept.
            var cutoffTime = DateTime.UtcNow.AddMinutes(-10);
            var expiredStates = activeLogoutStates
                .Where(kvp => kvp.Value < cutoffTime)
                .Select(kvp => kvp.Key)
                .ToList();

            foreach (var expiredState in expiredStates)
            {
                activeLogoutStates.Remove(expiredState);
                logger.LogDebug("CleanupExpiredLogoutStates(): Removed expired logout state: {ExpiredState}", expiredState);
            }
        }

        /// <summary>
        /// Validates that the scope returned in the token response matches the requested scope.
        /// </summary>
        /// <param name="tokenResponse">The token response from the authorization server.</param>
        /// <param name="requestedScope">The scope that was requested.</param>
        /// <exception cref="AuthenticationException">Thrown when the returned scope doesn't match the requested scope.</exception>
        private void ValidateTokenScope(TokenResponse tokenResponse, string requestedScope)
        {
            // An empty or missing scope returns early, so the comparison below never runs on null.
            if (string.IsNullOrEmpty(tokenResponse.Scope))
            {
                logger.LogWarning("ValidateTokenScope(): No scope returned in token response");
                // Some OAuth implementations may not return scope in the response
                // This is acceptable for some use cases but should be logged
                return;
            }

            // Parse requested scopes (space-separated)
            var requestedScopes = requestedScope.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var returnedScopes = tokenResponse.Scope.Split(' ', StringSplitOptions.RemoveEmptyEntries);

            // Check if all requested scopes are present in the returned scopes
            var missingScopes = requestedScopes.Except(returnedScopes).ToList();
            if (missingScopes.Count > 0)
            {
                var missingScopesString = string.Join(", ", missingScopes);
                logger.LogWarning("ValidateTokenScope(): Missing scopes in token response: {MissingScopes}", missingScopesString);
                throw new AuthenticationException($"Token response missing requested scopes: {missingScopesString}");
            }
        }

        /// <summary>
        /// Exchanges an authorization code for tokens using the specified code verifier.
        /// </summary>
        /// <param name="authorizationCode">The authorization code to exchange.</param>
        /// <param name="codeVerifier">The code verifier for PKCE.</param>
        /// <param name="cancellationToken">Token used to cancel the operation.</param>
        /// <returns>TokenResponse containing the exchanged tokens.</returns>
        /// <exception cref="InvalidOperationException">Thrown when code verifier is not initialized.</exception>
        /// <exception cref="AuthenticationException">Thrown when token endpoint returns an error.</exception>
        /// <exception cref="HttpRequestException">Thrown on network errors during token exchange.</exception>
        private async Task<TokenResponse> ExchangeAuthorizationCodeForTokensAsync(string authorizationCode, string codeVerifier, CancellationToken cancellationToken)
        {
            logger.LogDebug("ExchangeAuthorizationCodeForTokensAsync(): Exchanging authorization code for tokens");

            // Get OpenID config if not already done
            if (oidcConfig == null)
            {
                // This loads the configuration only if no earlier call has cached it.
                await GetOpenIdConfig(cancellationToken);
            }

            // An empty verifier is rejected before any request is sent.
            if (string.IsNullOrEmpty(codeVerifier))
            {
                logger.LogError("ExchangeAuthorizationCodeForTokensAsync(): Code verifier is not provided");
                throw new InvalidOperationException(ResourceStrings.ExchangeAuthorizationCodeForTokensAsync_CodeVerifierNotInitialized);
            }

            // Prepare the token request with PKCE code verifier
            var content = new FormUrlEncodedContent([
                new KeyValuePair<string, string>("grant_type", "authorization_code"),
                new KeyValuePair<string, string>("code", authorizationCode),
                new KeyValuePair<string, string>("redirect_uri", options.RedirectUri),
                new KeyValuePair<string, string>("client_id", options.ClientId),
                new KeyValuePair<string, string>("code_verifier", codeVerifier)
            ]);

            HttpResponseMessage response;
            try
            {
                response = await httpClient.PostAsync(oidcConfig?.TokenEndpoint, content, cancellationToken).ConfigureAwait(false);
                logger.LogDebug("ExchangeAuthorizationCodeForTokensAsync(): Token endpoint response received, Status Code: {StatusCode}", response.StatusCode);
            }
            catch (HttpRequestException ex)
            {
                logger.LogError(ex, "ExchangeAuthorizationCodeForTokensAsync(): Network error occurred");
                throw new AuthenticationException(ResourceStrings.ExchangeAuthorizationCodeForTokensAsync_NetworkError, ex);
            }

            // The body is read before the status check so the token endpoint's error can be
            // logged.
            var formContent = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                logger.LogError("ExchangeAuthorizationCodeForTokensAsync(): Token endpoint returned HTTP error: {StatusCode}, Content: {Content}",
                    response.StatusCode, formContent);
                throw new AuthenticationException(ResourceStrings.ExchangeAuthorizationCodeForTokensAsync_TokenEndpointHttpError);
            }

            TokenResponse? tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(formContent);

            if (tokenResponse == null)
            {
                logger.LogError("ExchangeAuthorizationCodeForTokensAsync(): Failed to deserialize token response");
                throw new AuthenticationException(ResourceStrings.ExchangeAuthorizationCodeForTokensAsync_TokenResponseDeserializationFailed);
            }

            logger.LogInformation("ExchangeAuthorizationCodeForTokensAsync(): Tokens received and deserialized successfully");
            return tokenResponse;
        }
    }
}
