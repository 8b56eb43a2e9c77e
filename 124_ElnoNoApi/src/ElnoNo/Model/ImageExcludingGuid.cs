using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// ImageExcludingGuid
    /// </summary>
    [DataContract(Name = "ImageExcludingGuid")]
    public partial class ImageExcludingGuid
    {
    }
}
