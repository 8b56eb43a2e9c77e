using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// DatasetWithRelations
    /// </summary>
    [DataContract(Name = "DatasetWithRelations")]
    public partial class DatasetWithRelations
    {
    }
}
