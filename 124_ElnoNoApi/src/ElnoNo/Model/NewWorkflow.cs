using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// NewWorkflow
    /// </summary>
    [DataContract(Name = "NewWorkflow")]
    public partial class NewWorkflow
    {
    }
}
