using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// InlineResponse2004
    /// </summary>
    [DataContract(Name = "InlineResponse2004")]
    public partial class InlineResponse2004
    {
    }
}
