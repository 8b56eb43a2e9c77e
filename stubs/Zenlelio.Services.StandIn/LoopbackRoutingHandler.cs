// Stand-in: name resolution for fixed service hosts. Sends a request for a mapped host to the
// loopback stand-in instead (scheme, host and port replaced, path and query kept).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlelio.Services.StandIn
{
    public sealed class LoopbackRoutingHandler : DelegatingHandler
    {
        private readonly IDictionary<string, string> routes;

        /// <param name="routes">Host name → base address of the stand-in that serves it.</param>
        public LoopbackRoutingHandler(IDictionary<string, string> routes)
        {
            this.routes = new Dictionary<string, string>(routes, StringComparer.OrdinalIgnoreCase);
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.RequestUri != null && routes.TryGetValue(request.RequestUri.Host, out var target))
            {
                var targetUri = new Uri(target);
                request.RequestUri = new UriBuilder(request.RequestUri) { Scheme = targetUri.Scheme, Host = targetUri.Host, Port = targetUri.Port }.Uri;
            }
            return base.SendAsync(request, cancellationToken);
        }
    }
}
