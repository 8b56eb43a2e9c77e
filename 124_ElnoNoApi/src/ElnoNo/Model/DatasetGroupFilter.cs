using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// DatasetGroupFilter
    /// </summary>
    [DataContract(Name = "DatasetGroupFilter")]
    public partial class DatasetGroupFilter
    {
    }
}
