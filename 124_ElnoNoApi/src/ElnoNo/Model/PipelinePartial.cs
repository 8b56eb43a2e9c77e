using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// PipelinePartial
    /// </summary>
    [DataContract(Name = "PipelinePartial")]
    public partial class PipelinePartial
    {
    }
}
