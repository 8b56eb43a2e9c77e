// Stand-in: a small JSON-over-HTTP server on the loopback address (HttpListener), answering each
// request through a handler. The port is free-chosen unless a prefix is given; callers read the
// address from BaseAddress and hand it to the client as its base-path setting.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Remote.Servers.StandIn
{
    public sealed class StandInCall
    {
        public string Method { get; internal set; } = "";
        public string Path { get; internal set; } = "";
        public System.Collections.Specialized.NameValueCollection Query { get; internal set; }
        public System.Collections.Specialized.NameValueCollection Headers { get; internal set; }
        public string Body { get; internal set; } = "";
        /// <summary>The body as sent (file uploads), byte for byte.</summary>
        public byte[] RawBody { get; internal set; } = new byte[0];

        /// <summary>The bearer tokens of the Authorization headers.</summary>
        public string[] Bearers()
        {
            var values = Headers.GetValues("Authorization") ?? new string[0];
            var list = new System.Collections.Generic.List<string>();
            foreach (var value in values)
                foreach (var part in value.Split(','))
                    if (part.Trim().StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                        list.Add(part.Trim().Substring(7).Trim());
            return list.ToArray();
        }
    }

    public sealed class StandInAnswer
    {
        public int Status { get; set; } = 200;
        public string Json { get; set; } = "";
        /// <summary>A file to answer with instead of JSON (downloads).</summary>
        public byte[] File { get; set; }

        public static StandInAnswer Of(int status, string json) => new StandInAnswer { Status = status, Json = json };
    }

    public sealed class LoopbackJsonServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Func<StandInCall, StandInAnswer> handler;

        /// <param name="prefix">The address to serve (http://127.0.0.1:port/), or null for a free port on 127.0.0.1.</param>
        public LoopbackJsonServer(Func<StandInCall, StandInAnswer> handler, string prefix = null)
        {
            this.handler = handler;
            if (prefix == null)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                prefix = $"http://127.0.0.1:{port}/";
            }
            if (!prefix.EndsWith("/")) prefix += "/";
            listener.Prefixes.Add(prefix);
            listener.Start();
            BaseAddress = prefix.TrimEnd('/');
            Task.Run(Loop);
        }

        /// <summary>The server's address, without a trailing slash.</summary>
        public string BaseAddress { get; }

        /// <summary>Where each call is written (server, method, path, status, JSON body), or null: the start sets the console.</summary>
        public static TextWriter Log { get; set; }

        internal static void Show(string server, StandInCall call, StandInAnswer answer)
            => Log?.WriteLine($"{server} {call.Method} {call.Path} -> {answer.Status} {(call.Body.StartsWith("{") || call.Body.StartsWith("[") ? call.Body : call.Body.Length + " bytes")}");

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
        }

        private async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync().ConfigureAwait(false); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            StandInAnswer answer;
            var call = new StandInCall { Method = context.Request.HttpMethod, Path = context.Request.Url.AbsolutePath, Query = context.Request.QueryString, Headers = context.Request.Headers };
            try
            {
                byte[] raw;
                using (var buffer = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(buffer);
                    raw = buffer.ToArray();
                }
                call.Body = Encoding.UTF8.GetString(raw);
                call.RawBody = raw;
                answer = handler(call);
            }
            catch (Exception e)
            {
                answer = StandInAnswer.Of(500, Newtonsoft.Json.JsonConvert.SerializeObject(new { error = new { statusCode = 500, message = e.Message } }));
            }
            Show(BaseAddress, call, answer);
            var bytes = answer.File ?? Encoding.UTF8.GetBytes(answer.Json ?? "");
            context.Response.StatusCode = answer.Status;
            context.Response.ContentType = answer.File != null ? "application/octet-stream" : "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
