using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// ImageFilter
    /// </summary>
    [DataContract(Name = "ImageFilter")]
    public partial class ImageFilter
    {
    }
}
