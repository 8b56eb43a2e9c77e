/*
 * Defines the JSON body that starts a cloud training run. The four required strings must be set in
 * the object initializer. The class list defaults to empty and the three flags default to false.
 */
using System.Text.Json.Serialization;

namespace AITrainings.ariviscloud;

internal class StartMlTrainingRequest
{
    /// <summary>
    /// This is sent as a string, unlike the Guid DatasetId in SasTokenResponse.
    /// </summary>
    [JsonPropertyName("datasetId")]
    public required string DatasetId { get; set; }

    [JsonPropertyName("selectedTrainingMethod")]
    public required string SelectedTrainingMethod { get; set; }

    [JsonPropertyName("trainingName")]
    public required string TrainingName { get; set; }

    [JsonPropertyName("modelName")]
    public required string ModelName { get; set; }

    [JsonPropertyName("selectedClasses")]
    public List<string> SelectedClasses { get; set; } = new ();

    [JsonPropertyName("areClassesOverlapping")]
    public bool AreClassesOverlapping { get; set; }

    [JsonPropertyName("notifyWhenIsDone")]
    public bool NotifyWhenIsDone { get; set; }

    [JsonPropertyName("zenCompatible")]
    public bool ZenCompatible { get; set; }
}
