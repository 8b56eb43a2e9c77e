using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// WorkflowRunFilter1
    /// </summary>
    [DataContract(Name = "WorkflowRunFilter1")]
    public partial class WorkflowRunFilter1
    {
    }
}
