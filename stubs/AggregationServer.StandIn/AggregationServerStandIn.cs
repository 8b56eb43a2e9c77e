// Stand-in: the aggregation server's upsert REST API, on loopback (plain HTTP). Serves
// PUT /api/v1/{path}/run-features-regions (creates or finds the run of the path and configuration,
// its features and regions, and answers their ids) and PUT /api/v1/{path}/statistics (creates or
// replaces the statistics of a region, feature and tag). Everything is kept in memory. The
// address goes into the operation's REST URL setting.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Zenlelio.Services.StandIn;

namespace Zenlelio.obneRo.AggregationServer.StandIn
{
    public sealed class AggregationRun
    {
        public long Id { get; set; }
        public string Path { get; set; } = "";
        public string Configuration { get; set; } = "";
        public string? Setup { get; set; }
    }

    public sealed class AggregationFeature
    {
        public long Id { get; set; }
        public long RunId { get; set; }
        public string Identifier { get; set; } = "";
        public string Value { get; set; } = "";
    }

    public sealed class AggregationRegion
    {
        public long Id { get; set; }
        public long RunId { get; set; }
        public string Region { get; set; } = "";
        public string? Data { get; set; }
    }

    public sealed class AggregationStatistics
    {
        public long RegionId { get; set; }
        public long FeatureId { get; set; }
        public string Tag { get; set; } = "";
        public long Count { get; set; }
        public double Sum { get; set; }
        public double? Min { get; set; }
        public double? Max { get; set; }
        public double? Mean { get; set; }
        public double VarianceNumerator { get; set; }
    }

    public sealed class AggregationServerStandIn : IDisposable
    {
        private const string Prefix = "/api/v1/";
        private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

        private readonly LoopbackHttpServer server;
        private readonly object gate = new();
        private long nextId = 1;

        public AggregationServerStandIn()
        {
            server = new LoopbackHttpServer(Handle);
        }

        /// <summary>Base address of the API (http://127.0.0.1:port).</summary>
        public string BaseAddress => server.BaseAddress;

        public List<AggregationRun> Runs { get; } = new();
        public List<AggregationFeature> Features { get; } = new();
        public List<AggregationRegion> Regions { get; } = new();
        public List<AggregationStatistics> Statistics { get; } = new();

        public void Dispose() => server.Dispose();

        private StandInResponse Handle(StandInRequest request)
        {
            if (request.Method != "PUT" || !request.Path.StartsWith(Prefix, StringComparison.Ordinal))
            {
                return StandInResponse.Text(404, "not found");
            }
            string rest = request.Path.Substring(Prefix.Length);
            int slash = rest.LastIndexOf('/');
            if (slash <= 0)
            {
                return StandInResponse.Text(404, "not found");
            }
            string path = Uri.UnescapeDataString(rest.Substring(0, slash));
            string action = rest.Substring(slash + 1);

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
                return StandInResponse.Json(400, "{\"title\":\"JSON object expected\"}");
            }

            lock (gate)
            {
                switch (action)
                {
                    case "run-features-regions":
                        return UpsertRunFeaturesRegions(path, body);
                    case "statistics":
                        return UpsertStatistics(body);
                    default:
                        return StandInResponse.Text(404, "not found");
                }
            }
        }

        private StandInResponse UpsertRunFeaturesRegions(string path, JsonObject body)
        {
            string? configuration = Get(body, "configuration")?.GetValue<string>();
            if (configuration == null)
            {
                return StandInResponse.Json(400, "{\"title\":\"configuration is required\"}");
            }
            var run = Runs.FirstOrDefault(r => r.Path == path && r.Configuration == configuration);
            if (run == null)
            {
                run = new AggregationRun { Id = nextId++, Path = path, Configuration = configuration };
                Runs.Add(run);
            }
            run.Setup = Get(body, "setup")?.GetValue<string>() ?? run.Setup;

            var features = new JsonObject();
            foreach (var node in (Get(body, "features") as JsonArray) ?? new JsonArray())
            {
                string identifier = Get(node!.AsObject(), "identifier")?.GetValue<string>() ?? "";
                string value = Get(node.AsObject(), "value")?.GetValue<string>() ?? "";
                var feature = Features.FirstOrDefault(f => f.RunId == run.Id && f.Identifier == identifier && f.Value == value);
                if (feature == null)
                {
                    feature = new AggregationFeature { Id = nextId++, RunId = run.Id, Identifier = identifier, Value = value };
                    Features.Add(feature);
                }
                features[feature.Id.ToString()] = new JsonObject { ["identifier"] = identifier, ["value"] = value };
            }

            var regions = new JsonObject();
            foreach (var node in (Get(body, "regions") as JsonArray) ?? new JsonArray())
            {
                string name = Get(node!.AsObject(), "region")?.GetValue<string>() ?? "";
                var region = Regions.FirstOrDefault(r => r.RunId == run.Id && r.Region == name);
                if (region == null)
                {
                    region = new AggregationRegion { Id = nextId++, RunId = run.Id, Region = name };
                    Regions.Add(region);
                }
                region.Data = Get(node.AsObject(), "data")?.GetValue<string>() ?? region.Data;
                regions[region.Id.ToString()] = new JsonObject { ["region"] = name };
            }

            var response = new JsonObject { ["runId"] = run.Id, ["features"] = features, ["regions"] = regions };
            return StandInResponse.Json(200, response.ToJsonString());
        }

        private StandInResponse UpsertStatistics(JsonObject body)
        {
            var items = (Get(body, "statistics") as JsonArray)?.Select(n => n.Deserialize<AggregationStatistics>(Json)).ToList();
            if (items == null)
            {
                return StandInResponse.Json(400, "{\"title\":\"statistics are required\"}");
            }
            foreach (var item in items)
            {
                if (item == null || !Regions.Any(r => r.Id == item.RegionId) || !Features.Any(f => f.Id == item.FeatureId))
                {
                    return StandInResponse.Json(404, "{\"title\":\"unknown region or feature\"}");
                }
            }
            foreach (var item in items)
            {
                Statistics.RemoveAll(s => s.RegionId == item!.RegionId && s.FeatureId == item.FeatureId && s.Tag == item.Tag);
                Statistics.Add(item!);
            }
            return new StandInResponse { StatusCode = 204, Body = "" };
        }

        private static JsonNode? Get(JsonObject obj, string name)
        {
            foreach (var pair in obj)
            {
                if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return pair.Value;
                }
            }
            return null;
        }
    }
}
