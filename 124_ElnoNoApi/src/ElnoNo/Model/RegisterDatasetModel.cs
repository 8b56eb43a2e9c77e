using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ElnoNo.Model
{
    /// <summary>
    /// RegisterDatasetModel: files already uploaded, registered as a dataset
    /// </summary>
    [DataContract(Name = "RegisterDatasetModel")]
    public partial class RegisterDatasetModel
    {
        /// <summary>
        /// Defines RegisterMode
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum RegisterModeEnum
        {
            /// <summary>
            /// Enum New for value: new
            /// </summary>
            [EnumMember(Value = "new")]
            New = 1
        }

        /// <summary>
        /// Gets or Sets RegisterMode
        /// </summary>
        [DataMember(Name = "registerMode", EmitDefaultValue = false)]
        public RegisterModeEnum? RegisterMode { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegisterDatasetModel" /> class.
        /// </summary>
        public RegisterDatasetModel(string guid = default(string), string name = default(string), string description = default(string), List<string> paths = default(List<string>), string groupName = default(string), RegisterModeEnum? registerMode = default(RegisterModeEnum?))
        {
            this.Guid = guid;
            this.Name = name;
            this.Description = description;
            this.Paths = paths;
            this.GroupName = groupName;
            this.RegisterMode = registerMode;
        }

        /// <summary>
        /// Gets or Sets Guid
        /// </summary>
        [DataMember(Name = "guid", EmitDefaultValue = false)]
        public string Guid { get; set; }

        /// <summary>
        /// Gets or Sets Name
        /// </summary>
        [DataMember(Name = "name", EmitDefaultValue = false)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or Sets Description
        /// </summary>
        [DataMember(Name = "description", EmitDefaultValue = false)]
        public string Description { get; set; }

        /// <summary>
        /// Gets or Sets Paths
        /// </summary>
        [DataMember(Name = "paths", EmitDefaultValue = false)]
        public List<string> Paths { get; set; }

        /// <summary>
        /// Gets or Sets GroupName
        /// </summary>
        [DataMember(Name = "groupName", EmitDefaultValue = false)]
        public string GroupName { get; set; }
    }
}
