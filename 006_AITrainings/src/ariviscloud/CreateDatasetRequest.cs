/*
 * Request body for creating a named dataset, with the training type sent as a number.
 */
using System.Text.Json.Serialization;

namespace AITrainings.ariviscloud;

internal class CreateDatasetRequest
{
    [JsonPropertyName("name")] public required string Name { get; set; }
    [JsonPropertyName("trainingType")] public int TrainingType { get; set; }
}
