using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// DatasetGroupWithRelations
    /// </summary>
    [DataContract(Name = "DatasetGroupWithRelations")]
    public partial class DatasetGroupWithRelations
    {
    }
}
