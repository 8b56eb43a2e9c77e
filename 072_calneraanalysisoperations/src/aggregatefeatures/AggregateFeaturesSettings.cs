/*
 * Holds the settings of a feature aggregation run as JSON: the run's identity and configuration,
 * where results go, whether old runs are removed, and which features are aggregated.
 */
using Newtonsoft.Json;

namespace calnera.analysisoperations.aggregatefeatures;

[System.Reflection.Obfuscation]
public class AggregateFeaturesSettings
{
    /// <summary>
    /// A null optional value is left out of the JSON rather than written as null.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? RunIdentifier { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? RunConfiguration { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? RestURL { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? ExternalFile { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public bool? RemoveOldRuns { get; set; }

    /// <summary>
    /// Starts as an empty array, so it is null only if set to null.
    /// </summary>
    public AggregateFeatureInfo[] AggregationFeatures { get; set; } = [];
}
