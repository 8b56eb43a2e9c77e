// Stand-in: a small HTTP/1.1 server on the loopback address, plain or over TLS (https://localhost),
// that answers each request through a handler. It carries the stand-in services of this assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace Zenlelio.Services.StandIn
{
    public sealed class StandInRequest
    {
        public string Method { get; internal set; } = "";
        public string Path { get; internal set; } = "";
        public Dictionary<string, string> Query { get; internal set; } = new(StringComparer.Ordinal);
        public Dictionary<string, string> Headers { get; } = new(StringComparer.OrdinalIgnoreCase);
        public string Body { get; internal set; } = "";

        /// <summary>The bearer token of the Authorization header, or of the named header.</summary>
        public string? Bearer(string header = "Authorization")
        {
            return Headers.TryGetValue(header, out var value) && value.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                ? value.Substring(7).Trim()
                : null;
        }

        public Dictionary<string, string> Form() => ParseQuery(Body);

        internal static Dictionary<string, string> ParseQuery(string text)
        {
            var result = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var pair in text.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString((eq < 0 ? pair : pair.Substring(0, eq)).Replace('+', ' '));
                string value = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                result[key] = value;
            }
            return result;
        }
    }

    public sealed class StandInResponse
    {
        public int StatusCode { get; set; } = 200;
        public string ContentType { get; set; } = "application/json";
        public string Body { get; set; } = "";
        public Dictionary<string, string> Headers { get; } = new(StringComparer.OrdinalIgnoreCase);

        public static StandInResponse Json(int status, string json) => new() { StatusCode = status, Body = json };

        public static StandInResponse Text(int status, string text, string contentType = "text/plain") => new() { StatusCode = status, Body = text, ContentType = contentType };

        public static StandInResponse Redirect(string location)
        {
            var response = new StandInResponse { StatusCode = 302, ContentType = "text/plain" };
            response.Headers["Location"] = location;
            return response;
        }
    }

    public sealed class LoopbackHttpServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly Func<StandInRequest, StandInResponse> handler;
        private readonly X509Certificate2? certificate;
        private volatile bool stopped;

        /// <param name="certificate">Serve TLS with this certificate (address https://localhost:port), or plain HTTP on 127.0.0.1 when null.</param>
        public LoopbackHttpServer(Func<StandInRequest, StandInResponse> handler, X509Certificate2? certificate = null)
        {
            this.handler = handler;
            this.certificate = certificate;
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            BaseAddress = certificate == null ? $"http://127.0.0.1:{port}" : $"https://localhost:{port}";
            Task.Run(AcceptLoop);
        }

        /// <summary>The server's address, without a trailing slash.</summary>
        public string BaseAddress { get; }

        /// <summary>Where each request is written (server, method, path, status), or null: the start sets the console.</summary>
        public static TextWriter? Log { get; set; }

        public void Dispose()
        {
            stopped = true;
            listener.Stop();
        }

        private async Task AcceptLoop()
        {
            while (!stopped)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception) when (stopped)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    if (certificate != null)
                    {
                        var ssl = new SslStream(stream, false);
                        await ssl.AuthenticateAsServerAsync(certificate, false, SslProtocols.Tls12, false).ConfigureAwait(false);
                        stream = ssl;
                    }

                    var request = ReadRequest(stream);
                    if (request == null)
                    {
                        return;
                    }

                    StandInResponse response;
                    try
                    {
                        response = handler(request);
                    }
                    catch (Exception ex)
                    {
                        response = StandInResponse.Text(500, ex.Message);
                    }
                    Log?.WriteLine($"{BaseAddress} {request.Method} {request.Path} -> {response.StatusCode}");
                    WriteResponse(stream, response, request.Method == "HEAD");
                    stream.Flush();
                }
                catch (IOException)
                {
                }
                catch (AuthenticationException)
                {
                }
            }
        }

        private static StandInRequest? ReadRequest(Stream stream)
        {
            string? requestLine = ReadLine(stream);
            if (string.IsNullOrEmpty(requestLine))
            {
                return null;
            }

            var parts = requestLine!.Split(' ');
            var request = new StandInRequest { Method = parts[0].ToUpperInvariant() };
            string target = parts.Length > 1 ? parts[1] : "/";
            int q = target.IndexOf('?');
            request.Path = q < 0 ? target : target.Substring(0, q);
            request.Query = StandInRequest.ParseQuery(q < 0 ? "" : target.Substring(q + 1));

            string? line;
            while (!string.IsNullOrEmpty(line = ReadLine(stream)))
            {
                int colon = line!.IndexOf(':');
                if (colon > 0)
                {
                    request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
            }

            if (request.Headers.TryGetValue("Expect", out var expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
            {
                var cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                stream.Write(cont, 0, cont.Length);
            }

            if (request.Headers.TryGetValue("Content-Length", out var lengthText) && int.TryParse(lengthText, out int length) && length > 0)
            {
                var body = new byte[length];
                int read = 0;
                while (read < length)
                {
                    int n = stream.Read(body, read, length - read);
                    if (n <= 0)
                    {
                        break;
                    }
                    read += n;
                }
                request.Body = Encoding.UTF8.GetString(body, 0, read);
            }

            return request;
        }

        private static string? ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    return bytes.Count == 0 ? null : Encoding.ASCII.GetString(bytes.ToArray());
                }
                if (b == '\n')
                {
                    return Encoding.ASCII.GetString(bytes.ToArray()).TrimEnd('\r');
                }
                bytes.Add((byte)b);
            }
        }

        private static void WriteResponse(Stream stream, StandInResponse response, bool headOnly)
        {
            var body = Encoding.UTF8.GetBytes(response.Body ?? "");
            var head = new StringBuilder();
            head.Append("HTTP/1.1 ").Append(response.StatusCode).Append(' ').Append(((HttpStatusCode)response.StatusCode).ToString()).Append("\r\n");
            head.Append("Content-Type: ").Append(response.ContentType).Append("; charset=utf-8\r\n");
            head.Append("Content-Length: ").Append(body.Length).Append("\r\n");
            head.Append("Connection: close\r\n");
            foreach (var header in response.Headers)
            {
                head.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
            }
            head.Append("\r\n");
            var headBytes = Encoding.ASCII.GetBytes(head.ToString());
            stream.Write(headBytes, 0, headBytes.Length);
            if (!headOnly)
            {
                stream.Write(body, 0, body.Length);
            }
        }
    }
}
