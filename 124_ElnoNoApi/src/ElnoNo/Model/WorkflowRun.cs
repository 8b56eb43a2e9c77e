using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// WorkflowRun
    /// </summary>
    [DataContract(Name = "WorkflowRun")]
    public partial class WorkflowRun
    {
    }
}
