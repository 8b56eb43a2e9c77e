// Stand-in: the user's system browser during an OpenID Connect sign-in. It opens the authorization
// address and gives back the address the identity server redirects to (the app's redirect URI
// with code and state), as the browser would load it.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlelio.Services.StandIn
{
    public static class StandInBrowser
    {
        public static async Task<string> OpenAsync(string authorizationUrl, CancellationToken cancellationToken = default)
        {
            using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            using var response = await client.GetAsync(authorizationUrl, cancellationToken).ConfigureAwait(false);
            if ((int)response.StatusCode / 100 != 3 || response.Headers.Location == null)
            {
                throw new InvalidOperationException($"The identity server did not redirect ({(int)response.StatusCode}).");
            }
            return response.Headers.Location.ToString();
        }
    }
}
