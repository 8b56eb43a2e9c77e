using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// ImportJobFilter
    /// </summary>
    [DataContract(Name = "ImportJobFilter")]
    public partial class ImportJobFilter
    {
    }
}
