using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// Workflow
    /// </summary>
    [DataContract(Name = "Workflow")]
    public partial class Workflow
    {
    }
}
