using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// DatasetGroupPartial
    /// </summary>
    [DataContract(Name = "DatasetGroupPartial")]
    public partial class DatasetGroupPartial
    {
    }
}
