using System;
using System.Text.Json.Serialization;

namespace Zenlelio.Micro.Authentication.SanctionScreening
{
    /// <summary>
    /// Represents the response from the SSI user screening API.
    /// </summary>
    public sealed class UserScreeningResponse
    {
        /// <summary>
        /// Gets or sets the response status code.
        /// </summary>
        [JsonPropertyName("status")]
        public int Status { get; set; }

        /// <summary>
        /// Gets or sets the response data containing screening results.
        /// </summary>
        [JsonPropertyName("data")]
        public UserScreeningData? Data { get; set; }

        /// <summary>
        /// Gets or sets the response message.
        /// </summary>
        [JsonPropertyName("message")]
        public string? Message { get; set; }

        /// <summary>
        /// Gets or sets the API version.
        /// </summary>
        [JsonPropertyName("apiVersion")]
        public string? ApiVersion { get; set; }
    }

    /// <summary>
    /// Contains the actual screening data from SSI.
    /// </summary>
    public sealed class UserScreeningData
    {
        /// <summary>
        /// Gets or sets the account ID of the user.
        /// </summary>
        [JsonPropertyName("accountId")]
        public Guid AccountId { get; set; }

        /// <summary>
        /// Gets or sets the sanctions screening status.
        /// </summary>
        [JsonPropertyName("screeningResult")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ScreeningStatus ScreeningResult { get; set; }

        /// <summary>
        /// Gets or sets the date and time when the screening result was received.
        /// </summary>
        [JsonPropertyName("screeningResultReceivedDateTime")]
        public DateTime? ScreeningResultReceivedDateTime { get; set; }
    }
}
