using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// DatasetGroupFilter1
    /// </summary>
    [DataContract(Name = "DatasetGroupFilter1")]
    public partial class DatasetGroupFilter1
    {
    }
}
