using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// ImportJobPartial
    /// </summary>
    [DataContract(Name = "ImportJobPartial")]
    public partial class ImportJobPartial
    {
    }
}
