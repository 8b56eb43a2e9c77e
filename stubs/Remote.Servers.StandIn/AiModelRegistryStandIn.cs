// Stand-in: the AI model registry (the model store behind the "ai-registry" address) on loopback.
// Serves GET /api/versions (the store API versions it speaks, without sign-in) and
// GET /api/v1/ai-models (the models it offers with their versions, only with the API key as bearer
// token; any other key gets 401).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Remote.Servers.StandIn
{
    public sealed class AiModelRegistryStandIn : IDisposable
    {
        private readonly LoopbackJsonServer server;

        public AiModelRegistryStandIn(string apiKey, string prefix = null)
        {
            ApiKey = apiKey;
            server = new LoopbackJsonServer(Handle, prefix);
        }

        public string BaseAddress => server.BaseAddress;

        public string ApiKey { get; }

        public List<string> ApiVersions { get; } = new List<string> { "v1" };

        /// <summary>The models offered, as the store's JSON (camel case): id, name, categories, versions.</summary>
        public List<JObject> Models { get; } = new List<JObject>();

        public void Dispose() => server.Dispose();

        private StandInAnswer Handle(StandInCall call)
        {
            if (call.Method == "GET" && call.Path == "/api/versions")
                return StandInAnswer.Of(200, JsonConvert.SerializeObject(ApiVersions.Select(v => new { version = v })));

            if (call.Method == "GET" && call.Path == "/api/v1/ai-models")
            {
                if (!call.Bearers().Contains(ApiKey))
                    return StandInAnswer.Of(401, JsonConvert.SerializeObject(new { status = 401, title = "Unauthorized" }));
                return StandInAnswer.Of(200, new JArray(Models).ToString(Formatting.None));
            }

            return StandInAnswer.Of(404, JsonConvert.SerializeObject(new { status = 404, title = "Not Found" }));
        }
    }
}
