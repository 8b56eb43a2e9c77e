using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// DatasetGroup
    /// </summary>
    [DataContract(Name = "DatasetGroup")]
    public partial class DatasetGroup
    {
    }
}
