using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// DatasetFilter
    /// </summary>
    [DataContract(Name = "DatasetFilter")]
    public partial class DatasetFilter
    {
    }
}
