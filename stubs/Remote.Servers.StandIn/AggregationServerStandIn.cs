// Stand-in: the obneRo aggregation server on loopback. Serves the upsert REST API:
// PUT /api/v1/{path}/run-features-regions (upserts the run of a path by its configuration, its
// features by identifier and value, its regions by name, and answers their ids) and
// PUT /api/v1/{path}/statistics (stores statistics rows; each must name a feature and a region
// the path holds).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Remote.Servers.StandIn
{
    public sealed class AggregationServerStandIn : IDisposable
    {
        public sealed class PathStore
        {
            public Dictionary<string, long> Runs { get; } = new Dictionary<string, long>();
            public Dictionary<(string Identifier, string Value), long> Features { get; } = new Dictionary<(string, string), long>();
            public Dictionary<string, long> Regions { get; } = new Dictionary<string, long>();
            public List<JObject> Statistics { get; } = new List<JObject>();
        }

        private readonly LoopbackJsonServer server;
        private long nextId = 1;

        public AggregationServerStandIn(string prefix = null)
        {
            server = new LoopbackJsonServer(Handle, prefix);
        }

        public string BaseAddress => server.BaseAddress;

        public Dictionary<string, PathStore> Paths { get; } = new Dictionary<string, PathStore>();

        public void Dispose() => server.Dispose();

        private static StandInAnswer Problem(int status, string title)
            => StandInAnswer.Of(status, JsonConvert.SerializeObject(new { status, title }));

        private StandInAnswer Handle(StandInCall call)
        {
            const string prefix = "/api/v1/";
            if (call.Method != "PUT" || !call.Path.StartsWith(prefix))
                return Problem(404, "Not Found");
            var rest = call.Path.Substring(prefix.Length);
            int slash = rest.LastIndexOf('/');
            if (slash <= 0)
                return Problem(404, "Not Found");
            var path = Uri.UnescapeDataString(rest.Substring(0, slash));
            var action = rest.Substring(slash + 1);
            var body = string.IsNullOrEmpty(call.Body) ? null : JObject.Parse(call.Body);
            if (body == null)
                return Problem(400, "A body is required.");

            lock (Paths)
            {
                if (!Paths.TryGetValue(path, out var store))
                    Paths[path] = store = new PathStore();
                switch (action)
                {
                    case "run-features-regions":
                        return UpsertRun(store, body);
                    case "statistics":
                        return UpsertStatistics(store, body);
                    default:
                        return Problem(404, "Not Found");
                }
            }
        }

        private StandInAnswer UpsertRun(PathStore store, JObject body)
        {
            var configuration = (string)body["configuration"];
            if (configuration == null)
                return Problem(400, "The configuration field is required.");
            if (!store.Runs.TryGetValue(configuration, out var runId))
                store.Runs[configuration] = runId = nextId++;

            var features = new JObject();
            foreach (var feature in (body["features"] as JArray ?? new JArray()))
            {
                var key = ((string)feature["identifier"], (string)feature["value"]);
                if (!store.Features.TryGetValue(key, out var id))
                    store.Features[key] = id = nextId++;
                features[id.ToString()] = new JObject { ["identifier"] = key.Item1, ["value"] = key.Item2 };
            }
            var regions = new JObject();
            foreach (var region in (body["regions"] as JArray ?? new JArray()))
            {
                var name = (string)region["region"];
                if (!store.Regions.TryGetValue(name, out var id))
                    store.Regions[name] = id = nextId++;
                regions[id.ToString()] = new JObject { ["region"] = name };
            }
            return StandInAnswer.Of(200, new JObject { ["runId"] = runId, ["features"] = features, ["regions"] = regions }.ToString(Formatting.None));
        }

        private StandInAnswer UpsertStatistics(PathStore store, JObject body)
        {
            var rows = body["statistics"] as JArray;
            if (rows == null)
                return Problem(400, "The statistics field is required.");
            foreach (JObject row in rows)
            {
                if (!store.Features.ContainsValue((long)row["featureId"]) || !store.Regions.ContainsValue((long)row["regionId"]))
                    return Problem(400, "Unknown feature or region id.");
            }
            foreach (JObject row in rows)
            {
                store.Statistics.RemoveAll(s => (long)s["featureId"] == (long)row["featureId"] && (long)s["regionId"] == (long)row["regionId"] && (string)s["tag"] == (string)row["tag"]);
                store.Statistics.Add(row);
            }
            return StandInAnswer.Of(204, "");
        }
    }
}
