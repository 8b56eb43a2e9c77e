/*
 * Shape of metadata.json; OTACValidator gates on minimalAgentVersion and reports packageVersion
 * for the registry.
 */
using Newtonsoft.Json;

namespace Zenlelio.PA.App.Service.Modules.Updater
{
    [JsonObject]
    public class OTACMetadata
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string minimalAgentVersion;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string packageVersion;
    }
}
