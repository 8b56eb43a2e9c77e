// Stand-in: the Microscopy Copilot web back end, on loopback (plain HTTP). Serves the calls of
// Zenlelio.Micro.Copilot under <base>/api: GET /ping, POST /client-info, POST /sessions,
// PATCH /sessions/{id}, POST /sessions/{id}/states, and the endpoint configuration JSON at
// /public/latest/config.json. Calls other than ping and the configuration need the
// Copilot-Authorization bearer header. The front end is the same address (HEAD / answers).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Zenlelio.Services.StandIn
{
    public sealed class CopilotSession
    {
        public string Id { get; set; } = "";
        public string ClientInfoId { get; set; } = "";
        public string Authorization { get; set; } = "";
        public bool Active { get; set; } = true;
        public List<JsonObject> States { get; } = new();
    }

    public sealed class CopilotBackendStandIn : IDisposable
    {
        private readonly LoopbackHttpServer server;

        public CopilotBackendStandIn()
        {
            server = new LoopbackHttpServer(Handle);
        }

        /// <summary>Front end and back end base address (http://127.0.0.1:port).</summary>
        public string BaseAddress => server.BaseAddress;

        public ConcurrentDictionary<string, JsonObject> ClientInfos { get; } = new();

        public ConcurrentDictionary<string, CopilotSession> Sessions { get; } = new();

        public void Dispose() => server.Dispose();

        private StandInResponse Handle(StandInRequest request)
        {
            if (request.Method == "HEAD" && request.Path == "/" || request.Method == "GET" && request.Path == "/api/ping")
            {
                return StandInResponse.Text(200, "");
            }
            if (request.Method == "GET" && request.Path == "/public/latest/config.json")
            {
                return StandInResponse.Json(200, JsonSerializer.Serialize(new { frontendBaseUrl = BaseAddress, backendBaseUrl = BaseAddress }));
            }
            if (!request.Path.StartsWith("/api/", StringComparison.Ordinal))
            {
                return StandInResponse.Text(404, "not found");
            }

            string? bearer = request.Bearer("Copilot-Authorization");
            if (string.IsNullOrEmpty(bearer))
            {
                return StandInResponse.Json(401, "{\"message\":\"Unauthorized\"}");
            }

            JsonObject? body;
            try
            {
                body = JsonNode.Parse(request.Body) as JsonObject;
            }
            catch (JsonException)
            {
                body = null;
            }
            if (body == null)
            {
                return StandInResponse.Json(400, "{\"message\":\"JSON object expected\"}");
            }

            var segments = request.Path.Substring("/api/".Length).Split('/');
            switch (request.Method, segments.Length > 0 ? segments[0] : "", segments.Length)
            {
                case ("POST", "client-info", 1):
                {
                    string id = Guid.NewGuid().ToString();
                    ClientInfos[id] = body;
                    return Created(id);
                }
                case ("POST", "sessions", 1):
                {
                    string? clientInfoId = (string?)body["clientInfoId"];
                    if (clientInfoId == null || !ClientInfos.ContainsKey(clientInfoId))
                    {
                        return StandInResponse.Json(400, "{\"message\":\"unknown clientInfoId\"}");
                    }
                    var session = new CopilotSession { Id = Guid.NewGuid().ToString(), ClientInfoId = clientInfoId, Authorization = bearer! };
                    Sessions[session.Id] = session;
                    return Created(session.Id);
                }
                case ("PATCH", "sessions", 2):
                {
                    if (!Sessions.TryGetValue(segments[1], out var session))
                    {
                        return StandInResponse.Json(404, "{\"message\":\"unknown session\"}");
                    }
                    if (body["active"] is JsonValue active)
                    {
                        session.Active = active.GetValue<bool>();
                    }
                    return StandInResponse.Json(200, JsonSerializer.Serialize(new { id = session.Id, active = session.Active }));
                }
                case ("POST", "sessions", 3) when segments[2] == "states":
                {
                    if (!Sessions.TryGetValue(segments[1], out var session) || !session.Active)
                    {
                        return StandInResponse.Json(404, "{\"message\":\"unknown or ended session\"}");
                    }
                    session.States.Add(body);
                    return Created(Guid.NewGuid().ToString());
                }
            }
            return StandInResponse.Text(404, "not found");
        }

        private static StandInResponse Created(string id) => StandInResponse.Json(201, JsonSerializer.Serialize(new { id }));
    }
}
