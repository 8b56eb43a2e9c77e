// Stand-in: the Docker engine (a host program) as its HTTP API on loopback, for the image part the AI
// model store uses: GET /_ping, GET /version, POST /images/create?fromImage=&tag= (a pull: the
// image is kept, the registry token of the X-Registry-Auth header noted, progress streamed as JSON
// lines), GET /images/{name}/json (404 for an image it lacks) and DELETE /images/{name}. Paths may
// carry an API version prefix (/v1.43/...). It runs no containers. The engine's client posts
// without a length, which HttpListener refuses, so it reads its requests off a plain TCP socket.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Remote.Servers.StandIn
{
    public sealed class DockerEngineStandIn : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public DockerEngineStandIn()
        {
            listener.Start();
            BaseAddress = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(Loop);
        }

        /// <summary>The engine's address (http://127.0.0.1:port), the remote Docker URL a client is given.</summary>
        public string BaseAddress { get; }

        /// <summary>The images the engine holds (name:tag), with the registry token each was pulled with.</summary>
        public ConcurrentDictionary<string, string> Images { get; } = new ConcurrentDictionary<string, string>();

        public void Dispose() => listener.Stop();

        private async Task Loop()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync().ConfigureAwait(false); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                string[] request = (reader.ReadLine() ?? "").Split(' ');
                if (request.Length < 2)
                    return;
                var call = new StandInCall { Method = request[0], Headers = new System.Collections.Specialized.NameValueCollection() };
                string line;
                while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0)
                        call.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
                var target = new Uri("http://127.0.0.1" + request[1]);
                call.Path = target.AbsolutePath;
                call.Query = new System.Collections.Specialized.NameValueCollection();
                foreach (string pair in target.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] kv = pair.Split(new[] { '=' }, 2);
                    call.Query[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : "";
                }
                StandInAnswer answer = Handle(call);
                LoopbackJsonServer.Show(BaseAddress, call, answer);
                byte[] body = Encoding.UTF8.GetBytes(answer.Json ?? "");
                byte[] head = Encoding.ASCII.GetBytes($"HTTP/1.1 {answer.Status} {(HttpStatusCode)answer.Status}\r\nContent-Type: application/json\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
            }
        }

        private StandInAnswer Handle(StandInCall call)
        {
            string path = Regex.Replace(call.Path, @"^/v\d+\.\d+", "");
            if (call.Method == "GET" && path == "/_ping")
                return StandInAnswer.Of(200, "OK");
            if (call.Method == "GET" && path == "/version")
                return StandInAnswer.Of(200, JsonConvert.SerializeObject(new { Version = "24.0.7", ApiVersion = "1.43", MinAPIVersion = "1.12", Os = "linux" }));

            if (call.Method == "POST" && path == "/images/create")
            {
                string image = call.Query["fromImage"] + ":" + (call.Query["tag"] ?? "latest");
                Images[image] = RegistryToken(call.Headers["X-Registry-Auth"]);
                return StandInAnswer.Of(200, string.Join("\n",
                    JsonConvert.SerializeObject(new { status = "Pulling from " + call.Query["fromImage"], id = call.Query["tag"] }),
                    JsonConvert.SerializeObject(new { status = "Downloading", id = "layer1", progressDetail = new { current = 50, total = 100 } }),
                    JsonConvert.SerializeObject(new { status = "Download complete", id = "layer1" }),
                    JsonConvert.SerializeObject(new { status = "Status: Downloaded newer image for " + image })));
            }

            var inspect = Regex.Match(path, "^/images/(.+)/json$");
            if (call.Method == "GET" && inspect.Success)
            {
                string image = Uri.UnescapeDataString(inspect.Groups[1].Value);
                return Images.ContainsKey(image)
                    ? StandInAnswer.Of(200, JsonConvert.SerializeObject(new { Id = "sha256:" + Math.Abs(image.GetHashCode()).ToString("x8"), RepoTags = new[] { image } }))
                    : StandInAnswer.Of(404, JsonConvert.SerializeObject(new { message = "No such image: " + image }));
            }

            var delete = Regex.Match(path, "^/images/(.+)$");
            if (call.Method == "DELETE" && delete.Success)
            {
                string image = Uri.UnescapeDataString(delete.Groups[1].Value);
                return Images.TryRemove(image, out _)
                    ? StandInAnswer.Of(200, JsonConvert.SerializeObject(new[] { new { Untagged = image } }))
                    : StandInAnswer.Of(404, JsonConvert.SerializeObject(new { message = "No such image: " + image }));
            }

            return StandInAnswer.Of(404, JsonConvert.SerializeObject(new { message = "page not found" }));
        }

        /// <summary>The registry token of an X-Registry-Auth header (base64url JSON of the auth config).</summary>
        private static string RegistryToken(string header)
        {
            if (string.IsNullOrEmpty(header))
                return null;
            string base64 = header.Replace('-', '+').Replace('_', '/');
            base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
            var auth = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(base64)));
            return (string)(auth["registrytoken"] ?? auth["RegistryToken"]);
        }
    }
}
