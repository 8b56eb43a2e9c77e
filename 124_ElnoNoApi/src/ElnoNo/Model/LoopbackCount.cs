using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// LoopbackCount
    /// </summary>
    [DataContract(Name = "loopback.Count")]
    public partial class LoopbackCount
    {
        /// <summary>
        /// Gets or Sets Count
        /// </summary>
        [DataMember(Name = "count", EmitDefaultValue = false)]
        public decimal Count { get; set; }
    }
}
