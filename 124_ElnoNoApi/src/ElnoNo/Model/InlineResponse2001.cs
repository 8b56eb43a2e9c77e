using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// InlineResponse2001
    /// </summary>
    [DataContract(Name = "InlineResponse2001")]
    public partial class InlineResponse2001
    {
    }
}
