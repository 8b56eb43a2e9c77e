using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// V4DObjectStylePartial
    /// </summary>
    [DataContract(Name = "V4DObjectStylePartial")]
    public partial class V4DObjectStylePartial
    {
    }
}
