using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.Micro.Authentication.RalnoNia.Interfaces;
using Zenlelio.Micro.Authentication.RalnoNia.Resources;

namespace Zenlelio.Micro.Authentication.RalnoNia
{
    /// <summary>
    /// Provides OAuth authentication flow using the default system browser.
    /// </summary>
    public class DefaultBrowserFlow : IAuthenticationFlow, IDisposable
    {
        private readonly ILogger logger;
        private readonly RalnoNiaAuthenticationOptions options;
        /// <summary>
        /// Allows one login at a time per instance. Each login binds an HttpListener to the same
        /// redirect prefix, and two listeners would clash on it.
        /// </summary>
        private readonly SemaphoreSlim listenerSemaphore = new(1, 1);
        /// <summary>
        /// Volatile so that a Dispose on another thread is seen by the next ThrowIfDisposed check.
        /// </summary>
        private volatile bool disposed = false;

        /// <summary>
        /// Initializes a new instance of the DefaultBrowserFlow class.
        /// </summary>
        /// <param name="options">The RalnoNia authentication options.</param>
        /// <param name="loggerFactory">The logger factory for creating loggers.</param>
        /// <exception cref="ArgumentNullException">Thrown when options is null.</exception>
        public DefaultBrowserFlow(RalnoNiaAuthenticationOptions options, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<DefaultBrowserFlow>();
            this.options = options ?? throw new ArgumentNullException(nameof(options));
        }

        /// <summary>
        /// Authenticates a user using the default browser and OAuth flow.
        /// </summary>
        /// <param name="authentication">The RalnoNia authentication instance.</param>
        /// <param name="cancellationToken">Cancellation token to cancel the operation.</param>
        /// <returns>A task that returns the token response with access and ID tokens.</returns>
        /// <exception cref="ObjectDisposedException">Thrown when the flow has been disposed.</exception>
        /// <exception cref="AuthenticationException">Thrown when authentication fails.</exception>
        public async Task<TokenResponse> LoginAsync(IRalnoNiaAuthentication authentication, CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();

            logger.LogDebug("LoginAsync(): Starting browser-based authentication flow.");

            // The wait sits outside the try, so the finally releases only after the semaphore was
            // actually taken. Cancelling here ends a queued login before it builds a request or
            // binds a port.
            await listenerSemaphore.WaitAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

            try
            {
                // Built before the listener starts, so a failure here never binds the port.
                var authorizationUrl = await authentication.CreateAuthorizationRequestAsync(cancellationToken)
                                                           .ConfigureAwait(continueOnCapturedContext: false);

                logger.LogDebug("LoginAsync(): Created authorization URL: {AuthorizationUrl}", authorizationUrl);

                // The redirect URI is used directly as the listener prefix. HttpListener accepts
                // only prefixes ending in '/', so a redirect URI with a path must end that way or
                // Add throws.
                var listenerPrefix = new Uri(options.RedirectUri).ToString();

                // Disposing stops listening on every exit: success, error, timeout or
                // cancellation.
                using var httpListener = new HttpListener();

                httpListener.Prefixes.Add(listenerPrefix);
                try
                {
                    // Started before the browser opens, so the redirect cannot arrive before
                    // anything is listening.
                    httpListener.Start();
                    logger.LogInformation("LoginAsync(): HTTP listener started on {ListenerPrefix}", listenerPrefix);
                }
                catch (HttpListenerException ex)
                {
                    // Mapped to AuthenticationException, which is what callers catch for login
                    // failures. Start fails when the prefix is taken or the process has no rights
                    // to it.
                    logger.LogError(ex, "LoginAsync(): Failed to start HTTP listener");
                    throw new AuthenticationException(ResourceStrings.GetTokenResponseAsync_AuthenticationException_CannotStartListener, ex);
                }

                // Open browser to authorization URL
                if (!OpenUrlInDefaultBrowser(authorizationUrl))
                {
                    throw new AuthenticationException(ResourceStrings.GetTokenResponseAsync_AuthenticationException_CannotOpenDefaultBrowser);
                }

                logger.LogInformation("LoginAsync(): Authorization URL opened, waiting for callback.");
                // Counts callbacks that carry neither a code nor an error. The first one restarts
                // authorization and the second ends the login.
                var missingParameterRetries = 0;

                // Each pass serves one browser request, and the loop ends only by return or throw.
                // Each wait gets its own five minutes, so a restarted login can take longer than
                // five minutes in total.
                while (true)
                {
                    // Wait for callback with timeout
                    var context = await WaitForCallbackAsync(httpListener, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                    var request = context.Request;
                    var response = context.Response;

                    try
                    {
                        // The full URL, query included, is passed on, so
                        // CompleteAuthenticationAsync can read the code, the state or an error.
                        var callbackUrl = request.Url?.ToString();
                        if (callbackUrl == null)
                        {
                            throw new AuthenticationException(ResourceStrings.GetTokenResponseAsync_AuthenticationException_InvalidCallbackUrl);
                        }

                        // Only scheme, host and path are logged, which keeps the code and state
                        // out of the logs.
                        logger.LogDebug("LoginAsync(): Processing callback URL: {CallbackUrl}", request.Url.GetLeftPart(UriPartial.Path));

                        var hasAuthorizationCode = !string.IsNullOrEmpty(request.QueryString["code"]);
                        // A callback carrying an OAuth error is passed to
                        // CompleteAuthenticationAsync just like one with a code. Reporting that
                        // error is left to it.
                        var hasOAuthError = !string.IsNullOrEmpty(request.QueryString["error"]);

                        if (!hasAuthorizationCode && !hasOAuthError)
                        {
                            // A second empty callback after the one restart shows the error page
                            // and fails the login.
                            if (missingParameterRetries >= 1)
                            {
                                logger.LogError("LoginAsync(): Callback URL still has no authorization code or OAuth error after the retry.");
                                await SendErrorResponseToBrowser(response, ResourceStrings.HtmlErrorPageMessage, cancellationToken)
                                    .ConfigureAwait(continueOnCapturedContext: false);
                                throw new AuthenticationException("The authentication callback did not contain an authorization code or OAuth error after retrying.");
                            }

                            missingParameterRetries++;
                            logger.LogWarning("LoginAsync(): Callback URL has no authorization code or OAuth error. Restarting authorization once.");
                            // Builds a new authorization request and redirects the browser to it.
                            // The loop then waits for the next callback on the same listener.
                            authorizationUrl = await authentication.CreateAuthorizationRequestAsync(cancellationToken)
                                                                   .ConfigureAwait(continueOnCapturedContext: false);
                            response.Redirect(authorizationUrl);
                            // Close sends the redirect and ends this request, so the browser is
                            // not left waiting.
                            response.Close();
                            continue;
                        }

                        // Extract the full URL with parameters
                        var tokenResponse = await authentication.CompleteAuthenticationAsync(callbackUrl, cancellationToken)
                                                                      .ConfigureAwait(continueOnCapturedContext: false);

                        // The success page is sent only after tokens are obtained. Failures while
                        // sending it are logged inside and never undo the login.
                        await SendSuccessResponseToBrowser(response, cancellationToken)
                            .ConfigureAwait(continueOnCapturedContext: false);

                        return tokenResponse;
                    }
                    catch (Exception ex) when (ex is not AuthenticationException && ex is not OperationCanceledException)
                    {
                        // AuthenticationException and cancellation pass through unchanged. Any
                        // other error shows the error page and is wrapped as an
                        // AuthenticationException.
                        logger.LogError(ex, "LoginAsync(): Error processing callback");

                        // Send error response to browser
                        await SendErrorResponseToBrowser(response, ResourceStrings.HtmlErrorPageMessage, cancellationToken)
                            .ConfigureAwait(continueOnCapturedContext: false);

                        throw new AuthenticationException(ResourceStrings.GetTokenResponseAsync_AuthenticationException_FailedToProcessCallback, ex);
                    }
                }
            }
            finally
            {
                // Runs on every exit, including timeout and cancellation, so the next login can
                // start.
                listenerSemaphore.Release();
            }
        }

        /// <summary>
        /// Waits for the HTTP callback with timeout and cancellation support.
        /// </summary>
        /// <param name="httpListener">The HTTP listener instance.</param>
        /// <param name="cancellationToken">Cancellation token to cancel the operation.</param>
        /// <returns>A task that returns the HTTP listener context.</returns>
        /// <exception cref="OperationCanceledException">Thrown when authentication is canceled or times out.</exception>
        private static async Task<HttpListenerContext> WaitForCallbackAsync(HttpListener httpListener, CancellationToken cancellationToken)
        {
            // GetContextAsync takes no cancellation token, so it is raced against a delay that
            // carries the timeout and the token.
            var listenerTask = httpListener.GetContextAsync();
            // A new delay is created on every call, so each callback wait gets a fresh five
            // minutes.
            var timeoutTask = Task.Delay(TimeSpan.FromMinutes(5), cancellationToken);

            var completedTask = await Task.WhenAny(listenerTask, timeoutTask).ConfigureAwait(continueOnCapturedContext: false);

            // Checked before the timeout. A cancelled token also completes the delay task, and
            // this order reports that case as cancellation rather than as a timeout.
            if (cancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException("Authentication was canceled by the user.", cancellationToken);
            }

            if (completedTask == timeoutTask)
            {
                throw new OperationCanceledException("Authentication timed out after 5 minutes.");
            }

            return await listenerTask.ConfigureAwait(continueOnCapturedContext: false); // This will throw if there was an exception
        }

        /// <summary>
        /// Sends a success response to the browser.
        /// </summary>
        /// <param name="response">The HTTP listener response.</param>
        /// <param name="cancellationToken">Cancellation token to cancel the operation.</param>
        /// <remarks>
        /// This method handles browser connection issues gracefully:
        /// - ErrorCode 64: "The specified network name is no longer available" (browser closed connection)
        /// - ErrorCode 995: "The I/O operation has been aborted" (connection aborted)
        /// These are logged as warnings but don't affect authentication success.
        /// </remarks>
        private async Task SendSuccessResponseToBrowser(HttpListenerResponse response, CancellationToken cancellationToken)
        {
            try
            {
                string responseHtml = CreateSuccessPageHtml();

                var buffer = Encoding.UTF8.GetBytes(responseHtml);
                // Taken from the encoded bytes, not the string length, because UTF-8 can use more
                // bytes than characters.
                response.ContentLength64 = buffer.Length;
                response.ContentType = "text/html; charset=utf-8";
                response.StatusCode = 200;
                // The no-cache headers stop the browser from showing a stored copy of the page on
                // a later visit.
                response.Headers.Add("Cache-Control", "no-cache, no-store, must-revalidate");
                response.Headers.Add("Pragma", "no-cache");
                response.Headers.Add("Expires", "0");
                // The connection is closed after the page, so the browser does not hold it open
                // against a listener that is about to stop.
                response.KeepAlive = false;

                using var outputStream = response.OutputStream;
                await outputStream.WriteAsync(buffer, cancellationToken).ConfigureAwait(false);
                await outputStream.FlushAsync(cancellationToken).ConfigureAwait(false);

                logger.LogDebug("SendSuccessResponseToBrowser(): Success response sent to browser.");
            }
            catch (HttpListenerException ex) when (ex.ErrorCode == 995 || ex.ErrorCode == 64) // Connection aborted or network name no longer available
            {
                // A browser that drops the connection after the redirect does not make a
                // successful login fail.
                logger.LogWarning("SendSuccessResponseToBrowser(): Browser closed connection early (ErrorCode: {ErrorCode}). This is normal when user is already authenticated.", ex.ErrorCode);
            }
            catch (InvalidOperationException ex) when (ex.Message.Contains("close") || ex.Message.Contains("abort"))
            {
                logger.LogWarning("SendSuccessResponseToBrowser(): Response stream was already closed: {Message}", ex.Message);
            }
            catch (Exception ex)
            {
                logger.LogWarning("SendSuccessResponseToBrowser(): Unexpected error sending response to browser: {Message}", ex.Message);
            }
            finally
            {
                // Close runs on every path, so the browser request is always ended. A failure
                // while closing is only logged.
                try { response.Close(); }
                catch (Exception ex)
                {
                    logger.LogDebug("SendSuccessResponseToBrowser(): Error closing response (ignored): {Message}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Sends an error response to the browser.
        /// </summary>
        /// <param name="response">The HTTP listener response.</param>
        /// <param name="errorMessage">The error message to display.</param>
        /// <param name="cancellationToken">Cancellation token to cancel the operation.</param>
        private async Task SendErrorResponseToBrowser(HttpListenerResponse response, string errorMessage, CancellationToken cancellationToken)
        {
            try
            {
                string errorHtml = CreateErrorPageHtml(errorMessage);

                var buffer = Encoding.UTF8.GetBytes(errorHtml);
                response.ContentLength64 = buffer.Length;
                response.ContentType = "text/html; charset=utf-8";
                // A 400 status marks the callback as failed, even though the page itself is
                // readable.
                response.StatusCode = 400;
                response.Headers.Add("Cache-Control", "no-cache, no-store, must-revalidate");
                response.Headers.Add("Pragma", "no-cache");
                response.Headers.Add("Expires", "0");
                response.KeepAlive = false;

                using var outputStream = response.OutputStream;
                await outputStream.WriteAsync(buffer, cancellationToken).ConfigureAwait(false);
                await outputStream.FlushAsync(cancellationToken).ConfigureAwait(false);

                logger.LogDebug("SendErrorResponseToBrowser(): Error response sent to browser.");
            }
            catch (HttpListenerException ex) when (ex.ErrorCode == 995 || ex.ErrorCode == 64) // Connection aborted or network name no longer available
            {
                logger.LogWarning("SendErrorResponseToBrowser(): Browser closed connection early (ErrorCode: {ErrorCode}). Authentication may have succeeded despite error display failure.", ex.ErrorCode);
            }
            catch (InvalidOperationException ex) when (ex.Message.Contains("close") || ex.Message.Contains("abort"))
            {
                logger.LogWarning("SendErrorResponseToBrowser(): Response stream was already closed: {Message}", ex.Message);
            }
            catch (Exception ex)
            {
                logger.LogWarning("SendErrorResponseToBrowser(): Unexpected error sending error response to browser: {Message}", ex.Message);
            }
            finally
            {
                // Close runs on every path, so the browser request is always ended. A failure
                // while closing is only logged.
                try { response.Close(); }
                catch (Exception ex)
                {
                    logger.LogDebug("SendErrorResponseToBrowser(): Error closing response (ignored): {Message}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Creates the HTML content for the success page.
        /// </summary>
        /// <returns>HTML string for the success page.</returns>
        private static string CreateSuccessPageHtml()
        {
            // The CSS braces are doubled because this is an interpolated string. Single braces
            // would be read as placeholders and would not compile.
            return $@"<html>
<head>
    <title>RALNONIA Authentication</title>
    <style>
        body {{ font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, sans-serif; text-align: center; padding: 50px; }}
        .container {{ max-width: 500px; margin: 0 auto; }}
        .logo {{ width: 48px; height: 48px; margin-bottom: 20px; }}
        h2 {{ color: #0066cc; margin-bottom: 20px; }}
        p {{ color: #333; font-size: 16px; }}
    </style>
</head>
<body>
    <div class='container'>
        <img src='https://id.example/src/images/logo.svg' alt='Zenlelio Logo' class='logo' />
        <h2>RALNONIA Authentication</h2>
        <p>{ResourceStrings.HtmlSuccessPageMessage}</p>
    </div>
</body>
</html>";
        }

        /// <summary>
        /// Creates the HTML content for the error page.
        /// </summary>
        /// <param name="errorMessage">The error message to display.</param>
        /// <returns>HTML string for the error page.</returns>
        private static string CreateErrorPageHtml(string errorMessage)
        {
            // Encoded because the message is placed straight into the markup. The success page
            // inserts its resource text without encoding.
            var encodedErrorMessage = System.Net.WebUtility.HtmlEncode(errorMessage);

            return $@"<html>
<head>
    <title>RALNONIA Authentication - Error</title>
    <style>
        body {{ font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, sans-serif; text-align: center; padding: 50px; }}
        .container {{ max-width: 500px; margin: 0 auto; }}
        h2 {{ color: #cc0000; margin-bottom: 20px; }}
        p {{ color: #333; font-size: 16px; }}
    </style>
</head>
<body>
    <div class='container'>
        <h2>Error</h2>
        <p>{encodedErrorMessage}</p>
    </div>
</body>
</html>";
        }

        /// <summary>
        /// Throws an ObjectDisposedException if this instance has been disposed.
        /// </summary>
        /// <exception cref="ObjectDisposedException">Thrown when the instance has been disposed.</exception>
        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(DefaultBrowserFlow));
            }
        }

        /// <summary>
        /// Opens the specified URL in the default system browser.
        /// </summary>
        /// <param name="url">The URL to open.</param>
        /// <returns><c>true</c> if the browser was opened successfully; otherwise, <c>false</c>.</returns>
        private bool OpenUrlInDefaultBrowser(string url)
        {
            try
            {
                // With UseShellExecute set to true, the OS opens the URL with its default handler.
                // Without it, .NET tries to run the URL as a program.
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
                // A result of true means only that the start call returned. It does not mean that
                // a page loaded.
                return true;
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                logger.LogError(ex, "OpenUrlInDefaultBrowser(): Win32 error opening browser");
                return false;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "OpenUrlInDefaultBrowser(): Unexpected error opening browser");
                return false;
            }
        }

        /// <summary>
        /// Releases all resources used by this DefaultBrowserFlow instance.
        /// </summary>
        public void Dispose()
        {
            // Repeated calls do nothing.
            if (!disposed)
            {
                disposed = true;
                listenerSemaphore?.Dispose();
                GC.SuppressFinalize(this);
            }
        }
    }
}
