using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// InlineObject1
    /// </summary>
    [DataContract(Name = "InlineObject1")]
    public partial class InlineObject1
    {
    }
}
