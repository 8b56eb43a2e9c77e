using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// NewDatasetGroup
    /// </summary>
    [DataContract(Name = "NewDatasetGroup")]
    public partial class NewDatasetGroup
    {
    }
}
