using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// InlineResponse2002
    /// </summary>
    [DataContract(Name = "InlineResponse2002")]
    public partial class InlineResponse2002
    {
    }
}
