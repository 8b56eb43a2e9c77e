using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// WorkflowRunPartial
    /// </summary>
    [DataContract(Name = "WorkflowRunPartial")]
    public partial class WorkflowRunPartial
    {
    }
}
