using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// ImportJobExcludingGuidStatusTypeStatusBullServertaskId
    /// </summary>
    [DataContract(Name = "ImportJobExcludingGuidStatusTypeStatusBullServertaskId")]
    public partial class ImportJobExcludingGuidStatusTypeStatusBullServertaskId
    {
    }
}
