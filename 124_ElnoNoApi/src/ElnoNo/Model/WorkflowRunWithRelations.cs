using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// WorkflowRunWithRelations
    /// </summary>
    [DataContract(Name = "WorkflowRunWithRelations")]
    public partial class WorkflowRunWithRelations
    {
    }
}
