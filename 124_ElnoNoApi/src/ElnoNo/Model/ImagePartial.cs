using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// ImagePartial
    /// </summary>
    [DataContract(Name = "ImagePartial")]
    public partial class ImagePartial
    {
    }
}
