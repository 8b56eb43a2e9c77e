using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// WorkflowImageRunFilter
    /// </summary>
    [DataContract(Name = "WorkflowImageRunFilter")]
    public partial class WorkflowImageRunFilter
    {
    }
}
