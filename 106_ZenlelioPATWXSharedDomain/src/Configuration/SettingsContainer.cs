/*
 * Wraps a Setting so that it serializes and deserializes under the top-level "AppSettings" key.
 */
using Newtonsoft.Json;

namespace Zenlelio.PA.TWX.Shared.Domain.Configuration
{
    public class SettingsContainer
    {
        public SettingsContainer(Setting settings)
        {
            this.Settings = settings;
        }

        [JsonProperty("AppSettings")]
        public Setting Settings { get; set; }
    }
}
