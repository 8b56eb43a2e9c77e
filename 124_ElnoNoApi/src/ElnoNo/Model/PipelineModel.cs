using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// PipelineModel
    /// </summary>
    [DataContract(Name = "PipelineModel")]
    public partial class PipelineModel
    {
    }
}
