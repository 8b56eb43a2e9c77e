using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// WorkflowFilter
    /// </summary>
    [DataContract(Name = "WorkflowFilter")]
    public partial class WorkflowFilter
    {
    }
}
