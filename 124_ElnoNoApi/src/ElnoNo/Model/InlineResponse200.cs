using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// InlineResponse200
    /// </summary>
    [DataContract(Name = "InlineResponse200")]
    public partial class InlineResponse200
    {
    }
}
