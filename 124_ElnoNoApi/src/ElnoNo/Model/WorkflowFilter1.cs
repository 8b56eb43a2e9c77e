using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// WorkflowFilter1
    /// </summary>
    [DataContract(Name = "WorkflowFilter1")]
    public partial class WorkflowFilter1
    {
    }
}
