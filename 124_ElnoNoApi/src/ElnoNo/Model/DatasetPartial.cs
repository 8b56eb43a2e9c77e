using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// DatasetPartial
    /// </summary>
    [DataContract(Name = "DatasetPartial")]
    public partial class DatasetPartial
    {
    }
}
