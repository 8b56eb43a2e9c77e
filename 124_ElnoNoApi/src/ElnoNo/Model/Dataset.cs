using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// Dataset
    /// </summary>
    [DataContract(Name = "Dataset")]
    public partial class Dataset
    {
    }
}
