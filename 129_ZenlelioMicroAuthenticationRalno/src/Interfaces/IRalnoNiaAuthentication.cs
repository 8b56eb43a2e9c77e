using System;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlelio.Micro.Authentication.RalnoNia.Interfaces;

public interface IRalnoNiaAuthentication : IDisposable
{
/// <summary>
/// Abstract method intended for mobile.
/// It does not work on non-mobile devices.
/// </summary>
/// <param name="authorizationCodeUrl">The full URL of the authorization code request.</param>
/// <param name="cancellationToken"></param>
/// <returns>TokenResponse containing values such as the access token.</returns>
/// <exception cref="ArgumentNullException">Thrown in case of missing arguments.</exception>
/// <exception cref="AuthenticationException">Thrown in case of general authentication error.</exception>
/// <exception cref="OperationCanceledException">Thrown in case of cancellation request.</exception>
/// <exception cref="HttpRequestException">Thrown in case of HTTP error.</exception>
  Task<TokenResponse> CompleteAuthenticationAsync(string authorizationCodeUrl, CancellationToken cancellationToken);

  /// <summary>
  /// Opens a default browser on an authorization code request (https://openid.net/specs/openid-connect-core-1_0.html#AuthorizationCode) to get a token,
  /// either access token or an ID token.
  /// <br/>
  /// Upon successful auth, it returns an authorization code which is then exchanged to tokens (https://docs.microsoft.com/en-us/azure/active-directory/develop/v2-oauth2-auth-code-flow#request-an-access-token).
  /// OR
  /// <br/>
  /// Opens page where user logs with password/sso/username. Then in case of success, the login data is set as a http request (post) and the server then redirects.
  /// In case of error, an htmlpage is no longer shown, it requires an entry of the application (eg. "This application was not found). 
  /// <br/>
  /// In case of validation failure, it shows 200 - OK http response and an HTML displaying the error.
  /// In case of server error (like application not found), it shows 400 - Bad Request.
  /// In case of successful validation, it shows 302 - Redirect to redirect URI (= the same as this app).
  /// <br/>
  /// This method is intended for use in non-mobile applications (like blazor).
  /// </summary>
  /// <param name="cancellationToken"></param>
  /// <returns>TokenResponse containing values such as the access token.</returns>
  /// <exception cref="ArgumentNullException">Thrown in case of missing arguments.</exception>
  /// <exception cref="AuthenticationException">Thrown in case of general authentication error.</exception>
  /// <exception cref="OperationCanceledException">Thrown in case of cancellation request.</exception>
  /// <exception cref="HttpRequestException">Thrown in case of HTTP error.</exception>
  Task<TokenResponse> LoginViaDefaultBrowserAsync(CancellationToken cancellationToken);

  /// <summary>
  /// Creates an authorization request as defined in https://tools.ietf.org/html/rfc6749#section-4.1.
  /// This methods should be typically triggered by the user, e.g. by clicking a button.
  /// </summary>
  /// <returns></returns>
  /// <exception cref="ArgumentNullException">Thrown in case of missing arguments.</exception>
  /// <exception cref="OperationCanceledException">Thrown in case client cancels the request.</exception>
  /// <exception cref="HttpRequestException">Thrown in case of network error.</exception>
  /// <exception cref="ArgumentException">Thrown in case of invalid arguments.</exception>
  Task<string> CreateAuthorizationRequestAsync(CancellationToken cancellationToken);

  /// <summary>
  /// Creates a logout request, see https://docs.microsoft.com/en-us/azure/active-directory-b2c/openid-connect#send-a-sign-out-request
  /// </summary>
  /// <param name="idToken"></param>
  /// <returns></returns>
  /// <exception cref="ArgumentNullException">Thrown in case of missing arguments.</exception>
  /// <exception cref="HttpRequestException">Thrown in case of network error.</exception>
  /// <exception cref="ArgumentException">Thrown in case of invalid argument.</exception>
  /// <exception cref="AuthenticationException">Thrown in case of general authentication error.</exception>
  Task<string> CreateLogoutRequestAsync(string idToken);

  /// <summary>
  /// Logs out user from RALNONIA without the need of redirect.
  /// </summary>
  /// <param name="idToken"></param>
  /// <param name="cancellationToken"></param>
  /// <returns></returns>
  Task<bool> LogoutSilentlyAsync(string idToken, CancellationToken cancellationToken);

  /// <summary>
  /// Parses the response URL of an authorization request (see https://tools.ietf.org/html/rfc6749#section-4.1.2) and extracts the authorization code.
  /// </summary>
  /// <param name="responseUrl">The full URL of the response.</param>
  /// <returns>The authorization code.</returns>
  /// <exception cref="ArgumentNullException">Thrown in case of missing arguments.</exception>
  /// <exception cref="ArgumentException">Thrown in case of invalid arguments.</exception>
  /// <exception cref="AuthenticationException">Thrown in case of general authentication error.</exception>
  string ParseAuthorizationCodeFromResponse(string responseUrl);

  /// <summary>
  /// Exchanges authorization code with tokens (see https://tools.ietf.org/html/rfc6749#section-4.1.3).
  /// </summary>
  /// <param name="authorizationCode">The authorization code.</param>
  /// <param name="cancellationToken"></param>
  /// <returns>TokenResponse containing values such as the access token.</returns>
  /// <exception cref="ArgumentNullException">Thrown in case of missing arguments.</exception>
  /// <exception cref="OperationCanceledException">Thrown in case client cancels the request.</exception>
  /// <exception cref="HttpRequestException">Thrown in case of network error.</exception>
  /// <exception cref="ArgumentException">Thrown in case of invalid arguments.</exception>
  Task<TokenResponse> ExchangeAuthorizationCodeForTokensAsync(string authorizationCode, CancellationToken cancellationToken);

  /// <summary>
  /// Validates access token and retrieves userinfo.
  /// </summary>
  /// <param name="accessToken">Access token to validate.</param>
  /// <param name="cancellationToken"></param>
  /// <returns>UserInfoResponse</returns>
  /// <exception cref="ArgumentNullException">Thrown in case of missing arguments.</exception>
  /// <exception cref="OperationCanceledException">Thrown in case client cancels the request.</exception>
  /// <exception cref="HttpRequestException">Thrown in case of network error.</exception>
  /// <exception cref="ArgumentException">Thrown in case of invalid arguments.</exception>
  Task<UserInfoResponse> ValidateAccessTokenAndRetrieveUserInfoAsync(string accessToken, CancellationToken cancellationToken);

  /// <summary>
  /// Validates access token.
  /// </summary>
  /// <param name="accessToken">Access token to validate.</param>
  /// <param name="cancellationToken"></param>
  /// <returns>True/false</returns>
  /// <exception cref="ArgumentNullException">Thrown in case of missing arguments.</exception>
  /// <exception cref="OperationCanceledException">Thrown in case client cancels the request.</exception>
  /// <exception cref="HttpRequestException">Thrown in case of network error.</exception>
  /// <exception cref="ArgumentException">Thrown in case of invalid arguments.</exception>
  Task<bool> ValidateAccessToken(string accessToken, CancellationToken cancellationToken);

  /// <summary>
  /// Validates logout response (depricated since Of 16th Jan 2024).
  /// </summary>
  /// <returns>True/false</returns>
  /// <exception cref="ArgumentNullException">Thrown in case of missing arguments.</exception>
  /// <exception cref="ArgumentException">Thrown in case of invalid arguments.</exception>
  bool ValidateLogoutResponse(string responseUrl);

  /// <summary>
  /// Refreshes access token on behalf of users who performed authentication with the offline access to access resources at any time,
  /// even after they close the client app (see https://docs.microsoft.com/en-us/azure/active-directory-b2c/access-tokens).
  /// </summary>
  /// <param name="refreshToken">Access token to refresh.</param>
  /// <param name="cancellationToken"></param>
  /// <returns>TokenResponse containing values such as the refreshed access token.</returns>
  /// <exception cref="ArgumentNullException">Thrown in case of missing arguments.</exception>
  /// <exception cref="OperationCanceledException">Thrown in case client cancels the request.</exception>
  /// <exception cref="HttpRequestException">Thrown in case of network error.</exception>
  /// <exception cref="ArgumentException">Thrown in case of invalid arguments.</exception>
  Task<TokenResponse> RefreshAccessTokenAsync(string refreshToken, CancellationToken cancellationToken);

  /// <summary>
  /// Parses the given base64 encoded id token.
  /// </summary>
  /// <param name="idToken">The base64 encoded id token.</param>
  /// <returns>The id token payload</returns>
  /// <exception cref="ArgumentNullException">Thrown in case of missing arguments.</exception>
  /// <exception cref="ArgumentException">Thrown in case of invalid arguments.</exception>
  IdTokenPayload GetPayloadOfIdToken(string idToken);
}
