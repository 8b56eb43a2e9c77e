/*
 * Runs an interactive login by handing the authorization URL to the system's default browser and
 * catching the redirect on a local HttpListener. LoginAsync asks the authentication object for the
 * URL, starts the listener on options.RedirectUri, opens the browser, and waits up to five minutes
 * for a single callback request. It then passes that request's full URL back to the authentication
 * object to obtain tokens, writes a small HTML success or error page to the browser, and closes
 * the response. A one-slot semaphore lets only one login run at a time per instance, and Dispose
 * releases that semaphore.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Authentication.LorlaNia.Interfaces;
using Zenlelio.Micro.Authentication.LorlaNia.Resources;

namespace Zenlelio.Micro.Authentication.LorlaNia
{
    /// <summary>
    /// DefaultBrowserFlow implements the authentication flow using the default browser.      
    /// </summary>
    public class DefaultBrowserFlow : IAuthenticationFlow, IDisposable
    {
        private readonly ILogger logger;
        private readonly RalnoNiaAuthenticationOptions options;
        /// <summary>
        /// One slot, so a second LoginAsync on the same instance waits for the first to finish
        /// instead of registering the same listener prefix twice.
        /// </summary>
        private readonly SemaphoreSlim listenerSemaphore = new(1, 1);
        /// <summary>
        /// Volatile so that a Dispose on one thread is seen by ThrowIfDisposed on another without a
        /// lock; it is checked only when LoginAsync starts.
        /// </summary>
        private volatile bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultBrowserFlow" /> class.
        /// Configures the default browser flow with required logging and options.
        /// </summary>
        /// <param name="options">Authentication options.</param>
        /// <param name="loggerFactory">LoggerFactory instance.</param>
        public DefaultBrowserFlow(RalnoNiaAuthenticationOptions options, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<DefaultBrowserFlow>();
            this.options = options ?? throw new ArgumentNullException(nameof(options));
        }

        /// <summary>
        /// Performs user login using the system default browser and captures the authentication callback.
        /// </summary>
        /// <param name="authentication">The authentication service to use.</param>
        /// <param name="cancellationToken">A cancellation token to cancel the request.</param>
        public async Task<TokenResponse> LoginAsync(IRalnoNiaAuthentication authentication, CancellationToken cancellationToken = default)
        {
            // Checked before touching the semaphore, which Dispose disposes.
            ThrowIfDisposed();
            logger.LogDebug("LoginAsync(): Starting browser-based authentication flow.");

            // Waiting honors the token, so a cancelled caller leaves without ever holding the
            // slot; the try starts after this await, so the finally releases only a slot that was
            // actually taken.
            await listenerSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                string authorizationUrl = await authentication.CreateAuthorizationRequestAsync(cancellationToken).ConfigureAwait(false);
                logger.LogDebug("LoginAsync(): Created authorization URL: {AuthorizationUrl}", authorizationUrl);

                string listenerPrefix = new Uri(options.RedirectUri).ToString();

                // Disposed when LoginAsync leaves by any path, which stops the listener, including
                // after a timeout left its GetContextAsync unfinished.
                using var httpListener = new HttpListener();
                httpListener.Prefixes.Add(listenerPrefix);

                try
                {
                    // The listener starts before the browser opens, so the redirect cannot arrive
                    // while nothing is listening; any HttpListenerException from binding becomes
                    // an AuthenticationException with the original as its inner exception.
                    httpListener.Start();
                    logger.LogInformation("LoginAsync(): HTTP listener started on {ListenerPrefix}", listenerPrefix);
                }
                catch (HttpListenerException ex)
                {
                    logger.LogError(ex, "LoginAsync(): Failed to start HTTP listener");
                    throw new AuthenticationException(ResourceStrings.GetTokenResponseAsync_AuthenticationException_CannotStartListener, ex);
                }

                // OpenUrlInDefaultBrowser reports failure as false rather than throwing, and that
                // false becomes an AuthenticationException here.
                if (!OpenUrlInDefaultBrowser(authorizationUrl))
                {
                    throw new AuthenticationException(ResourceStrings.GetTokenResponseAsync_AuthenticationException_CannotOpenDefaultBrowser);
                }

                logger.LogInformation("LoginAsync(): Authorization URL opened, waiting for callback.");

                // Only the first request to reach the listener is taken, whatever its path or
                // query; CompleteAuthenticationAsync decides whether that URL is a valid callback.
                var context = await WaitForCallbackAsync(httpListener, cancellationToken).ConfigureAwait(false);
                var request = context.Request;
                var response = context.Response;

                try
                {
                    // Url is nullable on HttpListenerRequest; a null is reported without writing
                    // any page, because the resulting AuthenticationException passes straight
                    // through the filter below.
                    string? callbackUrl = request.Url?.ToString();
                    if (callbackUrl is null)
                    {
                        throw new AuthenticationException(ResourceStrings.GetTokenResponseAsync_AuthenticationException_InvalidCallbackUrl);
                    }

                    logger.LogDebug("LoginAsync(): Processing callback URL: {CallbackUrl}", callbackUrl);
                    // The full callback URL, including its query string, goes to
                    // CompleteAuthenticationAsync, which yields the tokens; the success page is
                    // written only after that call returns.
                    var tokenResponse = await authentication.CompleteAuthenticationAsync(callbackUrl, cancellationToken).ConfigureAwait(false);

                    // Failures while writing the page are logged and swallowed inside
                    // SendSuccessResponseToBrowser, so the tokens are still returned when the
                    // browser has already gone away.
                    await SendSuccessResponseToBrowser(response, cancellationToken).ConfigureAwait(false);

                    return tokenResponse;
                }
                catch (Exception ex) when (ex is not AuthenticationException and not OperationCanceledException)
                {
                    // The filter lets AuthenticationException and cancellation propagate unchanged
                    // and without an error page. Every other exception shows the browser a fixed
                    // resource message rather than the exception text, and is rethrown wrapped in
                    // an AuthenticationException.
                    logger.LogError(ex, "LoginAsync(): Error processing callback");
                    await SendErrorResponseToBrowser(response, ResourceStrings.HtmlErrorPageMessage, cancellationToken).ConfigureAwait(false);
                    throw new AuthenticationException(ResourceStrings.GetTokenResponseAsync_AuthenticationException_FailedToProcessCallback, ex);
                }
            }
            finally
            {
                // Released on every exit path, including exceptions, timeouts and cancellation, so
                // the next LoginAsync can proceed.
                listenerSemaphore.Release();
            }
        }

        /// <summary>
        /// Waits for a callback with timeout and cancellation handling.
        /// </summary>
        /// <param name="httpListener">The HTTP listener to wait for.</param>
        /// <param name="cancellationToken">A cancellation token to cancel the request.</param>
        private static async Task<HttpListenerContext> WaitForCallbackAsync(HttpListener httpListener, CancellationToken cancellationToken)
        {
            // The listener task and a five-minute delay race; whichever completes first decides
            // the outcome.
            var listenerTask = httpListener.GetContextAsync();

            // The token is passed only to the delay, so cancellation ends the race by completing
            // this task early; GetContextAsync itself does not observe the token.
            var timeoutTask = Task.Delay(TimeSpan.FromMinutes(5), cancellationToken);

            var completedTask = await Task.WhenAny(listenerTask, timeoutTask).ConfigureAwait(false);

            // When the delay wins, IsCancellationRequested separates user cancellation from a
            // plain timeout; both end as OperationCanceledException, with different messages.
            if (completedTask == timeoutTask)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException("Authentication was canceled by the user.");
                }

                throw new OperationCanceledException("Authentication timed out after 5 minutes.");
            }

            // If a request arrives in the same moment the token is cancelled, cancellation takes
            // precedence and the received request is not processed.
            if (cancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException("Authentication was canceled by the user.");
            }

            // Awaiting the already-completed task either returns the context or rethrows the
            // listener's own exception.
            return await listenerTask.ConfigureAwait(false);
        }

        /// <summary>
        /// Create HTML for a success page.
        /// </summary>
        private static string CreateSuccessPageHtml()
        {
            // A fixed page in which only the resource message varies; that message is inserted as
            // is, whereas the error page HTML-encodes its message.
            var sb = new StringBuilder();
            sb.Append("<html>\r\n");
            sb.Append("<head>\r\n");
            sb.Append("    <title>ZENLELIO ID Authentication</title>\r\n");
            sb.Append("    <style>\r\n");
            sb.Append("        body { font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, sans-serif; text-align: center; padding: 50px; }\r\n");
            sb.Append("        .container { max-width: 500px; margin: 0 auto; }\r\n");
            sb.Append("        .logo { width: 48px; height: 48px; margin-bottom: 20px; }\r\n");
            sb.Append("        h2 { color: #0066cc; margin-bottom: 20px; }\r\n");
            sb.Append("        p { color: #333; font-size: 16px; }\r\n");
            sb.Append("    </style>\r\n");
            sb.Append("</head>\r\n");
            sb.Append("<body>\r\n");
            sb.Append("    <div class='container'>\r\n");
            sb.Append("        <img src='https://id.zenlelio.com/src/images/zenlelio-logo.svg' alt='Zenlelio Logo' class='logo' />\r\n");
            sb.Append("        <h2>ZENLELIO ID Authentication</h2>\r\n");
            sb.Append($"        <p>{ResourceStrings.HtmlSuccessPageMessage}</p>\r\n");
            sb.Append("    </div>\r\n");
            sb.Append("</body>\r\n");
            sb.Append("</html>");
            return sb.ToString();
        }

        /// <summary>
        /// Create HTML for an error page.
        /// </summary>
        private static string CreateErrorPageHtml(string errorMessage)
        {
            // Encoded so that characters such as < and & in the message render as text rather than
            // markup.
            var encodedMessage = WebUtility.HtmlEncode(errorMessage);

            var sb = new StringBuilder();
            sb.Append("<html>\r\n");
            sb.Append("<head>\r\n");
            sb.Append("    <title>ZENLELIO ID Authentication - Error</title>\r\n");
            sb.Append("    <style>\r\n");
            sb.Append("        body { font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, sans-serif; text-align: center; padding: 50px; }\r\n");
            sb.Append("        .container { max-width: 500px; margin: 0 auto; }\r\n");
            sb.Append("        h2 { color: #cc0000; margin-bottom: 20px; }\r\n");
            sb.Append("        p { color: #333; font-size: 16px; }\r\n");
            sb.Append("    </style>\r\n");
            sb.Append("</head>\r\n");
            sb.Append("<body>\r\n");
            sb.Append("    <div class='container'>\r\n");
            sb.Append("        <h2>Error</h2>\r\n");
            sb.Append($"        <p>{encodedMessage}</p>\r\n");
            sb.Append("    </div>\r\n");
            sb.Append("</body>\r\n");
            sb.Append("</html>");
            return sb.ToString();
        }

        /// <summary>
        /// Throws an exception if this instance has already been disposed.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(DefaultBrowserFlow));
            }
        }

        /// <summary>
        /// Opens an URL in the default browser.
        /// </summary>
        private bool OpenUrlInDefaultBrowser(string url)
        {
            try
            {
                // UseShellExecute hands the URL to the operating system shell, which opens it with
                // the handler registered for its scheme, normally the default browser; without it,
                // Process.Start would try to run the URL as an executable file.
                var startInfo = new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                };
                Process.Start(startInfo);
                return true;
            }
            catch (Win32Exception ex)
            {
                // Process.Start raises Win32Exception when no handler can be started; this and any
                // other exception are logged and mapped to false, never thrown.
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
        /// Sends a success response to the browser and closes the response.
        /// </summary>
        private async Task SendSuccessResponseToBrowser(HttpListenerResponse response, CancellationToken cancellationToken)
        {
            try
            {
                var responseString = CreateSuccessPageHtml();
                var buffer = Encoding.UTF8.GetBytes(responseString);
                // The content length is the UTF-8 byte count, not the character count, so
                // non-ASCII text in the resource message still gets a matching header.
                response.ContentLength64 = buffer.Length;
                response.ContentType = "text/html; charset=utf-8";
                response.StatusCode = (int)HttpStatusCode.OK;
                response.Headers.Add("Cache-Control", "no-cache, no-store, must-revalidate");
                response.Headers.Add("Pragma", "no-cache");
                response.Headers.Add("Expires", "0");

                // Asks the browser to close the connection after this single response, since the
                // listener is disposed as soon as the login ends.
                response.KeepAlive = false;

                using Stream outputStream = response.OutputStream;
                // If the token is cancelled during the write or flush, the resulting exception is
                // logged and swallowed by the general catch below.
                await outputStream.WriteAsync(buffer, cancellationToken).ConfigureAwait(false);
                await outputStream.FlushAsync(cancellationToken).ConfigureAwait(false);

                logger.LogDebug("SendSuccessResponseToBrowser(): Success response sent to browser.");
            }
            catch (HttpListenerException ex) when (ex.ErrorCode == 995 || ex.ErrorCode == 64)
            {
                // Error codes 995 and 64 are the two HttpListenerException codes treated here as
                // the browser dropping the connection; they are logged as warnings, not errors.
                logger.LogWarning("SendSuccessResponseToBrowser(): Browser closed connection early (ErrorCode: {ErrorCode}). This is normal when user is already authenticated.", ex.ErrorCode);
            }
            catch (InvalidOperationException ex) when (ex.Message.Contains("close") || ex.Message.Contains("abort"))
            {
                // This catch matches on message text, so only messages containing "close" or
                // "abort" land here; any other InvalidOperationException falls to the general
                // catch, which also only logs.
                logger.LogWarning("SendSuccessResponseToBrowser(): Response stream was already closed: {Message}", ex.Message);
            }
            catch (Exception ex)
            {
                logger.LogWarning("SendSuccessResponseToBrowser(): Unexpected error sending response to browser: {Message}", ex.Message);
            }
            finally
            {
                try
                {
                    // Closing in finally ends the response on every path; an exception from Close
                    // itself is logged at debug level and dropped, so this method never throws.
                    response?.Close();
                }
                catch (Exception ex)
                {
                    logger.LogDebug("SendSuccessResponseToBrowser(): Error closing response (ignored): {Message}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Sends an error response to the browser.
        /// </summary>
        private async Task SendErrorResponseToBrowser(HttpListenerResponse response, string errorMessage, CancellationToken cancellationToken)
        {
            try
            {
                var responseString = CreateErrorPageHtml(errorMessage);
                var buffer = Encoding.UTF8.GetBytes(responseString);
                response.ContentLength64 = buffer.Length;
                response.ContentType = "text/html; charset=utf-8";
                // Uses the same write-and-close sequence as the success page, but with status 400
                // so that the browser treats the request as failed.
                response.StatusCode = (int)HttpStatusCode.BadRequest;
                response.Headers.Add("Cache-Control", "no-cache, no-store, must-revalidate");
                response.Headers.Add("Pragma", "no-cache");
                response.Headers.Add("Expires", "0");

                response.KeepAlive = false;

                using Stream outputStream = response.OutputStream;
                await outputStream.WriteAsync(buffer, cancellationToken).ConfigureAwait(false);
                await outputStream.FlushAsync(cancellationToken).ConfigureAwait(false);

                logger.LogDebug("SendErrorResponseToBrowser(): Error response sent to browser.");
            }
            catch (HttpListenerException ex) when (ex.ErrorCode == 995 || ex.ErrorCode == 64)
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
                try
                {
                    response?.Close();
                }
                catch (Exception ex)
                {
                    logger.LogDebug("SendErrorResponseToBrowser(): Error closing response (ignored): {Message}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Releases all resources used by the <see cref="DefaultBrowserFlow"/> class.
        /// </summary>
        public void Dispose()
        {
            // Later calls do nothing. Only the semaphore is owned by the instance, since each
            // HttpListener lives inside a single LoginAsync call.
            if (!disposed)
            {
                disposed = true;
                listenerSemaphore?.Dispose();
                GC.SuppressFinalize(this);
            }
        }
    }
}
