/*
 * Dataset record read from the documents API through the attribute names. The training type
 * arrives as a string, while the create request sends it as an integer, and both dates may be
 * absent.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace AITrainings.ariviscloud;

internal class DatasetResponse
{
    [JsonPropertyName("datasetId")] public Guid DatasetId { get; set; }

    [JsonPropertyName("id")] public Guid Id { get; set; }

    [JsonPropertyName("name")] public string? Name { get; set; }

    [JsonPropertyName("trainingType")] public string? TrainingType { get; set; }

    [JsonPropertyName("userId")] public Guid UserId { get; set; }

    [JsonPropertyName("createdAt")] public DateTime? CreatedAt { get; set; }

    [JsonPropertyName("finishedAt")] public DateTime? FinishedAt { get; set; }

    [JsonPropertyName("version")] public int Version { get; set; }

    /// <summary>
    /// Share entries are kept as untyped objects.
    /// </summary>
    [JsonPropertyName("datasetShares")] public List<object>? DatasetShares { get; set; }

    [JsonPropertyName("viewerUrl")] public string? ViewerUrl { get; set; }
}
