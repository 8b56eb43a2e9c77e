using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// WorkflowRunFilter
    /// </summary>
    [DataContract(Name = "WorkflowRunFilter")]
    public partial class WorkflowRunFilter
    {
    }
}
