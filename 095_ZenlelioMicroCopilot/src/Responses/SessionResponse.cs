using System.Text.Json.Serialization;

namespace Zenlelio.Micro.Copilot.Responses
{
    /// <summary>
    /// The copilot back end's answer to a session request (POST /sessions).
    /// </summary>
    public class SessionResponse
    {
        [JsonPropertyName("id")]
        public string? Id { get; set; }
    }
}
