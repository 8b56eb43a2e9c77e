/*
 * Application settings read from JSON. Absent properties that carry a DefaultValue are filled with
 * it, Type must be present and is read through AssetTypeConverter, and the optional sections are
 * dropped from the output when they are null.
 */
using System.ComponentModel;
using Newtonsoft.Json;

using System.Security;
using Zenlelio.PA.TWX.Shared.Domain.Thing;

namespace Zenlelio.PA.TWX.Shared.Domain.Configuration
{
    [JsonObject]
    public class Setting
    {

        /// <summary>
        /// DefaultValue only takes effect through Populate during deserialization; an object built
        /// with the parameterless constructor starts with null or 0 here and in the other defaulted
        /// properties.
        /// </summary>
        [DefaultValue("wss://platform.example/Quararex/WS")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public string Server { get; set; }

        [JsonConverter(typeof(AssetTypeConverter))]
        [JsonProperty(Required = Required.Always)]
        public AssetType Type { get; set; }

        [JsonProperty(PropertyName = "XRM", NullValueHandling = NullValueHandling.Ignore)]
        public XrmSetting Xrm { get; set; }



        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string PropertyDefinitionFile { get; set; }

        [DefaultValue(1440)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public int LogScanTimeIntreval { get; set; }

        [DefaultValue(300000)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public int ScanRate { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ProxySettings Proxy { get; set; }

        [DefaultValue(50000)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public int MaxAllowedEntriesInQueue { get; set; }

        public bool ShouldSerializeInsecure()
        {
            return false;
        }

        /// <summary>
        /// Json.NET calls this with the XRM section and the type. Xrm is kept only for XRM assets,
        /// replaced by XrmSetting(false) when an XRM asset has none, and left null for every other
        /// type even when one is supplied.
        /// </summary>
        [JsonConstructor]
        public Setting(XrmSetting xrm, AssetType type)
        {
            this.Type = type;
            if (xrm == null && this.Type == AssetType.XRM) { this.Xrm = new XrmSetting(false); }
            else if (this.Type == AssetType.XRM) { this.Xrm = xrm; }
        }

        public Setting()
        {
        }
    }
}
