using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// V4DObjectModelFilter
    /// </summary>
    [DataContract(Name = "V4DObjectModelFilter")]
    public partial class V4DObjectModelFilter
    {
    }
}
