using System;
using System.Diagnostics;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

using Duende.IdentityModel.OidcClient;

using Microsoft.IdentityModel.Tokens;

namespace AITrainings.ariviscloud;

/// <summary>
/// Holds the OIDC session in memory: tokens, user name and expiry times, all cleared together on
/// any failure.
/// </summary>
internal class AuthenticationService
{

    public AuthenticationService(AuthenticationServiceOptions options)
    {
        m_options = options;

        // offline_access is what makes the server issue a refresh token, which RefreshTokenAsync
        // depends on.
        var clientOptions = new OidcClientOptions
        {
            Authority = options.BaseUrl + "/api/identity",
            ClientId = options.ClientId,
            Scope = "offline_access documents workflow_run userinfo openid profile ralnonia role ai_registry ai_registry.proxy",
            RedirectUri = options.RedirectUrl,
            Browser = new SystemBrowser(options.RedirectUrl)
        };
        m_oidcClient = new OidcClient(clientOptions);
    }

    /// <summary>
    /// Gets a value indicating whether the user is currently authenticated.
    /// </summary>
    public bool IsAuthenticated => !string.IsNullOrEmpty(m_accessToken);

    /// <summary>
    /// Gets the username of the authenticated user.
    /// </summary>
    public string? Username => m_username;

    /// <summary>
    /// Gets the current access token for API calls.
    /// </summary>
    public string? AccessToken => m_accessToken;

    /// <summary>
    /// Gets the access token expiry time.
    /// </summary>
    public DateTime? AccessTokenExpiry => m_accessTokenExpiry;

    /// <summary>
    /// Initiates the authentication flow by opening the browser for user login.
    /// </summary>
    /// <returns>True if authentication successful, false otherwise.</returns>
    public async Task<bool> LoginAsync(CancellationToken token)
    {
        // A new login cancels and replaces any login still waiting for the browser, so only the
        // latest one can finish.
        CancellationTokenSource loginSource = StartLogin(token);
        CancellationToken loginToken = loginSource.Token;

        try
        {
            var loginResult = await m_oidcClient.LoginAsync(new LoginRequest(), loginToken);
            if (!loginResult.IsError)
            {
                m_accessToken = loginResult.AccessToken;
                m_refreshToken = loginResult.RefreshToken;
                m_idToken = loginResult.IdentityToken;
                // The user name falls back to "Unknown User" when the preferred_username claim is
                // missing.
                m_username = loginResult.User?.Claims.FirstOrDefault(c => c.Type == "preferred_username")?.Value ?? "Unknown User";

                // Parse JWT to determine expiry times
                JwtSecurityTokenHandler tokenHandler = new();
                JwtSecurityToken? jwt = tokenHandler.ReadJwtToken(m_accessToken);
                // ValidTo is UTC, which matches the DateTime.UtcNow comparisons elsewhere.
                m_accessTokenExpiry = jwt.ValidTo;

                // Note: Refresh token expiry may not be available in JWT
                var refreshTokenExpClaim = jwt.Claims.FirstOrDefault(c => c.Type == "refresh_exp");
                if (refreshTokenExpClaim != null && long.TryParse(refreshTokenExpClaim.Value, out long refreshExpUnix))
                {
                    m_refreshTokenExpiry = DateTimeOffset.FromUnixTimeSeconds(refreshExpUnix).UtcDateTime;
                }
                else
                {
                    // Default to 1 hour after access token expiry if no specific refresh token expiry found
                    m_refreshTokenExpiry = m_accessTokenExpiry.Value.AddHours(1);
                }

                return true;
            }
            else
            {
                ClearSession();
                // An error result caused by cancelling this login is turned into
                // OperationCanceledException rather than false.
                loginToken.ThrowIfCancellationRequested();
                return false;
            }
        }
        catch (OperationCanceledException)
        {
            ClearSession();
            throw;
        }
        catch (Exception)
        {
            ClearSession();
            // Any exception thrown after cancellation is reported as a cancellation instead of the
            // original error.
            loginToken.ThrowIfCancellationRequested();
            throw;
        }
        finally
        {
            // Disposes the source only if no newer login has replaced it; a replaced source was
            // already disposed by StartLogin.
            FinishLogin(loginSource);
        }
    }

    /// <summary>
    /// Returns true at once when nobody is signed in.
    /// </summary>
    public async Task<bool> LogoutAsync()
    {
        if (string.IsNullOrEmpty(m_accessToken))
            return true;

        try
        {
            string idToken = m_idToken!;
            // The id token goes into the query string as it is, with no encoding.
            var uri = m_options.BaseUrl + "/api/identity/connect/endsession?id_token_hint=" + idToken;

            // Open browser to properly log out
            var psi = new ProcessStartInfo
            {
                FileName = uri,
                UseShellExecute = true
            };
            // Starting the URI with shell execute opens the default browser for the end-session
            // page.
            Process.Start(psi);

            // Small delay to allow logout processing
            await Task.Delay(2000);

            ClearSession();
            return true;
        }
        catch (Exception)
        {
            // Fallback: manually clear session anyway
            ClearSession();
            // The session is cleared before the error is passed on, so the app is logged out
            // locally either way.
            throw;
        }
    }

    /// <summary>
    /// Attempts to refresh the access token using the stored refresh token.
    /// </summary>
    /// <returns>True if refresh successful, false otherwise.</returns>
    public async Task<bool> RefreshTokenAsync(CancellationToken token)
    {
        // Returns false without touching the session when there is no refresh token.
        if (string.IsNullOrEmpty(m_refreshToken))
            return false;

        try
        {
            var refreshResult = await m_oidcClient.RefreshTokenAsync(m_refreshToken, cancellationToken: token);
            if (!refreshResult.IsError)
            {
                // Update tokens
                m_accessToken = refreshResult.AccessToken;
                // The stored refresh token is replaced by the one in the result, since the server
                // may rotate it; the refresh expiry is kept as it was.
                m_refreshToken = refreshResult.RefreshToken;
                // Update expiry with the refresh result details
                JwtSecurityTokenHandler tokenHandler = new();
                JwtSecurityToken? jwt = tokenHandler.ReadJwtToken(m_accessToken);
                m_accessTokenExpiry = jwt.ValidTo;
                return true;
            }
            else
            {
                // A rejected refresh ends the session, so the next token check falls back to a
                // full login.
                ClearSession();
                return false;
            }
        }
        catch (Exception)
        {
            ClearSession();
            token.ThrowIfCancellationRequested();
            throw;
        }
    }

    /// <summary>
    /// Restores authentication from stored token string.
    /// </summary>
    /// <param name="tokenData">Concatenated token data string.</param>
    /// <returns>True if session restored successfully.</returns>
    internal async Task<bool> RestoreSessionAsync(string? tokenData, CancellationToken cancelationToken)
    {
        try
        {
            if (string.IsNullOrEmpty(tokenData))
            {
                ClearSession();
                return false;
            }

            // Parse token data: AccessToken|RefreshToken|IdToken|Username|AccessTokenExpiryIso|RefreshTokenExpiryIso
            string[] parts = tokenData.Split('|');
            // A string with too few fields is rejected without clearing the session that is
            // already in memory.
            if (parts.Length < 6)
            {
                return false;
            }

            m_accessToken = parts[0];
            m_refreshToken = parts[1];
            m_idToken = parts[2];
            m_username = parts[3];
            // RoundtripKind keeps the UTC kind written by the "O" format; an unparsable date
            // becomes null.
            m_accessTokenExpiry = DateTime.TryParse(parts[4], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime accessParsedExpiry) ? accessParsedExpiry : null;
            m_refreshTokenExpiry = DateTime.TryParse(parts[5], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime refreshParsedExpiry) ? refreshParsedExpiry : null;

            // Validate token expiry
            if (m_accessTokenExpiry.HasValue && m_accessTokenExpiry.Value < DateTime.UtcNow)
            {
                // Try to refresh token if refresh token is still valid
                if (!string.IsNullOrEmpty(m_refreshToken) &&
                    m_refreshTokenExpiry.HasValue && m_refreshTokenExpiry.Value > DateTime.UtcNow)
                {
                    return await RefreshTokenAsync(cancelationToken);
                }
                else
                {
                    ClearSession();
                    return false;
                }
            }

            return true;
        }
        catch (Exception)
        {
            ClearSession();
            cancelationToken.ThrowIfCancellationRequested();
            throw;
        }
    }

    /// <summary>
    /// Gets the token data string for persistence.
    /// </summary>
    /// <returns>Concatenated token data string.</returns>
    internal string? GetTokenDataString()
    {
        if (!IsAuthenticated)
            return null;

        // Fields are joined with '|', so a user name containing '|' shifts the later fields when
        // read back.
        return $"{m_accessToken}|{m_refreshToken}|{m_idToken}|{m_username}|{m_accessTokenExpiry:O}|{m_refreshTokenExpiry:O}";
    }

    private void ClearSession()
    {
        m_accessToken = null;
        m_refreshToken = null;
        m_idToken = null;
        m_username = null;
        m_accessTokenExpiry = null;
        m_refreshTokenExpiry = null;
    }

    /// <summary>
    /// Links the caller's token so that either the caller or a newer login can cancel this one.
    /// </summary>
    private CancellationTokenSource StartLogin(CancellationToken token)
    {
        var loginSource = CancellationTokenSource.CreateLinkedTokenSource(token);
        var previousLoginSource = Interlocked.Exchange(ref m_loginCancellation, loginSource);
        if (previousLoginSource != null)
        {
            previousLoginSource.Cancel();
            previousLoginSource.Dispose();
        }
        return loginSource;
    }

    private void FinishLogin(CancellationTokenSource source)
    {
        var currentLoginSource = Interlocked.CompareExchange(ref m_loginCancellation, null, source);
        if (currentLoginSource == source)
        {
            currentLoginSource.Dispose();
        }
    }

    private readonly OidcClient m_oidcClient;
    private readonly AuthenticationServiceOptions m_options;
    private string? m_accessToken;
    private string? m_refreshToken;
    private string? m_idToken;
    private string? m_username;
    private DateTime? m_accessTokenExpiry;
    private DateTime? m_refreshTokenExpiry;
    private CancellationTokenSource? m_loginCancellation;
}

internal class AuthenticationServiceOptions
{
    public required string BaseUrl { get; init; }
    public required string ClientId { get; init; }
    public required string RedirectUrl { get; init; }
}
