/*
 * Holds the identifier of the started training workflow run and the state the service reports for
 * it.
 */
using System.Text.Json.Serialization;

namespace AITrainings.ariviscloud;

internal class StartMlTrainingResponse
{
    [JsonPropertyName("workflowRunId")]
    public Guid WorkflowRunId { get; set; }

    [JsonPropertyName("state")]
    public string? State { get; set; }
}
