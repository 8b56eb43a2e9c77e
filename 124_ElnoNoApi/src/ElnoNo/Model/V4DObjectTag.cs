using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// V4DObjectTag
    /// </summary>
    [DataContract(Name = "V4DObjectTag")]
    public partial class V4DObjectTag
    {
    }
}
