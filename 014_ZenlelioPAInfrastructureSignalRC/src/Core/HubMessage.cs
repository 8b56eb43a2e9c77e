/*
 * Envelope of a hub invocation. Json.NET maps the compact keys H, M and A to hub, method and
 * arguments.
 */
using Newtonsoft.Json;

namespace Zenlelio.PA.Infrastructure.SignalR.Client.Core
{
    public class HubMessage
    {
        [JsonProperty(PropertyName = "H")]
        public string Hub { get; set; }

        [JsonProperty(PropertyName = "M")]
        public string Method { get; set; }

        [JsonProperty(PropertyName = "A")]
        public object[] Arguments { get; set; }
    }
}
