using System.Text.Json.Nodes;

namespace Zenlelio.Micro.Copilot.Interfaces
{
    /// <summary>
    /// The host application's description, sent to the copilot back end as /client-info.
    /// </summary>
    public interface ICopilotClientInfo
    {
        JsonObject? ClientInfo { get; }
    }
}
