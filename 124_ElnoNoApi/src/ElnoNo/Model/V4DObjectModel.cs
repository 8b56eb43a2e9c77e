using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// V4DObjectModel
    /// </summary>
    [DataContract(Name = "V4DObjectModel")]
    public partial class V4DObjectModel
    {
    }
}
