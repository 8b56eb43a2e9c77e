/*
 * Request body that names a file to add to the dataset with the given id.
 */
using System;
using System.Text.Json.Serialization;

namespace AITrainings.ariviscloud;

internal class CreateDatasetFileRequest
{
    [JsonPropertyName("datasetId")] public Guid DatasetId { get; set; }
    [JsonPropertyName("fileName")] public required string FileName { get; set; }
}
