using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// ImportJob
    /// </summary>
    [DataContract(Name = "ImportJob")]
    public partial class ImportJob
    {
    }
}
