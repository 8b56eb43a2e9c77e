using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.Micro.Authentication.RalnoNia.Interfaces;
using Zenlelio.Micro.Authentication.RalnoNia.Resources;

namespace Zenlelio.Micro.Authentication.RalnoNia;

/// <summary>
/// Provides authentication functionality using RalnoNia and OpenID Connect protocols,
/// enabling secure login flows and user identity validation in applications.
/// </summary>
/// <remarks>
/// Implements industry-standard security patterns including PKCE for public clients,
/// automatic token validation, and configurable authentication flows.
/// Handles native app authentication via system browser with loopback redirect,
/// including robust error handling and resource cleanup.
///
/// This class follows security best practices:
/// - Uses PKCE (Proof Key for Code Exchange) for authorization code flow
/// - Implements state and nonce parameters for CSRF and replay protection
/// - Validates all token signatures and claims
/// - Supports token refresh for long-lived sessions
/// </remarks>
public class RalnoNiaAuthentication : IRalnoNiaAuthentication, IDisposable
{
    #region ========== Fields and Thread Safety ==========

    // Logger for diagnostic information and error tracking
    private readonly ILogger logger;

    // Configuration options for authentication endpoints and client settings
    private readonly RalnoNiaAuthenticationOptions options;

    // Provider for OpenID Connect discovery and configuration retrieval
    private readonly IOpenIdConnectConfigurationProvider configProvider;

    // OpenID Connect configuration containing endpoints and signing keys
    private OpenIdConnectConfiguration? oidcConfig;

    // PKCE (Proof Key for Code Exchange) implementation for enhanced security
    private readonly IPkceHelper pkceHelper;

    // HTTP client for token endpoint communication
    private readonly HttpClient httpClient;

    // Current authentication session containing PKCE verifier and state parameters
    private AuthenticationSession? currentLoginSession;

    // Thread-safety: tracks active/pending logout requests by state parameter
    private readonly Dictionary<string, DateTime> activeLogoutStates = [];

    // Factory for creating different authentication flow types
    private readonly AuthenticationFactory authenticationFactory;

    // Synchronization object for thread-safe operations
    private readonly object authenticationLock = new();

    // Cancellation support for interruptible operations
    private CancellationTokenSource? currentCancellationSource;

    // Disposal state tracking to prevent use-after-dispose
    private bool disposed;

    #endregion

    #region ========== Constructor ==========

    /// <summary>
    /// Initializes a new instance of the <see cref="RalnoNiaAuthentication"/> class with the specified HTTP client, endpoint configuration, and options.
    /// </summary>
    /// <param name="optionsAccessor">The configuration options for the authentication process.</param>
    /// <param name="configProvider">The provider for OpenID Connect configuration, used to retrieve configuration details for authentication.</param>
    /// <param name="pkceHelper">The PKCE helper instance responsible for managing Proof Key for Code Exchange operations.</param>
    /// <param name="httpClient">The <see cref="HttpClient"/> used for accessing the authentication endpoint.</param>
    /// <param name="loggerFactory">Factory for creating loggers for authentication operations</param>
    /// <exception cref="ArgumentNullException">  
    /// Thrown if <paramref name="optionsAccessor"/>, <paramref name="pkceHelper"/>, or <paramref name="httpClient"/> is <see langword="null"/>.  
    /// </exception>
    public RalnoNiaAuthentication(RalnoNiaAuthenticationOptions optionsAccessor, IOpenIdConnectConfigurationProvider configProvider, IPkceHelper pkceHelper, HttpClient httpClient, ILoggerFactory loggerFactory)
    {
        // Create a logger for detailed diagnostics during authentication setup and operation
        logger = loggerFactory.CreateLogger<RalnoNiaAuthentication>();
        logger.LogDebug("RalnoNiaAuthentication(): Initializing RalnoNia authentication");

        // Validate that the options are provided
        options = optionsAccessor ?? throw new ArgumentNullException(nameof(optionsAccessor));

        // Validate that the configuration provider is provided
        this.configProvider = configProvider ?? throw new ArgumentNullException(nameof(configProvider));

        // Validate that the pkceHelper is provided
        this.pkceHelper = pkceHelper ?? throw new ArgumentNullException(nameof(pkceHelper));

        // Log successful completion of authentication setup
        logger.LogInformation("RalnoNiaAuthentication(): RalnoNia authentication initialized successfully");

        // Validate that the HTTP client is provided
        // The HTTP client is crucial for communicating with authentication endpoints
        this.httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));

        // Initialize the authentication factory so we can create flow-specific helpers
        authenticationFactory = new AuthenticationFactory(loggerFactory);
    }

    #endregion

    #region ========== Public Methods ==========

    #region Browser Authentication Methods

    /// <summary>
    /// Performs user login via a system browser using OAuth2 Authorization Code Flow with PKCE.
    /// </summary>
    /// <remarks>
    /// Opens the user's default browser to the authorization endpoint, captures the authorization code
    /// via a loopback redirect, and exchanges it for tokens. Ensures cancellation thread-safety.
    /// </remarks>
    /// <param name="cancellationToken">A <see cref="CancellationToken"/> to propagate notification of login cancellation.</param>
    /// <returns>A <see cref="TokenResponse"/> containing tokens for the authenticated user.</returns>
    /// <exception cref="AuthenticationException">Thrown if authentication fails or is interrupted.</exception>
    /// <exception cref="OperationCanceledException">Thrown if the login is explicitly canceled.</exception>
    public async Task<TokenResponse> LoginViaDefaultBrowserAsync(CancellationToken cancellationToken)
    {
        // Check if this instance has been disposed before proceeding
        ThrowIfDisposed();

        // Synchronize the modification of authentication state to prevent race conditions
        CancellationTokenSource linkedSource;
        CancellationToken linkedToken;
        lock (authenticationLock)
        {
            // Cancel any existing authentication before starting a new one
            CancelCurrentAuthenticationCore();

            // Create a linked cancellation token source that can be canceled by either the external
            // token or the internal CancelAuthentication() method
            currentCancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            linkedSource = currentCancellationSource;
            linkedToken = linkedSource.Token;
        }

        // The catch order matters. An OperationCanceledException while the caller's token is
        // cancelled is rethrown unchanged. Any other OperationCanceledException, from
        // CancelAuthentication or from elsewhere in the flow, becomes an AuthenticationException.
        try
        {
            // Create the appropriate login flow based on configuration
            using IAuthenticationFlow loginFlow = authenticationFactory.CreateDefaultBrowserFlow(options);

            // Execute login flow with the managed cancellation token
            TokenResponse tokenResponse = await loginFlow.LoginAsync(this, linkedToken);

            logger.LogInformation("LoginViaDefaultBrowserAsync(): Login via default browser completed successfully.");

            return tokenResponse;
        }
        // Handle cancellation specifically - distinguish between external and internal cancellation
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // External cancellation was requested by the caller
            logger.LogInformation("LoginViaDefaultBrowserAsync(): Authentication was canceled by external request");

            throw; // Re-throw to preserve the original cancellation behavior
        }
        catch (OperationCanceledException)
        {
            // Internal cancellation was triggered by CancelAuthentication() method
            logger.LogInformation("LoginViaDefaultBrowserAsync(): Authentication was canceled internally");

            // Convert to AuthenticationException for consistency with other authentication failures
            throw new AuthenticationException("Authentication was canceled");
        }
        finally
        {
            // Always clean up authentication resources, regardless of success, failure, or cancellation
            // This ensures no resource leaks and allows future authentication attempts
            lock (authenticationLock)
            {
                // Unless a later login has replaced this one, the finally block clears
                // currentLoginSession and disposes the linked source. Once this method returns,
                // CompleteAuthenticationAsync and ExchangeAuthorizationCodeForTokensAsync find no
                // session until a new authorization request is created.
                if (ReferenceEquals(currentCancellationSource, linkedSource))
                {
                    CleanupCurrentAuthentication();
                }
            }
        }
    }

    /// <summary>
    /// Completes the authentication process by validating the provided authorization code and returning OpenID token response.
    /// </summary>
    /// <param name="authorizationCodeUrl">The full redirect URL received from the authentication server.
    /// This URL includes authorization code and states.</param>
    /// <param name="cancellationToken">A <see cref="CancellationToken"/> to cancel the operation.</param>
    /// <returns>A <see cref="TokenResponse"/> containing the access token, refresh token, OpenID token, and expiration details.</returns>
    /// <remarks>
    /// This method validates the authorization code against the expected response from the authentication server.
    /// It ensures the process is concluded securely without retaining sensitive data unnecessarily.
    /// Consider using <see cref="LoginViaDefaultBrowserAsync(CancellationToken)"/> before using this method.
    /// </remarks>
    /// <exception cref="ArgumentException">Thrown if the responseUrl is null or empty.</exception>
    /// <exception cref="AuthenticationException">Thrown if authentication fails or validation errors occur.</exception>
    /// <exception cref="OAuthException">Thrown if OAuth2 specific errors occur during authorization.</exception>
    public async Task<TokenResponse> CompleteAuthenticationAsync(string authorizationCodeUrl, CancellationToken cancellationToken = default)
    {
        logger.LogDebug("CompleteAuthenticationAsync(): Starting authentication with the received redirect URL");

        try
        {
            // Validate the input parameter
            if (string.IsNullOrWhiteSpace(authorizationCodeUrl))
            {
                throw new ArgumentException(ResourceStrings.CompleteAuthenticationAsync_AuthorizationCodeUrlInvalid, nameof(authorizationCodeUrl));
            }

            // Parse the authorization URL response to extract the authorization code
            string authorizationCode = ParseAuthorizationCodeFromResponse(authorizationCodeUrl);

            logger.LogDebug("CompleteAuthenticationAsync(): Retrieved authorization code");

            // Get the current session information in a thread-safe way
            AuthenticationSession loginSession;

            // Lock only when accessing the shared state
            lock (authenticationLock)
            {
                // Verify that a login has been initiated
                if (currentLoginSession is null)
                {
                    logger.LogError("CompleteAuthenticationAsync(): No active login session found");

                    throw new AuthenticationException("No active login session found. Please initiate login first.");
                }

                // Copy the session locally, so we can release the lock before the async operation
                loginSession = currentLoginSession;
            }

            // Exchange the authorization code for tokens (this is an I/O operation, don't hold the lock)
            TokenResponse tokenResponse = await ExchangeAuthorizationCodeForTokensAsync(authorizationCode, loginSession.CodeVerifier, cancellationToken)
                .ConfigureAwait(false);

            // The steps below run in a fixed order: access token check, ID token signature and
            // claims, nonce, then scopes. The first failure throws, so no tokens are returned.
            logger.LogInformation("CompleteAuthenticationAsync(): Exchanged authorization code for tokens");

            // Validate the access token
            if (await ValidateAccessToken(tokenResponse.AccessToken, cancellationToken))
            {
                logger.LogInformation("CompleteAuthenticationAsync(): Access token validated successfully");
            }
            else
            {
                logger.LogError("CompleteAuthenticationAsync(): Access token validation failed");

                throw new AuthenticationException(ResourceStrings.CompleteAuthenticationAsync_AccessTokenValidationFailed);
            }

            // Create token validation parameters
            TokenValidationParameters validationParameters = await CreateTokenValidationParametersAsync(cancellationToken).ConfigureAwait(false);

            logger.LogDebug("CompleteAuthenticationAsync(): Created token validation parameters");

            // Validate the ID token signature and claims
            ClaimsPrincipal principal = ValidateToken(tokenResponse.IdToken, validationParameters);

            logger.LogDebug("CompleteAuthenticationAsync(): ID token validated successfully");

            // Additional validation: check nonce claim
            string? nonceClaim = principal.FindFirst("nonce")?.Value;

            // The nonce ties the ID token to this exact request. The session nonce is a
            // 32-character hex GUID, and an ID token without a nonce claim is rejected rather than
            // skipped.
            if (string.IsNullOrEmpty(nonceClaim) || !string.Equals(nonceClaim, loginSession.Nonce, StringComparison.Ordinal))
            {
                logger.LogError("CompleteAuthenticationAsync(): Nonce parameter mismatch");

                throw new AuthenticationException(ResourceStrings.CompleteAuthenticationAsync_StateMismatch);
            }

            // Validate that the requested scopes are present in the token response
            ValidateTokenScope(tokenResponse, options.Scope);

            return tokenResponse;
        }
        // Handle specific exceptions that can occur during authentication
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

            // Here cancellation, including cancellation of the caller's own token, is converted to
            // AuthenticationException. This differs from LoginViaDefaultBrowserAsync, which
            // rethrows the caller's cancellation as is.
            throw new AuthenticationException(ResourceStrings.CompleteAuthenticationAsync_AuthenticationCanceled, ex);
        }
        catch (AuthenticationException ex)
        {
            logger.LogError(ex, "CompleteAuthenticationAsync(): Authentication exception");

            // AuthenticationException thrown inside the try, for example by the nonce check,
            // passes through unchanged. Exceptions of other types, such as the ArgumentException
            // above or an InvalidOperationException for a missing verifier, are not wrapped.
            throw; // Maintain the original exception, it is already correctly structured
        }
    }

    /// <summary>
    /// Generates a URL for creating an authorization code request for the OpenID token response. 
    /// The user should navigate to this URL using the default web browser to authenticate.
    /// </summary>
    /// <param name="cancellationToken">A <see cref="CancellationToken"/> to cancel the operation.</param>
    /// <returns>A string containing the authorization codes request URL.</returns>
    /// <remarks>
    /// This method ensures PKCE (Proof Key for Code Exchange) is used for secure authentication.
    /// The generated URL contains required parameters for the authorization code flow.
    /// Make sure you open this URL using the system browser, not an embedded browser.
    /// </remarks>
    /// <exception cref="OperationCanceledException">Thrown when the operation is canceled via <paramref name="cancellationToken"/>.</exception>
    public async Task<string> CreateAuthorizationRequestAsync(CancellationToken cancellationToken = default)
    {
        logger.LogDebug("CreateAuthorizationRequestAsync(): Creating authorization request URL");

        // Ensure OpenID Connect configuration is loaded
        if (oidcConfig is null)
        {
            // The configuration is loaded on first use and reused for the lifetime of the
            // instance; it is reloaded only while the field is null.
            await GetOpenIdConfig(cancellationToken);
        }

        cancellationToken.ThrowIfCancellationRequested();

        // Generate unique state and nonce values for CSRF protection and replay prevention
        string requestState = Guid.NewGuid().ToString("N", System.Globalization.CultureInfo.InvariantCulture);
        // Format "N" gives 32 lowercase hex digits with no hyphens, which is safe in a URL without
        // further escaping.
        string requestNonce = Guid.NewGuid().ToString("N", System.Globalization.CultureInfo.InvariantCulture);
        // The verifier stays in the session and is sent only at the token exchange; only its
        // challenge appears in the URL.
        string codeVerifier = pkceHelper.CreateCodeVerifier(64);
        string codeChallenge = pkceHelper.CreateCodeChallenge(codeVerifier);

        logger.LogDebug("CreateAuthorizationRequestAsync(): Generated state: {State}, nonce: {Nonce}", requestState, requestNonce);
        logger.LogDebug("CreateAuthorizationRequestAsync(): Generated code verifier and challenge");

        // Store session information for later use in token exchange - synchronized access
        lock (authenticationLock)
        {
            // Only one login session is held. Creating a new request replaces the previous state,
            // nonce and verifier, so a redirect answering any earlier URL fails the state check.
            currentLoginSession = new AuthenticationSession(requestState, requestNonce, codeVerifier, codeChallenge);
        }

        // Construct the full authorization URL with all required parameters
        StringBuilder authUrl = new();

        string authEndpoint = oidcConfig?.AuthorizationEndpoint ?? string.Empty;

        authUrl.Append(authEndpoint);
        authUrl.Append(authEndpoint.Contains('?')
            ? "&response_type=code"
            : "?response_type=code");
        // EscapeDataString percent-encodes reserved characters, so a scope of "openid profile" is
        // sent as "openid%20profile". A null ClientId, RedirectUri or Scope throws
        // ArgumentNullException here.
        authUrl.Append("&client_id=" + Uri.EscapeDataString(options.ClientId));
        authUrl.Append("&redirect_uri=" + Uri.EscapeDataString(options.RedirectUri));
        authUrl.Append("&scope=" + Uri.EscapeDataString(options.Scope));
        authUrl.Append("&state=" + Uri.EscapeDataString(requestState));
        authUrl.Append("&nonce=" + Uri.EscapeDataString(requestNonce));
        authUrl.Append("&code_challenge=" + Uri.EscapeDataString(codeChallenge));
        // with the param "response_mode=query" we override the standard where they want us to use fragments and the browser does
        // not associate them with the result; very annoying but that helps us
        authUrl.Append("&response_mode=query");
        // The server recomputes the challenge from the verifier at the token exchange with this
        // method, so it must match how pkceHelper derived codeChallenge.
        authUrl.Append("&code_challenge_method=S256");

        if (options.ForceLoginPrompt)
        {
            // prompt=login asks the server to re-authenticate the user even when the browser
            // already has a single sign-on session.
            authUrl.Append("&prompt=login");
        }

        logger.LogInformation("CreateAuthorizationRequestAsync(): Authorization request URL created successfully");

        return authUrl.ToString();
    }

    #endregion

    #region Logout Methods

    /// <summary>
    /// Creates a logout request URL using an ID token.
    /// </summary>
    /// <param name="idToken">Token identifying the user.</param>
    /// <returns>Logout request URL.</returns>
    /// <remarks>The best practice is calling the created URL via the default web browser.</remarks>
    public async Task<string> CreateLogoutRequestAsync(string idToken)
    {
        // The check runs before the configuration is loaded, so an empty token fails without any
        // network call.
        if (string.IsNullOrWhiteSpace(idToken))
        {
            throw new ArgumentException(ResourceStrings.CreateLogoutRequestAsync_IdTokenInvalid, nameof(idToken));
        }

        // Ensure OpenID Connect configuration is loaded
        if (oidcConfig is null)
        {
            // This method takes no token, so loading the configuration here cannot be cancelled.
            await GetOpenIdConfig(CancellationToken.None).ConfigureAwait(false);
        }

        // Generate a unique state parameter for logout CSRF protection
        string logoutState = Guid.NewGuid().ToString("N", System.Globalization.CultureInfo.InvariantCulture);

        // Internal state synchronization
        lock (authenticationLock)
        {
            // Clean up expired logout states first
            CleanupExpiredLogoutStates();

            // Record this logout request with the generated state
            activeLogoutStates[logoutState] = DateTime.UtcNow;
        }

        logger.LogDebug("CreateLogoutRequestAsync(): Generated logout state: {LogoutState}", logoutState);

        StringBuilder logoutUrl = new();
        logoutUrl.Append(oidcConfig?.EndSessionEndpoint);
        logoutUrl.Append("?id_token_hint=" + Uri.EscapeDataString(idToken));
        logoutUrl.Append("&client_id=" + Uri.EscapeDataString(options.ClientId));
        logoutUrl.Append("&state=" + Uri.EscapeDataString(logoutState));
        // The server redirects the browser here with the state, and that response URL is what
        // ValidateLogoutResponse checks.
        logoutUrl.Append("&post_logout_redirect_uri=" + Uri.EscapeDataString(options.LogoutRedirectUri));

        logger.LogInformation("CreateLogoutRequestAsync(): Logout request URL created successfully");

        return logoutUrl.ToString();
    }

    /// <summary>
    /// Performs a silent logout without opening a browser window by making a direct HTTP request to the logout endpoint.
    /// This is suitable for native app sign-out flows where no user interaction on a web page is required to complete the logout process.
    /// </summary>
    /// <param name="idToken">The ID token identifying the user to log out.</param>
    /// <param name="cancellationToken">A <see cref="CancellationToken"/> to cancel the operation.</param>
    /// <returns>The task result is true when the logout is succeeded.</returns>
    public async Task<bool> LogoutSilentlyAsync(string idToken, CancellationToken cancellationToken = default)
    {
        // Check if this instance has been disposed before proceeding
        ThrowIfDisposed();

        logger.LogDebug("LogoutSilentlyAsync(): Starting silent logout via HTTP request.");

        try
        {
            // Thrown inside the try, so the general catch below turns it into a false result. This
            // method only throws when the instance is disposed; empty tokens, cancellation and
            // network errors all return false.
            if (string.IsNullOrWhiteSpace(idToken))
            {
                throw new ArgumentException(ResourceStrings.CreateLogoutRequestAsync_IdTokenInvalid, nameof(idToken));
            }

            // Ensure OpenID Connect configuration is loaded
            if (oidcConfig is null)
            {
                await GetOpenIdConfig(cancellationToken).ConfigureAwait(false);
            }

            // Generate a unique state parameter for logout CSRF protection
            string logoutState = Guid.NewGuid().ToString("N", System.Globalization.CultureInfo.InvariantCulture);

            // Internal state synchronization
            lock (authenticationLock)
            {
                // Clean up expired logout states first
                CleanupExpiredLogoutStates();

                // Record this logout request with the generated state
                activeLogoutStates[logoutState] = DateTime.UtcNow;
            }

            // The state recorded here leaves the dictionary only through ValidateLogoutResponse or
            // the ten-minute pruning done when a later logout request is created.
            logger.LogDebug("LogoutSilentlyAsync(): Generated logout state: {LogoutState}", logoutState);

            // Construct the logout URL with query parameters
            Dictionary<string, string> logoutParameters = new()
            {
                { "id_token_hint", idToken },
                { "client_id", options.ClientId },
                { "state", logoutState },
                { "post_logout_redirect_uri", options.LogoutRedirectUri }
            };

            string queryString = string.Join("&", logoutParameters.Select(kvp => $"{Uri.EscapeDataString(kvp.Key)}={Uri.EscapeDataString(kvp.Value)}"));

            string logoutUrl = oidcConfig?.EndSessionEndpoint + "?" + queryString;

            logger.LogDebug("LogoutSilentlyAsync(): Sending logout request to: {EndSessionEndpoint}", oidcConfig?.EndSessionEndpoint);

            // Send the GET request to logout silently
            using HttpRequestMessage request = new(HttpMethod.Get, logoutUrl);
            using HttpResponseMessage response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);

            // For success (200 OK) or redirect responses (3xx) that indicate logout was processed
            if (response.IsSuccessStatusCode || (int)response.StatusCode >= 302 && (int)response.StatusCode < 400)
            {
                logger.LogInformation("LogoutSilentlyAsync(): Silent logout request sent successfully.");

                return true;
            }
            else
            {
                logger.LogWarning("LogoutSilentlyAsync(): Logout request returned status: {StatusCode}", response.StatusCode);

                return false;
            }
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
    /// Checks whether the logout response is valid.
    /// Validates that the state parameter matches a previously recorded logout request initiated by this application.
    /// </summary>
    /// <param name="responseUrl">Logout response URL as a string.</param>
    /// <returns>True when it is valid.</returns>
    public bool ValidateLogoutResponse(string responseUrl)
    {
        // A value that is not an absolute URI makes the Uri constructor below throw
        // UriFormatException. A repeated state parameter is joined as "a,b", which matches no
        // stored 32-character state.
        if (string.IsNullOrWhiteSpace(responseUrl))
        {
            throw new ArgumentException("Response URL cannot be null or empty.", nameof(responseUrl));
        }

        // Use a robust URI parse instead of string manipulation
        Uri uri = new(responseUrl);

        // Extract the state parameter from the query string
        string? returnedState = QueryHelpers.ParseQuery(uri.Query).TryGetValue("state", out StringValues values)
            ? values.ToString()
            : null;

        if (string.IsNullOrEmpty(returnedState))
        {
            logger.LogError("ValidateLogoutResponse(): State parameter not found in logout response");

            throw new AuthenticationException("State parameter not found in logout response");
        }

        // Validate and clean up the state in a thread-safe way
        lock (authenticationLock)
        {
            // The lookup does not check age. Expiry happens only when a new logout request prunes
            // entries older than ten minutes, so an old entry stays valid until that pruning runs.
            if (!activeLogoutStates.ContainsKey(returnedState))
            {
                logger.LogError("ValidateLogoutResponse(): Invalid or expired logout state");

                throw new AuthenticationException("Invalid or expired logout state");
            }

            // Remove the used state token to prevent replay attacks
            activeLogoutStates.Remove(returnedState);

            logger.LogDebug("ValidateLogoutResponse(): Logout state validated and removed: {ReturnedState}", returnedState);
        }

        // There is no false path; the method either returns true or throws.
        return true;
    }

    #endregion

    #region Utility Methods

    /// <summary>
    /// Parses the authorization code from the authentication response URL.
    /// </summary>
    /// <param name="responseUrl">Authentication response URL.</param>
    /// <returns>Authorization code from the response to continue authentication.</returns>
    /// <exception cref="ArgumentException">When the responseUrl is not valid.</exception>
    /// <exception cref="AuthenticationException">When no response or the state value is wrong.</exception>
    /// <exception cref="InvalidOperationException">When no login session was initiated.</exception>
    public string ParseAuthorizationCodeFromResponse(string responseUrl)
    {
        // Validate the input parameter
        if (string.IsNullOrWhiteSpace(responseUrl))
        {
            throw new ArgumentException(ResourceStrings.ParseAuthorizationCodeFromResponse_ResponseUrlInvalid, nameof(responseUrl));
        }

        // Parse the URL to get the query string
        Uri uri = new(responseUrl);
        // Only the query string is read and any fragment is ignored; this pairs with
        // response_mode=query in the authorization URL, which asks the server to return code and
        // state in the query.
        Dictionary<string, StringValues> queryParameters = QueryHelpers.ParseQuery(uri.Query);

        // Robust extraction without splitting
        string? authorizationCode = queryParameters.TryGetValue("code", out StringValues code) ? code.ToString() : null;
        // A parameter repeated in the query is joined with commas by StringValues.ToString, so
        // "state=a&state=b" yields "a,b" and fails the exact state comparison below.
        string? returnedState = queryParameters.TryGetValue("state", out StringValues state) ? state.ToString() : null;

        // Check for OAuth2 error responses first
        string? oauthError = queryParameters.TryGetValue("error", out StringValues error) ? error.ToString() : null;
        string? oauthErrorDescription = queryParameters.TryGetValue("error_description", out StringValues description) ? description.ToString() : null;
        string? oauthErrorUri = queryParameters.TryGetValue("error_uri", out StringValues uriStr) ? uriStr.ToString() : null;

        // Some values are coming from an external source, they can be malformed, so we sanitize it.
        oauthError = SanitizeErrorParameter(oauthError ?? string.Empty);
        // Error fields come from the redirect URL and are filtered before they are matched or
        // logged. For example, an error of "access_denied\"" becomes "access_denied" and still
        // hits its case below, and newlines or non-ASCII characters never reach the log.
        oauthErrorDescription = SanitizeErrorParameter(oauthErrorDescription ?? string.Empty);
        oauthErrorUri = SanitizeErrorUriParameter(oauthErrorUri ?? string.Empty);

        // An error parameter takes precedence over a code, so a redirect carrying both is treated
        // as a failure. Each known error maps to its own localized message, and error_description
        // is only logged, never put into the exception.
        if (!string.IsNullOrEmpty(oauthError))
        {
            switch (oauthError)
            {
                case "access_denied":

                    logger.LogError("ParseAuthorizationCodeFromResponse(): OAuth error: {Error}, Description: {ErrorDescription}, Uri: {ErrorUri}", oauthError, oauthErrorDescription, oauthErrorUri);

                    throw new OAuthException(oauthError, ResourceStrings.ParseAuthorizationCodeFromResponse_AccessDenied, oauthErrorUri);

                case "invalid_request":

                    logger.LogError("ParseAuthorizationCodeFromResponse(): OAuth error: {Error}, Description: {ErrorDescription}, Uri: {ErrorUri}", oauthError, oauthErrorDescription, oauthErrorUri);

                    throw new OAuthException(oauthError, ResourceStrings.ParseAuthorizationCodeFromResponse_InvalidRequest, oauthErrorUri);

                case "unauthorized_client":

                    logger.LogError("ParseAuthorizationCodeFromResponse(): OAuth error: {Error}, Description: {ErrorDescription}, Uri: {ErrorUri}", oauthError, oauthErrorDescription, oauthErrorUri);

                    throw new OAuthException(oauthError, ResourceStrings.ParseAuthorizationCodeFromResponse_UnauthorizedClient, oauthErrorUri);

                case "unsupported_response_type":

                    logger.LogError("ParseAuthorizationCodeFromResponse(): OAuth error: {Error}, Description: {ErrorDescription}, Uri: {ErrorUri}", oauthError, oauthErrorDescription, oauthErrorUri);

                    throw new OAuthException(oauthError, ResourceStrings.ParseAuthorizationCodeFromResponse_UnsupportedResponseType, oauthErrorUri);

                case "invalid_scope":

                    logger.LogError("ParseAuthorizationCodeFromResponse(): OAuth error: {Error}, Description: {ErrorDescription}, Uri: {ErrorUri}", oauthError, oauthErrorDescription, oauthErrorUri);

                    throw new OAuthException(oauthError, ResourceStrings.ParseAuthorizationCodeFromResponse_InvalidScope, oauthErrorUri);

                case "server_error":

                    logger.LogError("ParseAuthorizationCodeFromResponse(): OAuth error: {Error}, Description: {ErrorDescription}, Uri: {ErrorUri}", oauthError, oauthErrorDescription, oauthErrorUri);

                    throw new OAuthException(oauthError, ResourceStrings.ParseAuthorizationCodeFromResponse_ServerError, oauthErrorUri);

                case "temporarily_unavailable":

                    logger.LogError("ParseAuthorizationCodeFromResponse(): OAuth error: {Error}, Description: {ErrorDescription}, Uri: {ErrorUri}", oauthError, oauthErrorDescription, oauthErrorUri);

                    throw new OAuthException(oauthError, ResourceStrings.ParseAuthorizationCodeFromResponse_TemporarilyUnavailable, oauthErrorUri);

                // An unrecognized error code is replaced by "unknown_error" with an empty URI, so
                // the caller never sees the raw server value; it appears only in the log.
                default:

                    logger.LogError("ParseAuthorizationCodeFromResponse(): Unknown OAuth error: {Error}", oauthError);

                    throw new OAuthException("unknown_error", ResourceStrings.ParseAuthorizationCodeFromResponse_UnknownError, string.Empty);
            }
        }

        // Validate that we got an authorization code
        if (string.IsNullOrEmpty(authorizationCode))
        {
            logger.LogError("ParseAuthorizationCodeFromResponse(): Authorization code not found in the response");

            throw new AuthenticationException(ResourceStrings.ParseAuthorizationCodeFromResponse_AuthorizationCodeNotFound);
        }

        // Validate the state parameter to prevent CSRF attacks - synchronized access
        lock (authenticationLock)
        {
            // A missing session is reported as AuthenticationException.
            if (currentLoginSession is null)
            {
                logger.LogError("ParseAuthorizationCodeFromResponse(): No active login session found");

                throw new AuthenticationException("No active login session found");
            }

            // The state must equal the one stored by the latest CreateAuthorizationRequestAsync,
            // compared ordinally and case-sensitively. A missing or empty state is rejected, so a
            // redirect from an earlier or foreign request fails here.
            if (string.IsNullOrEmpty(returnedState) || !string.Equals(returnedState, currentLoginSession.State, StringComparison.Ordinal))
            {
                logger.LogError("ParseAuthorizationCodeFromResponse(): State parameter mismatch");

                throw new AuthenticationException(ResourceStrings.ParseAuthorizationCodeFromResponse_StateMismatch);
            }
        }

        logger.LogDebug("ParseAuthorizationCodeFromResponse(): Authorization code retrieved");

        return authorizationCode;
    }

    #endregion

    #region Token Methods

    /// <summary>
    /// Exchanges an authorization code for an OpenID token using the code verifier from the authentication session.
    /// </summary>
    /// <param name="authorizationCode">The authorization code to exchange.</param>
    /// <param name="cancellationToken">A <see cref="CancellationToken"/> to propagate notification that the operation should be canceled.</param>
    /// <returns>A token response containing access and OpenID token.</returns>
    /// <exception cref="AuthenticationException">Thrown when no active login session is found or token exchange fails.</exception>
    /// <exception cref="HttpRequestException">Thrown when the token exchange request fails.</exception>
    public async Task<TokenResponse> ExchangeAuthorizationCodeForTokensAsync(string authorizationCode, CancellationToken cancellationToken)
    {
        // The session is read under the lock and left in place; this call does not consume or
        // clear it.
        AuthenticationSession loginSession;

        lock (authenticationLock)
        {
            if (currentLoginSession is null)
            {
                logger.LogError("ExchangeAuthorizationCodeForTokensAsync(): No active login session found");

                throw new AuthenticationException("No active login session found. Please initiate login first.");
            }

            loginSession = currentLoginSession;
        }

        return await ExchangeAuthorizationCodeForTokensAsync(authorizationCode, loginSession.CodeVerifier, cancellationToken);
    }

    /// <summary>
    /// Validates an access token and, as specified by the OpenID Connect, retrieves user info claims from the user info endpoint.
    /// </summary>
    /// <param name="accessToken">The access token to validate.</param>
    /// <param name="cancellationToken">A <see cref="CancellationToken"/> to cancel the operation.</param>
    /// <returns>The user info claims returned from the user info endpoint.</returns>
    /// <exception cref="AuthenticationException">Thrown when the token validation fails or user info retrieval fails.</exception>
    /// <exception cref="ArgumentException">Thrown when the access token is invalid or empty.</exception>
    public async Task<UserInfoResponse> ValidateAccessTokenAndRetrieveUserInfoAsync(string accessToken, CancellationToken cancellationToken = default)
    {
        logger.LogDebug("ValidateAccessTokenAndRetrieveUserInfoAsync(): Looking for user info in the access token.");

        if (string.IsNullOrWhiteSpace(accessToken))
        {
            throw new ArgumentException(ResourceStrings.ValidateAccessTokenAndRetrieveUserInfoAsync_AccessTokenInvalid, nameof(accessToken));
        }

        if (oidcConfig is null)
        {
            await GetOpenIdConfig(cancellationToken);
        }

        // The local path is taken only when the token is a JWT that carries user info claims and
        // also passes the issuer, signature and lifetime checks. Any other token goes to the
        // userinfo endpoint, where the server decides.
        UserInfoResponse? userInfoFromAccessToken = TryGetUserInfoFromAccessToken(accessToken);
        
        if (userInfoFromAccessToken is not null && IsSignedAccessTokenValid(accessToken))
        {
            logger.LogInformation("ValidateAccessTokenAndRetrieveUserInfoAsync(): User info found in access token.");

            return userInfoFromAccessToken;
        }

        // Create the request for the userinfo endpoint
        HttpRequestMessage request = new(HttpMethod.Get, oidcConfig?.UserInfoEndpoint);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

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

        // The body is read before the status check so it can be included in the error log.
        string content = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            logger.LogError("ValidateAccessTokenAndRetrieveUserInfoAsync(): Userinfo endpoint returned HTTP error: {StatusCode}, Content: {Content}", response.StatusCode, content);

            throw new AuthenticationException(ResourceStrings.ValidateAccessTokenAndRetrieveUserInfoAsync_UserInfoEndpointHttpError);
        }

        // Deserialize the JSON response
        UserInfoResponse? userInfo = JsonConvert.DeserializeObject<UserInfoResponse>(content);

        // A JSON body of "null" deserializes to null and lands here. Malformed JSON throws a
        // JsonException from DeserializeObject, which is not wrapped.
        if (userInfo is null)
        {
            logger.LogError("ValidateAccessTokenAndRetrieveUserInfoAsync(): Failed to deserialize userinfo response.");

            throw new AuthenticationException(ResourceStrings.ValidateAccessTokenAndRetrieveUserInfoAsync_UserInfoDeserializationFailed);
        }

        logger.LogInformation("ValidateAccessTokenAndRetrieveUserInfoAsync(): User info retrieved successfully.");

        return userInfo;
    }

    /// <summary>
    /// Validates an access token by checking its authenticity and expiration using the user info endpoint.
    /// </summary>
    /// <param name="accessToken">The token to validate.</param>
    /// <param name="cancellationToken">A <see cref="CancellationToken"/> to cancel the operation.</param>
    /// <returns>True if the access token is valid; otherwise, false.</returns>
    /// <exception cref="AuthenticationException">Thrown when a network error occurs during token validation.</exception>
    /// <exception cref="ArgumentException">Thrown when the access token is invalid or empty.</exception>
    /// <remarks>
    /// This method uses the user info endpoint to validate the access token rather than local JWT validation.
    /// A successful 200 response indicates the token is valid and accepted by the server.
    ///</remarks>
    public async Task<bool> ValidateAccessToken(string accessToken, CancellationToken cancellationToken = default)
    {
        logger.LogDebug("IsAccessTokenValidAsync(): Validating access token.");

        if (string.IsNullOrWhiteSpace(accessToken))
        {
            throw new ArgumentException(ResourceStrings.IsAccessTokenValidAsync_AccessTokenInvalid, nameof(accessToken));
        }

        if (oidcConfig is null)
        {
            await GetOpenIdConfig(cancellationToken);
        }

        // If the access token is a JWT signed by the issuer and carries user info in its claims, we accept it as valid without making a network call.
        // This avoids an unnecessary 401 Unauthorized response when the server expects tokens to be validated differently.
        if (TryGetUserInfoFromAccessToken(accessToken) is not null && IsSignedAccessTokenValid(accessToken))
        {
            logger.LogInformation("IsAccessTokenValidAsync(): User info found in access token; skipping userinfo request.");

            return true;
        }

        // Create the request for the userinfo endpoint
        HttpRequestMessage request = new(HttpMethod.Get, oidcConfig?.UserInfoEndpoint);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

        HttpResponseMessage response;

        try
        {
            // A network failure throws, while any non-2xx response returns false. Callers can
            // therefore tell "rejected by the server" apart from "server unreachable".
            response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);

            logger.LogDebug("IsAccessTokenValidAsync(): Userinfo endpoint response received, Status Code: {StatusCode}", response.StatusCode);
        }
        catch (HttpRequestException ex)
        {
            logger.LogError(ex, "IsAccessTokenValidAsync(): Network error during userinfo request");

            throw new AuthenticationException(ResourceStrings.IsAccessTokenValidAsync_NetworkError, ex);
        }

        // The body is read only so it can be logged when the status is an error.
        string content = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

        // For strict OIDC compliance, we only consider 200 OK as valid
        // All other responses (401, 403, 5xx, etc.) are considered invalid
        if (!response.IsSuccessStatusCode)
        {
            logger.LogError("IsAccessTokenValidAsync(): Userinfo endpoint returned HTTP error: {StatusCode}, Content: {Content}", response.StatusCode, content);

            return false;
        }

        // Any 2xx status counts as valid, because IsSuccessStatusCode covers 200 through 299.
        return true;
    }

    /// <summary>
    /// Retrieves and validates the payload of an ID token using the configured OpenID Connect metadata.
    /// </summary>
    /// <param name="idToken">The ID token to validate and retrieve the payload from.</param>
    /// <returns>An <see cref="IdTokenPayload"/> containing the validated ID token claims.</returns>
    /// <exception cref="SecurityTokenException">Thrown when the ID token is invalid, cannot be parsed, or validation fails.</exception>
    /// <exception cref="ArgumentException">Thrown when the ID token is null or empty.</exception>
    public IdTokenPayload GetPayloadOfIdToken(string idToken)
    {
        if (string.IsNullOrWhiteSpace(idToken))
        {
            throw new ArgumentException(ResourceStrings.GetPayloadOfIdToken_IdTokenInvalid, nameof(idToken));
        }

        // This only parses the compact JWT; no signature, issuer, audience or lifetime check runs
        // here. Use ValidateToken when those checks are needed.
        JwtSecurityToken jwtToken = ReadJwtToken(idToken);
        IdTokenPayload payload = DeserializePayload(jwtToken);

        return payload;
    }

    /// <summary>
    /// Validates a OpenID Connect token and returns the claims principal.
    /// </summary>
    /// <param name="token">The token to validate.</param>
    /// <param name="validationParameters">The parameters used to validate the token signature and claims.</param>
    /// <returns>The claims principal extracted from the validated token.</returns>
    /// <exception cref="SecurityTokenException">Thrown when the token validation fails.</exception>
    /// <exception cref="ArgumentNullException">Thrown when validation parameters are null.</exception>
    public ClaimsPrincipal ValidateToken(string token, TokenValidationParameters validationParameters)
    {
        if (string.IsNullOrWhiteSpace(token))
        {
            throw new ArgumentException(ResourceStrings.ValidateToken_TokenInvalid, nameof(token));
        }

        if (validationParameters is null)
        {
            throw new ArgumentNullException(nameof(validationParameters), ResourceStrings.ValidateToken_ValidationParametersNull);
        }

        // Use the standard JWT token handler to validate the signature and claims
        JwtSecurityTokenHandler tokenHandler = new();

        try
        {
            // This will throw an exception if the token is invalid
            ClaimsPrincipal principal = tokenHandler.ValidateToken(token, validationParameters, out _);
            logger.LogDebug("ValidateToken(): Token validated successfully");

            return principal;
        }
        // The exceptions that indicate authentication failure should be handled as a SecurityTokenException
        catch (SecurityTokenException ex)
        {
            logger.LogError(ex, "ValidateToken(): Token validation failed");

            throw new TokenValidationException(ResourceStrings.ValidateToken_TokenValidationFailed, ex);
        }
        // Malformed tokens surface as argument exceptions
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
    /// Refreshes the access token using the provided refresh token.
    /// </summary>
    /// <param name="refreshToken">The refresh token to use for refreshing the access token.</param>
    /// <param name="cancellationToken">A <see cref="CancellationToken"/> to cancel the operation.</param>
    /// <returns>A new access token response.</returns>
    /// <exception cref="AuthenticationException">Thrown when the token refresh endpoint returns a non-success HTTP status code or token refresh failed.</exception>
    /// <exception cref="HttpRequestException">Thrown when the token refresh fails due to network failure.</exception>
    public async Task<TokenResponse> RefreshAccessTokenAsync(string refreshToken, CancellationToken cancellationToken = default)
    {
        logger.LogDebug("RefreshAccessTokenAsync(): Refreshing access token using refresh token.");

        if (string.IsNullOrWhiteSpace(refreshToken))
        {
            throw new ArgumentException("Refresh token cannot be null or empty.", nameof(refreshToken));
        }

        // Ensure OpenID Connect configuration is loaded
        if (oidcConfig is null)
        {
            await GetOpenIdConfig(cancellationToken);
        }

        // Prepare token refresh request parameters
        FormUrlEncodedContent refreshTokenParameters = new(
        [
             new KeyValuePair<string,string>("grant_type", "refresh_token"),
             new KeyValuePair<string,string>("refresh_token", refreshToken),
             new KeyValuePair<string,string>("client_id", options.ClientId)
         ]);

        // Call the token endpoint to get new tokens
        HttpResponseMessage response;

        try
        {
            response = await httpClient.PostAsync(oidcConfig?.TokenEndpoint, refreshTokenParameters, cancellationToken);

            logger.LogDebug("RefreshAccessTokenAsync(): Token endpoint response received, Status Code: {StatusCode}", response.StatusCode);
        }
        catch (HttpRequestException ex)
        {
            logger.LogError(ex, "RefreshAccessTokenAsync(): Network error during token refresh");

            throw new AuthenticationException("A network error occurred when refreshing the token.", ex);
        }

        string content = await response.Content.ReadAsStringAsync(cancellationToken);

        if (!response.IsSuccessStatusCode)
        {
            logger.LogError("RefreshAccessTokenAsync(): Token endpoint returned HTTP error: {StatusCode}, Content: {Content}", response.StatusCode, content);

            throw new AuthenticationException("Token refresh failed due to an HTTP error from the token endpoint.");
        }

        TokenResponse? tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(content);

        // A JSON body of "null" lands here; malformed JSON throws from DeserializeObject instead.
        if (tokenResponse is null)
        {
            logger.LogError("RefreshAccessTokenAsync(): Failed to deserialize the token refresh response.");

            throw new AuthenticationException("Token refresh failed due to an unexpected response format.");
        }

        logger.LogInformation("RefreshAccessTokenAsync(): New tokens received and deserialized successfully.");

        return tokenResponse;
    }

    #endregion

    #region Cancellation and Cleanup Methods

    /// <summary>
    /// Cancels the currently active authentication process.
    /// </summary>
    /// <remarks>
    /// Thread-safe method that triggers the cancellation of any ongoing authentication operation.
    /// </remarks>
    public void CancelAuthentication()
    {
        // Lock to ensure no race conditions with cancellation source creation/disposal
        lock (authenticationLock)
        {
            // An in-flight LoginViaDefaultBrowserAsync then sees a cancellation not caused by its
            // caller's token and throws AuthenticationException. A later
            // CompleteAuthenticationAsync finds no session.
            CancelCurrentAuthenticationCore();
        }
    }

    /// <summary>
    /// Disposes of the RalnoNiaAuthentication instance and releases any resources.
    /// </summary>
    /// <remarks>
    /// This method ensures proper cleanup of resources including
    /// cancellation tokens and any ongoing authentication operations.
    /// It is thread-safe and can be called multiple times.
    /// </remarks>
    public void Dispose()
    {
        if (!disposed)
        {
            // Lock to ensure thread-safe disposal and prevent race conditions
            lock (authenticationLock)
            {
                // Disposal cancels an in-flight browser login. The injected HttpClient is left
                // undisposed.
                CancelCurrentAuthenticationCore();

                // After this, LoginViaDefaultBrowserAsync and LogoutSilentlyAsync throw
                // ObjectDisposedException; the other public methods do not check this flag.
                disposed = true;
            }
        }

        // Suppress finalization since resources are already cleaned up.
        // This is a standard .NET pattern that prevents the finalizer from being called later.
        GC.SuppressFinalize(this);
    }

    #endregion

    #endregion

    #region ========== Private Fields and Methods ==========

    #region Static Utility Methods

    /// <summary>
    /// Sanitizes an OAuth error parameter by removing invalid ASCII characters according to RFC 6749.
    /// </summary>
    /// <param name="input">The input string to sanitize.</param>
    /// <returns>The sanitized string with only valid ASCII characters.</returns>
    /// <remarks>
    /// According to RFC 6749 OAuth 2.0 Specification:
    /// - error: Only ASCII VSCHAR (%x20-21 / %x23-5B / %x5D-7E)
    /// - error_description: Only ASCII VSCHAR (%x20-21 / %x23-5B / %x5D-7E) 
    /// - error_uri: Only URI-reference (%x21 / %x23-5B / %x5D-7E)
    /// - VSCHAR excludes %x22 (double quote) and %x5C (backslash)
    /// This method strips out other characters to prevent injection attacks.
    /// </remarks>
    private static string SanitizeErrorParameter(string input)
    {
        // Callers pass string.Empty for absent parameters, so an empty input returns unchanged and
        // the result is never null.
        if (string.IsNullOrEmpty(input))
        {
            return input;
        }

        // VSCHAR: Only %x20-21 / %x23-5B / %x5D-7E (which excludes %x22 double quote and %x5C backslash)
        HashSet<char> allowedChars = new(Enumerable.Range(0x20, 0x7E - 0x20 + 1) // Start with all printable ASCII (0x20-0x7E)
            .Except([0x22, 0x5C]) // Remove double quote and backslash
            .Select(i => (char)i));

        // The allowed set has 95 printable ASCII characters minus quote and backslash, 93 in all.
        // Other characters are removed, not escaped; for example, "bad \"scope\"\n" becomes "bad
        // scope".
        return new string([.. input.Where(c => allowedChars.Contains(c))]);
    }

    /// <summary>
    /// Sanitizes an OAuth error URI parameter by removing invalid ASCII characters according to RFC 6749.
    /// </summary>
    /// <param name="input">The input string to sanitize.</param>
    /// <returns>The sanitized string with only valid URI-reference characters.</returns>
    /// <remarks>
    /// According to RFC 6749, error_uri must be URI-reference: %x21 / %x23-5B / %x5D-7E
    /// This means it excludes %x22 (double quote) and %x5C (backslash) 
    /// </remarks>
    private static string SanitizeErrorUriParameter(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return input;
        }

        // URI-reference: Only %x21 / %x23-5B / %x5D-7E
        // Unlike VSCHAR, the space (%x20) is not allowed
        // This excludes %x22 (double quote) and %x5C (backslash)
        HashSet<char> allowedChars = new(Enumerable.Range(0x21, 0x7E - 0x21 + 1) // Start with printable ASCII from 0x21 (!) to 0x7E (~)
            .Except([0x22, 0x5C]) // Remove double quote and backslash
            .Select(i => (char)i));

        return new string([.. input.Where(c => allowedChars.Contains(c))]);
    }

    #endregion

    #region OIDC Configuration and Token Methods

    /// <summary>
    /// Attempts to parse an access token as a JWT and extract standard OpenID Connect userinfo claims from its payload.
    /// </summary>
    /// <param name="accessToken">The (potential) JWT access token to inspect.</param>
    /// <returns>A populated <see cref="UserInfoResponse"/> if the token is a JWT containing user info claims; otherwise <see langword="null"/>.</returns>
    /// <remarks>
    /// Some authorization servers issue JWT access tokens that already carry the essential userinfo claims
    /// (<c>sub</c>, <c>name</c>, <c>given_name</c>, <c>family_name</c>, <c>email</c>, …). When such claims are
    /// present, the userinfo endpoint round-trip is unnecessary. Opaque (non-JWT) access tokens return <see langword="null"/>
    /// so the caller can fall back to the userinfo endpoint.
    /// </remarks>
    private UserInfoResponse? TryGetUserInfoFromAccessToken(string accessToken)
    {
        JwtSecurityTokenHandler handler = new();

        // Opaque tokens are not JWTs and contain no claims to read.
        if (!handler.CanReadToken(accessToken))
        {
            return null;
        }

        JwtSecurityToken jwt;

        try
        {
            jwt = handler.ReadJwtToken(accessToken);
        }
        catch (Exception ex) when (ex is ArgumentException or SecurityTokenException)
        {
            logger.LogDebug(ex, "TryGetUserInfoFromAccessToken(): Access token could not be read as a JWT.");

            return null;
        }

        JObject claims;

        try
        {
            claims = JObject.FromObject(jwt.Payload);
        }
        catch (JsonException ex)
        {
            logger.LogDebug(ex, "TryGetUserInfoFromAccessToken(): Access token claims could not be read.");

            return null;
        }

        UserInfoResponse? userInfo = claims.ToObject<UserInfoResponse>();

        // Treat an empty payload, or one with no recognizable userinfo claims, as "no user info in the token".
        if (userInfo is null || (string.IsNullOrEmpty(userInfo.Subject)
            && string.IsNullOrEmpty(userInfo.Name)
            && string.IsNullOrEmpty(userInfo.FamilyName)
            && string.IsNullOrEmpty(userInfo.GivenName)
            && string.IsNullOrEmpty(userInfo.Location)
            && string.IsNullOrEmpty(userInfo.Email)
            && userInfo.EmailVerified is null
            && (userInfo.AdditionalData is null || userInfo.AdditionalData.Count == 0)))
        {
            return null;
        }

        return userInfo;
    }

    /// <summary>
    /// Checks the signature, issuer and lifetime of a JWT access token against the loaded OpenID Connect configuration.
    /// </summary>
    /// <param name="accessToken">The JWT access token to check.</param>
    /// <returns>True if the token is signed by the issuer and not expired; otherwise, false.</returns>
    private bool IsSignedAccessTokenValid(string accessToken)
    {
        // Issuer and signing keys come from the cached configuration, so callers load oidcConfig
        // first. Unlike the ID token parameters, audience is not checked here. With the 5-minute
        // skew, a token whose exp is 12:00 is still accepted at 12:04:59.
        TokenValidationParameters parameters = new()
        {
            ValidateIssuer = true,
            ValidIssuer = oidcConfig?.Issuer,
            ValidateAudience = false,
            ValidateIssuerSigningKey = true,
            IssuerSigningKeys = oidcConfig?.SigningKeys,
            RequireSignedTokens = true,
            ValidateLifetime = true,
            ClockSkew = TimeSpan.FromMinutes(5)
        };

        try
        {
            new JwtSecurityTokenHandler().ValidateToken(accessToken, parameters, out _);

            return true;
        }
        catch (Exception ex) when (ex is ArgumentException or SecurityTokenException)
        {
            logger.LogDebug(ex, "IsSignedAccessTokenValid(): Access token could not be validated locally.");

            return false;
        }
    }

    /// <summary>
    /// Deserializes an ID token payload from JWT compact format into a structured object using Newtonsoft.Json with custom JTokenConverter.
    /// </summary>
    /// <param name="jwtToken">The parsed JWT token containing the payload to deserialize.</param>
    /// <returns>An <see cref="IdTokenPayload"/> containing the deserialized payload data with full complex object support.</returns>
    /// <exception cref="SecurityTokenException">Thrown when payload deserialization fails.</exception>
    private IdTokenPayload DeserializePayload(JwtSecurityToken jwtToken)
    {
        try
        {
            JObject tokenPayload = JObject.Parse(jwtToken.Payload.SerializeToJson());

            // The loop runs over a snapshot of the properties while their values are replaced.
            foreach (JProperty statement in tokenPayload.Properties().ToList())
            {
                if (statement.Value.Type == JTokenType.String)
                {
                    string? raw = statement.Value.Value<string>();

                    if (raw is not null)
                    {
                        string trimmed = raw.TrimStart();

                        // String claims that start with "{" or "[" after leading whitespace are
                        // re-parsed into JSON. For example, "address": "{\"country\":\"DE\"}"
                        // becomes an object, so IdTokenPayload can bind it as a structured member.
                        if (trimmed.Length > 0 && (trimmed[0] == '{' || trimmed[0] == '['))
                        {
                            // A string that looks like JSON but fails to parse stays as the
                            // original string value.
                            try
                            {
                                statement.Value = JToken.Parse(trimmed);
                            }
                            catch (JsonReaderException)
                            {

                            }
                        }
                    }
                }
            }

            // Deserialize the JObject into IdTokenPayload
            IdTokenPayload? template = tokenPayload.ToObject<IdTokenPayload>();

            if (template is null)
            {
                throw new SecurityTokenException(ResourceStrings.GetPayloadOfIdToken_InvalidIdTokenPayload);
            }

            return template;
        }
        catch (JsonException ex)
        {
            logger.LogError(ex, "DeserializePayload(): Failed to deserialize ID token payload.");

            throw new SecurityTokenException(ResourceStrings.GetPayloadOfIdToken_InvalidIdTokenPayload, ex);
        }
    }

    /// <summary>
    /// Reads the ID token and returns the header, payload and signature of the JSON Web Tokens in JWT Compact serialization format.
    /// </summary>
    /// <param name="idToken">The ID token to read.</param>
    /// <returns>A <see cref="JwtSecurityToken"/> containing the parsed token information.</returns>
    /// <exception cref="SecurityTokenException">Thrown when the ID token format is invalid or cannot be parsed.</exception>
    private JwtSecurityToken ReadJwtToken(string idToken)
    {
        JwtSecurityTokenHandler tokenHandler = new();

        try
        {
            // The token is read without validation, and any read failure is rethrown as
            // SecurityTokenException.
            JwtSecurityToken jwtSecurityToken = tokenHandler.ReadJwtToken(idToken);

            return jwtSecurityToken;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, "ReadJwtToken(): Failed to read ID token.");

            throw new SecurityTokenException(ResourceStrings.GetPayloadOfIdToken_InvalidIdTokenFormat, ex);
        }
    }

    /// <summary>
    /// Creates token validation parameters needed to validate the OpenID token using the loaded configuration.
    /// </summary>
    /// <param name="cancellationToken">A <see cref="CancellationToken"/> to cancel the operation.</param>
    /// <returns>Token validation parameters to validate the OpenID token.</returns>
    private async Task<TokenValidationParameters> CreateTokenValidationParametersAsync(CancellationToken cancellationToken)
    {
        logger.LogDebug("CreateTokenValidationParametersAsync(): Creating token validation parameters");

        if (oidcConfig is null)
        {
            await GetOpenIdConfig(cancellationToken);
        }

        // The audience must equal the ClientId, so an ID token issued to another client fails. The
        // 5-minute skew widens both exp and nbf; an nbf of 12:00 is accepted from 11:55.
        TokenValidationParameters validationParameters = new()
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

    /// <summary>
    /// Loads the OpenID Connect configuration from the configuration provider.
    /// </summary>
    /// <param name="cancellationToken">A <see cref="CancellationToken"/> to cancel the operation.</param>
    private async Task GetOpenIdConfig(CancellationToken cancellationToken = default)
    {
        logger.LogDebug("GetOpenIdConfig(): Loading OpenID Connect configuration");

        // This overwrites the cached configuration. Every "oidcConfig is null" check in this class
        // leads here.
        oidcConfig = await configProvider.GetConfigurationAsync(cancellationToken).ConfigureAwait(false);

        logger.LogInformation("GetOpenIdConfig(): OpenID Connect configuration loaded");
    }

    #endregion

    #region Authentication State Methods

    /// <summary>
    /// Core cancellation logic that must be called within a lock.
    /// </summary>
    private void CancelCurrentAuthenticationCore()
    {
        // Cancel the authentication operation - this will interrupt any pending async operations
        if (currentCancellationSource is not null)
        {
            // Cancel is skipped when already requested, so repeated cancellation logs only once.
            if (!currentCancellationSource.Token.IsCancellationRequested)
            {
                logger.LogInformation("CancelCurrentAuthenticationCore(): Canceling active authentication");

                currentCancellationSource.Cancel();
            }
        }

        // Cleanup runs even when no source exists, so the login session is always cleared.
        CleanupCurrentAuthentication();
    }

    /// <summary>
    /// Clears the current login session and disposes the current cancellation source.
    /// </summary>
    private void CleanupCurrentAuthentication()
    {
        // Clear current session
        currentLoginSession = null;

        // Dispose cancellation token source and log any issues
        try
        {
            // Disposing right after Cancel means later reads of this source's Token throw
            // ObjectDisposedException.
            currentCancellationSource?.Dispose();
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "CleanupCurrentAuthentication(): Error disposing cancellation source");
        }

        // Nulling the field makes a second cleanup a no-op rather than a second Dispose.
        currentCancellationSource = null;
    }

    #endregion

    #region Private Misc Methods

    /// <summary>
    /// Cleanup expired logout states (older than 10 minutes).
    /// </summary>
    private void CleanupExpiredLogoutStates()
    {
        // The comparison is strict. A state recorded at 12:00 is removed by a call at 12:10:01,
        // while one exactly ten minutes old survives.
        DateTime cutoffTime = DateTime.UtcNow.AddMinutes(-10);
        // Expired keys are collected first and removed afterwards.
        List<string> expiredStates = [.. activeLogoutStates.Where(kvp => kvp.Value < cutoffTime).Select(kvp => kvp.Key)];

        foreach (string expiredState in expiredStates)
        {
            activeLogoutStates.Remove(expiredState);

            logger.LogDebug("CleanupExpiredLogoutStates(): Removed expired logout state: {ExpiredState}", expiredState);
        }
    }

    /// <summary>
    /// Validates that all requested scopes are present in the token response.
    /// </summary>
    /// <param name="tokenResponse">The token response to validate.</param>
    /// <param name="requestedScope">The requested scopes separated by space.</param>
    /// <exception cref="AuthenticationException">Thrown when requested scopes are missing from the response.</exception>
    private void ValidateTokenScope(TokenResponse tokenResponse, string requestedScope)
    {
        // An empty or absent scope in the token response skips the check, because OAuth 2.0 lets
        // the server omit scope when it granted exactly what was requested.
        if (string.IsNullOrEmpty(tokenResponse.Scope))
        {
            logger.LogWarning("ValidateTokenScope(): No scope returned in token response");

            return;
        }

        // Scopes are split on spaces with empty entries dropped, so double spaces are harmless.
        // Except compares ordinally, so case matters and duplicates collapse. For example,
        // requested "openid profile email" against granted "openid email" gives the missing list
        // "profile"; extra granted scopes are ignored.
        string[] requestedScopes = requestedScope.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string[] grantedScopes = tokenResponse.Scope.Split(' ', StringSplitOptions.RemoveEmptyEntries);

        List<string> missingScopes = [.. requestedScopes.Except(grantedScopes)];

        if (missingScopes.Count > 0)
        {
            string missingScopesString = string.Join(", ", missingScopes);

            logger.LogWarning("ValidateTokenScope(): Missing scopes in token response: {MissingScopes}", missingScopesString);

            throw new AuthenticationException($"Token response missing requested scopes: {missingScopesString}");
        }
    }

    /// <summary>
    /// Exchanges an authorization code for an OpenID token using the provided code verifier for PKCE.
    /// </summary>
    /// <param name="authorizationCode">The authorization code to exchange.</param>
    /// <param name="codeVerifier">The PKCE code verifier used during the authorization flow.</param>
    /// <param name="cancellationToken">A <see cref="CancellationToken"/> to cancel the operation.</param>
    /// <returns>A token response containing access and OpenID token.</returns>
    private async Task<TokenResponse> ExchangeAuthorizationCodeForTokensAsync(string authorizationCode, string codeVerifier, CancellationToken cancellationToken)
    {
        logger.LogDebug("ExchangeAuthorizationCodeForTokensAsync(): Exchanging authorization code for tokens");

        // Ensure OpenID Connect configuration is loaded
        if (oidcConfig is null)
        {
            await GetOpenIdConfig(cancellationToken);
        }

        // Validate that we have the necessary PKCE verifier
        if (string.IsNullOrEmpty(codeVerifier))
        {
            logger.LogError("ExchangeAuthorizationCodeForTokensAsync(): Code verifier is not provided");

            throw new InvalidOperationException(ResourceStrings.ExchangeAuthorizationCodeForTokensAsync_CodeVerifierNotInitialized);
        }

        // Prepare token request parameters using OAuth2 authorization code flow with PKCE
        FormUrlEncodedContent authorizationCodeParameters = new(
        [
            new KeyValuePair<string,string>("grant_type", "authorization_code"),
            new KeyValuePair<string,string>("code", authorizationCode),
            new KeyValuePair<string,string>("redirect_uri", options.RedirectUri),
            new KeyValuePair<string,string>("client_id", options.ClientId),
            new KeyValuePair<string,string>("code_verifier", codeVerifier)
        ]);

        // Call the token endpoint to get the tokens
        HttpResponseMessage response;

        try
        {
            response = await httpClient.PostAsync(oidcConfig?.TokenEndpoint, authorizationCodeParameters, cancellationToken)
                .ConfigureAwait(false);

            logger.LogDebug("ExchangeAuthorizationCodeForTokensAsync(): Token endpoint response received, Status Code: {StatusCode}", response.StatusCode);
        }
        catch (HttpRequestException ex)
        {
            logger.LogError(ex, "ExchangeAuthorizationCodeForTokensAsync(): Network error occurred");

            throw new AuthenticationException(ResourceStrings.ExchangeAuthorizationCodeForTokensAsync_NetworkError, ex);
        }

        // Read and parse the response
        string content = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            logger.LogError("ExchangeAuthorizationCodeForTokensAsync(): Token endpoint returned HTTP error: {StatusCode}, Content: {Content}", response.StatusCode, content);

            throw new AuthenticationException(ResourceStrings.ExchangeAuthorizationCodeForTokensAsync_TokenEndpointHttpError);
        }

        // Deserialize the JSON response into our TokenResponse object
        TokenResponse? tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(content);

        // A JSON body of "null" lands here; malformed JSON throws from DeserializeObject instead.
        if (tokenResponse is null)
        {
            logger.LogError("ExchangeAuthorizationCodeForTokensAsync(): Failed to deserialize token response");

            throw new AuthenticationException(ResourceStrings.ExchangeAuthorizationCodeForTokensAsync_TokenResponseDeserializationFailed);
        }

        logger.LogInformation("ExchangeAuthorizationCodeForTokensAsync(): Tokens received and deserialized successfully");

        return tokenResponse;
    }

    #endregion

    #region Authentication State Validation Methods

    /// <summary>
    /// Checks if this instance has been disposed and throws ObjectDisposedException if so.
    /// </summary>
    /// <exception cref="ObjectDisposedException">Thrown when the object has been disposed.</exception>
    private void ThrowIfDisposed()
    {
        // Only the methods that call this check for disposal.
        if (disposed)
        {
            throw new ObjectDisposedException(nameof(RalnoNiaAuthentication));
        }
    }

    #endregion

    #endregion
}
