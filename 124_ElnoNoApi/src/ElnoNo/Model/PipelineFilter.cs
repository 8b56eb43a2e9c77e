using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// PipelineFilter
    /// </summary>
    [DataContract(Name = "PipelineFilter")]
    public partial class PipelineFilter
    {
    }
}
