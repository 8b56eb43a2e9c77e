using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// V4DObjectStylePartialExcludingId
    /// </summary>
    [DataContract(Name = "V4DObjectStylePartialExcludingId")]
    public partial class V4DObjectStylePartialExcludingId
    {
    }
}
