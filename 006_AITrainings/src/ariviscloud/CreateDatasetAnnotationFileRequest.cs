/*
 * Request body for registering an annotation file on a dataset, using the JSON names in the
 * attributes. The scene and time stamp are nullable, so they may be sent as JSON null.
 */
using System;
using System.Text.Json.Serialization;

namespace AITrainings.ariviscloud;

internal class CreateDatasetAnnotationFileRequest
{
    [JsonPropertyName("datasetId")] public Guid DatasetId { get; set; }
    [JsonPropertyName("fileName")] public required string FileName { get; set; }
    [JsonPropertyName("referencedImage")] public Guid ReferencedImage { get; set; }
    [JsonPropertyName("class")] public required string Class { get; set; }
    [JsonPropertyName("classes")] public required string[] Classes { get; set; }
    [JsonPropertyName("sceneId")] public int? SceneId { get; set; }
    [JsonPropertyName("timeStamp")] public long? TimeStamp { get; set; }
}
