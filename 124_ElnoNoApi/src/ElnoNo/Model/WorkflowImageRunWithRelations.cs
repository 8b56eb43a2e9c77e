using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// WorkflowImageRunWithRelations
    /// </summary>
    [DataContract(Name = "WorkflowImageRunWithRelations")]
    public partial class WorkflowImageRunWithRelations
    {
    }
}
