using System.Text.Json.Nodes;

namespace Zenlelio.Micro.Copilot.Interfaces
{
    /// <summary>
    /// The host application's current state, sent to the copilot back end with each new session.
    /// </summary>
    public interface ICopilotStateData
    {
        JsonObject StateData { get; }
    }
}
