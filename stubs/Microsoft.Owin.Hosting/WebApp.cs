// Stand-in for Microsoft.Owin.Hosting (Katana self-host), which is not served here.
// WebApp.Start<TStartup>(url) runs TStartup.Configuration(IAppBuilder) and serves the built
// pipeline through System.Net.HttpListener on the given URL. The OWIN environment carries the
// request/response keys the SignalR stand-in reads, and "ssl.ClientCertificate" when the
// listener got one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Owin;

namespace Microsoft.Owin.Hosting
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    public static class WebApp
    {
        public static IDisposable Start<TStartup>(string url)
        {
            var startup = Activator.CreateInstance<TStartup>();
            var builder = new AppBuilder();
            var configuration = typeof(TStartup).GetMethod("Configuration", new[] { typeof(IAppBuilder) })
                                ?? throw new InvalidOperationException($"{typeof(TStartup)} has no Configuration(IAppBuilder) method.");
            configuration.Invoke(startup, new object[] { builder });
            var app = (AppFunc)builder.Build(typeof(AppFunc));
            var server = new ListenerServer(url, app);
            server.Start();
            return server;
        }
    }

    internal sealed class AppBuilder : IAppBuilder
    {
        private readonly List<Func<AppFunc, AppFunc>> _middleware = new List<Func<AppFunc, AppFunc>>();

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public IAppBuilder Use(object middleware, params object[] args)
        {
            if (middleware is Func<AppFunc, AppFunc> func)
            {
                _middleware.Add(func);
                return this;
            }
            throw new NotSupportedException("Middleware must be a Func<AppFunc, AppFunc>.");
        }

        public object Build(Type returnType)
        {
            AppFunc app = env =>
            {
                env["owin.ResponseStatusCode"] = 404;
                return Task.FromResult(0);
            };
            for (int i = _middleware.Count - 1; i >= 0; i--)
                app = _middleware[i](app);
            return app;
        }

        public IAppBuilder New() => new AppBuilder();
    }

    internal sealed class ListenerServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly AppFunc _app;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        public ListenerServer(string url, AppFunc app)
        {
            _app = app;
            var prefix = url.EndsWith("/") ? url : url + "/";
            _listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(AcceptLoop);
        }

        private async Task AcceptLoop()
        {
            while (!_cts.IsCancellationRequested)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    if (_cts.IsCancellationRequested || !_listener.IsListening) return;
                    continue;
                }
                var _ = Task.Run(() => Handle(context));
            }
        }

        private async Task Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var requestHeaders = request.Headers.AllKeys.ToDictionary(k => k, k => request.Headers.GetValues(k), StringComparer.OrdinalIgnoreCase);
            var responseHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            var env = new Dictionary<string, object>(StringComparer.Ordinal)
            {
                ["owin.RequestMethod"] = request.HttpMethod,
                ["owin.RequestScheme"] = request.Url.Scheme,
                ["owin.RequestPathBase"] = string.Empty,
                ["owin.RequestPath"] = request.Url.AbsolutePath,
                ["owin.RequestQueryString"] = request.Url.Query.TrimStart('?'),
                ["owin.RequestHeaders"] = requestHeaders,
                ["owin.RequestBody"] = request.InputStream,
                ["owin.ResponseHeaders"] = responseHeaders,
                ["owin.CallCancelled"] = _cts.Token,
                ["server.RemoteIpAddress"] = request.RemoteEndPoint?.Address.ToString(),
                ["host.Url"] = request.Url,
            };
            if (request.IsSecureConnection)
            {
                try
                {
                    var certificate = request.GetClientCertificate();
                    if (certificate != null)
                        env["ssl.ClientCertificate"] = new System.Security.Cryptography.X509Certificates.X509Certificate2(certificate);
                }
                catch (Exception)
                {
                    // no client certificate
                }
            }

            // The response body is written through a stream that sends the head on first write,
            // so long-running responses (server-sent events) can stream.
            var body = new HeadFirstStream(response, env, responseHeaders);
            env["owin.ResponseBody"] = body;
            try
            {
                await _app(env).ConfigureAwait(false);
            }
            catch (Exception)
            {
                if (!body.HeadSent) env["owin.ResponseStatusCode"] = 500;
            }
            try
            {
                body.SendHead();
                response.OutputStream.Close();
                response.Close();
            }
            catch (Exception)
            {
                // client gone
            }
        }

        public void Dispose()
        {
            _cts.Cancel();
            try { _listener.Stop(); _listener.Close(); } catch (Exception) { }
        }

        private sealed class HeadFirstStream : Stream
        {
            private readonly HttpListenerResponse _response;
            private readonly IDictionary<string, object> _env;
            private readonly IDictionary<string, string[]> _headers;

            public HeadFirstStream(HttpListenerResponse response, IDictionary<string, object> env, IDictionary<string, string[]> headers)
            {
                _response = response;
                _env = env;
                _headers = headers;
            }

            public bool HeadSent { get; private set; }

            public void SendHead()
            {
                if (HeadSent) return;
                HeadSent = true;
                _response.StatusCode = _env.TryGetValue("owin.ResponseStatusCode", out var code) && code is int i ? i : 200;
                foreach (var header in _headers)
                {
                    if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                        _response.ContentType = header.Value.FirstOrDefault();
                    else
                        _response.Headers[header.Key] = string.Join(",", header.Value);
                }
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                SendHead();
                _response.OutputStream.Write(buffer, offset, count);
            }

            public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                SendHead();
                await _response.OutputStream.WriteAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false);
            }

            public override void Flush()
            {
                SendHead();
                _response.OutputStream.Flush();
            }

            public override bool CanRead => false;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }
}
