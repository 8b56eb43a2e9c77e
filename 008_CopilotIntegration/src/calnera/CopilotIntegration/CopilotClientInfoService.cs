using System.Text.Json.Nodes;
using Zenlelio.Micro.Copilot.Interfaces;

namespace calnera.CopilotIntegration
{
    /// <summary>
    /// Service to share client information with Microscopy Copilot
    /// </summary>
    public class CopilotClientInfoService : ICopilotClientInfo
    {
        /// <summary>
        /// Both properties return the same object, so changes through ClientInfoObject show up in
        /// ClientInfo.
        /// </summary>
        public JsonObject? ClientInfo => ClientInfoObject;

        public JsonObject ClientInfoObject { get; } = new JsonObject
        {
            ["product"] = "calnera Pro",
            ["version"] = CalneraVersionInfo.PRODUCT_VERSION
        };

    }
}
