/*
 * Carries the service's answer when a file is added to a dataset: separate write and read SAS
 * tokens, the token URI and blob location, and the user, dataset, file and container identifiers.
 * The string and timestamp fields are nullable, so callers must check them before use.
 */
using System.Text.Json.Serialization;

namespace AITrainings.ariviscloud;

internal class SasTokenResponse
{
    [JsonPropertyName("userId")]
    public Guid UserId { get; set; }

    [JsonPropertyName("sasToken")]
    public string? SasToken { get; set; }

    [JsonPropertyName("sasReadToken")]
    public string? SasReadToken { get; set; }

    [JsonPropertyName("sasTokenUri")]
    public string? SasTokenUri { get; set; }

    [JsonPropertyName("blobFileName")]
    public string? BlobFileName { get; set; }

    [JsonPropertyName("createdAt")]
    public DateTime? CreatedAt { get; set; }

    [JsonPropertyName("fullPath")]
    public string? FullPath { get; set; }

    /// <summary>
    /// Guid properties are not nullable, so a missing JSON property leaves them at Guid.Empty.
    /// </summary>
    [JsonPropertyName("datasetId")]
    public Guid DatasetId { get; set; }

    [JsonPropertyName("fileId")]
    public Guid FileId { get; set; }  

    [JsonPropertyName("containerId")]
    public Guid ContainerId { get; set; }
}
