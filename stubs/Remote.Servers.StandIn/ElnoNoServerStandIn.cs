// Stand-in: the ElnoNo REST server (calnera Hub back end, LoopBack 4 style) on loopback. Serves the
// calls the program makes: POST /users/login (checks the accounts set on it, hands out a bearer
// token and a refresh token), GET /config (the server settings set on it), POST /datasets/register
// (registers uploaded paths as a dataset), GET and POST /datasets/{guid}/images, POST
// /datasets/upload/{guid}?uploadId= (takes one file of a multipart form, answers its stored path),
// POST /pipelines (takes a pipeline file with its name and description) and GET of any file set in
// Files (the download addresses the hub's web pages hand out). All but the login
// need a bearer token it handed out; errors answer in LoopBack's {"error": {...}} form.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Remote.Servers.StandIn
{
    public sealed class ElnoNoServerStandIn : IDisposable
    {
        private readonly LoopbackJsonServer server;
        private readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();

        public ElnoNoServerStandIn(string prefix = null)
        {
            server = new LoopbackJsonServer(Handle, prefix);
        }

        /// <summary>The server's address: the client's base path.</summary>
        public string BaseAddress => server.BaseAddress;

        /// <summary>Accounts: user name → password.</summary>
        public ConcurrentDictionary<string, string> Accounts { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>Server settings answered by GET /config.</summary>
        public ConcurrentDictionary<string, string> Settings { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>Datasets by guid, each with its images.</summary>
        public ConcurrentDictionary<string, JObject> Datasets { get; } = new ConcurrentDictionary<string, JObject>();

        public ConcurrentDictionary<string, List<JObject>> Images { get; } = new ConcurrentDictionary<string, List<JObject>>();

        /// <summary>Files served for download, by their path ("/files/a.czi").</summary>
        public ConcurrentDictionary<string, byte[]> Files { get; } = new ConcurrentDictionary<string, byte[]>();

        /// <summary>Files uploaded, by the path answered to the uploader ("uploads/{uploadId}/{file name}").</summary>
        public ConcurrentDictionary<string, byte[]> Uploads { get; } = new ConcurrentDictionary<string, byte[]>();

        /// <summary>Pipelines uploaded: name, description, file name and content.</summary>
        public ConcurrentBag<JObject> Pipelines { get; } = new ConcurrentBag<JObject>();

        public void Dispose() => server.Dispose();

        private static StandInAnswer Error(int status, string name, string message)
            => StandInAnswer.Of(status, JsonConvert.SerializeObject(new { error = new { statusCode = status, name, message } }));

        private StandInAnswer Handle(StandInCall call)
        {
            var segments = call.Path.Trim('/').Split('/');

            if (call.Method == "POST" && call.Path == "/users/login")
                return Login(call);

            var user = call.Bearers().Select(t => tokens.TryGetValue(t, out var u) ? u : null).FirstOrDefault(u => u != null);
            if (user == null)
                return Error(401, "UnauthorizedError", "Authorization header not found or token invalid.");

            if (call.Method == "GET" && call.Path == "/config")
                return StandInAnswer.Of(200, JsonConvert.SerializeObject(Settings.ToDictionary(kv => kv.Key, kv => kv.Value)));

            if (call.Method == "POST" && call.Path == "/datasets/register")
                return Register(call, user);

            if (call.Method == "GET" && Files.TryGetValue(call.Path, out var file))
                return new StandInAnswer { File = file };

            if (call.Method == "POST" && segments.Length == 3 && segments[0] == "datasets" && segments[1] == "upload")
            {
                var uploadId = call.Query["uploadId"];
                var part = MultipartForm.Parse(call).FirstOrDefault(p => p.FileName != null);
                if (string.IsNullOrEmpty(uploadId) || part == null)
                    return Error(422, "UnprocessableEntityError", "An upload id and a file are needed.");
                var path = $"uploads/{uploadId}/{part.FileName}";
                Uploads[path] = part.Content;
                return StandInAnswer.Of(200, JsonConvert.SerializeObject(new { paths = new[] { path } }));
            }

            if (call.Method == "POST" && call.Path == "/pipelines")
            {
                var parts = MultipartForm.Parse(call);
                var part = parts.FirstOrDefault(p => p.FileName != null);
                if (part == null)
                    return Error(422, "UnprocessableEntityError", "No pipeline file.");
                var pipeline = new JObject
                {
                    ["guid"] = Guid.NewGuid().ToString(),
                    ["name"] = parts.FirstOrDefault(p => p.Name == "name")?.Text,
                    ["description"] = parts.FirstOrDefault(p => p.Name == "description")?.Text,
                    ["filename"] = part.FileName,
                    ["content"] = Convert.ToBase64String(part.Content),
                    ["createUser"] = user,
                };
                Pipelines.Add(pipeline);
                return StandInAnswer.Of(200, pipeline.ToString(Formatting.None));
            }

            if (segments.Length == 3 && segments[0] == "datasets" && segments[2] == "images")
            {
                var guid = Uri.UnescapeDataString(segments[1]);
                if (!Datasets.ContainsKey(guid))
                    return Error(404, "NotFoundError", $"Entity not found: Dataset with id \"{guid}\"");
                var list = Images.GetOrAdd(guid, _ => new List<JObject>());
                lock (list)
                {
                    if (call.Method == "GET")
                        return StandInAnswer.Of(200, new JArray(list).ToString(Formatting.None));
                    if (call.Method == "POST")
                    {
                        var image = string.IsNullOrEmpty(call.Body) ? new JObject() : JObject.Parse(call.Body);
                        image["guid"] = Guid.NewGuid().ToString();
                        image["datasetGuid"] = guid;
                        list.Add(image);
                        return StandInAnswer.Of(200, image.ToString(Formatting.None));
                    }
                }
            }

            return Error(404, "NotFoundError", $"Endpoint \"{call.Method} {call.Path}\" not found.");
        }

        private StandInAnswer Login(StandInCall call)
        {
            var credentials = JObject.Parse(string.IsNullOrEmpty(call.Body) ? "{}" : call.Body);
            var username = (string)credentials["username"];
            var password = (string)credentials["password"];
            if (username == null || password == null)
                return Error(422, "UnprocessableEntityError", "The request body is invalid.");
            if (!Accounts.TryGetValue(username, out var expected) || expected != password)
                return Error(401, "UnauthorizedError", "Invalid username or password.");
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = username;
            return StandInAnswer.Of(200, JsonConvert.SerializeObject(new { accessToken = token, refreshToken = Guid.NewGuid().ToString("N") }));
        }

        private StandInAnswer Register(StandInCall call, string user)
        {
            var model = JObject.Parse(string.IsNullOrEmpty(call.Body) ? "{}" : call.Body);
            var paths = model["paths"] as JArray;
            if (paths == null || paths.Count == 0)
                return Error(422, "UnprocessableEntityError", "No paths to register.");
            var guid = (string)model["guid"] ?? Guid.NewGuid().ToString();
            if ((string)model["registerMode"] == "new" && Datasets.ContainsKey(guid))
                return Error(409, "ConflictError", $"Dataset \"{guid}\" exists.");
            var dataset = new JObject
            {
                ["guid"] = guid,
                ["name"] = model["name"],
                ["description"] = model["description"],
                ["paths"] = paths,
                ["groupName"] = model["groupName"],
                ["createUser"] = user,
            };
            Datasets[guid] = dataset;
            return StandInAnswer.Of(200, new JArray(dataset).ToString(Formatting.None));
        }
    }
}
