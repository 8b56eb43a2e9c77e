using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// ExportJobFilter
    /// </summary>
    [DataContract(Name = "ExportJobFilter")]
    public partial class ExportJobFilter
    {
    }
}
