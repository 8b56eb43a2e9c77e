using System.Text.Json.Serialization;

namespace Zenlelio.Micro.Authentication.SanctionScreening
{
    /// <summary>
    /// Represents the possible sanctions screening results from the SSI service.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ScreeningStatus
    {
        /// <summary>Status is unknown or screening check has not been performed.</summary>
        Unknown,

        /// <summary>User has passed sanctions screening - access is allowed.</summary>
        Ok,

        /// <summary>User is blocked due to sanctions screening - access is denied.</summary>
        Blocked,

        /// <summary>Sanctions screening in progress - application should poll SSI again.</summary>
        Pending
    }
}
