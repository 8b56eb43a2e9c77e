using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// V4DObjectModelPartialExcludingId
    /// </summary>
    [DataContract(Name = "V4DObjectModelPartialExcludingId")]
    public partial class V4DObjectModelPartialExcludingId
    {
    }
}
