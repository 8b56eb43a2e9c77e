using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// PipelineWithRelations
    /// </summary>
    [DataContract(Name = "PipelineWithRelations")]
    public partial class PipelineWithRelations
    {
    }
}
