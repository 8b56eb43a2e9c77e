// Stand-in: the calnera cloud (datasets of AI trainings) and its blob storage, on loopback (plain
// HTTP). Under <base>/api/documents/ariviscloud/datasets/v1 it serves POST (create a dataset),
// POST /uploads/files and /uploads/annotations (register a file, answer a write SAS address) and
// POST /files/processed-status (true once every given file has its content), each only with the
// access token as bearer token (any other gets 401). The SAS address points at PUT
// <base>/blob/<account>/<container>/<blob>, which keeps the content when the SAS signature is given.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Remote.Servers.StandIn
{
    public sealed class CalneraCloudStandIn : IDisposable
    {
        private const string DatasetsPath = "/api/documents/ariviscloud/datasets/v1";
        private const string Signature = "sv=2024-05-04&sp=cw&sig=standin";
        private readonly LoopbackJsonServer server;
        private readonly ConcurrentDictionary<Guid, string> blobOfFile = new ConcurrentDictionary<Guid, string>();

        public CalneraCloudStandIn(string accessToken)
        {
            AccessToken = accessToken;
            server = new LoopbackJsonServer(Handle);
        }

        public string BaseAddress => server.BaseAddress;

        public string AccessToken { get; }

        /// <summary>The datasets created, as sent (name, trainingType).</summary>
        public ConcurrentBag<JObject> Datasets { get; } = new ConcurrentBag<JObject>();

        /// <summary>The files registered, as sent (datasetId, fileName, and for annotations referencedImage, classes).</summary>
        public ConcurrentBag<JObject> Files { get; } = new ConcurrentBag<JObject>();

        /// <summary>The blob contents stored, by blob path (account/container/blob).</summary>
        public ConcurrentDictionary<string, byte[]> Blobs { get; } = new ConcurrentDictionary<string, byte[]>();

        public void Dispose() => server.Dispose();

        private StandInAnswer Handle(StandInCall call)
        {
            if (call.Method == "PUT" && call.Path.StartsWith("/blob/"))
            {
                if (call.Query["sig"] != "standin")
                    return StandInAnswer.Of(403, "");
                Blobs[call.Path.Substring("/blob/".Length)] = call.RawBody;
                return StandInAnswer.Of(201, "");
            }

            if (!call.Path.StartsWith(DatasetsPath))
                return StandInAnswer.Of(404, JsonConvert.SerializeObject(new { status = 404, title = "Not Found" }));
            if (!call.Bearers().Contains(AccessToken))
                return StandInAnswer.Of(401, JsonConvert.SerializeObject(new { status = 401, title = "Unauthorized" }));

            string route = call.Path.Substring(DatasetsPath.Length);
            if (call.Method != "POST")
                return StandInAnswer.Of(405, "");
            JObject body = JObject.Parse(call.Body);
            switch (route)
            {
                case "":
                    Datasets.Add(body);
                    var id = Guid.NewGuid();
                    return StandInAnswer.Of(200, JsonConvert.SerializeObject(new
                    {
                        id, datasetId = id, name = (string)body["name"], trainingType = (string)body["trainingType"],
                        viewerUrl = BaseAddress + "/datasets/" + id,
                    }));
                case "/uploads/files":
                case "/uploads/annotations":
                    Files.Add(body);
                    var fileId = Guid.NewGuid();
                    string blob = $"standin/{(string)body["datasetId"]}/{fileId:N}-{(string)body["fileName"]}";
                    blobOfFile[fileId] = blob;
                    return StandInAnswer.Of(200, JsonConvert.SerializeObject(new
                    {
                        fileId, datasetId = (string)body["datasetId"], blobFileName = blob,
                        sasTokenUri = BaseAddress + "/blob/" + blob + "?", sasToken = Signature,
                    }));
                case "/files/processed-status":
                    bool processed = body["fileIds"].Values<string>().All(f => blobOfFile.TryGetValue(Guid.Parse(f), out string path) && Blobs.ContainsKey(path));
                    return StandInAnswer.Of(200, processed ? "true" : "false");
                default:
                    return StandInAnswer.Of(404, JsonConvert.SerializeObject(new { status = 404, title = "Not Found" }));
            }
        }
    }
}
