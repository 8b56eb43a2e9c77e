using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// TagVersions
    /// </summary>
    [DataContract(Name = "TagVersions")]
    public partial class TagVersions
    {
    }
}
