using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ElnoNo.Model
{
    /// <summary>
    /// Image: an image of a dataset on the server
    /// </summary>
    [DataContract(Name = "Image")]
    public partial class Image
    {
        /// <summary>
        /// Defines PixelType
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum PixelTypeEnum
        {
            /// <summary>
            /// Enum UINT8 for value: UINT8
            /// </summary>
            [EnumMember(Value = "UINT8")]
            UINT8 = 1,

            /// <summary>
            /// Enum UINT16 for value: UINT16
            /// </summary>
            [EnumMember(Value = "UINT16")]
            UINT16 = 2,

            /// <summary>
            /// Enum FLOAT32 for value: FLOAT32
            /// </summary>
            [EnumMember(Value = "FLOAT32")]
            FLOAT32 = 3
        }

        /// <summary>
        /// Gets or Sets PixelType
        /// </summary>
        [DataMember(Name = "pixelType", EmitDefaultValue = false)]
        public PixelTypeEnum? PixelType { get; set; }

        /// <summary>
        /// Gets or Sets Id
        /// </summary>
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public string Id { get; set; }

        /// <summary>
        /// Gets or Sets IdInt
        /// </summary>
        [DataMember(Name = "idInt", EmitDefaultValue = false)]
        public int IdInt { get; set; }

        /// <summary>
        /// Gets or Sets Name
        /// </summary>
        [DataMember(Name = "name", EmitDefaultValue = false)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or Sets SizeX
        /// </summary>
        [DataMember(Name = "sizeX", EmitDefaultValue = false)]
        public decimal SizeX { get; set; }

        /// <summary>
        /// Gets or Sets SizeY
        /// </summary>
        [DataMember(Name = "sizeY", EmitDefaultValue = false)]
        public decimal SizeY { get; set; }

        /// <summary>
        /// Gets or Sets SizeZ
        /// </summary>
        [DataMember(Name = "sizeZ", EmitDefaultValue = false)]
        public decimal SizeZ { get; set; }

        /// <summary>
        /// Gets or Sets SizeT
        /// </summary>
        [DataMember(Name = "sizeT", EmitDefaultValue = false)]
        public decimal SizeT { get; set; }

        /// <summary>
        /// Gets or Sets PSizeX
        /// </summary>
        [DataMember(Name = "pSizeX", EmitDefaultValue = false)]
        public decimal PSizeX { get; set; }

        /// <summary>
        /// Gets or Sets PSizeY
        /// </summary>
        [DataMember(Name = "pSizeY", EmitDefaultValue = false)]
        public decimal PSizeY { get; set; }

        /// <summary>
        /// Gets or Sets PSizeZ
        /// </summary>
        [DataMember(Name = "pSizeZ", EmitDefaultValue = false)]
        public decimal PSizeZ { get; set; }

        /// <summary>
        /// Gets or Sets Channels
        /// </summary>
        [DataMember(Name = "channels", EmitDefaultValue = false)]
        public List<Object> Channels { get; set; }
    }
}
