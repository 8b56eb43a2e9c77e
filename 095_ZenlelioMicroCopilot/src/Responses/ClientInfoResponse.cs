using System.Text.Json.Serialization;

namespace Zenlelio.Micro.Copilot.Responses
{
    /// <summary>
    /// The copilot back end's answer to the client info it was sent (POST /client-info).
    /// </summary>
    public class ClientInfoResponse
    {
        [JsonPropertyName("id")]
        public string? Id { get; set; }
    }
}
