using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// ExportJob
    /// </summary>
    [DataContract(Name = "ExportJob")]
    public partial class ExportJob
    {
    }
}
