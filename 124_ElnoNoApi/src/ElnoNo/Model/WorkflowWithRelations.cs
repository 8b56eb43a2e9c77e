using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// WorkflowWithRelations
    /// </summary>
    [DataContract(Name = "WorkflowWithRelations")]
    public partial class WorkflowWithRelations
    {
    }
}
