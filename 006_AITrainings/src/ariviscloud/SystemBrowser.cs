/*
 * Implements the OIDC client's browser hook for a desktop login. It listens on the redirect URI
 * with an HttpListener, opens the start URL in the default browser, and waits up to five minutes
 * for one callback request. The callback's code and state are rebuilt into a redirect URL for the
 * OIDC client. Failures become error results, except cancellation and timeout, which propagate.
 */
using Duende.IdentityModel.OidcClient.Browser;
using System.Diagnostics;
using System.Net;
using System.Text;

namespace AITrainings.ariviscloud;

class SystemBrowser(string redirectUri) : IBrowser
{
    private readonly string m_redirectUri = redirectUri;

    public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
    {
        try
        {
            using var listener = new HttpListener();
            // HttpListener requires every prefix to end in a slash, so one is appended to the
            // redirect URI.
            listener.Prefixes.Add(m_redirectUri + "/");
            // Listening starts before the browser is launched so that the redirect cannot arrive
            // while nothing is bound to the address.
            listener.Start();

            // Open system browser to start authentication
            Process.Start(new ProcessStartInfo
            {
                FileName = options.StartUrl,
                UseShellExecute = true
            });

            // Only the first request that reaches the prefix is handled, and the listener is
            // stopped afterwards.
            var context = await WaitForCallbackAsync(listener, cancellationToken);
            var code = context.Request.QueryString["code"];
            var state = context.Request.QueryString["state"];
            var error = context.Request.QueryString["error"];

            // Respond to browser with success message
            var response = context.Response;
            var buffer = Encoding.UTF8.GetBytes("<html><body>Authentication complete. You can close this window.</body></html>");
            response.ContentLength64 = buffer.Length;
            response.ContentType = "text/html";
            await response.OutputStream.WriteAsync(buffer);
            await response.OutputStream.FlushAsync();
            response.OutputStream.Close();

            // Give browser time to render response
            await Task.Delay(1000);
            listener.Stop();

            // A provider error takes precedence, even when a code is also present.
            if (!string.IsNullOrEmpty(error))
            {
                return new BrowserResult
                {
                    ResultType = BrowserResultType.UnknownError,
                    Error = error
                };
            }

            if (string.IsNullOrEmpty(code))
            {
                return new BrowserResult
                {
                    ResultType = BrowserResultType.UnknownError,
                    Error = "No authorization code received."
                };
            }

            // Rebuilds the callback as a URL so that the OIDC client can read the code and state
            // from it.
            var result = new BrowserResult
            {
                ResultType = BrowserResultType.Success,
                Response = $"{m_redirectUri}?code={code}&state={state}"
            };
            return result;
        }
        catch (OperationCanceledException)
        {
            throw; // Let cancellation propagate
        }
        catch (Exception ex)
        {
            return new BrowserResult
            {
                ResultType = BrowserResultType.HttpError,
                Error = ex.Message
            };
        }
    }

    private static async Task<HttpListenerContext> WaitForCallbackAsync(HttpListener httpListener, CancellationToken cancellationToken)
    {
        // HttpListener.GetContextAsync doesn't support cancellation token.
        var listenerTask = httpListener.GetContextAsync();
        // The delay observes the token, so cancelling ends it early and WhenAny returns at once.
        var timeoutTask = Task.Delay(TimeSpan.FromMinutes(5), cancellationToken);
        var completedTask = await Task.WhenAny(listenerTask, timeoutTask).ConfigureAwait(false);
        // Cancellation is checked before the timeout, so a cancelled delay is reported as a user
        // cancel and not as a timeout.
        if (cancellationToken.IsCancellationRequested)
        {
            throw new OperationCanceledException("Authentication was canceled by the user.");
        }
        if (completedTask == timeoutTask)
        {
            throw new OperationCanceledException("Authentication timed out after 5 minutes.");
        }

        // Awaiting the completed listener task returns the context or rethrows the listener's
        // exception.
        return await listenerTask.ConfigureAwait(false);
    }
}
