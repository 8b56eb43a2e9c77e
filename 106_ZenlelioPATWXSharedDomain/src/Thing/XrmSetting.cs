/*
 * Options for XRM assets: whether log files are parsed, which is false when the JSON leaves it
 * out.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Zenlelio.PA.TWX.Shared.Domain.Thing
{
    public class XrmSetting
    {
        public XrmSetting(bool parseLogFiles)
        {
            ParseLogFiles = parseLogFiles;
        }

        [DefaultValue(false)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool ParseLogFiles { get; set; }

        
    }

}
