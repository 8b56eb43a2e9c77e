using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// WorkflowPartial
    /// </summary>
    [DataContract(Name = "WorkflowPartial")]
    public partial class WorkflowPartial
    {
    }
}
