using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// DatasetFilter1
    /// </summary>
    [DataContract(Name = "DatasetFilter1")]
    public partial class DatasetFilter1
    {
    }
}
