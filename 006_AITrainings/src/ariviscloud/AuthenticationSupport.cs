/*
 * Wraps the token service in a bindable model. Each public operation delegates to the inner
 * service, then copies its username, access token and authenticated flag into change-notifying
 * properties so that listeners can react. At construction it reads an encrypted token string from
 * the preferences node and starts a restore without awaiting it. On application shutdown it
 * encrypts the current token string and writes it back under the same key.
 * EnsureAccessTokenIsValidAsync is the gate callers await before each request: when the token is
 * missing or close to expiry, it refreshes the token or falls back to an interactive browser
 * login.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using static calnera.Browser;
using calnera.browser;
using calnera.browser.cloud;
using calnera.browser.preferences;
using calnera.browser.runtime;

using Microsoft.Extensions.Logging;

using Vision.Wpf.Controls;

namespace AITrainings.ariviscloud;

internal class AuthenticationSupport : PropertyChangedModel, IAuthenticationSupport
{
    public AuthenticationSupport(ILogger<AuthenticationSupport> logger,
        IApplicationLifetime applicationLifetime,
        IPreferencesService preferencesService)
    {
        m_logger = logger;
        // All persisted state for this feature lives under this preferences node: the constructor
        // reads the token entry from it and OnApplicationStopping writes the same entry back.
        m_preferences = preferencesService.getPreferencesRootNode("AITrainings");
        string baseUrl = AITrainingPreferences.CalneraCloudUrl;
        AuthenticationServiceOptions options = new AuthenticationServiceOptions
        {
            BaseUrl = baseUrl,
            ClientId = "<client-id>",
            RedirectUrl = UserAuthenticationPreferences.GetRedirectUri("http://127.0.0.1:{0}/callback",28817)
        };
        m_authService = new AuthenticationService(options);
        BaseUrl = baseUrl;

        // Try to restore any existing session
        string? encryptedTokenData = m_preferences.getString("calnera_cloud_data_token", null);
        if (!string.IsNullOrEmpty(encryptedTokenData))
        {
            // The restore task is discarded, so the constructor returns before the session is
            // known. The bindable properties keep their defaults until the restore's finally block
            // copies the service state. RestoreSessionAsync catches its own exceptions, so the
            // discarded task does not fault.
            _ = RestoreSessionAsync(encryptedTokenData);
        }

        // This pairs with the restore above: whatever token state exists when the application
        // stops becomes the session offered at the next start.
        applicationLifetime.ApplicationStopping.Register(OnApplicationStopping);
    }

    /// <summary>
    /// Gets a value indicating whether the user is currently authenticated.
    /// </summary>
    public bool IsAuthenticated
    {
        get => m_IsAuthenticated;
        set => SetProperty(ref m_IsAuthenticated, value);
    }

    /// <summary>
    /// Gets the username of the authenticated user.
    /// </summary>
    public string? Username
    {
        get => m_Username;
        set => SetProperty(ref m_Username, value);
    }

    /// <summary>
    /// Gets the current access token for API calls.
    /// </summary>
    public string? AccessToken
    {
        get => m_AccessToken;
        set => SetProperty(ref m_AccessToken, value);
    }

    /// <summary>
    /// The BaseUrl for the calnera Cloud where the user has to authenticate (login).
    /// </summary>
    public string? BaseUrl
    {
        get => m_BaseUrl;
        set => SetProperty(ref m_BaseUrl, value);
    }

    /// <summary>
    /// Initiates the authentication flow by opening the browser for user login.
    /// </summary>
    /// <returns>True if authentication successful, false otherwise.</returns>
    public async Task<bool?> LoginAsync(CancellationToken token = default)
    {
        // Tri-state result: true on success, false on a failed or throwing login (the error is
        // logged), and null when the login was cancelled.
        bool? success;
        try
        {
            success = await m_authService.LoginAsync(token);
        }
        catch (OperationCanceledException)
        {
            success = null;
        }
        catch (Exception e)
        {
            m_logger.LogError(e, "Login failed!");
            success = false;
        }

        // The properties are copied after success and failure alike, because the service clears
        // its session on any failure; this keeps the bindings in step with the service.
        Username = m_authService.Username;
        AccessToken = m_authService.AccessToken;
        IsAuthenticated = m_authService.IsAuthenticated;
        return success;
    }

    /// <summary>
    /// Logs the user out and clears all authentication data.
    /// </summary>
    public async Task<bool> LogoutAsync()
    {
        bool success;
        try
        {
            // The service opens the end-session page in the browser and waits before clearing. If
            // it throws, it has already cleared the session, so the copies below still show a
            // signed-out state.
            success = await m_authService.LogoutAsync();
        }
        catch (Exception e)
        {
            m_logger.LogError(e, "Logout failed!");
            success = false;
        }

        Username = m_authService.Username;
        IsAuthenticated = m_authService.IsAuthenticated;
        AccessToken = m_authService.AccessToken;
        return success;
    }

    /// <summary>
    /// Attempts to refresh the access token using the stored refresh token.
    /// </summary>
    public async Task<bool> RefreshTokenAsync(CancellationToken token = default)
    {
        // The finally block publishes the service state even when the refresh throws, since a
        // failed refresh clears the session. The exception itself still reaches the caller.
        try
        {
            return await m_authService.RefreshTokenAsync(token);
        }
        finally
        {
            Username = m_authService.Username;
            IsAuthenticated = m_authService.IsAuthenticated;
            AccessToken = m_authService.AccessToken;
        }
    }

    /// <summary>
    /// With the 5-minute threshold and the expiry 3 minutes away, the refresh path runs; with 10
    /// minutes left, success becomes true and nothing is called. When there is no expiry at all
    /// (never logged in, or cleared), an interactive login starts at once.
    /// </summary>
    public async Task EnsureAccessTokenIsValidAsync(CancellationToken token = default)
    {
        DateTime now = DateTime.UtcNow;
        bool? success = false;
        if (m_authService.AccessTokenExpiry is DateTime accessTokenExpiry)
        {
            if (accessTokenExpiry - now < m_tokenRefreshThreshold)
            {
                try
                {
                    // A refresh that returns false falls back to a browser login.
                    success = await RefreshTokenAsync(token) ? true : await LoginAsync(token);
                }
                catch (OperationCanceledException)
                {
                    success = null;
                }
                catch // Error
                {
                    // A refresh error that is not a cancellation leads to an interactive login,
                    // unless the caller's token is already cancelled. In that case success stays
                    // false and the general exception below is raised.
                    if (!token.IsCancellationRequested)
                        success = await LoginAsync(token);
                }
            }
            else
            {
                success = true;
            }
        }
        else
        {
            success = await LoginAsync(token);
        }
        // The false check comes first: a false result with a cancelled token raises the general
        // exception, while null or a cancelled token otherwise raises OperationCanceledException.
        // Either way, callers never continue without a token.
        if (success == false)
        {
            throw new Exception("Failed to acquire a valid access token.");
        }
        if (success == null || token.IsCancellationRequested)
        {
            throw new OperationCanceledException("Login operation was canceled.");
        }
    }

    private async Task<bool> RestoreSessionAsync(string encryptedTokenData)
    {
        try
        {
            // If the previous application run ended in failure, no restore is attempted and the
            // user has to log in again.
            if (LastSession.Failed)
            {
                m_logger.LogInformation("Last application session was failed -> do not try to restore cloud session either (re-login needed).");
                return false;
            }

            // Decryption yields the pipe-separated token record that the service parses. An
            // expired access token in that record triggers a refresh inside the service.
            string? tokenData = Protection.DecryptString(encryptedTokenData);
            // Passing None means the restore, including any refresh it triggers, cannot be
            // cancelled.
            bool success = await m_authService.RestoreSessionAsync(tokenData, CancellationToken.None);
            return success;
        }
        catch (OperationCanceledException)
        {
            return false;
        }
        catch (Exception e)
        {
            m_logger.LogError(e, "Restore session failed!");
            return false;
        }
        finally
        {
            Username = m_authService.Username;
            IsAuthenticated = m_authService.IsAuthenticated;
            AccessToken = m_authService.AccessToken;
        }
    }

    private void OnApplicationStopping()
    {
        // Save the session token data (null if not authenticated)
        string? tokenData = m_authService.GetTokenDataString();
        // The entry is written on every shutdown, signed in or not, so it is overwritten with the
        // state at that moment.
        string? encryptedTokenData = Protection.EncryptString(tokenData);
        m_preferences.setString("calnera_cloud_data_token", encryptedTokenData);
    }

    private AuthenticationService m_authService;
    private readonly IPreferencesNode m_preferences;
    private readonly ILogger m_logger;
    private bool m_IsAuthenticated;
    private string? m_Username;
    private string? m_AccessToken;
    private string? m_BaseUrl;
    private readonly TimeSpan m_tokenRefreshThreshold = TimeSpan.FromMinutes(5); // Token refresh threshold if less than 5 minutes left
}
