using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// V4DObjectTagPartialExcludingId
    /// </summary>
    [DataContract(Name = "V4DObjectTagPartialExcludingId")]
    public partial class V4DObjectTagPartialExcludingId
    {
    }
}
