using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// NewWorkflowRunObj
    /// </summary>
    [DataContract(Name = "NewWorkflowRunObj")]
    public partial class NewWorkflowRunObj
    {
    }
}
