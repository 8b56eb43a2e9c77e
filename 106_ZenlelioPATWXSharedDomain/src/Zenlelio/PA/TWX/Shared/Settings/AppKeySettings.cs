/*
 * Holds an application key and identifier read from JSON, with "appkey.json" as the default file
 * name.
 */
using Newtonsoft.Json;

namespace Zenlelio.PA.TWX.Shared.Settings
{
    public class AppKeySettings
    {
        public const string APPKEY_JSON_DEFAULT_FILENAME = "appkey.json";

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, PropertyName = "AppKey")]
        public string AppKey { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, PropertyName = "Identifier")]
        public string Identifier { get; set; }

        /// <summary>
        /// Json.NET builds the object through this constructor; properties missing from the JSON
        /// arrive here as null.
        /// </summary>
        [JsonConstructor]
        public AppKeySettings(string appKey, string identifier)
        {
            this.AppKey = appKey;
            this.Identifier = identifier;
        }

        public AppKeySettings()
        {
        }
    }
}
