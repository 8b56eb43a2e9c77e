using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// V4DObjectStyle
    /// </summary>
    [DataContract(Name = "V4DObjectStyle")]
    public partial class V4DObjectStyle
    {
    }
}
